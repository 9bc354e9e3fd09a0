/*
 * Holds a closed outline as a point list and provides its measures: bounding box, centroid, area,
 * perimeter, a compactness score and bounding-box area. Slice splits the outline along one line
 * through VoHelp2D.SlicePolygon. MultiSlice applies a series of lines, each to every piece left by
 * the previous ones, and the widened Slice overload removes a strip between two parallel cuts.
 * SliceOff cuts in place and keeps the piece nearest the old centroid. The constructor stores the
 * given list and Slice can return this same instance, so point lists may be shared rather than
 * copied.
 */
using System.Collections.Generic;
using UnityEngine;
using Vodeo;

namespace DroneDepot.City.OldGenerator
{
    public class Polygon
    {
        // Points that make up this polygon
        // Region is from last to first point
        public List<Vector2> points = new List<Vector2>();

        public Polygon() { }
        /// <summary>
        /// Stores the caller's list itself, so later edits made through either reference affect
        /// both.
        /// </summary>
        public Polygon(List<Vector2> points)
        {
            this.points = points;
        }

        public int count => points.Count;
        /// <summary>
        /// width and height each rescan all points for both min and max; an empty polygon gives 0.
        /// </summary>
        public float width => max.x - min.x;
        public float height => max.y - min.y;

        public Vector2 min
        {
            get
            {
                // An empty list returns zero rather than the float extremes, which keeps width,
                // height and rectArea at 0.
                if (points.Count == 0) return Vector2.zero;
                Vector2 a = new Vector2(float.MaxValue, float.MaxValue);
                foreach (Vector2 n in points)
                {
                    a.x = Mathf.Min(n.x, a.x);
                    a.y = Mathf.Min(n.y, a.y);
                }
                return a;
            }
        }

        public Vector2 max
        {
            get
            {
                if (points.Count == 0) return Vector2.zero;
                Vector2 a = new Vector2(float.MinValue, float.MinValue);
                foreach (Vector2 n in points)
                {
                    a.x = Mathf.Max(n.x, a.x);
                    a.y = Mathf.Max(n.y, a.y);
                }
                return a;
            }
        }

        // https://stackoverflow.com/a/2792459
        public Vector2 center
        {
            get
            {
                if (points == null || points.Count == 0)
                    return Vector2.zero;

                if (points.Count == 1)
                    return points[0];

                // Shoelace centroid: sums the cross product of each edge, then divides by 6 times
                // the signed area, so the winding cancels out. E.g. the unit square
                // (0,0),(1,0),(1,1),(0,1) gives area 1, sums of 3 and 3, and centroid (0.5, 0.5).
                // Collinear points give zero area and a non-finite result.
                Vector2 centroid = Vector2.zero;
                float signedArea = 0;
                float x0 = 0, y0 = 0, x1 = 0, y1 = 0, cross = 0;
                int i = 0;
                for (i = 0; i < points.Count - 1; i++)
                {
                    x0 = points[i].x;
                    y0 = points[i].y;
                    x1 = points[i + 1].x;
                    y1 = points[i + 1].y;
                    cross = (x0 * y1) - (x1 * y0);
                    signedArea += cross;
                    centroid.x += (x0 + x1) * cross;
                    centroid.y += (y0 + y1) * cross;
                }
                // After the loop i is the last index, so this adds the closing edge from the last
                // point back to the first.
                x0 = points[i].x; y0 = points[i].y; x1 = points[0].x; y1 = points[0].y;
                cross = (x0 * y1) - (x1 * y0);
                signedArea += cross;
                centroid.x += (x0 + x1) * cross;
                centroid.y += (y0 + y1) * cross;
                signedArea *= 0.5f;
                centroid.x /= 6 * signedArea;
                centroid.y /= 6 * signedArea;
                return centroid;
            }
        }

        public float area => VoHelp2D.GetArea(points);
        public float perimeter
        {
            get
            {
                float p = 0;

                for (int i = 1; i < points.Count; i++)
                {
                    p += (points[i] - points[i - 1]).magnitude;
                }

                // Adds the closing edge; an empty list throws at points[0].
                p += (points[0] - points[points.Count - 1]).magnitude;

                return p;
            }
        }

        /// <summary>
        /// 4πA/P² is 1 for a circle and about 0.785 for a square, so lower values mean less compact
        /// shapes.
        /// </summary>
        public float ppScore => (4f * Mathf.PI * this.area) / Mathf.Pow(this.perimeter, 2);

        public float rectArea
        {
            get
            {
                Vector2 min = this.min;
                Vector2 max = this.max;

                // Area of the axis-aligned bounding box.
                return (max.x - min.x) * (max.y - min.y);
            }
        }

        /// <summary>
        /// Gets points allowing for wrapping
        /// </summary>
        public Vector2 GetPoint(int wrappingIndex)
        {
            // Lets callers such as Lot use indices like i-1 or i+2 around the ring.
            return points[wrappingIndex.WrapCount(points.Count)];
        }

