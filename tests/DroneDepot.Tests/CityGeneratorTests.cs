/*
 * Drives CityGenerator through a Host the way the host program does, on a 200×200 map with eight
 * points, and checks the results through the log, private fields and saveState. The host takes
 * text commands: "wait" lets the current run finish, "press space" asks for a new run, "save"
 * writes the node graph, and "gizmos" writes a picture. The checks cover a consistent node graph
 * that one seed reproduces exactly, regeneration only after a run ends, draw flags that each add
 * gizmos, and a save file written only once generation is done. The last two tests call
 * GetChoppedPaths directly and measure the river banks right after the Host is built, without
 * waiting for a run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using CityHost;
using DroneDepot.CityGen;
using UnityEngine;
using Vodeo;
using Xunit;

namespace DroneDepot.Tests
{
    /// <summary>
    /// CityGenerator's jobs, run as the host runs them, on a small map.
    /// </summary>
    public class CityGeneratorTests : GeneratorTest
    {
        /// <summary>
        /// Each test starts from a fresh copy of these settings, so changes made in one test do not
        /// leak into another.
        /// </summary>
        internal static CityGenerator SmallCity()
        {
            return new CityGenerator
            {
                seed = "SMALLS",
                mapWidth = 200,
                mapHeight = 200,
                numPoints = 8,
                pointEdgeBuffer = 20,
                riverCenterOffset = 40,
                minEdgeLength = 40,
                // Banks with noise of their own cross now and then, and the river is tried anew.
                riverNoiseRepeat2 = 0,
            };
        }

        [Fact]
        public void AwakeGeneratesTheCityAndTheSameSeedGivesItAgain()
        {
            CityGenerator city = SmallCity();
            new Host(city).Run("wait");

            Assert.Contains("Complete!", log);
            // Leaving out the first letter matches the warning whether or not it is capitalised.
            Assert.DoesNotContain("ncomplete region", log);
            List<CityRegion> regions = Get<List<CityRegion>>(city, "cityRegions");
            SerializedCity state = city.saveState;
            // The node ids are collected so each connection can be checked to join two known nodes
            // and to carry a path of at least two points.
            HashSet<uint> nodeIds = state.nodes.Select(n => n.id).ToHashSet();
            Assert.NotEmpty(state.connections);
            Assert.All(state.connections, c => Assert.True(nodeIds.Contains(c.node1) && nodeIds.Contains(c.node2) && c.path.Count >= 2));
            // Lots are expected one per connection and in the same order.
            Assert.Equal(state.connections.Select(c => c.id), state.lots.Select(l => l.connection));
            Assert.Equal(regions.Count, state.neighborhoods.Count);

            // The first region's streets lie inside it; without a shared edge it has no grid.
            CityRegion first = regions[0];
            List<Vector2> outline = first.outline;
            // Streets are picked out as roads of size 1 and speed 1f.
            List<Road> streets = Get<List<Road>>(city, "allRoads").Where(r => r.size == 1 && r.speed == 1f).ToList();
            if (first.style == RegionStyle.MediumGrid)
            {
                Assert.NotEmpty(streets);
                // Each street point must lie inside the outline or within 0.5 of one of its sides;
                // the modulo joins the last outline point back to the first.
                Assert.All(streets.SelectMany(r => r.path), p => Assert.True(VoHelp2D.IsPointInPolygon(p, outline) ||
                    Enumerable.Range(0, outline.Count).Any(i => VoHelp2D.GetDistToLine(outline[i], outline[(i + 1) % outline.Count], p) < 0.5f)));
            }
            else
            {
                // A region that is not a grid is expected to have no edge that can take a
                // neighbour.
                Assert.DoesNotContain(first.edges, e => e.canHaveNeighbor);
            }

            // A second generator with the same seed must serialise to exactly the same JSON.
            CityGenerator again = SmallCity();
            new Host(again).Run("wait");
            Assert.Equal(state.ToJson(false), again.saveState.ToJson(false));
        }

        [Fact]
        public void NewSeedAndMultiRegionOptions()
        {
            CityGenerator city = SmallCity();
            city.generateNewSeed = true;
            city.multiRegion = true;
            var host = new Host(city);
            host.Run("wait");

            List<CityRegion> regions = Get<List<CityRegion>>(city, "cityRegions");
            // Every region is either a grid or has no edge open to a neighbour, and with
            // multiRegion set more than one region is a grid.
            Assert.All(regions, r => Assert.True(r.style == RegionStyle.MediumGrid || !r.edges.Any(e => e.canHaveNeighbor)));
            Assert.True(regions.Count(r => r.style == RegionStyle.MediumGrid) > 1);

            string firstSeed = city.seed;
            // A newly generated seed is seven capital letters.
            Assert.Matches("^[A-Z]{7}$", firstSeed);
            city.multiRegion = false;
            host.Run("press space");
            host.Run("wait");
            Assert.NotEqual(firstSeed, city.seed);
        }

        [Fact]
        public void SpaceRegeneratesOnlyOnceTheCityIsDone()
        {
            CityGenerator city = SmallCity();
            var host = new Host(city);
            // Space pressed during a run only logs a warning, so the first wait ends with exactly
            // one "Complete!".
            host.Run("press space");
            Assert.Contains("Already generating", log);
            host.Run("wait");
            Assert.Single(Regex.Matches(log, "Complete!"));
            SerializedCity first = city.saveState;

            host.Run("press space");
            host.Run("wait");
            Assert.Equal(2, Regex.Matches(log, "Complete!").Count);
            // The rerun builds a new saveState, yet the seed is unchanged, so its JSON matches the
            // first.
            Assert.NotSame(first, city.saveState);
            Assert.Equal(first.ToJson(false), city.saveState.ToJson(false));

            // A run that throws (a river with no width) is logged, and Space starts another.
            city.riverWidthStart = city.riverWidthEnd = 0;
            host.Run("press space");
            host.Run("wait");
            Assert.Contains("Error:", log);
            city.riverWidthStart = city.riverWidthEnd = 10;
            host.Run("press space");
            host.Run("wait");
            Assert.Equal(3, Regex.Matches(log, "Complete!").Count);
        }

        [Fact]
        public void EachDrawFlagDrawsItsLayer()
        {
            CityGenerator city = SmallCity();
            var host = new Host(city);
            host.Run("wait");
            // The draw flags are found as public bool fields whose names start with "draw"; 11 are
            // expected.
            string[] flags = typeof(CityGenerator).GetFields()
                .Where(f => f.FieldType == typeof(bool) && f.Name.StartsWith("draw")).Select(f => f.Name).ToArray();

            Assert.Equal(11, flags.Length);
            Assert.Equal(0, Draw());
            // drawCityEdgeConnections is left out here because it only adds lines together with
            // drawCityEdges, which is checked separately below.
            foreach (string flag in flags.Where(f => f != "drawCityEdgeConnections"))
            {
                Assert.True(Draw(flag) > 0, flag);
            }
            Assert.True(Draw("drawCityEdges", "drawCityEdgeConnections") > Draw("drawCityEdges"));

            string picture = Path.Combine(Path.GetTempPath(), "citygen-gizmos.svg");
            host.Run("gizmos " + picture);
            Assert.Contains("<line", File.ReadAllText(picture));

            // Turns on just the named flags, clears the recorded gizmos, sends OnDrawGizmos and
            // returns how many were drawn.
            int Draw(params string[] on)
            {
                foreach (string flag in flags)
                {
                    Set(city, flag, on.Contains(flag));
                }
                Gizmos.drawn.Clear();
                city.SendMessage("OnDrawGizmos");
                return Gizmos.drawn.Count;
            }
        }

        [Fact]
        public void SaveCityWritesTheNodeGraphOnceDone()
        {
            CityGenerator city = SmallCity();
            var host = new Host(city);
            // Points the assets folder at a temp directory, and the file is named after the seed.
            Application.dataPath = Path.Combine(Path.GetTempPath(), "citygen-assets");
            string file = Path.Combine(Application.dataPath, "SavedCities", city.seed + ".citygen");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The old file is deleted first, so the existence check below tests this run.
            File.Delete(file);

            host.Run("save");
            Assert.Contains("Not done generating!", log);
            Assert.False(File.Exists(file));

            host.Run("wait");
            host.Run("save");
            JsonElement saved = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            // Collects the id of every element in the named top-level array.
            HashSet<uint> Ids(string list) => saved.GetProperty(list).EnumerateArray().Select(e => e.GetProperty("id").GetUInt32()).ToHashSet();
            HashSet<uint> nodes = Ids("nodes");
            HashSet<uint> connections = Ids("connections");
            HashSet<uint> neighborhoods = Ids("neighborhoods");
            Assert.Equal(city.saveState.depots.Count, Ids("depots").Count);
            Assert.All(saved.GetProperty("connections").EnumerateArray(), c =>
                Assert.True(nodes.Contains(c.GetProperty("node1").GetUInt32()) && nodes.Contains(c.GetProperty("node2").GetUInt32())));
            Assert.All(saved.GetProperty("lots").EnumerateArray(), l =>
            {
                Assert.Contains(l.GetProperty("connection").GetUInt32(), connections);
                uint neighborhood = l.GetProperty("neighborhood").GetUInt32();
                // A lot's neighborhood is either 0 or the id of a saved neighborhood.
                Assert.True(neighborhood == 0 || neighborhoods.Contains(neighborhood));
                Assert.True(l.GetProperty("position").TryGetProperty("x", out _));
            });
        }

        [Fact]
        public void GetChoppedPathsDropsTheRemovedStretchAndKeepsTheTail()
        {
            var city = new CityGenerator();
            var sides = new List<Vector2> { new Vector2(10, 0), new Vector2(0, 0), new Vector2(0, -10) };
            // Removing range (0, 1) drops (10, 0), but the part keeps (0, 0), the vertex at the
            // range's edge.
            var parts = Call<List<List<Vector2>>>(city, "GetChoppedPaths", sides, new List<(int, int)> { (0, 1) });
            Assert.Equal(new[] { new List<Vector2> { new Vector2(0, 0), new Vector2(0, -10) } }, parts);

            // Overlapping ranges merge; each part keeps the vertex at the edge of the range.
            List<Vector2> line = Enumerable.Range(0, 6).Select(i => new Vector2(i, 0)).ToList();
            // (1, 3) and (3, 4) share index 3 and are merged into 1..4, leaving points 0–1 and
            // 4–5.
            parts = Call<List<List<Vector2>>>(city, "GetChoppedPaths", line, new List<(int, int)> { (3, 4), (1, 3) });
            Assert.Equal(new[] { line.GetRange(0, 2), line.GetRange(4, 2) }, parts);
        }

        [Fact]
        public void RiverBanksEndTheEndWidthApart()
        {
            CityGenerator city = SmallCity();
            city.riverWidthStart = 10;
            city.riverWidthEnd = 40;
            // Sets riverNoiseRepeat2 back to 1, overriding SmallCity's 0 for this measurement.
            city.riverNoiseRepeat2 = 1;
            new Host(city);

            List<Vector2> bank1 = Get<BezierPath>(city, "riverBez1").points;
            List<Vector2> bank2 = Get<BezierPath>(city, "riverBez2").points;
            // Compared to two decimal places: the banks start 10 apart and end 40 apart.
            Assert.Equal(10, Vector2.Distance(bank1[0], bank2[0]), 2);
            Assert.Equal(40, Vector2.Distance(bank1[bank1.Count - 1], bank2[bank2.Count - 1]), 2);
        }
    }
}
