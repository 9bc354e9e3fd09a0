/*
 * Derives a polygon's area and winding from one shoelace sum over its vertex list, which the
 * constructor keeps by reference.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delaunay.Geo
{
	public sealed class Polygon
	{
        private List<Vector2> _vertices;

        public Polygon(List<Vector2> vertices)
        {
            _vertices = vertices;
        }

        public float Area()
        {
                return Mathf.Abs(SignedDoubleArea() * 0.5f);
        }

		/// <summary>
		/// In a y-up frame a negative sum means clockwise and a positive one counterclockwise;
		/// zero, as with collinear vertices or fewer than three, gives NONE.
		/// </summary>
		public Winding Winding()
        {
            float signedDoubleArea = SignedDoubleArea();

            if (signedDoubleArea < 0)
            {
                return Geo.Winding.CLOCKWISE;
            }
            if (signedDoubleArea > 0)
            {
                return Geo.Winding.COUNTERCLOCKWISE;
            }

            return Geo.Winding.NONE;
        }

        /// <summary>
        /// Adds x0*y1 - x1*y0 for each edge, wrapping the last vertex back to the first; the unit
        /// square (0,0),(1,0),(1,1),(0,1) sums to 2, twice its area, and an empty list gives 0.
        /// </summary>
        private float SignedDoubleArea()
        {
            int index0, index1;
            int count = _vertices.Count;
            Vector2 vertex0, vertex1;
            float signedDoubleArea = 0;

            for (index0 = 0; index0 < count; ++index0)
            {
                index1 = (index0 + 1) % count;
                vertex0 = _vertices[index0];
                vertex1 = _vertices[index1];
                signedDoubleArea += vertex0.x * vertex1.y - vertex1.x * vertex0.y;
            }
            return signedDoubleArea;
        }
    }
}
