// The T5_Scene scene, built as its scene file would lay it out, and the clicks its buttons send.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>
    /// Nothing here is read by the engine until the Frame after the build: Host.Load builds the
    /// scene from inside Host.Frame, and only the next Engine.Frame runs Awake and Start.
    /// </summary>
    void BuildT5Scene()
    {
        var canvas = Make("Canvas");
        var network = Make("Network");
        var nn = network.AddComponent<NeuralNetworkVisualizer>();
        var data = network.AddComponent<DataHandler>();
        var gd = Make("Gradient descent").AddComponent<GradDescViz>();
        var uim = canvas.AddComponent<UI_Manager>();

        // Layer i + 1 sits at x = 4i (the third layer at x = 8) and has its size text on the
        // canvas; both arrays go to the visualizer below.
        var layerParents = new Transform[11];
        var layerTexts = new TMP_Text[11];
        for (int i = 0; i < 11; i++)
        {
            layerParents[i] = Make("Layer " + (i + 1), network).transform;
            layerParents[i].localPosition = new Vector3(i * 4, 0, 0);
            layerTexts[i] = Text("Layer " + (i + 1) + " size", canvas);
        }
        // Host.Show counts each active child of GraphBox as a graph point.
        var graphBox = Make("GraphBox", Make("Graph", canvas));
        graphBox.AddComponent<RectTransform>().rect = new Rect(0, 0, 300, 150);
        // With prefab set and no parent, the object stays out of roots, so Show and Find never
        // reach it.
        var plotPoint = Make("Plot point", prefab: true);
        plotPoint.AddComponent<RectTransform>();

        var dashboard = Make("Dashboard", canvas);
        Slider DashboardSlider(string name)
        {
            var slider = Make(name, dashboard).AddComponent<Slider>();
            Text(name + " value", Make(name + " handle", slider.gameObject));
            return slider;
        }
        Slider learningRate = DashboardSlider("Learning rate"), epochs = DashboardSlider("Epochs"),
            batchSize = DashboardSlider("Batch size"), dropout = DashboardSlider("Dropout");
        Button start = Btn("Start", dashboard), stop = Btn("Stop", dashboard), play = Btn("Play game", canvas);
        // Hidden until UI_Manager.ShowPlayGameButton activates it; until then the play command
        // only reports that the button is not shown.
        play.gameObject.SetActive(false);

        // Set copies each property into the field of the same name, public or not, so every name
        // must match a NeuralNetworkVisualizer field or building the scene throws.
        Set(nn, new
        {
            neuronPrefab = Make("Node", prefab: true),
            connectionPrefab = Make("Line", prefab: true).AddComponent<LineRenderer>(),
            GraphConnectionPrefab = Make("Graph line", prefab: true).AddComponent<LineRenderer>(),
            layerParents,
            data,
            gd,
            uim,
            lossText = Text("Loss", canvas),
            layerTexts,
            TrainingProgressSlider = Make("Training progress", canvas).AddComponent<Slider>(),
            TrainingProgressText = Text("Progress", canvas),
            UriHeader = server + "/train",
            learningRate = 0.1f,
            epochs = 10,
            batchSize = 16,
            dropoutProbability = 0.1f,
            surfaceRange = 1f,
            resolution = 10f,
            MinValue = -1f,
            MaxValue = 1f,
            dashboardPanel = dashboard,
            learningRateSlider = learningRate,
            epochSlider = epochs,
            batchSizeSlider = batchSize,
            dropoutSlider = dropout,
            StartButton = start,
            StopButton = stop,
            GraphBox = graphBox.AddComponent<Image>(),
            PlotPtObj = plotPoint,
        });
        Set(gd, new
        {
            data,
            nn,
            pointPrefab = Make("Path point", prefab: true),
            ConnectionPrefab = Make("Path line", prefab: true).AddComponent<LineRenderer>(),
            SurfaceMat = new Material { color = new Color(0.2f, 0.6f, 1f) },
        });
        Set(uim, new { PlayGameButton = play });

        var node = Make("Node", prefab: true);
        node.AddComponent<RectTransform>();
        // One array serves as the generator's LayerSizes and as the sizes the layout command
        // builds from.
        int[] layerSizes = { 9, 16, 16, 4 };
        var generator = Set(Make("Network generator").AddComponent<Network_Gen>(), new
        {
            GapBetweenNodes = 2f,
            GapBetweenLayers = 6f,
            NodeObj = node,
            Displaypanel = Make("Display panel", canvas).transform,
            LayerSizes = layerSizes,
            multiplier = 10f,
        });
        Make("Main Camera").AddComponent<Camera>();
        // Read from Assets next to the built program while the scene is built; without that file
        // T5_Scene cannot load.
        var shader = new ComputeShader(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Scripts", "AIAndML", "Layer.compute")));

        On("dashboard", Btn("Dashboard", canvas), _ => nn.InitialiseFields());
        foreach (var (command, slider) in new[] { ("lr", learningRate), ("epochs", epochs), ("batch", batchSize), ("dropout", dropout) })
            On(command, slider, value =>
            {
                // "lr 0.05" sets the slider to 0.05, parsed in invariant culture, and then has the
                // visualizer update the slider's text.
                slider.value = Number(value);
                nn.ChangeSliderTextValue(slider);
            });
        // Needs two numbers separated by one space, as in "start 0.5 -0.2", which become the two
        // arguments in that order.
        On("start", start, weights => nn.StartTraining(Number(weights.Split(' ')[0]), Number(weights.Split(' ')[1])));
        On("stop", stop, _ =>
        {
            nn.CleanupTraining();
            gd.DeleteSurface();
        });
        On("play", play, _ => uim.PlayGame());
        // Added without On, so it runs whatever is shown. It builds one ReLU layer per size, each
        // fed by the previous size, so 9, 16, 16, 4 get inputs 0, 9, 16, 16.
        commands["layout"] = _ => generator.GenerateNetwork(layerSizes
            .Select((size, i) => new Layer(Activation.Relu, size, i == 0 ? 0 : layerSizes[i - 1], 0, 1, shader)).ToList());
        // Do runs a frame after the command, and Engine.Frame clears axes at its end, so only that
        // frame's Updates see the scroll value.
        commands["scroll"] = value => Engine.SetAxis("Mouse ScrollWheel", Number(value));
    }
}
