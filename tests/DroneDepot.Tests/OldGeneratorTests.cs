/*
 * Runs CityGeneratorOld end to end through the Host on its default settings. OldMap hands out a
 * generator with a fresh settings asset that has not yet generated anything. StartFullMap then
 * presses a key until a map comes out with a river, a highway and no logged failure. The tests
 * read the private clusters, points, roads and lots back, regenerate the map by key, and record
 * gizmo shapes to see which layers draw.
 */
using System.Collections.Generic;
using System.Linq;
using CityHost;
using DroneDepot.City.OldGenerator;
using UnityEngine;
using Xunit;

namespace DroneDepot.Tests
{
    /// <summary>
    /// CityGeneratorOld's jobs, run as the host runs them, on the default 75 x 50 map.
    /// </summary>
    public class OldGeneratorTests : GeneratorTest
    {
        internal static CityGeneratorOld OldMap()
        {
            // No Host is made here, so nothing is generated until a caller builds one; the rule
            // tests use this as well.
            return new CityGeneratorOld { settings = ScriptableObject.CreateInstance<CityGeneratorSettings>() };
        }

        /// <summary>
        /// Starts the map and presses a key until it has a river and a highway. The cluster centres
        /// can block the river, the river can cut the clusters apart, and a map without a border
        /// node at the top or bottom fails.
        /// </summary>
        private Host StartFullMap(CityGeneratorOld old)
        {
            var host = new Host(old);
            // Makes up to 20 tries, clearing the log before each press so IsFull judges only the
            // latest map; the assertion after the loop fails if no try came out full.
            for (int i = 0; i < 20 && !IsFull(); i++)
            {
                ClearLog();
                host.Run("press a");
            }
            Assert.True(IsFull());
            return host;

            bool IsFull() => !log.Contains("river failed") && !log.Contains("Error:") &&
                old.connections.Any(c => c.type == MapConnection.Type.HIGHWAY);
        }

        [Fact]
        public void OnEnableGeneratesTheMap()
        {
            CityGeneratorOld old = OldMap();
            StartFullMap(old);
            CityGeneratorSettings settings = old.settings;

            List<Cluster> clusters = Get<List<Cluster>>(old, "clusters");
            Assert.Equal(settings.numClusters, clusters.Count);
            Assert.All(clusters, c => Assert.True(c.centerNode.isValid && c.center == c.centerNode.point));
            // The range allows anything from one point per cluster up to maxPointsPerCluster for
            // each cluster.
            Assert.InRange(Get<List<Vector2>>(old, "points").Count, settings.numClusters, settings.numClusters * settings.maxPointsPerCluster);

            // The border chain closes the graph but is not for travel.
            List<MapConnection> border = old.connections.Where(c => !c.canTraverse).ToList();
            Assert.NotEmpty(border);
            Assert.All(border, c => Assert.True(c.node1.IsEdgeNode() && c.node2.IsEdgeNode()));

            List<MapConnection> river = old.connections.Where(c => c.type == MapConnection.Type.RIVER).ToList();
            List<MapNode> riverNodes = river.SelectMany(c => new[] { c.node1, c.node2 }).ToList();
            // The river reaches both the top edge, at y = mapHeight, and the bottom edge, at y =
            // 0.
            Assert.Contains(riverNodes, n => n.point.y == settings.mapHeight);
            Assert.Contains(riverNodes, n => n.point.y == 0);
            // Zero weight is what makes GetPath refuse river links, as the rule tests show.
            Assert.All(river, c => Assert.Equal(0f, c.weight));
            Assert.DoesNotContain(riverNodes, n => clusters.Any(c => c.centerNode == n));
            Assert.Contains(old.connections, c => c.type == MapConnection.Type.HIGHWAY && c.weight >= 10);

            Assert.NotEmpty(Get<List<Road>>(old, "roads"));
            List<Lot> lots = Get<List<Lot>>(old, "lots");
            Assert.NotEmpty(lots);
            Assert.All(lots, lot =>
            {
                Assert.Equal(lot.polygon.count, lot.corners.Count);
                Assert.All(lot.corners.Where(c => c != null), c => Assert.True(c.isValid));
                Assert.NotEmpty(lot.buildings);
            });
            // The corners run parallel to the polygon's points and may be null, but at least one
            // lot has all of them.
            Assert.Contains(lots, lot => lot.corners.All(c => c != null));
        }

        [Fact]
        public void EachClusterHasItsOwnTriesAndClustersThatCannotFitStopTheMap()
        {
            // A hundred clusters take a hundred tries at least, and all find a place.
            CityGeneratorOld old = OldMap();
            old.settings.numClusters = 100;
            old.settings.minClusterRadius = old.settings.maxClusterRadius = 1;
            var host = new Host(old);
            Assert.Equal(100, Get<List<Cluster>>(old, "clusters").Count);
            Assert.DoesNotContain("clusters failed", log);

            // Two clusters this big never fit side by side on the map.
            old.settings.minClusterRadius = old.settings.maxClusterRadius = 15;
            host.Run("press a");
            Assert.Contains("clusters failed", log);
        }

        [Fact]
        public void AnyKeyBuildsANewMap()
        {
            CityGeneratorOld old = OldMap();
            var host = new Host(old);
            List<Lot> lots = Get<List<Lot>>(old, "lots");
            List<Vector2> points = Get<List<Vector2>>(old, "points");

            old.SendMessage("Update");
            // Update with no key pressed leaves the same lots list in place.
            Assert.Same(lots, Get<List<Lot>>(old, "lots"));

            host.Run("press a");
            // A key press replaces the lists rather than refilling them, and the new points differ
            // from the old ones.
            Assert.NotSame(lots, Get<List<Lot>>(old, "lots"));
            Assert.NotEqual(points, Get<List<Vector2>>(old, "points"));
        }

        [Fact]
        public void GizmosDrawEachLayerOnlyWhilePlaying()
        {
            CityGeneratorOld old = OldMap();
            StartFullMap(old);
            string[] flags = { "drawPoints", "drawConnections", "drawLots", "drawBuildings", "drawRoads" };

            // With every flag off, nothing is drawn.
            Assert.Empty(Draw());
            foreach (string flag in flags)
            {
                Assert.True(Draw(flag).Count > 0, flag);
            }
            List<Color> colours = Draw("drawConnections").Select(s => s.color).ToList();
            Assert.Contains(Color.blue, colours);
            Assert.Contains(Color.green, colours);
            Assert.Contains(Color.yellow, colours);
            Assert.Contains(Color.grey, colours);
            Assert.Contains(Draw("drawBuildings"), s => s.color.Equals(Color.yellow));

            // Application.isPlaying is static and shared across tests, so it is set back once the
            // check is done.
            Application.isPlaying = false;
            Assert.Empty(Draw(flags));
            Application.isPlaying = true;

            // Turns on only the named flags, clears the recorded shapes, sends OnDrawGizmos and
            // returns a copy, because the next call clears the shared list.
            List<Gizmos.Shape> Draw(params string[] on)
            {
                foreach (string flag in flags)
                {
                    Set(old.settings, flag, on.Contains(flag));
                }
                Gizmos.drawn.Clear();
                old.SendMessage("OnDrawGizmos");
                return new List<Gizmos.Shape>(Gizmos.drawn);
            }
        }
    }
}
