/*
 * Runs a training session on a remote service. Dashboard sliders set hyperparameters, and
 * StartTraining locks them and sends them through DataHandler as a query string. After fixed
 * delays the network is drawn with at most 16 neurons per layer. An epoch coroutine then polls the
 * handler, recolours connections, plots loss on a UI graph and asks GradDescViz for a new loss
 * surface and descent point. CleanupTraining stops that coroutine, clears drawn objects and
 * rebuilds the lists and pools; it must run before a session, because those lists are created only
 * there.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;
using System.Collections;
using UnityEngine.UI;

public class NeuralNetworkVisualizer : MonoBehaviour
{
    /// <summary>
    /// layerParents and layerTexts are indexed by layerSizes positions, so each needs one entry per
    /// drawn layer; UpdateVisuals walks every entry here and expects a drawn connection for each
    /// neuron pair.
    /// </summary>
    [Header("Network Configuration")]
    public int[] layerSizes = new int[] { 9, 1584, 720, 360, 216, 180, 108, 72, 36, 16, 4 };
     
    [Header("Prefabs")]
    public GameObject neuronPrefab;     
    public LineRenderer connectionPrefab; 
    public LineRenderer GraphConnectionPrefab;



    public Transform[] layerParents;   

    public TextAsset csvData;
    public DataHandler data; // data handler
    public GradDescViz gd;

    [Header("UI Elements")]
    public UI_Manager uim;
    public TMP_Text lossText;          
    public TMP_Text[] layerTexts;    
    public Slider TrainingProgressSlider; 

    public TMP_Text TrainingProgressText;  
    
    public string UriHeader;

    public float learningRate; 
    public int epochs;
    public int batchSize;
    public float dropoutProbability;
    public float surfaceRange;
    public float resolution;

    [HideInInspector] public float w1_Weight;
    [HideInInspector] public float w2_Weight;

    /// <summary>
    /// Read by GradDescViz to name each surface and mesh.
    /// </summary>
    [HideInInspector] public int currentEpoch = 0; // To keep track on which epoch we are on in visualizing

    public float MinValue;
    public float MaxValue;
    /// <summary>
    /// shuffleArray reads these and expects at least dataSize rows.
    /// </summary>
    public static double[][] trainingInputs;
    public static double[][] trainingLabels;
    public int dataSize;
    private List<GameObject> neurons;
    private List<LineRenderer> connections;
    private Queue<GameObject> neuronPool;
    private Queue<LineRenderer> connectionPool; 

    /// <summary>
    /// Handle of the epoch loop, which CleanupTraining uses to stop it.
    /// </summary>
    Coroutine co;

    [Space]
    [Header("Dashboard Elements")]
    [SerializeField] GameObject dashboardPanel;
    [SerializeField] Slider learningRateSlider;
    [SerializeField] TMP_Text learningRateText;
    [SerializeField] Slider epochSlider;
    [SerializeField] TMP_Text epochText;
    [SerializeField] Slider batchSizeSlider;
    [SerializeField] TMP_Text batchSizeText;
    [SerializeField] Slider dropoutSlider;
    [SerializeField] TMP_Text dropoutText;
    [SerializeField] Button StartButton;
    [SerializeField] Button StopButton;


    [Header("Graph Elements")]
    [SerializeField] Image GraphBox;
    [SerializeField] GameObject PlotPtObj;
    [SerializeField] float yOffset;

    float graphWidth;
    float graphHeight;
    GameObject Graphptr;


    /// <summary>
    /// Graph size is cached once, so later resizing of GraphBox does not change plot scaling; both
    /// buttons stay disabled until CleanupTraining enables Start.
    /// </summary>
    void Awake()
    {
        graphHeight = GraphBox.rectTransform.rect.height;
        graphWidth = GraphBox.rectTransform.rect.width;

        StartButton.interactable = false;
        StopButton.interactable = false;
    }

    public void InitialiseFields()
    {
        CleanupTraining();
        learningRateSlider.value = learningRate;
        epochSlider.value = epochs;
        batchSizeSlider.value = batchSize;
        dropoutSlider.value = dropoutProbability;
    }

    public void CleanupTraining()
    {
        // The handler's stop call is made only for a session that was started; cleanup before any
        // training skips it.
        if(co != null)
        {
            StopCoroutine(co);
            StartCoroutine(data.StopTraining());
        }

        for(int i = 0; i < layerParents.Length; i++)
        {
            layerTexts[i].text = "";
            var parent = layerParents[i].transform;
            if(parent.childCount > 0)
            {
                // Destroy is deferred to frame end, so iterating the children while destroying
                // them still visits each one.
                foreach(Transform child in parent)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        if(GraphBox.transform.childCount > 0)
        {
            foreach(RectTransform child in GraphBox.rectTransform)
            {
                Destroy(child.gameObject);
            }
        }

        // Fresh lists and pools drop references to the destroyed objects, so connection indices
        // restart at zero for the next session.
        neurons = new List<GameObject>();
        connections = new List<LineRenderer>();
        neuronPool = new Queue<GameObject>();
        connectionPool = new Queue<LineRenderer>();

        TrainingProgressSlider.gameObject.SetActive(false);
        TrainingProgressSlider.value = 0;
        TrainingProgressText.text = "";
        lossText.text = "";

        GraphBox.transform.parent.gameObject.SetActive(false);


        learningRateSlider.interactable = true;
        epochSlider.interactable = true;
        batchSizeSlider.interactable = true;
        dropoutSlider.interactable = true;
        StartButton.interactable = true;
        StopButton.interactable = false;
    }

    public void StartTraining(float w1Weight, float w2Weight)
    {
        w1_Weight = w1Weight;
        w2_Weight = w2Weight;

        StartButton.interactable = false;
        StopButton.interactable = true;

        GraphBox.transform.parent.gameObject.SetActive(true);

        learningRateSlider.interactable = false;
        epochSlider.interactable = false;
        batchSizeSlider.interactable = false;
        dropoutSlider.interactable = false;

        // The slider values are copied back into the fields, with epochs and batch size truncated
        // to whole numbers.
        learningRate = learningRateSlider.value;
        epochs = (int)epochSlider.value;
        batchSize = (int)batchSizeSlider.value;
        dropoutProbability = dropoutSlider.value;

        StartCoroutine(InitializeNetwork());
    }


  


    IEnumerator InitializeNetwork()
    {
        // The learning rate is sent with three decimals, so 0.0125 becomes 0.013; the other values
        // use default number formatting.
        string connectionString =
            $"{UriHeader}?" +
            $"epochs={epochs}&" +
            $"batchSize={batchSize}&" +
            $"learningRate={learningRate:F3}&" +
            $"dropoutProbability={dropoutProbability}&" +
            $"weight1={w1_Weight}&" +
            $"weight2={w2_Weight}&" +
            $"surfaceRange={surfaceRange}&" +
            $"resolution={resolution}";

        Debug.Log(connectionString);

        // Waits for the connection coroutine to finish, then gives the service four more seconds
        // before drawing.
        yield return StartCoroutine(data.StartConnection(connectionString));

        Invoke(nameof(VisualizePythonNetwork), 4f);
    }

    void VisualizePythonNetwork()
    {

        // Without a session id nothing is drawn, yet the epoch loop below still starts.
        if (data.uuid != null)
        {
            Debug.Log("Handshake");
            int neuronLimit = 16;

            for (int layerIndex = 0; layerIndex < layerParents.Length; layerIndex++)
            {
                // Layers above 16 are drawn with 16 neurons: 9 draws 9 and 1584 draws 16, while
                // the text still shows the real size.
                int neuronsInLayer = Mathf.Min(layerSizes[layerIndex], neuronLimit);  
                layerTexts[layerIndex].text = layerSizes[layerIndex] + "\nnodes";
                for (int i = 0; i < neuronsInLayer; i++)
                {
                    GameObject neuron = GetPooledNeuron(layerParents[layerIndex]);
                    // Neurons stack along -z two units apart, so neuron 3 sits at z = -6.
                    neuron.transform.localPosition = new Vector3(0, 0, -i * 2);
                    neurons.Add(neuron);
                }

            }

            for (int layerIndex = 1; layerIndex < layerParents.Length; layerIndex++)
            {
                int currentLayerNeurons = Mathf.Min(layerSizes[layerIndex], neuronLimit); 

                int prevLayerNeurons = Mathf.Min(layerSizes[layerIndex - 1], neuronLimit); 


                List<LineRenderer[]> connectionsInLayer = new List<LineRenderer[]>();

                for (int i = 0; i < currentLayerNeurons; i++)
                {
                    // Child indices still reach neurons, because each layer's connections are
                    // parented to it after its neurons.
                    GameObject currentNeuron = layerParents[layerIndex].GetChild(i).gameObject;

                    for (int j = 0; j < prevLayerNeurons; j++)
                    {
                        GameObject prevNeuron = layerParents[layerIndex - 1].GetChild(j).gameObject;

                        // Connections are added per layer pair, current neuron then previous
                        // neuron, which is the order UpdateVisuals walks; the first pair's 9 and
                        // 16 drawn neurons give 144 lines.
                        LineRenderer connection = GetPooledConnection(layerParents[layerIndex]);
                        connection.SetPosition(0, currentNeuron.transform.position);
                        connection.SetPosition(1, prevNeuron.transform.position);
                        connections.Add(connection);
                    }
                }
            }

            lossText.text = "loss: NA";

            TrainingProgressSlider.gameObject.SetActive(true);
            TrainingProgressSlider.maxValue = epochs;
            TrainingProgressSlider.value = 0;
            TrainingProgressText.text = $"0/{epochs} epochs";
        }

        co = StartCoroutine(KeepUpdatingNetwork()); 
    }

    IEnumerator KeepUpdatingNetwork()
    {
        // Each epoch starts the fetch without waiting for it and reads epochData after a fixed two
        // seconds, so the handler's response must arrive within that window.
        yield return new WaitForSeconds(5);
        currentEpoch = 1;
        while (currentEpoch <= epochs)
        {
            Debug.Log($"Current Epoch: {currentEpoch}");
            StartCoroutine(data.GetData(currentEpoch));
            yield return new WaitForSeconds(2);    

            UpdateVisuals(currentEpoch);
            UpdateGraph(currentEpoch, data.epochData.trainingLoss);

            // GenerateSurface has no yield before it ends, so it runs fully here and the new
            // surface exists before UpdateGradient parents a marker to it.
            StartCoroutine(gd.GenerateSurface());
            gd.UpdateGradient(data.epochData.consideredWeights, (float)data.epochData.trainingLoss);
            currentEpoch++;
        }

        uim.ShowPlayGameButton();
    }

    void UpdateVisuals(int currentEpoch)
    {
        int weightIterator = 0;
        int weightIndex = 0;

        for (int layerIndex = 1; layerIndex < layerSizes.Length; layerIndex++)
        {
            int neuronLimit = 16;

            int neuronsInLayer = Mathf.Min(layerSizes[layerIndex], neuronLimit); 
            int prevLayerNeurons = Mathf.Min(layerSizes[layerIndex - 1], neuronLimit); 

            for (int j = 0; j < neuronsInLayer; j++)
            {

                for (int k = 0; k < prevLayerNeurons; k++)
                {
                    var weightval = 0f;
                    Color connectionColor = Color.white;
                    float intensity;
                    // Every layer pair except the last gets a random display weight in [MinValue,
                    // MaxValue]; only the final pair uses fetched weights, read in order, such as
                    // 16 × 4 = 64 values for the default sizes.
                    if(layerIndex != layerSizes.Length-1)
                    {
                        weightval = UnityEngine.Random.Range(0.0f, 1.0f) * (MaxValue - MinValue) + MinValue;

                        connectionColor = weightval > 0 ? Color.red : Color.blue;
                        // Intensity is the absolute weight capped at 1, so -0.4 gives blue at 0.4.
                        intensity = Mathf.Clamp01(Mathf.Abs(weightval));
                    }
                    else
                    {
                        weightval = (float)data.epochData.weights[weightIndex];

                        connectionColor = weightval > 0 ? Color.red : Color.blue;
                        // Fetched weights are clamped to [MinValue, MaxValue] and doubled: with
                        // bounds -1 and 1, a weight of 0.3 gives red at 0.6.
                        intensity = Mathf.Max(Mathf.Min(weightval, MaxValue), MinValue) * 2;
                        weightIndex++;
                    }


                    // Multiplying the colour scales its alpha as well.
                    connections[weightIterator].material.color = connectionColor * intensity;

                    weightIterator++;
                }
            }
        }

        lossText.text = $"loss: {data.epochData.trainingLoss}";

        TrainingProgressSlider.value = currentEpoch;
        TrainingProgressText.text = $"{currentEpoch}/{epochs} epochs";
    }

    void UpdateGraph(int epochNum, double lossValue) 
    {
        // x spreads epochs across the graph width: width 400 with 20 epochs puts epoch 5 at 100. y
        // is loss × 50, capped at 100 and floored at -yOffset - graphHeight / epochs, so loss 0.8
        // gives 40 and loss 3 gives 100.
        float xAxis = epochNum * (graphWidth / epochs);
        float yAxis = (float)Math.Max(Math.Min(lossValue*50, 100), -yOffset - (graphHeight / epochs));


        GameObject Ptr = Instantiate(PlotPtObj, GraphBox.rectTransform);
        Ptr.GetComponent<RectTransform>().anchoredPosition = new Vector2(xAxis, yAxis);
        Ptr.name = (epochNum+1)+"";

        // From epoch 2 on, each point is joined to the previous one; the first epoch's point gets
        // no line even if Graphptr still holds an earlier point.
        if(epochNum > 1 && Graphptr != null)
        {
            LineRenderer lr = Instantiate(GraphConnectionPrefab, Ptr.transform);

            lr.SetPosition(0, new Vector3(Ptr.transform.position.x, Ptr.transform.position.y + 0.1f, Ptr.transform.position.z));
            lr.SetPosition(1, new Vector3(Graphptr.transform.position.x, Graphptr.transform.position.y + 0.1f, Graphptr.transform.position.z));
            lr.material.color = Color.red;
        }

        Graphptr = Ptr;
    }

    /// <summary>
    /// Writes the value with three decimals, so 0.1 shows as 0.100, into the text under the first
    /// child of the slider's last child.
    /// </summary>
    public void ChangeSliderTextValue(Slider slider)
    {
        slider.transform.GetChild(slider.transform.childCount - 1).GetChild(0).GetComponent<TMP_Text>().text = $"{slider.value:F3}";
    }
    /// <summary>
    /// Reuses a queued neuron by reactivating and reparenting it, and instantiates a new one only
    /// when the queue is empty; connections follow the same pattern.
    /// </summary>
    GameObject GetPooledNeuron(Transform parent)
    {
        if (neuronPool.Count > 0)
        {
            GameObject neuron = neuronPool.Dequeue();
            neuron.SetActive(true);
            neuron.transform.SetParent(parent);
            return neuron;
        }
        return Instantiate(neuronPrefab, parent);
    }

    LineRenderer GetPooledConnection(Transform parent)
    {
        if (connectionPool.Count > 0)
        {
            LineRenderer connection = connectionPool.Dequeue();
            connection.gameObject.SetActive(true);
            connection.transform.SetParent(parent);
            return connection;
        }
        return Instantiate(connectionPrefab, parent);
    }


    (double[][] shuffledTrainingInputs, double[][] shuffledTrainingLabels) shuffleArray()
    {
        System.Random rnd = new System.Random();

        // Each step draws from indices below n, which shrinks by one per step, so step i picks
        // from 0 to dataSize - i - 1 and the last step always takes index 0; rows are shared
        // references, not copies.
        int n = dataSize;

        double[][] shuffledTrainingInputs = new double[dataSize][];
        double[][] shuffledTrainingLabels = new double[dataSize][];

        for (int i = 0; i < dataSize; i++)
        {
            int k = rnd.Next(0, n);

            shuffledTrainingInputs[i] = trainingInputs[k];
            shuffledTrainingLabels[i] = trainingLabels[k];

            n--;
        }

        return (shuffledTrainingInputs, shuffledTrainingLabels);
    }
      
    double[] classifyIntoFloat(string label)
    {
        // Maps a label to a four-slot one-hot vector; unrecognised labels get the same vector as
        // "dontknow".
        switch (label)
        {
            case "dontknow":
                return new double[] { 1, 0, 0, 0 };
            case "surewin":
                return new double[] { 0, 1, 0, 0 };
            case "suretie":
                return new double[] { 0, 0, 1, 0 };
            case "sureloss":
                return new double[] { 0, 0, 0, 1 };
            default:
                return new double[] { 1, 0, 0, 0 };
        }
    }

}
