/*
 * Turns one city block's outline into building footprints and answers questions about its edges.
 * GenerateBuildingsSmall walks each outline edge in turn, cutting it into random-width frontages
 * and pushing each one inward by a clamped depth. GetEdgeStartP and GetEdgeEndP read the per-edge
 * fractions held in each building's edgeSegments. The fractions handed to SetStart and SetEnd use
 * that same per-edge scale from 0 to 1, so buildings made earlier in a pass can narrow the free
 * stretch of later edges. GenerateBuildingsSlice instead cuts a grid of lines across the whole
 * block with Polygon.MultiSlice, and GenerateBuildingSingle turns the block into one building.
 * Sizes come from the shared CityGeneratorOld.I settings.
 */
using System.Collections.Generic;
using UnityEngine;
using Vodeo;

namespace DroneDepot.City.OldGenerator
{
    // Represents a full city block
    public class Lot
    {
        /// <summary>
        /// Read through the CityGeneratorOld.I singleton on every access, so that instance and its
        /// settings must exist before any generation method runs.
        /// </summary>
        private CityGeneratorSettings settings => CityGeneratorOld.I.settings;

        // Polygon representing the entire block
        public Polygon polygon = new Polygon();

        // Buildings inside of this block
        public List<Building> buildings = new List<Building>();

        // Corners on the map (they may be on a road or on a node)
        public List<Location> corners = new List<Location>();

        /// <summary>
        /// The polygon is stored as given, not copied; corners starts empty, so GetRoads returns an
        /// empty list until corners is filled.
        /// </summary>
        public Lot(Polygon polygon)
        {
            this.polygon = polygon;
        }

        /// <summary>
        /// Get a list of roads that are nearby this block
        /// </summary>
        public List<Road> GetRoads()
        {
            // The HashSet drops roads reached from more than one corner, e.g. two corners on the
            // same road, or a node corner whose node touches a road another corner lies on.
            HashSet<Road> roads = new HashSet<Road>();

            foreach (Location c in corners)
            {
                // Null corners are skipped; a corner that is not on a road contributes every road
                // of its node.
                if (c != null)
                {
                    if (c.onRoad) roads.Add(c.road);
                    else
                    {
                        foreach (Road r in c.node.roads)
                        {
                            roads.Add(r);
                        }
                    }
                }
            }

            return new List<Road>(roads);
        }

        /// <summary>
        /// Finds where the free stretch of an edge begins by chaining claimed segments from 0: a
        /// segment counts only if its startP is at or before the reach found so far, and its endP
        /// then pushes the reach forward. Buildings are scanned once in list order, e.g. segments
        /// 0–0.3 then 0.3–0.6 give 0.6, but listed the other way round they give 0.3. An edge with
        /// no claims returns 0.
        /// </summary>
        public float GetEdgeStartP(int edgeIndex)
        {
            float bestP = 0;

            foreach (Building b in buildings)
            {
                if (b.edgeSegments.ContainsKey(edgeIndex))
                {
                    Building.EdgeSegment seg = b.edgeSegments[edgeIndex];
                    if (seg.startP <= bestP)
                    {
                        bestP = Mathf.Max(bestP, seg.endP);
                    }
                }
            }

            return bestP;
        }

        /// <summary>
        /// Mirror of GetEdgeStartP working back from 1: a segment whose endP is at or beyond the
        /// current limit pulls the limit down to its startP, e.g. a single segment 0.8–1 gives 0.8.
        /// An edge with no claims returns 1, which lets GenerateBuildingsSmall's end equal
        /// edgeLength exactly.
        /// </summary>
        public float GetEdgeEndP(int edgeIndex)
        {
            float bestP = 1;

            foreach (Building b in buildings)
            {
                if (b.edgeSegments.ContainsKey(edgeIndex))
                {
                    Building.EdgeSegment seg = b.edgeSegments[edgeIndex];
                    if (seg.endP >= bestP)
                    {
                        bestP = Mathf.Min(bestP, seg.startP);
                    }
                }
            }

            return bestP;
        }

