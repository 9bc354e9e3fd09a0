// Stand-in for the geometry library's Voronoi class, which is missing beside src/Delaunay: the
// diagram is computed by NetTopologySuite's VoronoiDiagramBuilder and clipped to the bounds.
using System.Collections.Generic;
using System.Linq;
using LineSegment = Delaunay.Geo.LineSegment;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using UnityEngine;

namespace Delaunay
{
    public class Voronoi
    {
        // Nearer than this to a side of the bounds, a point is moved onto it.
        private const float kSnapDistance = 1e-3f;

        private readonly Dictionary<Vector2, List<Vector2>> regions = new Dictionary<Vector2, List<Vector2>>();
        private readonly List<LineSegment> edges = new List<LineSegment>();

        public Voronoi(List<Vector2> sites, UnityEngine.Rect bounds)
        {
            if (sites.Count == 0)
            {
                return;
            }
            float xMax = bounds.x + bounds.width;
            float yMin = bounds.y;
            var builder = new VoronoiDiagramBuilder();
            builder.SetSites(sites.Select(s => new Coordinate(s.x, s.y)).ToList());
            builder.ClipEnvelope = new Envelope(bounds.xMin, xMax, yMin, bounds.yMax);
            GeometryCollection cells = builder.GetDiagram(GeometryFactory.Default);

            var seen = new HashSet<(Vector2Int, Vector2Int)>();
            foreach (Geometry cell in cells.Geometries)
            {
                var site = (Coordinate)cell.UserData;
                List<Vector2> outline = cell.Coordinates.SkipLast(1).Select(c => new Vector2(
                    Snap((float)c.X, bounds.xMin, xMax), Snap((float)c.Y, yMin, bounds.yMax))).ToList();
                regions[new Vector2((float)site.X, (float)site.Y)] = outline;

                for (int i = 0; i < outline.Count; i++)
                {
                    Vector2 p0 = outline[i];
                    Vector2 p1 = outline[(i + 1) % outline.Count];
                    // A side of the bounds lies between a site and the outside, not two sites.
                    bool onBounds = (p0.x == p1.x && (p0.x == bounds.xMin || p0.x == xMax)) ||
                        (p0.y == p1.y && (p0.y == yMin || p0.y == bounds.yMax));
                    // Both cells beside an edge hold it, each running its own way.
                    Vector2Int key0 = Key(p0);
                    Vector2Int key1 = Key(p1);
                    bool forward = key0.x < key1.x || (key0.x == key1.x && key0.y < key1.y);
                    if (seen.Add(forward ? (key0, key1) : (key1, key0)) && !onBounds)
                    {
                        edges.Add(new LineSegment(p0, p1));
                    }
                }
            }

            static float Snap(float value, float min, float max)
            {
                if (Mathf.Abs(value - min) < kSnapDistance)
                {
                    return min;
                }
                return Mathf.Abs(value - max) < kSnapDistance ? max : value;
            }

            static Vector2Int Key(Vector2 point)
            {
                return new Vector2Int(Mathf.RoundToInt(point.x / kSnapDistance), Mathf.RoundToInt(point.y / kSnapDistance));
            }
        }

        /// <summary>
        /// The site's cell, clipped to the bounds, as an outline.
        /// </summary>
        public List<Vector2> Region(Vector2 site)
        {
            return new List<Vector2>(regions[site]);
        }

        /// <summary>
        /// The edges between two sites' cells, clipped to the bounds.
        /// </summary>
        public List<LineSegment> VoronoiDiagram()
        {
            return edges;
        }
    }
}
