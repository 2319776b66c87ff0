// A stand-in for the outside naming service that the AI renamer calls (an HTTP generative-language API). It is a
// small HTTP server on 127.0.0.1 that takes the request the plug-in sends (a POST whose JSON holds the prompt in
// contents[0].parts[0].text, with the key in the query string) and answers in the shape the plug-in parses
// (candidates[0].content.parts[0].text holding a JSON array of suggestions). It is no language model: each name is
// derived from the object listed in the prompt and the "Type: pattern" rules found in the prompt's naming
// conventions and instructions. `mono NamingService.exe <key> [port]` runs it until it is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NamingService
{
    /// <summary>Listens on 127.0.0.1 and answers generateContent requests that carry its key.</summary>
    public sealed class NamingServer : IDisposable
    {
        private static readonly Regex Header = new Regex(@"^([A-Z][A-Z ]+?)\s*(\(.*\))?:$");
        private static readonly Regex ObjectLine = new Regex("^- Type: (.*?), Current Name: \"(.*)\", ObjectId: \"(.*)\"$");
        // A rule names an object type (singular or plural) and a pattern with at least one {token}.
        private static readonly Regex Rule = new Regex(@"^[-*]?\s*(\w+?)s?\s*[:=]\s*(.*\{\w+\}.*)$");
        private const string DefaultPattern = "{type}-{name}";

        private readonly HttpListener listener = new HttpListener();
        private readonly string apiKey;

        /// <summary>The address to give the plug-in as its naming service address.</summary>
        public string Url { get; }

        /// <summary>Starts serving on the given port, or on a free one when the port is 0.</summary>
        public NamingServer(string apiKey, int port = 0)
        {
            this.apiKey = apiKey;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Url = $"http://127.0.0.1:{port}/v1beta/models/stand-in:generateContent";
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Reply(context, 500, Error(500, ex.Message, "INTERNAL")); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST")
            {
                Reply(context, 404, Error(404, "Only POST generateContent is served", "NOT_FOUND"));
                return;
            }
            if (request.QueryString["key"] != apiKey)
            {
                Reply(context, 400, Error(400, "API key not valid. Please pass a valid API key.", "INVALID_ARGUMENT"));
                return;
            }
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string prompt = (string)JObject.Parse(body).SelectToken("contents[0].parts[0].text");
            if (string.IsNullOrWhiteSpace(prompt))
            {
                Reply(context, 400, Error(400, "The request holds no text", "INVALID_ARGUMENT"));
                return;
            }
            string text = "```json\n" + Suggest(prompt).ToString(Formatting.Indented) + "\n```";
            var parts = new JArray(new JObject { ["text"] = text });
            var candidate = new JObject { ["content"] = new JObject { ["parts"] = parts, ["role"] = "model" }, ["finishReason"] = "STOP" };
            Reply(context, 200, new JObject { ["candidates"] = new JArray(candidate) });
        }

        /// <summary>One suggestion for each object listed in the prompt, named by the rule for its type.</summary>
        public static JArray Suggest(string prompt)
        {
            var rules = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var suggestions = new JArray();
            string section = "";
            foreach (string raw in prompt.Split('\n'))
            {
                string line = raw.Trim();
                Match m = Header.Match(line);
                if (m.Success)
                {
                    section = m.Groups[1].Value;
                    continue;
                }
                if (section.EndsWith("CONVENTIONS") || section.EndsWith("INSTRUCTIONS"))
                {
                    // Later rules (the user's instructions) replace earlier ones for the same type.
                    m = Rule.Match(line);
                    if (m.Success) rules[m.Groups[1].Value] = m.Groups[2].Value.Trim();
                    continue;
                }
                m = ObjectLine.Match(line);
                if (section != "OBJECTS TO RENAME" || !m.Success) continue;

                string type = m.Groups[1].Value, name = m.Groups[2].Value;
                counts[type] = counts.TryGetValue(type, out int n) ? n + 1 : 1;
                bool hasRule = rules.TryGetValue(type, out string pattern);
                string proposed = Apply(hasRule ? pattern : DefaultPattern, type, name, counts[type]);
                suggestions.Add(new JObject
                {
                    ["objectId"] = m.Groups[3].Value,
                    ["currentName"] = name,
                    ["proposedName"] = proposed,
                    ["objectType"] = type,
                    ["reasoning"] = hasRule ? $"Convention rule for {type}: {pattern}" : "No rule given; type prefix and cleaned name",
                    ["confidence"] = hasRule ? 95 : 60
                });
            }
            return suggestions;
        }

        /// <summary>Fills a pattern's tokens: {name} {NAME} (the current name, cleaned), {type} {TYPE}, {n} (01, 02... within the type).</summary>
        private static string Apply(string pattern, string type, string name, int number)
        {
            string clean = Regex.Replace(Regex.Replace(name.Trim(), @"\s+", "_"), @"[^\w\-]", "");
            return Regex.Replace(pattern, @"\{(\w+)\}", t =>
            {
                switch (t.Groups[1].Value)
                {
                    case "name": return clean;
                    case "NAME": return clean.ToUpperInvariant();
                    case "type": return type;
                    case "TYPE": return type.ToUpperInvariant();
                    case "n": return number.ToString("00");
                    default: return t.Value;
                }
            });
        }

        private static JObject Error(int code, string message, string status) =>
            new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message, ["status"] = status } };

        private static void Reply(HttpListenerContext context, int status, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        public void Dispose() => listener.Close();

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: NamingService.exe <key> [port]");
                return 1;
            }
            using (var server = new NamingServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                Console.WriteLine(server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
