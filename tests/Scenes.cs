using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The engine stand-in is one per process, as Unity is: scenes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A scene built by the example's host, driven through its commands, against the server stand-in in this process.
public abstract class SceneTest
{
    /// <summary>
    /// Static, so every scene test in the process shares one server.
    /// </summary>
    protected static readonly string server = StartServer();
    protected readonly Host host;

    protected SceneTest(string scene) => host = new Host(server, scene, new StringWriter());

    static string StartServer()
    {
        // Binding port 0 lets the system pick a free port; the probe is stopped so that
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        // HttpListener needs a prefix ending in "/"; the returned url has none, so tests append
        // "/train/..." to it.
        StubServer.Start(url + "/");
        return url;
    }

    protected string Do(params string[] commands)
    {
        foreach (var command in commands) host.Do(command);
        return host.Show();
    }

    // Lets frames pass until the screen shows the text, for at most the given seconds.
    protected string WaitFor(string text, int seconds = 10)
    {
        // Each round lets 0.1 s pass, so seconds * 10 rounds cover the limit; with 0 seconds the
        // screen is only read.
        for (int i = 0; i < seconds * 10 && !host.Show().Contains(text); i++) host.Do("wait 0.1");
        return host.Show();
    }
}
