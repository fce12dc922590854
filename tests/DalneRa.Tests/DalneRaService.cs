/*
 * Test helper that runs DalneRa as a separate process in a folder of its own and then checks what
 * it produced. Start writes a default asset file if none is there, merges the caller's settings
 * over the defaults and waits for the startup log line. Tests then send JSON readings through
 * Post, usually built by Reading. Afterwards they read the results back: the JSON lines for each
 * topic under the messages folder, and the LinkId rows of DALTAVANMeasurements in DalneRa.db.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.TC.Omnia.Tests
{
    /// <summary>
    /// Starts DalneRa in its own folder on a free port, with a status map of links 1001 (1000 m) and 1002 (500 m).
    /// </summary>
    public static class DalneRaService
    {
        public const string AssetsFile = "assets.json";

        public static int FreePort()
        {
            // Binding to port 0 lets the operating system pick a port that is free on loopback at
            // that moment; the listener is stopped again so the service can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Each (Link, Length) pair becomes one DaltavanLink asset whose Uid is "uid-" plus the
        /// link and whose ExternalId is the link as text, with one "Length" parameter. For example,
        /// (1002, 500) gives Uid "uid-1002", ExternalId "1002" and Length 500. Any existing file is
        /// overwritten.
        /// </summary>
        public static void WriteAssets(string folder, params (int Link, int Length)[] links)
            => File.WriteAllText(Path.Combine(folder, AssetsFile), new JArray(links.Select(x => new JObject
            {
                ["Uid"] = $"uid-{x.Link}",
                ["Type"] = "DaltavanLink",
                ["ExternalId"] = x.Link.ToString(),
                ["Parameters"] = new JArray(new JObject { ["Key"] = "Length", ["Value"] = x.Length })
            })).ToString());

        public static ServiceProcess Start(string folder, int port, params (string, string)[] settings)
        {
            // A test that has already called WriteAssets keeps its own links; the two default
            // links are written only when no file exists.
            if (!File.Exists(Path.Combine(folder, AssetsFile)))
            {
                WriteAssets(folder, (1001, 1000), (1002, 500));
            }
            // Setting DueTime to one hour keeps the timer from ticking during a test.
            var all = new Dictionary<string, string>
            {
                ["RestServer:Port"] = port.ToString(),
                ["DalneRa:Enabled"] = "true",
                ["DalneRa:Timer:DueTime"] = "01:00:00",
                ["StatusMap:AssetFile"] = AssetsFile,
            };
            // Settings are applied after the defaults, so a caller's pair with the same key
            // replaces the default value.
            foreach (var (key, value) in settings)
            {
                all[key] = value;
            }
            var service = new ServiceProcess("BraroroElvoviaTCOmniaDalneRa", folder, all);
            // If the startup line never appears, the exception carries the process output so the
            // failing test shows the service log.
            if (!service.WaitFor("MeasurementAdapter started"))
            {
                throw new InvalidOperationException(service.Output);
            }
            return service;
        }

        /// <summary>
        /// The time is written without fractions, followed by the zone text. A reading at 08:30
        /// with the default zone ends in "T08:30:00Z". Passing "+02:00" instead gives a local time
        /// with an offset.
        /// </summary>
        public static string Reading(int link, DateTime time, double speed, string zone = "Z")
            => $"{{\"LinkId\":{link},\"RealTimeComputationTime\":\"{time:yyyy-MM-ddTHH:mm:ss}{zone}\",\"RealTimeEstimatedSpeed\":{speed}}}";

        public static HttpResponseMessage Post(HttpClient client, string path, string json, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            // The credential goes in a header named "Token". Leaving token null sends the request
            // without it.
            if (token != null)
            {
                request.Headers.Add("Token", token);
            }
            return client.Send(request);
        }

        public static List<JObject> Topic(string folder, string topic)
        {
            var file = Path.Combine(folder, "messages", topic + ".jsonl");
            // A topic with no file yet means no message was sent on it, so an empty list is
            // returned.
            return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToList() : new List<JObject>();
        }

        public static List<long> StoredLinks(string folder)
        {
            using var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "DalneRa.db"));
            connection.Open();
            using var command = new SqliteCommand("SELECT LinkId FROM DALTAVANMeasurements", connection);
            using var reader = command.ExecuteReader();
            var links = new List<long>();
            // Collects the LinkId of every stored row in the order the reader returns them.
            while (reader.Read())
            {
                links.Add(reader.GetInt64(0));
            }
            return links;
        }
    }
}
