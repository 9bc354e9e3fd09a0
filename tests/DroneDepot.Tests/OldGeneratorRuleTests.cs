/*
 * Pins down the rules under the generator's jobs, either by building small inputs by hand or by
 * changing settings on a fresh map. The map-based tests construct a Host, which generates the map,
 * and then reach private fields and methods through GeneratorTest's reflection helpers.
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
    /// The rules CityGeneratorOld's jobs rest on: the building choice, polygons, paths, lot edges
    /// and places on roads.
    /// </summary>
    public class OldGeneratorRuleTests : GeneratorTest
    {
        [Fact]
        public void LotsGetBuildingsByTheirSizeAndShape()
        {
            // Dense: rows of small buildings, each holding a span of a lot edge.
            Assert.All(Lots(0, 0, 0), lot => Assert.All(lot.buildings, b => Assert.NotEmpty(b.edgeSegments)));

            // Sliced: pieces of the lot, holding no edge spans.
            List<Lot> sliced = Lots(float.MaxValue, 0, 0);
            // With the dense threshold at float.MaxValue and the slice threshold at zero, every
            // building is a piece of its lot with no edge span, and at least one lot splits into
            // several.
            Assert.All(sliced, lot => Assert.All(lot.buildings, b => Assert.Empty(b.edgeSegments)));
            Assert.Contains(sliced, lot => lot.buildings.Count > 1);

            // Too small to slice, or too loose a shape: one building covering the lot.
            Assert.All(Lots(float.MaxValue, float.MaxValue, 0), lot => Assert.Same(lot.polygon, Assert.Single(lot.buildings).polygon));
            // Raising the slice threshold to float.MaxValue, or slicePPThreshold to 1.1, leaves
            // every lot whole; Assert.Same checks that the one building holds the lot's own
            // polygon instance.
            Assert.All(Lots(float.MaxValue, 0, 1.1f), lot => Assert.Same(lot.polygon, Assert.Single(lot.buildings).polygon));

            // Builds a fresh map on each call so the three thresholds apply from the start of
            // generation; constructing the Host is what fills the private lots list read back.
            static List<Lot> Lots(float dense, float slice, float slicePP)
            {
                CityGeneratorOld old = OldGeneratorTests.OldMap();
                old.settings.sizeDenseThreshold = dense;
                old.settings.sizeSliceThreshold = slice;
                old.settings.slicePPThreshold = slicePP;
                new Host(old);
                return Get<List<Lot>>(old, "lots");
            }
        }

        [Fact]
        public void PolygonCentreSliceAndSliceOff()
        {
            var square = new Polygon(new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4) });
            Assert.Equal(new Vector2(2, 2), square.center);

            // The cut line runs from y = -1 to 5, past both sides of the 4 x 4 square, so at x = 2
            // it leaves two halves of 16 / 2 = 8.
            List<Polygon> halves = square.Slice(new Vector2(2, -1), new Vector2(2, 5));
            Assert.Equal(2, halves.Count);
            Assert.All(halves, h => Assert.Equal(8, h.area, 3));
            Assert.Same(square, Assert.Single(square.Slice(new Vector2(5, -1), new Vector2(5, 5))));

            // A cut one wide leaves the two sides and drops the strip between them.
            List<Polygon> cut = square.Slice(new Vector2(2, -1), new Vector2(2, 5), 1f);
            Assert.Equal(2, cut.Count);
            // The strip from x = 1.5 to 2.5 is dropped, so each side is 1.5 x 4 = 6.
            Assert.All(cut, c => Assert.Equal(6, c.area, 3));

            // SliceOff keeps the piece whose centre is nearer the old centre.
            square.SliceOff(new Vector2(3, -1), new Vector2(3, 5));
            Assert.Equal(12, square.area, 3);
            Assert.Equal(3, square.max.x, 3);
        }

        [Fact]
        public void PathsSkipRiverLinksAndClosedClusterCentres()
        {
            CityGeneratorOld old = OldGeneratorTests.OldMap();
            new Host(old);
            MapNode a = new MapNode(new Vector2(0, 0)), b = new MapNode(new Vector2(10, 0));
            MapNode c = new MapNode(new Vector2(20, 0)), d = new MapNode(new Vector2(10, 10));
            MapConnection ab = MapConnection.Connect(a, b, old);
            MapConnection.Connect(b, c, old);
            MapConnection.Connect(a, d, old);
            MapConnection.Connect(d, c, old);

            // The route through b is 20 long against about 28.3 through d, and GetPath lists the
            // nodes from the target back to the start.
            Assert.Equal(new[] { c, b, a }, Path(a, c, true));
            // River links carry zero weight, so this link is then refused.
            ab.weight = 0;
            Assert.Equal(new[] { c, d, a }, Path(a, c, true));
            Set(old, "clusters", new List<Cluster> { new Cluster { centerNode = d } });
            // With d as a cluster centre and centres not allowed, both routes are closed and
            // GetPath returns null; a path from a node to itself is null as well.
            Assert.Null(Path(a, c, false));
            Assert.Null(Path(a, a, true));

            List<MapNode> Path(MapNode from, MapNode to, bool centerAllowed)
            {
                return Call<List<MapNode>>(old, "GetPath", from, to, centerAllowed);
            }
        }

        [Fact]
        public void FreeEdgeSpanRunsFromTheEndsToTheFirstGap()
        {
            var lot = new Lot(new Polygon());
            lot.buildings.Add(Building(0, 0f, 0.3f));
            lot.buildings.Add(Building(0, 0.3f, 0.5f));
            lot.buildings.Add(Building(0, 0.8f, 1f));
            lot.buildings.Add(Building(1, 0.6f, 1f));

            // Edge 0 is covered from 0 to 0.5 and from 0.8 to 1, so the free span runs between the
            // first gaps seen from each end; edge 1 has no building at its start, so it begins at
            // 0.
            Assert.Equal(0.5f, lot.GetEdgeStartP(0));
            Assert.Equal(0.8f, lot.GetEdgeEndP(0));
            Assert.Equal(0f, lot.GetEdgeStartP(1));
            Assert.Equal(0.6f, lot.GetEdgeEndP(1));
            Assert.Equal(1f, lot.GetEdgeEndP(2));

            static Building Building(int edge, float start, float end)
            {
                var building = new Building();
                building.SetStart(edge, start);
                building.SetEnd(edge, end);
                return building;
            }
        }

        [Fact]
        public void ALotCornerInsideAnIntersectionIsCutOff()
        {
            CityGeneratorOld old = OldGeneratorTests.OldMap();
            new Host(old);
            // Plain links only; the corner at the top is wider than 120 degrees, so its inset
            // point lies within half a road width of the node.
            var lotFinder = new LotFinder();
            lotFinder.mapNodes.AddRange(new[] { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(5, 12), new Vector2(0, 10) }
                .Select(p => new MapNode(p)));
            for (int i = 0; i < 5; i++)
            {
                MapConnection.Connect(lotFinder.mapNodes[i], lotFinder.mapNodes[(i + 1) % 5], old);
            }

            lotFinder.CalculatePolygon();
            // Five nodes give six points, because the top corner becomes two points, each at least
            // half a road width from (5, 12) with 0.001 of slack.
            Assert.Equal(6, lotFinder.polygon.count);
            Assert.All(lotFinder.polygon.points, p => Assert.True((p - new Vector2(5, 12)).magnitude >= old.settings.roadWidth * 0.5f - 0.001f));
        }

        [Fact]
        public void LocationOnRoadLiesOnItSnapsToANodeOrIsTooFar()
        {
            CityGeneratorOld.I = OldGeneratorTests.OldMap();
            var start = new RoadNode(new Vector2(0, 0));
            var end = new RoadNode(new Vector2(10, 0));
            var road = new Road(start, end, 0.2f);

            Location onRoad = road.GetLocationOnRoad(new Vector2(5, 1));
            Assert.True(onRoad.onRoad);
            // (5, 1) drops straight onto the road at (5, 0), while points past either end snap to
            // that end's node.
            Assert.True(onRoad.GetPosition() == new Vector2(5, 0));
            Assert.Same(start, road.GetLocationOnRoad(new Vector2(-3, 0.5f)).node);
            Assert.Same(end, road.GetLocationOnRoad(new Vector2(12, 0)).node);
            // Half way along the road lies half way between the nodes.
            Assert.Equal(5, road.GetPosition(0.5f).x, 3);
            // The point lies 3 from the road, so a limit of 1 finds nothing and a limit of 4 finds
            // it.
            Assert.Null(road.GetLocationOnRoad(new Vector2(5, 3), 1f));
            Assert.NotNull(road.GetLocationOnRoad(new Vector2(5, 3), 4f));
        }
    }
}
