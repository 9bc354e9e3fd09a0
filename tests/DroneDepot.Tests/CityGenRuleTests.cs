/*
 * Checks the rules the city generator's steps rely on, each on small inputs rather than a full
 * run: bezier paths built from a polyline, region outlines chained from edges, border edges,
 * junctions made and merged as roads cross, depot spots, and runs of neighbouring indices. Most
 * tests reach private members by name through the inherited Get, Set and Call helpers and read the
 * shared log. EmptyMap provides a blank 40×40 grid with empty road and junction lists, so AddRoad
 * can place roads one at a time without running generation.
 */
using System.Collections.Generic;
using System.Linq;
using DroneDepot.CityGen;
using UnityEngine;
using Xunit;

namespace DroneDepot.Tests
{
    /// <summary>
    /// The rules CityGenerator's jobs rest on: bezier paths, region outlines, junctions.
    /// </summary>
    public class CityGenRuleTests : GeneratorTest
    {
        [Fact]
        public void BezierPathFromPathNoiseAndSampling()
        {
            // Two legs meeting at a right angle, so each leg becomes one segment and the expected
            // control points are easy to work out.
            var path = new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10) };
            BezierPath bezier = BezierPath.FromPath(path);
            Assert.Equal(2, bezier.numSegments);
            // The point after the start is expected at (5, 0), halfway along the first leg.
            Assert.Equal(new Vector2(5, 0), bezier.points[1]);
            Assert.Equal(new Vector2(5, 0), bezier.EvalSegment(0, 0.5f));
            // A path of one point yields no control points at all.
            Assert.Empty(BezierPath.FromPath(path.GetRange(0, 1)).points);

            // Four samples per segment over two segments plus the final end point gives 2 × 4 + 1
            // = 9, and the last sample is the path's end.
            List<Vector2> samples = bezier.GetPath(4);
            Assert.Equal(9, samples.Count);
            Assert.Equal(path[2], samples[8]);

