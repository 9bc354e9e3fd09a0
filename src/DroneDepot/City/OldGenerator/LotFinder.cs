/*
 * Derives a block's buildable outline from the ring of map nodes around it. mapNodes holds the
 * ring, and mapBorders rebuilds the connection list from it on every read, pairing each node with
 * the next and closing the loop between the first and the last. CalculatePolygon first pushes each
 * node's corner away from its two roads by half their widths plus roadWidth. It then cuts a
 * straight line across every corner that landed inside the node's intersection radius.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vodeo;
using static Vodeo.VoHelp;
using static Vodeo.VoHelp2D;

namespace DroneDepot.City.OldGenerator
{
    public class LotFinder
    {
        // Polygon of this block of the city
        public Polygon polygon { get; private set; } = null;

        // Returns corresponding citynodes, in counter clockwise order
        public List<MapNode> mapNodes = new List<MapNode>();

        // Returns corresponding border lines, in counter clockwise order.
        // Line start is always left of mapNodes[i]
        // Line end is always right of mapNodes[(i+1)%mapNodes.Count]
        public List<MapConnection> mapBorders
        {
            get
            {
                // Entry i links nodes i and i+1, and the last entry links node 0 to the final
                // node; an entry is null where GetConnection finds no link, and an empty mapNodes
                // throws.
                List<MapConnection> a = new List<MapConnection>();
                for (int i = 1; i < mapNodes.Count; i++)
                {
                    a.Add(mapNodes[i - 1].GetConnection(mapNodes[i]));
                }

                a.Add(mapNodes[0].GetConnection(mapNodes[mapNodes.Count - 1]));
                return a;
            }
        }

        public Vector2 min
        {
            get
            {
                // With no nodes, min stays at float.MaxValue and max at float.MinValue.
                Vector2 a = new Vector2(float.MaxValue, float.MaxValue);
                foreach (MapNode n in mapNodes)
                {
                    a.x = Mathf.Min(n.point.x, a.x);
                    a.y = Mathf.Min(n.point.y, a.y);
                }
                return a;
            }
        }
        public Vector2 max
        {
            get
            {
                Vector2 a = new Vector2(float.MinValue, float.MinValue);
                foreach (MapNode n in mapNodes)
                {
                    a.x = Mathf.Max(n.point.x, a.x);
                    a.y = Mathf.Max(n.point.y, a.y);
                }
                return a;
            }
        }

        private CityGeneratorSettings settings => CityGeneratorOld.I.settings;

        public void CalculatePolygon()
        {
            polygon = new Polygon();
            polygon.points = new List<Vector2>();

            List<int> potentialRemovals = new List<int>();

            // mapBorders is rebuilt three times per pass here, and it must hold one entry per node
            // for the indices to line up.
            for (int i = 0; i < mapBorders.Count; i++)
            {
                MapConnection bRight = mapBorders[i];
                MapConnection bLeft = mapBorders[i == 0 ? mapBorders.Count - 1 : i - 1];
                MapNode pivotNode = mapNodes[i];

                Vector2 forwardRight = bRight.GetForwardFromNode(pivotNode);
                Vector2 forwardLeft = bLeft.GetForwardFromNode(pivotNode);

                // Moves along each road by half the other road's width plus roadWidth, which at a
                // right angle is exactly the inset from both roads. E.g. two width-0 connections
                // with roadWidth 4: at 90 degrees the offset is about 2.83, above the radius of 2;
                // at 150 degrees it is about 1.04, so the corner is flagged.
                Vector2 newPoint = (bRight.width + settings.roadWidth) * 0.5f * forwardLeft + (bLeft.width + settings.roadWidth) * 0.5f * forwardRight;

                float intersectionRadiusPivot = (pivotNode.GetMaxConnectionWidth() + settings.roadWidth) * 0.5f;

                if (newPoint.magnitude < intersectionRadiusPivot)
                {
                    potentialRemovals.Add(i);
                }

                // Flagged corners are still added and only trimmed once every corner exists, since
                // SliceOff works on the complete outline.
                polygon.points.Add(pivotNode.point + newPoint);
            }

            foreach (int i in potentialRemovals)
            {
                MapNode pivotNode = mapNodes[i];
                MapNode pivotPreviousNode = mapNodes[(i - 1).Wrap(0, mapNodes.Count)];
                MapNode pivotNextNode = mapNodes[(i + 1).Wrap(0, mapNodes.Count)];

                Vector2 delta1 = (pivotPreviousNode.point - pivotNode.point).normalized;
                Vector2 delta2 = (pivotNextNode.point - pivotNode.point).normalized;
                // mid points away from the two neighbours; the cut sits radius units from the node
                // toward them, 10 units long across that direction, and SliceOff keeps the piece
                // whose centroid stays nearest the old one.
                Vector2 mid = -((delta1 + delta2) * 0.5f).normalized;

                Vector2 mMid1 = new Vector2(mid.y, -mid.x);
                float intersectionRadiusPivot = (pivotNode.GetMaxConnectionWidth() + settings.roadWidth) * 0.5f;

                Vector2 mFrom = pivotNode.point - mid * intersectionRadiusPivot + mMid1 * 5;
                Vector2 mTo = pivotNode.point - mid * intersectionRadiusPivot - mMid1 * 5;

                polygon.SliceOff(mFrom, mTo);
            }
        }
    }
}
