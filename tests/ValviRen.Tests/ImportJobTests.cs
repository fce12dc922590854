/*
 * Builds small GeoJSON inputs for the ValviRen import task, runs the service once with only that
 * task on, and checks the converted layers under export/internal. It also checks the log line
 * written for each skipped feature. The helpers compose features as strings, so each test can
 * plant exact bad values: a duplicate id, a text id, a missing attribute, an integer length, or a
 * reference to an absent node or link. Run waits for the alignment task's start line and stops the
 * service before any file is read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Tests
{
    public class ImportJobTests
    {
        private const string Program = "BraroroElvoviaTCOmniaValviRen";

        /// <summary>
        /// Doubled braces in the interpolated strings are literal braces. The default geometry is a
        /// single point, which links replace with a two-point LineString.
        /// </summary>
        private static string Feature(string properties, string geometry = "{\"type\":\"Point\",\"coordinates\":[11.1,46.05]}")
            => $"{{\"type\":\"Feature\",\"properties\":{{{properties}}},\"geometry\":{geometry}}}";

        private static void WriteCollection(string path, params string[] features)
            => File.WriteAllText(path, $"{{\"type\":\"FeatureCollection\",\"features\":[{string.Join(",", features)}]}}");

        /// <summary>
        /// Length goes in as raw JSON text, so the default 1234.5 is a number with a fraction while
        /// "120" becomes an integer.
        /// </summary>
        private static string Link(int id, int from, int to, int hierarchy, string length = "1234.5")
            => Feature($"\"id\":{id},\"fromnodeno\":{from},\"tonodeno\":{to},\"transportsystemset\":\"CAR\",\"link_classification_id\":1," +
                       $"\"link_classification_name\":\"StreetSegment\",\"link_hierarchy_id\":{hierarchy},\"link_hierarchy_name\":\"h\"," +
                       $"\"name\":\"Road {id}\",\"length\":{length},\"speedlimit\":50,\"numberoflanes\":2,\"numberofoutboundlanes\":1,\"temporaryattributes\":null",
                       "{\"type\":\"LineString\",\"coordinates\":[[11.05,46.05],[11.1,46.05]]}");

        /// <summary>
        /// Passing an empty string leaves the description attribute out of the node.
        /// </summary>
        private static string Node(int id, string description = ",\"description\":\"n\"")
            => Feature($"\"id\":{id},\"xcoordinate\":11.1,\"ycoordinate\":46.05{description}");

        private static string Turn(int id, int from, int via, int to)
            => Feature($"\"id\":{id},\"fromlinkno\":{from},\"vianodeno\":{via},\"tolinkno\":{to},\"transportsystemset\":\"CAR\",\"validitytime\":\"\"");

        private static string Run(string folder)
        {
            // Only the import task is switched on. Run asserts a clean exit and returns the whole
            // log.
            var all = new Dictionary<string, string> { ["ValviRen:ActivateTask"] = "true" };
            using var service = new ServiceProcess(Program, folder, all);
            service.WaitFor("DaltavanNetworkAlignment started");
            Assert.Equal(0, service.Stop());
            return service.Output;
        }

        private static JArray Features(string folder, string file)
            => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(folder, "export", "internal", file)))["features"];

        [Fact]
        public void Service_StartsItsServicesAndStopsOnCtrlC()
        {
            var folder = ServiceProcess.NewFolder();
            using var service = new ServiceProcess(Program, folder, new Dictionary<string, string>());

            Assert.True(service.WaitFor("DaltavanNetworkAlignment started"), service.Output);
            Assert.Contains("ValviRen started", service.Output);
            Assert.Contains("DaltavanNetworkExporter started", service.Output);
            Assert.Equal(0, service.Stop());
            Assert.Contains("ValviRen stopped", service.Output);
            // Every task is off by default: nothing is read or written.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void ImportJob_WritesTheFourLayersAndSkipsBadFeatures()
        {
            var folder = ServiceProcess.NewFolder();
            var import = Directory.CreateDirectory(Path.Combine(folder, "import")).FullName;
            // Area 2 appears twice and area 3 has its id as text. Only areas 1 and 2 are expected
            // in the export.
            WriteCollection(Path.Combine(import, "areas.geojson"),
                Feature("\"id\":1,\"description\":\"City\""),
                Feature("\"id\":2,\"description\":\"District\""),
                Feature("\"id\":2,\"description\":\"Duplicate\""),
                Feature("\"id\":\"3\",\"description\":\"Text id\""));
            // Node 13 has no description and is left out.
            WriteCollection(Path.Combine(import, "nodes.geojson"), Node(10), Node(11), Node(12), Node(13, ""));
            // Link 102 ends at node 99, which is not in the node file, and link 103 has its length
            // written as the integer 120. Both are dropped.
            WriteCollection(Path.Combine(import, "links.geojson"),
                Link(100, 10, 11, 1), Link(101, 11, 12, 4), Link(102, 12, 99, 2), Link(103, 10, 12, 3, "120"));
            // Turn 1001 points at link 102, so it is dropped along with that link.
            WriteCollection(Path.Combine(import, "turns.geojson"), Turn(1000, 100, 11, 101), Turn(1001, 100, 11, 102));

            var output = Run(folder);

            var areas = Features(folder, "areas.geojson");
            Assert.Equal(new[] { "1", "2" }, areas.Select(x => (string)x["properties"]["OsmId"]).OrderBy(x => x));
            Assert.Equal("City", areas.Single(x => (string)x["properties"]["OsmId"] == "1")["properties"]["Name"]);
            // Every area gets the functional class national, whatever its description.
            Assert.All(areas, x => Assert.Equal("national", x["properties"]["FunctionalClass"]));
            Assert.Equal(new[] { "10", "11", "12" }, Features(folder, "nodes.geojson").Select(x => (string)x["properties"]["OsmId"]).OrderBy(x => x));

            var roads = Features(folder, "roads.geojson").ToDictionary(x => (string)x["properties"]["OsmId"], x => x["properties"]);
            Assert.Equal(new[] { "100", "101" }, roads.Keys.OrderBy(x => x));
            // Hierarchy 1 becomes primary and hierarchy 4 becomes residential.
            Assert.Equal("primary", roads["100"]["FunctionalClass"]);
            Assert.Equal("residential", roads["101"]["FunctionalClass"]);
            Assert.Equal("F", roads["100"]["Oneway"]);
            Assert.Equal(2, (int)roads["100"]["Lanes"]);
            // The input length 1234.5 reads back here as the integer 1234. Speedlimit 50 shows up
            // as both MaxSpeed and Speed.
            Assert.Equal(1234, (int)roads["100"]["Length"]);
            Assert.Equal(50, (int)roads["100"]["MaxSpeed"]);
            Assert.Equal(50, (int)roads["100"]["Speed"]);
            // Road 100 gets AdminId 1, the id of area 1.
            Assert.Equal("1", roads["100"]["AdminId"]);
            Assert.Equal("10", roads["100"]["StartNodeId"]);
            Assert.Equal("11", roads["100"]["EndNodeId"]);
            Assert.Equal("LineString", Features(folder, "roads.geojson")[0]["geometry"]["type"]);

            var turn = Assert.Single(Features(folder, "turns.geojson"))["properties"];
            Assert.Equal("1000", turn["OsmId"]);
            Assert.Equal("100", turn["OriginEdgeId"]);
            Assert.Equal("101", turn["DestinationEdgeId"]);
            Assert.Equal(0, (int)turn["ConditionType"]);

            Assert.Contains("Area 2 duplicated", output);
            Assert.Contains("Attribute type id not recognized", output);
            Assert.Contains("No attribute 'description' found", output);
            Assert.Contains("Link 102 To node 99 not found", output);
            Assert.Contains("Attribute type 'length' not recognized", output);
            Assert.Contains("Turn 1001 To link 102 not found", output);
        }

        [Fact]
        public void ImportJob_WithoutAreaOne_WritesNoRoadsAndNoTurns()
        {
            var folder = ServiceProcess.NewFolder();
            var import = Directory.CreateDirectory(Path.Combine(folder, "import")).FullName;
            // Only area 2 is given, so links are reported against Area -1 and none is kept. With
            // no roads, the turn is dropped as well.
            WriteCollection(Path.Combine(import, "areas.geojson"), Feature("\"id\":2,\"description\":\"District\""));
            WriteCollection(Path.Combine(import, "nodes.geojson"), Node(10), Node(11));
            WriteCollection(Path.Combine(import, "links.geojson"), Link(100, 10, 11, 1), Link(101, 11, 10, 1));
            WriteCollection(Path.Combine(import, "turns.geojson"), Turn(1000, 100, 11, 101));

            var output = Run(folder);

            Assert.Empty(Features(folder, "roads.geojson"));
            Assert.Empty(Features(folder, "turns.geojson"));
            Assert.Contains("Link 100, Area -1 not contained", output);
        }

        [Fact]
        public void ImportJob_MissingFile_IsLoggedAndTheServiceRuns()
        {
            var folder = ServiceProcess.NewFolder();

            // With no input files, the missing areas file is logged as an error. The service still
            // runs to the alignment start line, and no export folder is created.
            var output = Run(folder);

            Assert.Contains("ERROR import/areas.geojson", output);
            Assert.Contains("DaltavanNetworkAlignment started", output);
            Assert.False(Directory.Exists(Path.Combine(folder, "export")));
        }
    }
}