        // Returns the 2 points of the longest side
        public List<Vector2> GetLongestBorder()
        {
            // Starting at float.MinValue makes the first edge win even at zero length; with fewer
            // than two points the two zero vectors come back unchanged.
            float bestSqrLength = float.MinValue;
            List<Vector2> bestLine = new List<Vector2>();
            bestLine.Add(Vector2.zero);
            bestLine.Add(Vector2.zero);

            for (int a = 0; a < polygon.points.Count; a++)
            {
                for (int b = a + 1; b < polygon.points.Count; b++)
                {
                    // Only consecutive pairs and the closing pair (first, last) are edges, so
                    // diagonals are skipped; with two points both tests pick the same single pair.
                    if (b == a + 1 || (a == 0 && b == polygon.points.Count - 1))
                    {
                        float sqrLength = (polygon.points[a] - polygon.points[b]).sqrMagnitude;
                        if (sqrLength > bestSqrLength)
                        {
                            bestSqrLength = sqrLength;
                            bestLine[0] = polygon.points[a];
                            bestLine[1] = polygon.points[b];
                        }
                    }
                }
            }

            return bestLine;
        }

        /// <summary>
        /// Rebuilds the buildings along every edge. Clearing first matters because GetEdgeStartP
        /// and GetEdgeEndP read the buildings list, so leftover ones would block frontage, while
        /// buildings added for earlier edges in this loop do limit later edges.
        /// </summary>
        public void GenerateBuildingsSmall()
        {
            buildings = new List<Building>();
            Vector2 lotCenter = polygon.center;
            // loop edges, generate buildings inside edges, keep track of startP and endP on indexes.

            for (int i = 0; i < polygon.count; i++)
            {
                // Wrapped indices of the previous and next edges; the depth loop relaxes its limit
                // for these two only.
                int pI = (i - 1).WrapCount(polygon.count);
                int nI = (i + 1).WrapCount(polygon.count);

                // All relevant points
                Vector2 aEnd = polygon.GetPoint(i);
                // Edge i runs from aEnd (point i) to aStart (point i+1); bEnd and bStart are the
                // far ends of the previous and next edges, so bEnd–aEnd and aStart–bStart are the
                // neighbouring edges.
                Vector2 aStart = polygon.GetPoint(i + 1);
                Vector2 bEnd = polygon.GetPoint(i - 1);
                Vector2 bStart = polygon.GetPoint(i + 2);

                // Every distance along the edge (start, end, tempStart, tempEnd) is measured from
                // aEnd in this direction.
                Vector2 forward = (aStart - aEnd).normalized;
                Vector2 right = new Vector2(forward.y, -forward.x);

                float edgeLength = (aStart - aEnd).magnitude;

                // Get midpoint of this edge
                Vector2 midpoint = aEnd + forward * edgeLength * 0.5f;

                // Check if right is pointing inwards, otherwise reverse it
                if (Vector2.Dot(right, lotCenter - midpoint) < 0)
                {
                    // Depth is always added along right, so it is flipped to face the centroid;
                    // which perpendicular that turns out to be depends on the outline's winding.
                    right *= -1;
                }

                // The free frontage is the stretch not yet claimed on this edge, converted from
                // fractions to distances.
                float end = edgeLength * GetEdgeEndP(i);
                float start = edgeLength * GetEdgeStartP(i);

                // Each pass makes one building and moves start to its far end; start only grows
                // and is snapped to end when close to it, so the loop finishes.
                while (start < end)
                {
                    Building b = new Building();


                    float tempStart = start;
                    Vector2 pointStart = aEnd + forward * start;
                    start += Random.Range(settings.buildingMinWidth, settings.buildingMaxWidth);

                    // A building that starts on the previous edge's line (within 2 units, as at
                    // the lot corner) gets the maximum width instead of a random one.
                    if (VoHelp2D.GetDistToLine(aEnd, bEnd, pointStart) < 2)
                    {
                        start = tempStart + settings.buildingMaxWidth;
                    }

                    // Snapping, e.g. edge 30 with widths 5–10: the first building sits on the
                    // corner and so reaches 10; the next rolls 8 to 18 (12 left, kept); the next
                    // rolls 9 to 27, leaving 3 < 5, so it takes the rest to 30. Leftovers under
                    // the minimum are absorbed, and a start near the next edge also takes the
                    // rest.
                    if (start >= end)
                    {
                        start = end;
                    }
                    else
                    {
                        if (end - start < settings.buildingMinWidth)
                        {
                            start = end;
                        }
                        else
                        {
                            if (VoHelp2D.GetDistToLine(aStart, bStart, pointStart) < 2)
                            {
                                start = end;
                            }
                        }
                    }

                    float tempEnd = start;
                    Vector2 pointEnd = aEnd + forward * start;
                    // Depth starts as a random target that the loop below can only shrink.
                    float depth = Random.Range(settings.buildingMinDepth, settings.buildingMaxDepth);
                    for (int j = 0; j < polygon.count; j++)
                    {
                        if (i != j)
                        {

                            Vector2 cEnd = polygon.GetPoint(j);
                            Vector2 cStart = polygon.GetPoint(j + 1);

                            float angleMult = 1f;
                            // For the two adjacent edges the limit is relaxed by (angle/90)^3,
                            // never below 1, e.g. 135 gives about 3.4, so an open corner restricts
                            // depth less than a square one.
                            if (j == pI || j == nI)
                            {
                                float a = Mathf.Max(VoHelp2D.GetAngleBetweenLines(aEnd, aStart, cEnd, cStart), 90) / 90;
                                angleMult = Mathf.Pow(a, 3);
                            }

                            // Each facade end is held to half its distance from every other edge,
                            // so buildings facing each other across the lot each take at most half
                            // the gap; an end on the lot corner is exempt, since its distance to
                            // the adjacent edge is zero.
                            if (tempStart > 0)
                                depth = Mathf.Min(depth, VoHelp2D.GetDistToLine(cEnd, cStart, pointStart) * 0.5f * angleMult);

                            if (tempEnd < edgeLength)
                                depth = Mathf.Min(depth, VoHelp2D.GetDistToLine(cEnd, cStart, pointEnd) * 0.5f * angleMult);
                        }

                    }

                    // Floor of half the minimum depth, applied after the clamps, so on tight lots
                    // it can exceed them.
                    depth = Mathf.Max(depth, settings.buildingMinDepth * 0.5f);

                    Vector2 pointStartEnd = pointStart + depth * right;
                    Vector2 pointEndEnd = pointEnd + depth * right;

                    // Outline order is front start, back start, back end, front end; the corner
                    // cases below replace or add back points.
                    b.polygon.points.Add(pointStart);
                    // Fraction along edge i, e.g. 10 on a 30-unit edge gives 0.333.
                    b.SetStart(i, tempStart / edgeLength);


                    // Exactly zero only for the first building when nothing claimed the start of
                    // this edge, so only that building wraps the start corner.
                    if (tempStart == 0)
                    {
                        if (polygon.ContainsPoint(pointStartEnd))
                        {
                            // Back corner inside the lot: project it onto the previous edge and
                            // record on edge i-1 how far that point lies from bEnd.
                            Vector2 intersection = VoHelp2D.GetPointOnLine(bEnd, aEnd, pointStartEnd);
                            b.polygon.points.Add(intersection);

                            b.SetStart(((i - 1).WrapCount(polygon.count)), GetPointP(bEnd, aEnd, intersection));

                            b.polygon.points.Add(pointStartEnd);
                        }
                        else
                        {
                            // Back corner outside, as at a sharp corner: the back start is taken
                            // from pointEndEnd projected onto the previous edge, pointStartEnd is
                            // left out, and the facade is widened to the foot of a point one
                            // maximum width further along the new back line.
                            Vector2 pointStartDepth = VoHelp2D.GetPointOnLine(bEnd, aEnd, pointEndEnd);
                            b.polygon.points.Add(pointStartDepth);

                            b.SetStart(((i - 1).WrapCount(polygon.count)), GetPointP(bEnd, aEnd, pointStartDepth));

                            Vector2 fw = (pointEndEnd - pointStartDepth).normalized;
                            if (Vector2.Dot(fw, lotCenter - pointStartDepth) < 0)
                                fw *= -1;

                            Vector2 from = pointStartDepth + fw * settings.buildingMaxWidth;

                            Vector2 intersection = VoHelp2D.GetPointOnLine(aEnd, aStart, from);
                            float newDepth = (from - intersection).magnitude;

                            float inter = (aEnd - intersection).magnitude;
                            // This only ever widens the building, and the same snapping to end is
                            // reapplied.
                            if (inter > start)
                            {
                                start = inter;
                                if (start >= end)
                                {
                                    start = end;
                                }
                                else
                                {
                                    if (end - start < settings.buildingMinWidth)
                                    {
                                        start = end;
                                    }
                                }

                                tempEnd = start;
                                pointEnd = aEnd + forward * start;
                                pointEndEnd = pointEnd + newDepth * right;
                            }
                        }
                    }
                    else
                    {
                        b.polygon.points.Add(pointStartEnd);
                    }

                    // Exact match only when GetEdgeEndP gave 1 and the building was snapped to
                    // end, so only the last building wraps the end corner.
                    if (tempEnd == edgeLength)
                    {
                        if (polygon.ContainsPoint(pointEndEnd))
                        {
                            // Back end inside: add it, then its projection onto the next edge, and
                            // record on edge i+1 the fraction measured from aStart.
                            Vector2 intersection = VoHelp2D.GetPointOnLine(aStart, bStart, pointEndEnd);
                            b.polygon.points.Add(pointEndEnd);
                            b.polygon.points.Add(intersection);

                            b.SetEnd(((i + 1).WrapCount(polygon.count)), GetPointP(aStart, bStart, intersection));
                        }
                        else
                        {
                            // Back end outside: a single point, pointStartEnd projected onto the
                            // next edge, closes the back.
                            Vector2 intersection = VoHelp2D.GetPointOnLine(aStart, bStart, pointStartEnd);
                            b.polygon.points.Add(intersection);
                            b.SetEnd(((i + 1).WrapCount(polygon.count)), GetPointP(aStart, bStart, intersection));
                        }
                    }
                    else
                    {
                        b.polygon.points.Add(pointEndEnd);
                    }

                    b.polygon.points.Add(pointEnd);
                    // Returns the outline to the frontage and records where the building ends on
                    // edge i.
                    b.SetEnd(i, tempEnd / edgeLength);
                    buildings.Add(b);
                }

            }
        }

