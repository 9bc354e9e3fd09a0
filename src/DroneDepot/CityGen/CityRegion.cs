/*
 * Holds geometry types for city generation: an oriented rectangle, a triangulated land area that
 * can be sampled by area, and a region bounded by edges that neighbouring regions may share. A
 * region's edges carry their own paths and need not be stored in walk order or direction; the
 * outline getter stitches them into one loop by matching endpoints with VoHelp.IsClose, and
 * isComplete checks whether the first and last edges meet.
 */
using System.Collections.Generic;
using UnityEngine;
using Vodeo;
using System.Linq;

namespace DroneDepot.CityGen
{
    class RotatedBounds
    {
        public float angle;
        public Vector2 origin;
        public Vector2 up;
        public Vector2 right;

        public float width;
        public float height;

        public Vector2 heightUp => up * height;
        public Vector2 widthRight => right * width;

        public Vector2 min => origin;
        /// <summary>
        /// The corner opposite origin, reached by adding both scaled axes.
        /// </summary>
        public Vector2 max => origin + heightUp + widthRight;
        public List<Vector2> path;
    }
    class LandRegion
    {
        public List<Vector2> outline;
        public float totalArea;
        public Vector3[] verts;
        public int[] tris;
        public float[] triArea;

        public int numTris => tris.Length / 3;

        /// <summary>
        /// Area-weighted sampling: p is walked down the triangle list, subtracting each area until
        /// it falls inside one; e.g. areas 2 and 3, totalArea 5 and Random.value 0.6 give p = 3,
        /// which skips triangle 0 and lands in triangle 1. If no triangle takes p, an error is
        /// logged and Vector2.zero returned.
        /// </summary>
        public Vector2 GetRandomPoint()
        {
            float p = totalArea * Random.value;
            for(int i=0;i<numTris;i++)
            {
                if (p < triArea[i])
                {
                    int o = i * 3;
                    var v0 = (Vector2)verts[tris[o + 0]];
                    var v1 = (Vector2)verts[tris[o + 1]];
                    var v2 = (Vector2)verts[tris[o + 2]];
                    return VoHelp2D.GetRandomPointInTriangle(v0, v1, v2);
                }
                p -= triArea[i];
            }
            Debug.LogError("Should never get here.");
            return Vector2.zero;
        }
    }
    class CityRegion
    {
        public class Edge
        {
            public List<Vector2> path;
            public bool canHaveNeighbor;

            public List<CityRegion> regions = new List<CityRegion>();
            public Road road;

            public Vector2 startPoint => path[0];
            public Vector2 endPoint => path[path.Count - 1];

            /// <summary>
            /// Only the first two path points are tested, against exact coordinates 0, mapWidth and
            /// mapHeight, so the path needs at least two points and border points must lie exactly
            /// on those lines.
            /// </summary>
            public bool IsBorder(CityGenerator city)
            {
                if (path[0].x == 0 && path[1].x == 0)
                    return true;
                if (path[0].y == 0 && path[1].y == 0)
                    return true;

                if (path[0].x == city.mapWidth && path[1].x == city.mapWidth)
                    return true;
                if (path[0].y == city.mapHeight && path[1].y == city.mapHeight)
                    return true;

                return false;
            }
        }

        public List<Vector2> carvedOutline;
        public Vector2 voronoiSite;
        public RegionStyle style;

        public List<Edge> edges = new List<Edge>();
        public Edge baseEdge;

        public List<Vector2> outline
        {
            get
            {
                List<Vector2> path = new List<Vector2>();
                
                if (edges.Count == 0) return path;


                var startP = edges[0].path[0];

                int firstDir = 1;
                int edgeIndex = 0;
                int count = 0;
                
                // Ends once every edge has been appended, or earlier on a second mismatch.
                while (count < edges.Count)
                {
                    var edge = edges[edgeIndex.WrapCount(edges.Count)];
                    if (VoHelp.IsClose(edge.startPoint, startP))
                    {
                        for (int i = 0; i < edge.path.Count; i++)
                        {
                            path.Add(edge.path[i]);
                        }
                        startP = edge.endPoint;
                        count++;
                        edgeIndex += firstDir;
                    }
                    else if (VoHelp.IsClose(edge.endPoint, startP))
                    {
                        // Starts before the last index so the shared joint point is not added twice.
                        for (int i = edge.path.Count - 2; i >= 0; i--)
                        {
                            path.Add(edge.path[i]);
                        }
                        startP = edge.startPoint;
                        count++;
                        edgeIndex += firstDir;
                    }
                    else
                    {
                        // On the first mismatch the walk reverses, stepping back past the last
                        // accepted edge and continuing through the list in the other order from
                        // the same point, so edges stored in the opposite circular order still
                        // chain.
                        if (firstDir == 1)
                        {
                            firstDir = -1;
                            edgeIndex -= 2;
                        }
                        else
                        {
                            // A second mismatch means the edges do not form a connected chain; the
                            // partial outline built so far is returned.
                            Debug.LogWarning($"Trying to build outline for incomplete region. Edge #{edges.IndexOf(edge)}");
                            break;
                        }
                    }
                }
                return path;
            }
        }

        public List<CityRegion> neighbors
        {
            get
            {
                List<CityRegion> neighbors = new List<CityRegion>();
                foreach (var edge in edges)
                {
                    // A region sharing several edges with this one appears once per shared edge.
                    neighbors.AddRange(edge.regions.Where(r => r != this));
                }
                return neighbors;
            }
        }

        /// <summary>
        /// Needs at least one edge; all four endpoint pairings are compared because edges may run
        /// either way.
        /// </summary>
        public bool isComplete => 
            VoHelp.IsClose(edges[0].startPoint, edges[edges.Count-1].endPoint) ||
            VoHelp.IsClose(edges[0].startPoint, edges[edges.Count-1].startPoint) ||
            VoHelp.IsClose(edges[0].endPoint, edges[edges.Count-1].startPoint) ||
            VoHelp.IsClose(edges[0].endPoint, edges[edges.Count-1].endPoint);
    }
}
