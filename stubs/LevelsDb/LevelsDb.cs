// Stand-in for the game's online levels database, the working replacement of its REST interface
// as the game calls it: one JSON tree kept in memory, served on 127.0.0.1 at the port given as
// the argument. GET /a/b.json answers the value at a/b (null when there is none); PUT, or POST
// with X-HTTP-Method-Override: PUT, stores the JSON body there and answers it back.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class LevelsDb {
    public static void Main(string[] args) {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
        listener.Start();
        Console.WriteLine($"levels database stand-in listening on http://127.0.0.1:{args[0]}/");
        var root = new JsonObject();
        while (true) {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string[] keys = (path.EndsWith(".json") ? path[..^5] : path).Split('/', StringSplitOptions.RemoveEmptyEntries);
            string method = request.Headers["X-HTTP-Method-Override"] ?? request.HttpMethod;
            string answer;
            try {
                if (method == "PUT") {
                    JsonNode value = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd());
                    Set(root, keys, value);
                    answer = Compact(value);
                } else if (method == "GET") {
                    answer = Compact(keys.Aggregate((JsonNode)root, (node, key) => (node as JsonObject)?[key]));
                } else {
                    context.Response.StatusCode = 405;
                    answer = "{\"error\":\"method not allowed\"}";
                }
            } catch (JsonException e) {
                context.Response.StatusCode = 400;
                answer = Compact(new JsonObject { ["error"] = e.Message });
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    // Objects are made along the path where missing; a null value removes the key.
    static void Set(JsonObject root, string[] keys, JsonNode value) {
        if (keys.Length == 0) throw new JsonException("a write needs a path");
        JsonObject parent = root;
        foreach (string key in keys.Take(keys.Length - 1)) {
            if (!(parent[key] is JsonObject child)) parent[key] = child = new JsonObject();
            parent = child;
        }
        if (value == null) parent.Remove(keys[^1]);
        else parent[keys[^1]] = value.DeepClone();
    }

    // Compact JSON with object keys in sorted order.
    static string Compact(JsonNode node) => node switch {
        null => "null",
        JsonObject o => "{" + string.Join(",", o.OrderBy(p => p.Key, StringComparer.Ordinal)
            .Select(p => JsonValue.Create(p.Key).ToJsonString() + ":" + Compact(p.Value))) + "}",
        JsonArray a => "[" + string.Join(",", a.Select(Compact)) + "]",
        _ => node.ToJsonString()
    };
}
