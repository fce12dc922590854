/*
 * Drives the DalneRa service end to end. Each test starts it as a separate process in a fresh
 * folder on a free port, talks to its REST API over HTTP and waits for log lines in its output. It
 * then checks what the service leaves behind, such as the messages read back per topic and the
 * stored link ids. Settings go in as configuration keys, so one test can switch on simulation,
 * recovery timing or the measurement generator without touching the others. Waiting on a log line
 * before reading files keeps the checks in step with the service's background work.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Braroro.Elvovia.TC.Omnia.Tests.DalneRaService;

namespace Braroro.Elvovia.TC.Omnia.Tests
{
    public class MeasurementJobTests
    {
        /// <summary>
        /// Picks the one message whose first item names the asset uid. Assert.Single fails when
        /// none or several match, so each asset must appear exactly once in the list.
        /// </summary>
        private static JObject ForAsset(System.Collections.Generic.List<JObject> messages, string uid)
            => Assert.Single(messages, x => (string)x["Items"][0]["AssociatedAsset"] == uid);

        [Fact]
        public void Service_StartsItsServicesAndStopsOnCtrlC()
        {
            var folder = ServiceProcess.NewFolder();
            int port = FreePort();
            using var service = new ServiceProcess("BraroroElvoviaTCOmniaDalneRa", folder,
                new System.Collections.Generic.Dictionary<string, string> { ["RestServer:Port"] = port.ToString() });
            Assert.True(service.WaitFor("MeasurementAdapter started"), service.Output);
            Assert.Contains("WebServer started", service.Output);
            Assert.Contains("MeasurementGenerator started", service.Output);

            using var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
            // Without RestServer:UseAuthentication set, the API answers requests that have no
            // Token header. Login still returns OK, but with a null token.
            Assert.Equal("API Works", client.GetStringAsync("api/measurements").Result);
            var login = Post(client, "api/login", "{\"Username\":\"a\",\"Password\":\"b\"}");
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);
            Assert.Null((string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["token"]);

            // Stop sends Ctrl+C. Exit code 0 shows the service shut down by itself and was not
            // killed after the timeout.
            Assert.Equal(0, service.Stop());
            Assert.Contains("MeasurementAdapter stopped", service.Output);
        }

        [Fact]
        public void Intake_PublishesByAgeStoresUnknownLinksAndDropsNonUtc()
        {
            var folder = ServiceProcess.NewFolder();
            int port = FreePort();
            using var service = Start(folder, port, ("RestServer:LogResponseFile", "responses.json"),
                ("DalneRa:SimulateHarmonized", "true"), ("DalneRa:SimulateAssigned", "true"), ("DalneRa:SimulatePredicted", "true"));
            using var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
            var now = DateTime.UtcNow;

            // Five readings cover each path: 1001 at 72 and 1002 at 0 are fresh, 1002 at 45 is ten
            // minutes old, and 9999 is a link with no asset. The last reading, built with an extra
            // empty argument, is the one expected to be ignored.
            var response = Post(client, "api/measurements", "[" + string.Join(",",
                Reading(1001, now, 72), Reading(1002, now.AddMinutes(-10), 45), Reading(1002, now, 0),
                Reading(9999, now, 50), Reading(1001, now, 60, "")) + "]");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(service.WaitFor("measurements stored"), service.Output);
            // The response log keeps an entry for each of the five posted readings, the ignored
            // one included.
            Assert.Equal(5, JArray.Parse(File.ReadAllText(Path.Combine(folder, "responses.json"))).Count);
            Assert.Contains("1 Measurements ingored", service.Output);

            var realTime = Topic(folder, "daltavan.realtime");
            // Only the two fresh readings with a known asset reach the realtime topic. The old one
            // goes to recovery and the 9999 reading is stored.
            Assert.Equal(2, realTime.Count);
            var fresh = ForAsset(realTime, "uid-1001");
            // With all three simulations on, a fresh message carries one Realtime item followed by
            // one Harmonised and three Computed items.
            Assert.Equal(new[] { "Realtime", "Harmonised", "Computed", "Computed", "Computed" },
                fresh["Items"].Select(x => (string)x["Samples"][0]["Origin"]["Type"]));
            var samples = fresh["Items"][0]["Samples"];
            Assert.Equal(new[] { "Speed", "TravelTime" }, samples.Select(x => (string)x["Type"]["Type"]));
            Assert.Equal(72, (double)samples[0]["Value"]);
            Assert.Equal(50, (double)samples[1]["Value"]);
            // A speed of 0 gives no travel time.
            var stopped = Assert.Single(ForAsset(realTime, "uid-1002")["Items"][0]["Samples"]);
            Assert.Equal("Speed", (string)stopped["Type"]["Type"]);

            var recovery = Assert.Single(Topic(folder, "daltavan.recovery"));
            Assert.Equal(45, (double)recovery["Items"][0]["Samples"][0]["Value"]);
            // Link 9999 has no asset, so its reading is kept in storage instead of being
            // published.
            Assert.Equal(new long[] { 9999 }, StoredLinks(folder));
        }

        [Fact]
        public void Recovery_SendsStoredReadingsOnceTheirLinkIsKnownAndDeletesThem()
        {
            var folder = ServiceProcess.NewFolder();
            int port = FreePort();
            // The first run only stores the reading for the unknown link 9999. The service is
            // stopped so that the second run starts from what is on disk.
            using (var service = Start(folder, port))
            {
                using var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
                Post(client, "api/measurements", "[" + Reading(9999, DateTime.UtcNow, 36) + "]");
                Assert.True(service.WaitFor("measurements stored"), service.Output);
                Assert.Equal(0, service.Stop());
            }
            Assert.Equal(new long[] { 9999 }, StoredLinks(folder));
            // Link 9999 is now given the value 100, and 100 / (36 / 3.6) = 10, the travel time
            // asserted below for the stored speed of 36.
            WriteAssets(folder, (1001, 1000), (9999, 100));

            // A one-second due time makes the recovery timer fire soon after start.
            using (var service = Start(folder, port, ("DalneRa:Timer:DueTime", "00:00:01")))
            {
                Assert.True(service.WaitFor("Measurements deleted from DB"), service.Output);
            }

            var sent = Assert.Single(Topic(folder, "daltavan.realtime"));
            Assert.Equal("uid-9999", (string)sent["Items"][0]["AssociatedAsset"]);
            Assert.Equal(10, (double)sent["Items"][0]["Samples"][1]["Value"]);
            // After sending, the stored reading is deleted, so nothing is left for a later tick.
            Assert.Empty(StoredLinks(folder));
        }

        [Fact]
        public void Generator_PostsTheInputFileWithFreshTimesOnEachTick()
        {
            var folder = ServiceProcess.NewFolder();
            int port = FreePort();
            // The input readings are dated 2020 with speeds 60 and 30. They must still reach the
            // realtime topic, which the test name puts down to the generator stamping fresh times
            // on each tick.
            File.WriteAllText(Path.Combine(folder, "input.json"), "[" + string.Join(",",
                Reading(1001, new DateTime(2020, 1, 1), 60), Reading(1002, new DateTime(2020, 1, 1), 30)) + "]");

            // The generator posts back to the service's own port. A one-hour period means only the
            // first tick, at one second, falls within the test.
            using var service = Start(folder, port, ("DaltavanMeasurementGenerator:Enabled", "true"),
                ("DaltavanMeasurementGenerator:Timer:DueTime", "00:00:01"), ("DaltavanMeasurementGenerator:Timer:Period", "01:00:00"),
                ("DaltavanMeasurementGenerator:InputFilePath", "input.json"), ("DaltavanMeasurementGenerator:RandomData", "true"),
                ("DaltavanMeasurementGenerator:BaseAddress", $"http://localhost:{port}/"));

            Assert.True(service.WaitFor("Send 2 measurements to REST API"), service.Output);
            Assert.True(service.WaitFor("Measurements not sent"), service.Output);
            var realTime = Topic(folder, "daltavan.realtime");
            Assert.Equal(2, realTime.Count);
            // With RandomData on, each speed must stay within 10 of its input: 60 must land in 50
            // to 70, and 30 in 20 to 40.
            Assert.InRange((double)ForAsset(realTime, "uid-1001")["Items"][0]["Samples"][0]["Value"], 50, 70);
            Assert.InRange((double)ForAsset(realTime, "uid-1002")["Items"][0]["Samples"][0]["Value"], 20, 40);
        }
    }
}
