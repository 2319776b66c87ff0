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

        private readonly TcpListener listener;
        private readonly string apiKey;

        /// <summary>The address to give the plug-in as its naming service address.</summary>
        public string Url { get; }

        /// <summary>Starts serving on the given port, or on a free one when the port is 0.</summary>
        public NamingServer(string apiKey, int port = 0)
        {
            this.apiKey = apiKey;
            // A plain TCP listener speaking HTTP/1.1: Mono's HttpListener asks the system code page, which fails once
            // a code-page provider is registered (as the plug-in's Excel reading does).
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Url = $"http://127.0.0.1:{port}/v1beta/models/stand-in:generateContent";
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                using (var stream = client.GetStream())
                {
                    try { Answer(stream); }
                    catch (Exception ex) { Reply(stream, 500, Error(500, ex.Message, "INTERNAL")); }
                }
            }
        }

        /// <summary>Reads one request: the request line, the headers and a body of Content-Length bytes.</summary>
        private static void Read(Stream stream, out string method, out string target, out string body)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                head.Add((byte)b);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            method = requestLine[0];
            target = requestLine.Length > 1 ? requestLine[1] : "/";
            int length = 0;
            foreach (string line in lines)
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
            var data = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(data, read, length - read);
                if (n <= 0) break;
                read += n;
            }
            body = Encoding.UTF8.GetString(data);
        }

        private static string QueryValue(string target, string name)
        {
            int q = target.IndexOf('?');
            if (q < 0) return null;
            foreach (string pair in target.Substring(q + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq) == name) return Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return null;
        }

        private void Answer(Stream stream)
        {
            Read(stream, out string method, out string target, out string body);
            if (method != "POST")
            {
                Reply(stream, 404, Error(404, "Only POST generateContent is served", "NOT_FOUND"));
                return;
            }
            if (QueryValue(target, "key") != apiKey)
            {
                Reply(stream, 400, Error(400, "API key not valid. Please pass a valid API key.", "INVALID_ARGUMENT"));
                return;
            }
            string prompt = (string)JObject.Parse(body).SelectToken("contents[0].parts[0].text");
            if (string.IsNullOrWhiteSpace(prompt))
            {
                Reply(stream, 400, Error(400, "The request holds no text", "INVALID_ARGUMENT"));
                return;
            }
            string text = "```json\n" + Suggest(prompt).ToString(Formatting.Indented) + "\n```";
            var parts = new JArray(new JObject { ["text"] = text });
            var candidate = new JObject { ["content"] = new JObject { ["parts"] = parts, ["role"] = "model" }, ["finishReason"] = "STOP" };
            Reply(stream, 200, new JObject { ["candidates"] = new JArray(candidate) });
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

        private static void Reply(Stream stream, int status, JObject json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString());
            string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : "Internal Server Error";
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: application/json; charset=UTF-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public void Dispose() => listener.Stop();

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
