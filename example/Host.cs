// The host's part of what Unity does, and no more: builds each scene's GameObjects, components and serialized fields in
// code (there are no scene files), runs frames, and turns typed commands into the clicks that the buttons would send.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public partial class Host
{
    readonly string server;
    readonly TextWriter output;
    readonly List<GameObject> roots = new List<GameObject>();
    readonly Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>();

    public string Scene { get; private set; }

    public Host(string server, string scene, TextWriter output)
    {
        this.server = server;
        this.output = output;
        // Loaded as any scene is, which unloads one that an earlier host left running.
        SceneManager.LoadScene(scene);
        Frame();
    }

    public static void Main(string[] args)
    {
        var host = new Host(Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://127.0.0.1:5080",
            args.Length > 0 ? args[0] : "T5_Scene", Console.Out);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line.Trim());
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            if (!lines.TryTake(out var line, 15)) host.Frame();
            else if (line == "quit") return;
            else if (line != "") host.Do(line);
        }
    }

    // Runs one command (a click where its button is shown and clickable) in the frame after the one shown, then a frame.
    public void Do(string line)
    {
        Frame();
        var words = line.Split(' ', 2);
        var arg = words.Length > 1 ? words[1] : "";
        if (words[0] == "show") output.Write(Show());
        else if (words[0] == "wait") Wait(Number(arg));
        else if (commands.TryGetValue(line, out var command) || commands.TryGetValue(words[0], out command)) command(arg);
        else output.WriteLine("unknown command: " + line);
        Frame();
    }

    public void Frame()
    {
        var next = Engine.Frame();
        if (next == null) return;
        Load(next);
        Frame();
    }

    void Wait(float seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            Frame();
            Thread.Sleep(15);
        }
    }

    void Load(string scene)
    {
        Scene = scene;
        roots.Clear();
        commands.Clear();
        if (scene == "TicTacToe") BuildTicTacToe();
        else if (scene == "T5_Scene") BuildT5Scene();
    }

    // What a person would see: each shown text, the buttons that can be clicked, sliders and videos, and in T5_Scene
    // how many nodes, lines, graph points and surfaces are drawn.
    public string Show()
    {
        var text = new StringBuilder();
        var drawn = new Dictionary<string, int> { ["nodes"] = 0, ["lines"] = 0, ["graph points"] = 0, ["surfaces"] = 0 };
        foreach (var root in roots) Show(root.transform, text, drawn);
        if (Scene == "T5_Scene") text.AppendLine(string.Join(", ", drawn.Select(d => $"{d.Key}: {d.Value}")));
        return text.ToString();
    }

    static void Show(Transform t, StringBuilder text, Dictionary<string, int> drawn)
    {
        var g = t.gameObject;
        if (!g.activeInHierarchy) return;
        if (g.GetComponent<TMP_Text>() is TMP_Text label && !string.IsNullOrEmpty(label.text)) text.AppendLine($"{g.name}: {label.text.Replace("\n", "\\n")}");
        if (g.GetComponent<Slider>() is Slider slider) text.AppendLine($"{g.name} slider: {slider.value}{(slider.interactable ? "" : " (locked)")}");
        else if (g.GetComponent<Button>() is Button button && button.interactable) text.AppendLine($"[{g.name}]");
        if (g.GetComponent<VideoPlayer>() is VideoPlayer video) text.AppendLine($"{g.name}: {(video.isPlaying ? "playing " + (video.url ?? video.clip?.name) : "stopped")}");
        if (g.name.StartsWith("Node")) drawn["nodes"]++;
        if (g.GetComponent<LineRenderer>() != null) drawn["lines"]++;
        if (t.parent?.gameObject.name == "GraphBox") drawn["graph points"]++;
        if (g.GetComponent<MeshFilter>()?.mesh != null) drawn["surfaces"]++;
        foreach (Transform child in t) Show(child, text, drawn);
    }

    // The first component of the type in the scene (under t, when given).
    public T Find<T>(Transform t = null) where T : Component
    {
        foreach (Transform child in t == null ? roots.Select(r => r.transform) : t.Cast<Transform>())
            if ((child.GetComponent<T>() ?? Find<T>(child)) is T found) return found;
        return null;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    GameObject Make(string name, GameObject parent = null, bool prefab = false)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent.transform, false);
        else if (!prefab) roots.Add(g);
        return g;
    }

    TMP_Text Text(string name, GameObject parent, string text = "")
    {
        var label = Make(name, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    Button Btn(string name, GameObject parent)
    {
        var g = Make(name, parent);
        g.AddComponent<Image>();
        return g.AddComponent<Button>();
    }

    void On(string command, Selectable button, Action<string> click) => commands[command] = arg =>
    {
        if (button.gameObject.activeInHierarchy && button.interactable) click(arg);
        else output.WriteLine(button.gameObject.name + " is not shown or not clickable");
    };

    // Sets serialized fields by name, as Unity does from a scene file.
    static T Set<T>(T target, object fields)
    {
        foreach (var p in fields.GetType().GetProperties())
            typeof(T).GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, p.GetValue(fields));
        return target;
    }
}
