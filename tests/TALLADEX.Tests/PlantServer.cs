/*
 * Each PlantServer writes its plant as JSON to the temp folder, starts a Server over it on a free
 * port, and saves a Configuration under its own fresh name, so a test only has to open a
 * Connection with Name. Dispose stops the server; the JSON and configuration files stay. Plant,
 * Node and Tag build the JSON the Server reads, and Log reads the adapter's log for that name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using TALLADEX.Adapter;
using TalladexServer;

namespace TALLADEX.Tests
{
    // Runs the server stand-in in-process on a free loopback port with a plant that the test makes,
    // and saves a configuration that points the adapter at it.
    public sealed class PlantServer : IDisposable
    {
        public readonly string Name = DataFolder.NewName();
        private readonly Server server;

        public PlantServer(JObject plant, Action<Configuration> configure = null)
        {
            // Sets the credentials the server accepts; the configuration below sends the same ones
            // unless configure changes them.
            plant["UserName"] = "baker";
            plant["Password"] = "masa";
            string dataPath = Path.Combine(Path.GetTempPath(), Name + ".json");
            File.WriteAllText(dataPath, plant.ToString());
            // Binding to port 0 lets the system pick a free loopback port, which is read back and
            // released for the Server to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new Server(dataPath, port);
            server.Start();
            var configuration = new Configuration(Name)
            {
                ServerName = server.Url.TrimEnd('/'), UserName = "baker", Password = "masa", ServerTimeZone = (int?)plant["TimeZone"] ?? 0,
            };
            // Runs before Save, so a test's overrides are what the adapter loads.
            configure?.Invoke(configuration);
            configuration.Save();
        }

        public string Log => File.ReadAllText(DataFolder.File(Name, ".log"));

        public void Dispose()
        {
            server.Dispose();
        }

        public static JObject Plant(params JObject[] nodes)
        {
            return new JObject { ["Nodes"] = new JArray(nodes) };
        }

        public static JObject Node(string name, params JObject[] children)
        {
            return new JObject
            {
                ["Name"] = name, ["Uid"] = Guid.NewGuid(),
                ["Nodes"] = new JArray(children.Where(c => c["Uid"] != null)),
                ["Tags"] = new JArray(children.Where(c => c["Uid"] == null)),
            };
        }

        // A tag with samples as pairs of (seconds relative to the server's start, value).
        public static JObject Tag(string name, params object[] samples)
        {
            var pairs = new JArray();
            for (int i = 0; i < samples.Length; i += 2)
                pairs.Add(new JArray(samples[i], samples[i + 1]));
            return new JObject
            {
                ["Name"] = name, ["ObjectModelItemUid"] = Guid.NewGuid().ToString("D"),
                ["Type"] = samples.Length > 1 && samples[1] is string ? "string" : "number", ["Samples"] = pairs,
            };
        }
    }
}
