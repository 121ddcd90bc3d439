// Stand-in for a TALLADEX web server, which these machines don't have. It serves, over the framework's
// own HttpListener on 127.0.0.1, the plant in a JSON data file: the log-in, the view model tree and the
// process variable values that the June adapter asks for, computed from that file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalladexServer
{
    public sealed class Server : IDisposable
    {
        private const string LocalTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        private const string TimestampFormat = "MM/dd/yyyy HH:mm:ss";

        private readonly JObject plant;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, DateTime> tokenExpiries = new Dictionary<string, DateTime>();
        private readonly DateTime startLocal;
        private readonly TimeSpan tokenLifetime;

        public Server(string dataPath, int port)
        {
            plant = JObject.Parse(File.ReadAllText(dataPath));
            DateTime now = DateTime.UtcNow;
            startLocal = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)).AddHours((double?)plant["TimeZone"] ?? 0);
            tokenLifetime = TimeSpan.FromSeconds((double?)plant["TokenLifetimeSeconds"] ?? 86400);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public string Url => listener.Prefixes.First();

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                using (HttpListenerResponse response = context.Response)
                {
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    JToken reply;
                    int status;
                    try
                    {
                        reply = Answer(context.Request, body, out status);
                    }
                    catch (Exception err)
                    {
                        status = 400;
                        reply = new JObject { ["Message"] = err.Message };
                    }
                    response.StatusCode = status;
                    response.ContentType = "application/json";
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        private JToken Answer(HttpListenerRequest request, string body, out int status)
        {
            status = 200;
            Match match = Regex.Match(request.Url.AbsolutePath, "^/api/[^/]+/([^/]+/[^/]+)/?$");
            string call = match.Success ? match.Groups[1].Value.ToLowerInvariant() : "";
            if (call == "auth/authenticate" && request.HttpMethod == "POST")
            {
                var form = body.Split('&').Select(field => field.Split('=', 2))
                    .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
                if (form.GetValueOrDefault("Logon") != (string)plant["UserName"] || form.GetValueOrDefault("Password") != (string)plant["Password"])
                {
                    status = 401;
                    return new JObject { ["Message"] = "Wrong user name or password" };
                }
                string token = Guid.NewGuid().ToString("N");
                lock (tokenExpiries)
                    tokenExpiries[token] = DateTime.UtcNow + tokenLifetime;
                return new JObject { ["Token"] = token };
            }
            if (call != "viewmodel/getviewmodelpaged" && call != "viewmodel/getprocessvariablelistvalues")
            {
                status = 404;
                return new JObject { ["Message"] = "No such call" };
            }
            lock (tokenExpiries)
            {
                string token = request.Headers["Talladex-Token"] ?? "";
                if (!tokenExpiries.TryGetValue(token, out DateTime expiry) || expiry < DateTime.UtcNow)
                    return new JObject { ["ServerResponseCode"] = 300 };
            }
            if (call == "viewmodel/getviewmodelpaged")
                return new JObject { ["Items"] = new JObject { ["Items"] = Children(new Guid(request.QueryString["viewModelItemUid"])) } };
            var queries = JsonConvert.DeserializeObject<JArray>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            return new JObject { ["ObjectList"] = new JArray(queries.Select(Values)) };
        }

        // The view model items below a node: its nodes, then its tags.
        private JArray Children(Guid uid)
        {
            JToken node = uid == Guid.Empty ? plant : AllNodes(plant).FirstOrDefault(n => (Guid)n["Uid"] == uid);
            var items = new JArray();
            foreach (JToken child in node?["Nodes"] ?? new JArray())
                items.Add(new JObject { ["ObjectModelType"] = 1, ["Name"] = child["Name"], ["Uid"] = child["Uid"] });
            foreach (JToken tag in node?["Tags"] ?? new JArray())
                items.Add(new JObject { ["ObjectModelType"] = IsString(tag) ? 64 : 16, ["Name"] = tag["Name"], ["ObjectModelItemUid"] = tag["ObjectModelItemUid"] });
            return items;
        }

        // The samples of the requested tag from From to To (server local time), oldest first.
        private JObject Values(JToken query)
        {
            DateTime from = DateTime.ParseExact((string)query["From"], LocalTimeFormat, CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact((string)query["To"], LocalTimeFormat, CultureInfo.InvariantCulture);
            JToken tag = AllNodes(plant).SelectMany(n => n["Tags"] ?? new JArray())
                .FirstOrDefault(t => (string)t["ObjectModelItemUid"] == (string)query["ObjectModelItemUid"]);
            var values = new JArray();
            foreach (JToken sample in (tag?["Samples"] ?? new JArray()).OrderBy(s => (double)s[0]))
            {
                DateTime time = startLocal.AddSeconds((double)sample[0]);
                if (time >= from && time <= to)
                    values.Add(new JObject
                    {
                        ["Timestamp"] = time.ToString(TimestampFormat, CultureInfo.InvariantCulture),
                        ["Value"] = ((JValue)sample[1]).ToString(CultureInfo.InvariantCulture),
                        ["ValueType"] = IsString(tag) ? 4 : 1,
                    });
            }
            return new JObject { ["Values"] = values };
        }

        private static bool IsString(JToken tag)
        {
            return (string)tag["Type"] == "string";
        }

        private static IEnumerable<JToken> AllNodes(JToken parent)
        {
            foreach (JToken node in parent["Nodes"] ?? new JArray())
            {
                yield return node;
                foreach (JToken below in AllNodes(node))
                    yield return below;
            }
        }

        public static void Main(string[] args)
        {
            int port = 0;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: TalladexServer PORT DATA-FILE");
                Environment.Exit(2);
            }
            var server = new Server(args[1], port);
            server.Start();
            Console.WriteLine("TALLADEX server stand-in serving {0} at {1}", args[1], server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