            // Noise is expected to double the segment count from 2 to 4 while leaving both end
            // points in place.
            BezierPath noisy = BezierPath.AddNoise(bezier, 1f);
            Assert.Equal(4, noisy.numSegments);
            Assert.Equal(path[0], noisy.points[0]);
            Assert.Equal(path[2], noisy.points[noisy.points.Count - 1]);
        }

        [Fact]
        public void RegionOutlineChainsEdgesStoredEitherWay()
        {
            // Corners of a 10×10 square, walked a→b→c→d and closed back at a.
            Vector2 a = new Vector2(0, 0), b = new Vector2(10, 0), c = new Vector2(10, 10), d = new Vector2(0, 10);
            var expected = new[] { a, b, c, d, a };

            // The second edge runs backwards.
            Assert.Equal(expected, Distinct(Region(new[] { a, b }, new[] { c, b }, new[] { c, d, a }).outline));
            // The next edge in the list does not join, so the walk turns round.
            Assert.Equal(expected, Distinct(Region(new[] { a, b }, new[] { d, a }, new[] { b, c, d }).outline));
            // Neither of the two walks above may log the incomplete-region warning.
            Assert.DoesNotContain("incomplete", log);

            // Edges a–b and c–d never meet, so the outline stops after a, b and the warning is
            // logged.
            Assert.Equal(new[] { a, b }, Distinct(Region(new[] { a, b }, new[] { c, d }).outline));
            Assert.Contains("Trying to build outline for incomplete region", log);

            // Wraps each point array as one edge path, in the order given.
            static CityRegion Region(params Vector2[][] edges)
            {
                var region = new CityRegion();
                region.edges.AddRange(edges.Select(e => new CityRegion.Edge { path = e.ToList() }));
                return region;
            }

            // Drops each point equal to the one before it, so the comparison does not depend on
            // whether a point shared by two joined edges appears once or twice; for example a, b,
            // b, c becomes a, b, c.
            static IEnumerable<Vector2> Distinct(List<Vector2> outline)
            {
                return outline.Where((p, i) => i == 0 || p != outline[i - 1]);
            }
        }

        [Fact]
        public void AnEdgeIsABorderWhenItsFirstTwoPointsLieOnOneMapSide()
        {
            // The map spans x from 0 to 100 and y from 0 to 50, so its sides lie at x = 0, x =
            // 100, y = 0 and y = 50.
            var city = new CityGenerator { mapWidth = 100, mapHeight = 50 };
            Assert.True(Edge(new Vector2(0, 5), new Vector2(0, 40)).IsBorder(city));
            Assert.True(Edge(new Vector2(20, 50), new Vector2(60, 50)).IsBorder(city));
            Assert.True(Edge(new Vector2(100, 10), new Vector2(100, 0)).IsBorder(city));
            // Starts on the left side but heads inward, so the first two points do not share a
            // side.
            Assert.False(Edge(new Vector2(0, 5), new Vector2(20, 5)).IsBorder(city));
            // The second point is 0.5 beyond the top side, and that alone is enough to make the
            // edge not a border.
            Assert.False(Edge(new Vector2(0, 50), new Vector2(100, 50.5f)).IsBorder(city));

            static CityRegion.Edge Edge(Vector2 p0, Vector2 p1)
            {
                return new CityRegion.Edge { path = new List<Vector2> { p0, p1 } };
            }
        }

        [Fact]
        public void CrossingRoadsMakeJunctionsThatMergeWhenTheyTouch()
        {
            CityGenerator city = EmptyMap();
            List<Junction> junctions = Get<List<Junction>>(city, "allJunctions");
            // The street runs along y = 10.5 and the first cross road along x = 10.5, so they meet
            // in cell (10, 10), which is the junction's expected position.
            Road street = AddRoad(city, 1, new Vector2(2.5f, 10.5f), new Vector2(30.5f, 10.5f));
            Road cross1 = AddRoad(city, 1, new Vector2(10.5f, 2.5f), new Vector2(10.5f, 30.5f));
            Junction first = Assert.Single(junctions);
            Assert.True(first.roads.SetEquals(new[] { street, cross1 }));
            Assert.Equal(new Vector2(10, 10), first.position);

            // A crossing at x = 12.5 lies in cell (12, 10), two cells away from the first
            // junction, so a second junction is expected.
            Road cross2 = AddRoad(city, 1, new Vector2(12.5f, 2.5f), new Vector2(12.5f, 30.5f));
            Assert.Equal(2, junctions.Count);
            // This crossing touches both junctions, so one junction replaces them.
            Road cross3 = AddRoad(city, 1, new Vector2(11.5f, 2.5f), new Vector2(11.5f, 30.5f));
            Junction merged = Assert.Single(junctions);
            Assert.True(merged.roads.SetEquals(new[] { street, cross1, cross2, cross3 }));
            // The merged junction covers cells 10, 11 and 12 of row 10.
            Assert.Equal(3, merged.coords.Count);
            // The grid cell must point to the merged junction, not to one of the two it replaced.
            Assert.Same(merged, Get<MapCell[,]>(city, "grid")[10, 10].junction);

            // A road reaching the map's edge gets a junction there.
            Road toEdge = AddRoad(city, 1, new Vector2(0.5f, 20.5f), new Vector2(5.5f, 20.5f));
            // The road starts in column 0, so cell (0, 20) gets a junction holding only that road.
            Assert.Contains(junctions, j => j.roads.SetEquals(new[] { toEdge }) && j.coords.SetEquals(new[] { new Vector2Int(0, 20) }));
            // A path of a single point is expected to produce no road.
            Assert.Null(AddRoad(city, 1, new Vector2(5, 5)));
        }

        [Fact]
        public void AJunctionOfMoreThanTwoRoadsIsADepotWhenItsThinnestRoadHasThreeLanes()
        {
            // All three paths pass through (20.5, 20.5): the two straight roads and the diagonal
            // from (3.5, 3.5). Three roads whose thinnest has 3 lanes make a depot; two roads, a
            // thinnest of 4 lanes, or a thinnest of 1 lane do not.
            Assert.True(DepotAfter(3, 3, 4));
            Assert.False(DepotAfter(3, 3));
            Assert.False(DepotAfter(4, 4, 4));
            Assert.False(DepotAfter(3, 3, 1));

            static bool DepotAfter(params int[] sizes)
            {
                CityGenerator city = EmptyMap();
                var paths = new[]
                {
                    new[] { new Vector2(2.5f, 20.5f), new Vector2(37.5f, 20.5f) },
                    new[] { new Vector2(20.5f, 2.5f), new Vector2(20.5f, 37.5f) },
                    new[] { new Vector2(3.5f, 3.5f), new Vector2(36.5f, 36.5f) },
                };
                // The number of sizes given decides how many of the three paths are laid, each
                // with its own lane count.
                for (int i = 0; i < sizes.Length; i++)
                {
                    AddRoad(city, sizes[i], paths[i]);
                }
                return Get<List<Junction>>(city, "allJunctions").Any(j => j.depotSpot);
            }
        }

        [Fact]
        public void RemoveStringsAreRunsOfTwoOrMoreNeighbouringIndices()
        {
            var city = new CityGenerator();
            // Expected to sort and drop repeats: 3, 4, 5 form one run, and 8 stands alone, so it
            // is left out.
            Assert.Equal(new List<(int, int)> { (3, 5) }, Call<List<(int, int)>>(city, "GetRemoveStrings", new List<int> { 8, 5, 3, 4, 4 }));
            Assert.Equal(new List<(int, int)> { (3, 4), (6, 7) }, Call<List<(int, int)>>(city, "GetRemoveStrings", new List<int> { 3, 4, 6, 7 }));
            // 2 and 5 are not neighbours, so there is no run of two or more.
            Assert.Empty(Call<List<(int, int)>>(city, "GetRemoveStrings", new List<int> { 2, 5 }));
        }

        /// <summary>
        /// Fills the private grid and road and junction lists that a full run would normally
        /// create, sized to match the 40×40 map.
        /// </summary>
        private static CityGenerator EmptyMap()
        {
            var city = new CityGenerator { mapWidth = 40, mapHeight = 40 };
            Set(city, "grid", new MapCell[40, 40]);
            Set(city, "allRoads", new List<Road>());
            Set(city, "allJunctions", new List<Junction>());
            return city;
        }

        private static Road AddRoad(CityGenerator city, int size, params Vector2[] path)
        {
            // Every road added here gets speed 1f; only the lane count varies between tests.
            return Call<Road>(city, "AddRoad", path.ToList(), size, 1f);
        }
    }
}
