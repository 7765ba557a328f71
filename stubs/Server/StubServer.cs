// Stand-in for the servers that the scenes talk to, on this machine only: the AI move server and the chat server of
// TicTacToe. Every answer is computed from the request.
using System;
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

    static string Error(string message) => JsonSerializer.Serialize(new { error = new { message } });
}
