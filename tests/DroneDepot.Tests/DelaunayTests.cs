/*
 * Checks small pieces of the Delaunay geometry code on hand-built shapes: polygon area and
 * winding, the two segment-length comparers used as sort orders, and the helper that flips a side.
 * No test here depends on a generated map.
 */
using System.Collections.Generic;
using Delaunay.Geo;
using Delaunay.LR;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one random generator and one gizmo record for the whole program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DroneDepot.Tests
{
    public class DelaunayTests
    {
        [Fact]
        public void PolygonAreaAndWindingFollowTheVertexOrder()
        {
            var square = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2) };
            var reversed = new List<Vector2>(square);
            reversed.Reverse();

            // The 2 x 2 square has area 4 in either vertex order, so Area gives the size without
            // the sign that marks the direction.
            Assert.Equal(4f, new Polygon(square).Area());
            Assert.Equal(4f, new Polygon(reversed).Area());
            Assert.Equal(Winding.COUNTERCLOCKWISE, new Polygon(square).Winding());
            Assert.Equal(Winding.CLOCKWISE, new Polygon(reversed).Winding());
            // Three collinear points enclose nothing, so they have no winding.
            Assert.Equal(Winding.NONE, new Polygon(new List<Vector2> { new Vector2(0, 0), new Vector2(1, 1), new Vector2(2, 2) }).Winding());
        }

        [Fact]
        public void CompareLengthsSortsShortestFirstAndMaxLongestFirst()
        {
            var shortSegment = new LineSegment(new Vector2(0, 0), new Vector2(1, 0));
            var longSegment = new LineSegment(new Vector2(0, 0), new Vector2(0, 3));
            var segments = new List<LineSegment> { longSegment, shortSegment };

            // With lengths 1 and 3, CompareLengths puts the 1-long segment first and the MAX
            // comparer puts the 3-long one first.
            segments.Sort(LineSegment.CompareLengths);
            Assert.Same(shortSegment, segments[0]);
            segments.Sort(LineSegment.CompareLengths_MAX);
            Assert.Same(longSegment, segments[0]);
            Assert.Equal(0, LineSegment.CompareLengths(shortSegment, shortSegment));
        }

        [Fact]
        public void OtherSideSwapsLeftAndRight()
        {
            Assert.Equal(Side.RIGHT, SideHelper.Other(Side.LEFT));
            Assert.Equal(Side.LEFT, SideHelper.Other(Side.RIGHT));
        }
    }
}
