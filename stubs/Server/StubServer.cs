// Stand-in for the servers that the scenes talk to, on this machine only: the AI move server and the chat server of
// TicTacToe, and the training server of T5_Scene. Every answer is computed from the request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public static class StubServer
{
    static readonly (int, string) NotFound = (404, Error("not found"));
    static readonly ConcurrentDictionary<string, object[]> runs = new ConcurrentDictionary<string, object[]>();

    public static void Main(string[] args)
    {
        var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        Start(url);
        Console.WriteLine("Listening on " + url);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string url)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context)
    {
        int status;
        string body;
        try { (status, body) = Route(context.Request); }
        catch (Exception e) { (status, body) = (400, Error(e.Message)); }
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    static (int, string) Route(HttpListenerRequest request)
    {
        var query = request.QueryString;
        switch (request.Url.AbsolutePath.Trim('/').Split('/'))
        {
            case ["tictactoe", "getNextMove"]:
                // The first empty square, 1-based.
                int square = Array.IndexOf(query["board"].Split(','), "0") + 1;
                return square == 0 ? (400, Error("the board is full")) : (200, $"{{\"move\": {square}}}\n");
            case ["chat"]:
                return Chat(new StreamReader(request.InputStream).ReadToEnd());
            case ["train"]:
                return (200, JsonSerializer.Serialize(new { uuid = Train(query) }));
            case ["train", var run, "stop"]:
                return runs.TryRemove(run, out _) ? (200, "{}") : NotFound;
            case ["train", var run, var epoch]:
                return runs.TryGetValue(run, out var epochs) && int.TryParse(epoch, out var n) && n >= 1 && n <= epochs.Length
                    ? (200, JsonSerializer.Serialize(epochs[n - 1])) : NotFound;
        }
        return NotFound;
    }

    // Answers the last message, naming the squares that X (1) and O (-1) hold in the board it shows as "I show you (...)".
    static (int, string) Chat(string body)
    {
        var text = (string)JsonNode.Parse(body)?["Messages"]?.AsArray().LastOrDefault()?["Content"];
        if (text == null) return (400, Error("the request holds no message"));
        var board = Regex.Match(text, @"I show you \(([^)]*)\)").Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
        string Held(string mark)
        {
            var squares = string.Join(", ", Enumerable.Range(1, board.Length).Where(i => board[i - 1] == mark));
            return squares == "" ? "no square" : "squares " + squares;
        }
        var reply = $"X holds {Held("1")} and O holds {Held("-1")}; {board.Count(s => s == "0")} are free.";
        return (200, JsonSerializer.Serialize(new { response = reply }));
    }

    // Not a network trainer: gradient descent on the 64 weights of the last layer (16 -> 4) alone, with the request's
    // learning rate, epochs, batch size and dropout, against the mean squared error to the outputs of a seeded target
    // layer on seeded inputs. The first two weights start at weight1 and weight2; they are the considered weights, and
    // each epoch's loss surface spans each of them +- surfaceRange in resolution x resolution vertices (x, loss, z).
    static string Train(NameValueCollection query)
    {
        double Get(string name) => double.Parse(query[name], CultureInfo.InvariantCulture);
        int epochs = (int)Get("epochs"), batchSize = Math.Max(1, (int)Get("batchSize")), resolution = (int)Get("resolution");
        double learningRate = Get("learningRate"), dropout = Get("dropoutProbability"), range = Get("surfaceRange");
        var random = new Random(5);
        double[] Numbers(int count, double scale) => Enumerable.Range(0, count).Select(_ => (random.NextDouble() * 2 - 1) * scale).ToArray();
        double[] target = Numbers(64, 0.5), weights = Numbers(64, 0.5);
        double[][] inputs = Enumerable.Range(0, 64).Select(_ => Numbers(16, 1)).ToArray();
        weights[0] = Get("weight1");
        weights[1] = Get("weight2");

        double OutputError(double[] w, double[] x, int output) => Enumerable.Range(0, 16).Sum(k => (w[output * 16 + k] - target[output * 16 + k]) * x[k]);
        double Loss(double[] w) => inputs.Average(x => Enumerable.Range(0, 4).Average(j => Math.Pow(OutputError(w, x, j), 2)));

        var data = new object[epochs];
        for (int epoch = 0; epoch < epochs; epoch++)
        {
            foreach (var batch in inputs.OrderBy(_ => random.Next()).Chunk(batchSize))
            {
                var gradient = new double[64];
                foreach (var input in batch)
                {
                    var x = input.Select(v => random.NextDouble() < dropout ? 0 : v / (1 - dropout)).ToArray();
                    for (int j = 0; j < 4; j++)
                    {
                        var error = OutputError(weights, x, j);
                        for (int k = 0; k < 16; k++) gradient[j * 16 + k] += 2 * error * x[k] / (4 * batch.Length);
                    }
                }
                for (int i = 0; i < 64; i++) weights[i] -= learningRate * gradient[i];
            }
            var vertices = new List<double[]>();
            for (int a = 0; a < resolution; a++)
                for (int b = 0; b < resolution; b++)
                {
                    var w = (double[])weights.Clone();
                    w[0] += range * (2.0 * a / Math.Max(1, resolution - 1) - 1);
                    w[1] += range * (2.0 * b / Math.Max(1, resolution - 1) - 1);
                    vertices.Add(new[] { w[0], Loss(w), w[1] });
                }
            data[epoch] = new
            {
                trainingLoss = Loss(weights),
                weights = (double[])weights.Clone(),
                consideredWeights = new[] { weights[0], weights[1] },
                lossVertices = vertices,
            };
        }
        var uuid = Guid.NewGuid().ToString();
        runs[uuid] = data;
        return uuid;
    }

    static string Error(string message) => JsonSerializer.Serialize(new { error = new { message } });
}