        public int GetClosestEdge(Vector2 point, out RaycastHit2D hitResult)
        {
            return VoHelp2D.GetClosestEdge(points, point, out hitResult, true);
        }

        public bool ContainsPoint(Vector2 point)
        {
            return VoHelp2D.IsPointInPolygon(point, this.points);
        }

        public List<Polygon> Slice(Vector2 a, Vector2 b)
        {
            List<List<Vector2>> newPointLists = VoHelp2D.SlicePolygon(points, a, b);
            List<Polygon> ps = new List<Polygon>();

            // An unsplit result returns this same instance, not a copy; zero lists give an empty
            // result.
            if (newPointLists.Count == 1)
            {
                ps.Add(this);
            }
            else
            {
                foreach (List<Vector2> l in newPointLists)
                {
                    ps.Add(new Polygon(l));
                }
            }

            return ps;
        }

        public List<Polygon> Slice(Vector2 a, Vector2 b, float sliceWidth)
        {
            // Cuts along two parallel lines sliceWidth apart, centred on a–b, then drops the strip
            // between them.
            Vector2 delta = (b - a).normalized;

            Vector2 mOne = new Vector2(delta.y, -delta.x);

            Vector2 from1 = a + mOne * sliceWidth * 0.5f;
            Vector2 to1 = b + mOne * sliceWidth * 0.5f;

            Vector2 from2 = a - mOne * sliceWidth * 0.5f;
            Vector2 to2 = b - mOne * sliceWidth * 0.5f;

            List<Polygon> mps = MultiSlice(from2, to2, this.Slice(from1, to1));

            for (int i = 0; i < mps.Count; i++)
            {
                Vector2 center = mps[i].center;

                // A piece equally far from both lines, within 0.01 of squared distance, is taken
                // to be the strip. E.g. width 4: the strip's centre is 2 from each line (4 vs 4,
                // removed), while a piece centred 2 beyond one line is 2 and 6 away (4 vs 36,
                // kept). The i-- re-checks the index after a removal.
                if (VoHelp.IsClose(VoHelp2D.GetSqrDistToLine(from1, to1, center), VoHelp2D.GetSqrDistToLine(from2, to2, center), 0.01f))
                {
                    mps.RemoveAt(i);
                    i--;
                }
            }

            return mps;
        }

        public void SliceOff(Vector2 a, Vector2 b, float addLength = 0)
        {
            // The centroid is taken before the cut, so the kept side is judged against the
            // original shape.
            Vector2 _center = center;

            // addLength extends the cut beyond both ends of a–b.
            if (addLength != 0)
            {
                Vector2 dir = (b - a).normalized;

                a = a - dir * addLength;
                b = b + dir * addLength;
            }

            List<List<Vector2>> _newPolygons = VoHelp2D.SlicePolygon(points, a, b);

            // A line that misses leaves the outline unchanged; when there are more than two
            // pieces, only the first two are compared.
            if (_newPolygons.Count < 2)
            {
                return;
            }

            Polygon _p1 = new Polygon(_newPolygons[0]);
            Polygon _p2 = new Polygon(_newPolygons[1]);

            // Keeps the piece whose centroid is nearer the old one; a tie keeps the second.
            if ((_p1.center - _center).sqrMagnitude < (_p2.center - _center).sqrMagnitude)
            {
                this.points = _p1.points;
            }
            else
            {
                this.points = _p2.points;
            }
        }

        public static List<Polygon> MultiSlice(List<Vector2> a, List<Vector2> b, Polygon polygon)
        {
            List<Polygon> ps = new List<Polygon>();
            // Wraps the single polygon in a list so the list overload can cut it.
            ps.Add(polygon);

            return Polygon.MultiSlice(a, b, ps);
        }

        public static List<Polygon> MultiSlice(List<Vector2> a, List<Vector2> b, List<Polygon> polygons)
        {
            if (a.Count != b.Count)
            {
                Debug.LogError("Mismatched line arrays!");
            }

            // Line i runs from a[i] to b[i]; each cut applies to every piece left by the earlier
            // ones, so crossing cuts multiply the number of pieces.
            for (int i = 0; i < a.Count; i++)
            {
                polygons = Polygon.MultiSlice(a[i], b[i], polygons);
            }

            return polygons;
        }

        public static List<Polygon> MultiSlice(Vector2 a, Vector2 b, List<Polygon> polygons)
        {
            List<Polygon> newPolygons = new List<Polygon>();

            foreach (Polygon p in polygons)
            {
                newPolygons.AddRange(p.Slice(a, b));
            }

            return newPolygons;
        }

        public void DrawGizmos()
        {
            for (int i = 1; i < points.Count; i++)
            {
                Gizmos.DrawLine(points[i - 1], points[i]);
            }

            // Closes the outline; Unity only draws gizmos from a gizmo drawing callback, and an
            // empty list throws here.
            Gizmos.DrawLine(points[points.Count - 1], points[0]);
        }
    }
}
