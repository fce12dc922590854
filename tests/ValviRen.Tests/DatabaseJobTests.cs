/*
 * Checks the ValviRen network exporter and alignment tasks against a PostgreSQL database. Before
 * each test the constructor empties the NODE, LINK and TURN tables and inserts fixed rows. Run
 * then starts the service with one task switched on, stops it, and returns its exit code and log.
 * Each test afterwards reads the files written under export in its folder. The alignment test also
 * sends expressions taken from the generated SQL script back to PostgreSQL to check their results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NetTopologySuite.IO;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.Tests
{
    /// <summary>
    /// Runs against the "Neo" database that run-tests.sh prepares on localhost. Each test loads three nodes, three
    /// links (link 12 ends at a node that does not exist) and one turn.
    /// </summary>
    public class DatabaseJobTests
    {
        private const string NeoConnection = "Host=localhost;Username=postgres;Password=postgres;Database=Neo";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and a fresh
        /// copy of the rows.
        /// </summary>
        private readonly string folder = ServiceProcess.NewFolder();

        public DatabaseJobTests()
        {
            // Emptying the three tables first keeps rows from an earlier test from changing the
            // counts asserted below.
            Execute("TRUNCATE \"NODE\", \"LINK\", \"TURN\"");
            foreach (var (id, x, y) in new[] { (1L, 11.0, 46.0), (2L, 11.1, 46.0), (3L, 11.2, 46.1) })
            {
                // Parameters are positional. $2 and $3 feed both the coordinate columns and
                // ST_MakePoint, so each node's point matches its coordinates.
                Execute("INSERT INTO \"NODE\" (id, xcoordinate, ycoordinate, description, geom) VALUES ($1, $2, $3, $4, ST_MakePoint($2, $3))",
                    id, x, y, $"Node {id}");
            }
            foreach (var (id, from, to, wkt) in new[]
            {
                (10L, 1L, 2L, "LINESTRING(11 46, 11.1 46)"), (11L, 2L, 3L, "LINESTRING(11.1 46, 11.2 46.1)"), (12L, 3L, 99L, "LINESTRING(11.2 46.1, 11.3 46.1)")
            })
            {
                // Length is 100.5 times the id, so link 11 gets 1105.5. Every link has
                // free_flow_speed 45, and node 99, where link 12 ends, has no row.
                Execute("INSERT INTO \"LINK\" (id, fromnodeno, tonodeno, transportsystemset, link_classification_id, link_classification_name, " +
                        "link_hierarchy_id, link_hierarchy_name, name, length, speedlimit, numberoflanes, numberofoutboundlanes, free_flow_speed, geom) " +
                        "VALUES ($1, $2, $3, 'CAR', 1, 'StreetSegment', 2, 'Secondary', $4, $5, 50, 2, 1, $6, ST_GeomFromText($7))",
                    id, from, to, $"Road {id}", 100.5 * id, 45f, wkt);
            }
            // Turn 100 runs from link 10 through node 2 to link 11.
            Execute("INSERT INTO \"TURN\" (id, fromlinkno, vianodeno, tolinkno, transportsystemset, validitytime, geom) VALUES ($1, $2, $3, $4, 'CAR', '', ST_MakePoint(11.1, 46))",
                100L, 10L, 2L, 11L);
        }

        /// <summary>
        /// Each call opens its own connection and adds the values in order as unnamed parameters,
        /// bound to $1, $2 and so on.
        /// </summary>
        private static void Execute(string sql, params object[] values)
        {
            using var connection = new NpgsqlConnection(NeoConnection);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            foreach (var value in values)
            {
                command.Parameters.Add(new NpgsqlParameter { Value = value });
            }
            command.ExecuteNonQuery();
        }

        private (int ExitCode, string Output) Run(params (string, string)[] settings)
        {
            using var service = new ServiceProcess("BraroroElvoviaTCOmniaValviRen", folder, settings.ToDictionary(x => x.Item1, x => x.Item2));
            // The result of WaitFor is not checked. On timeout Stop still runs, and the test
            // judges the exit code and the log.
            service.WaitFor("DaltavanNetworkAlignment started");
            return (service.Stop(), service.Output);
        }

        private JArray Features(string file) => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(folder, "export", "daltavan", file)))["features"];

        [Fact]
        public void Exporter_WritesTheTablesAsGeoJsonAndMovesTheAreaFile()
        {
            File.WriteAllText(Path.Combine(folder, "AREA.geojson"), "{\"type\":\"FeatureCollection\",\"features\":[]}");

            var (exitCode, output) = Run(("DaltavanNetworkExporter:ActivateTask", "true"));

            Assert.Equal(0, exitCode);
            Assert.Contains("End Network Export", output);
            // The area file placed in the test folder is moved: it is gone from the folder and
            // appears, still empty, in the export.
            Assert.False(File.Exists(Path.Combine(folder, "AREA.geojson")));
            Assert.Empty(Features("AREA.geojson"));
            var nodes = Features("NODE.geojson");
            Assert.Equal(new long[] { 1, 2, 3 }, nodes.Select(x => (long)x["properties"]["id"]).OrderBy(x => x));
            Assert.Equal("Node 3", (string)nodes.Single(x => (long)x["properties"]["id"] == 3)["properties"]["description"]);
            Assert.Equal("Point", (string)nodes[0]["geometry"]["type"]);
            var links = Features("LINK.geojson");
            Assert.Equal(new long[] { 10, 11, 12 }, links.Select(x => (long)x["properties"]["id"]).OrderBy(x => x));
            var link = links.Single(x => (long)x["properties"]["id"] == 11);
            Assert.Equal(2, (long)link["properties"]["link_hierarchy_id"]);
            Assert.Equal(1105.5, (double)link["properties"]["length"]);
            Assert.Equal("LineString", (string)link["geometry"]["type"]);
            var turn = Assert.Single(Features("TURN.geojson"))["properties"];
            Assert.Equal(10, (long)turn["fromlinkno"]);
            Assert.Equal(11, (long)turn["tolinkno"]);
        }

        [Fact]
        public void Exporter_WithATableThatDoesNotExist_FailsWithTheValidationMessage()
        {
            File.WriteAllText(Path.Combine(folder, "AREA.geojson"), "{}");

            // Naming a table that does not exist in TableLinkName makes the service end with a
            // nonzero exit code.
            var (exitCode, output) = Run(("DaltavanNetworkExporter:ActivateTask", "true"), ("DaltavanNetworkExporter:TableLinkName", "MISSING"));

            Assert.NotEqual(0, exitCode);
            Assert.Contains("Table MISSING cannot be found", output);
        }

        [Fact]
        public void Alignment_CopiesTheLinksWithBothNodesAndRunsTheUpdatesInOrder()
        {
            var (exitCode, output) = Run(("DaltavanNetworkAlignment:ActivateTask", "true"));

            Assert.Equal(0, exitCode);
            // Link 12 is left out because node 99 does not exist, so only links 10 and 11 are
            // converted.
            Assert.Contains("Converted 2 Links", output);
            var rows = File.ReadAllLines(Path.Combine(folder, "export", "sqlserver", "Mistic.TmpArcTable.csv"));
            Assert.Equal("id,length,fx,fy,tx,ty,geom,free_flow_speed", rows[0]);
            // Rows are sorted by id text, so link[1] is link 11. Its range 1..6 takes length, fx,
            // fy, tx and ty, and index 6 holds the geometry as hex WKB.
            var link = rows.Skip(1).Select(x => x.Split(',')).OrderBy(x => x[0]).ToList();
            Assert.Equal(new[] { "10", "11" }, link.Select(x => x[0]));
            Assert.Equal(new[] { "1105.5", "11.1", "46", "11.2", "46.1" }, link[1][1..6]);
            Assert.Equal(Convert.ToHexString(new WKTReader().Read("LINESTRING(11.1 46, 11.2 46.1)").AsBinary()), link[1][6]);
            Assert.Equal("45", link[1][7]);

            var sql = File.ReadAllText(Path.Combine(folder, "export", "sqlserver", "Mistic.sql"));
            // IndexOf gives -1 for a missing step. An ascending list shows the steps appear in the
            // script in this order.
            var steps = new[] { "CREATE TABLE TmpArcTable", "UPDATE S_ARC SET", "INSERT INTO S_ARC_TT", "STGeomFromWKB" }.Select(x => sql.IndexOf(x)).ToList();
            Assert.DoesNotContain(-1, steps);
            Assert.Equal(steps.OrderBy(x => x), steps);

            // The envelope the S_ARC update stores, evaluated in PostgreSQL for a link that runs right to left.
            var envelope = Regex.Matches(sql, @"the_geom_Envelope_(\w+) = (.+),").ToDictionary(x => x.Groups[1].Value, x => x.Groups[2].Value);
            using var connection = new NpgsqlConnection(NeoConnection);
            connection.Open();
            // Each regex match takes the name after the_geom_Envelope_ and the expression up to
            // the last comma on that line. The row runs right to left (fx 11.2 > tx 11.0, fy 46.1
            // > ty 46.0), so MinX and MinY must pick the tx and ty ends: the expected result is
            // 11.0, 46.0, 11.2, 46.1.
            using var command = new NpgsqlCommand($"SELECT {envelope["MinX"]}, {envelope["MinY"]}, {envelope["MaxX"]}, {envelope["MaxY"]} " +
                "FROM (VALUES (11.2, 46.1, 11.0, 46.0)) AS Temp (fx, fy, tx, ty)", connection);
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read());
            // PostgreSQL types these literals as numeric, which the reader returns as decimal.
            Assert.Equal(new[] { 11.0m, 46.0m, 11.2m, 46.1m }, Enumerable.Range(0, 4).Select(reader.GetDecimal));
        }
    }
}
