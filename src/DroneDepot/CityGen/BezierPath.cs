/*
 * Stores a piecewise cubic Bezier curve as a flat control-point list where segment i uses points
 * 3i to 3i+3, so neighbouring segments share an anchor. Curves are built from polylines by
 * FromPath, can be made to wander by AddNoise, and are sampled into point lists by GetSegmentPath
 * or GetPath. AddNoise draws from UnityEngine.Random, so its output depends on that global
 * generator's state.
 */
using System.Collections.Generic;
using UnityEngine;
using Vodeo;

namespace DroneDepot.CityGen
{
    public class BezierPath
    {
        /// <summary>
        /// A well-formed list has 3n+1 points and integer division gives n; e.g. 7 points make 2
        /// segments.
        /// </summary>
        public int numSegments => points.Count / 3;
        public List<Vector2> points = new List<Vector2>();

        /// <summary>
        /// Requires at least segment*3+4 points; p runs from 0 at the segment's start anchor to 1
        /// at its end anchor.
        /// </summary>
        public Vector2 EvalSegment(int segment, float p)
        {
            int startPoint = segment * 3;
            return VoHelp2D.EvalBezier(p, points[startPoint], points[startPoint + 1], points[startPoint + 2], points[startPoint + 3]);
        }

        public List<Vector2> GetSegmentPath(int index, int resolution = 20)
        {
            List<Vector2> path = new List<Vector2>();
            for (float j = 0; j <= resolution; j++)
            {
                float trackp = j/resolution;
                path.Add(EvalSegment(index, trackp));
            }
            return path;
        }
        /// <summary>
        /// Yields numSegments*resolution+1 points; e.g. 2 segments at resolution 20 give 41.
        /// </summary>
        public List<Vector2> GetPath(int resolution = 20)
        {
            List<Vector2> path = new List<Vector2>();

            for (int i = 0; i < numSegments; i++)
            {
                for (float j = 0; j <= resolution; j++)
                {
                    // we want to skip the first point of each segment, that becomes the last point of the prior one
                    if (j == 0 && i > 0) continue;

                    float trackp = j/resolution;
                    path.Add(EvalSegment(i, trackp));
                }
            }
            return path;
        }
        
        /// <summary>
        /// Returns a new path with some random noise added.
        /// </summary>
        public static BezierPath AddNoise(BezierPath original, float meanderIntensity = 1f)
        {
            BezierPath path = new BezierPath();

            // Each original segment is split at its midpoint into two new segments, so the result
            // has twice as many segments and 6n+1 points.
            for (int i = 0; i < original.numSegments; i++)
            {
                Vector2 p0 = original.EvalSegment(i, 0);
                Vector2 p05 = original.EvalSegment(i, 0.5f);
                Vector2 p1 = original.EvalSegment(i, 1);

                if (i == 0)
                    path.points.Add(p0);

                Vector2 noiseP0 = GetNoisyCenter(p0, p05);
                Vector2 noiseP1 = GetNoisyCenter(p05, p1);

                path.points.Add(noiseP0);
                path.points.Add(noiseP0);
                path.points.Add(p05);

                path.points.Add(noiseP1);
                path.points.Add(noiseP1);
                path.points.Add(p1);
            }

            // A path with no segments stays empty.
            if (path.points.Count == 0)
                return path;

            // Collapse the outer handles onto the end anchors so the path's two ends are left
            // unaltered.
            path.points[1] = path.points[0];
            path.points[path.points.Count - 2] = path.points[path.points.Count - 1];

            // Visits every interior anchor, leaving both ends fixed. The tangent is the mean of
            // the incoming and outgoing handle offsets; e.g. anchors (0,0),(2,0),(4,0) with
            // handles (1,0) and (3,0) give bezierDir (-1,0).
            for (int i = 3; i < path.points.Count - 3; i += 3)
            {
                Vector2 prevDelta = path.points[i-1] - path.points[i];
                Vector2 nextDelta = path.points[i] - path.points[i+1];
                Vector2 bezierDir = (prevDelta + nextDelta)*.5f;

                Vector2 offsetDir = bezierDir.GetPerpendicularVector(Random.value > .5f);

                // Shifts the anchor to a randomly chosen side by the perpendicular scaled by a
                // random fraction and meanderIntensity.
                path.points[i] += offsetDir * Random.value * meanderIntensity;

                // Handles are rebuilt mirrored around the moved anchor, keeping them collinear and
                // equal in length so the curve stays smooth through the joint.
                path.points[i-1] = path.points[i] + bezierDir;
                path.points[i+1] = path.points[i] - bezierDir;
            }

            Vector2 GetNoisyCenter(Vector2 p0, Vector2 p1)
            {
                return (p0 + p1) * .5f;
            }
            
            return path;
        }

        public static BezierPath FromPath(List<Vector2> path)
        {
            // Each polyline edge becomes one segment with both handles at the edge midpoint, so
            // the curve follows the straight edge; three input points yield seven control points,
            // and fewer than two give an empty path.
            BezierPath newPath = new BezierPath();
            if (path.Count >= 2)
            {
                for (int j = 1; j < path.Count; j++)
                {   
                    var prevPoint = path[j-1];
                    var thisPoint = path[j];
                    var centerPoint = (prevPoint + thisPoint)*.5f;
                    newPath.points.Add(prevPoint);
                    newPath.points.Add(centerPoint);
                    newPath.points.Add(centerPoint);
                }
                newPath.points.Add(path[path.Count - 1]);
            }
            return newPath;
        }
    }
}