        /// <summary>
        /// Given start and end points, calculate how far it is along its edge
        /// </summary>
        float GetPointP(Vector2 edgeA, Vector2 edgeB, Vector2 pointP)
        {
            // Unsigned distance from edgeA over the edge length, e.g. 3 units along a 12-unit edge
            // gives 0.25; a zero-length edge divides by zero.
            return (edgeA - pointP).magnitude / (edgeA - edgeB).magnitude;
        }

        /// <summary>
        /// Generates buildings along the lot's longest edge.
        /// </summary>
        public void GenerateBuildingsSlice()
        {
            List<Vector2> aList = new List<Vector2>();
            List<Vector2> bList = new List<Vector2>();

            List<Vector2> border = GetLongestBorder();
            Vector2 forward = border[1] - border[0];
            forward = forward.normalized;
            // Making forward point toward positive x keeps the cut layout the same whichever end
            // GetLongestBorder returned first.
            if (forward.x < 0)
                forward *= -1;

            Vector2 right = new Vector2(forward.y, -forward.x);
            float length = (border[0] - border[1]).magnitude;
            float width = length;
            // The cuts span a square whose side is the longest border, centred on the centroid;
            // start is its corner at zero along both forward and right.
            Vector2 start = polygon.center - forward * length * 0.5f - right * width * 0.5f;

            float tempLength = 0;
            while (tempLength < length)
            {
                tempLength += Random.Range(settings.buildingMinWidth, settings.buildingMaxWidth);

                // E.g. length 25 with widths 5–10: rolls reach 7 and 15, then 23 > 20 stops the
                // loop, so cuts fall at 7 and 15 and the last piece keeps the remaining 10; no
                // leftover under the minimum width is cut off.
                if (tempLength > length - settings.buildingMinWidth || tempLength > length)
                {
                    break;
                }

                // Each cross cut spans the square's full width and overshoots it by 0.1 on both
                // sides.
                aList.Add(start + forward * tempLength - right * 0.1f);
                bList.Add(start + forward * tempLength + right * (width + 0.1f));
            }
                      
            // One lengthwise cut down the middle, overshooting 10 at each end, splits every strip
            // into two back-to-back rows.
            aList.Add(start + right * width * 0.5f - forward * 10f);
            bList.Add(start + right * width * 0.5f + forward * (length + 10));

            // Cuts are applied in list order, each one to all pieces left by the previous cuts.
            List<Polygon> polygonsNew = Polygon.MultiSlice(aList, bList, polygon);

            foreach (Polygon p in polygonsNew)
            {

                float w = p.width;
                // A piece is dropped when its bounding-box width or height is below both the
                // minimum width and the minimum depth; buildings is appended to, not cleared.
                if (w < settings.buildingMinWidth && w < settings.buildingMinDepth) continue;
                float h = p.height;
                if (h < settings.buildingMinWidth && h < settings.buildingMinDepth) continue;

                buildings.Add(new Building(p));
            }
        }

        public void GenerateBuildingSingle()
        {
            // Appends the lot's own Polygon object as one building, without clearing earlier
            // buildings.
            buildings.Add(new Building(polygon));
        }

        public void GenerateBuildingRural()
        {
            // Rural buildings not really a thing
        }
    }
}
