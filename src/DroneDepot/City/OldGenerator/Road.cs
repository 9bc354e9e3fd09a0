using System.Collections.Generic;
using UnityEngine;
using Vodeo;
using static Vodeo.VoHelp2D;

namespace DroneDepot.City.OldGenerator
{
    /// <summary>
    /// Road. Essentially a citygrid connection that traverses nodes rather than cities.
    /// Exists only on the roadGrid instance of RoadGenerator.
    /// </summary>
    public class Road
    {
        private CityGeneratorSettings settings => CityGeneratorOld.I.settings;

        public RoadNode node1, node2;
        public Vector2 dir1, dir2;

        // Length of road
        public float length { get; private set; }

        // Width of road
        public float width { get; private set; }

        // Validity state of road
        public bool isValid { get; private set; }

        public List<Location> attachedLocations = new List<Location>();

        public Road(RoadNode node1, RoadNode node2, float width)
        {
            this.node1 = node1;
            this.node2 = node2;
            this.width = width;
            // Length is node centre to node centre, both node radii lying inside it, so parameter
            // 0..1 spans node point to node point.
            this.length = (node1.point - node2.point).magnitude;

            node1.AddRoad(this);
            node2.AddRoad(this);

            isValid = true;
        }

        /// <summary>
        /// Get position on road with parameter. 
        /// Function smartly uses node points if parameter is out of bounds.
        /// </summary>
        public Vector2 GetPosition(float p)
        {
            float vLength = p * length;

            // Inside either node's radius the position snaps to that node's centre.
            if (vLength < this.node1.radius)
                return this.node1.point;

            if (vLength > this.length - this.node2.radius)
                return this.node2.point;

            return this.GetEntryPoint(this.node1) + this.GetForwardFromNode(this.node1) * (vLength - node1.radius);
        }

        /// <summary>
        /// Given one node, returns the other
        /// </summary>
        public RoadNode GetOtherNode(RoadNode node)
        {
            if (node == node1) return node2;
            if (node == node2) return node1;
            return null;
        }

        public Vector2 GetNodeDir(RoadNode node)
        {
            if (node == node1)
            {
                return dir1;
            }

            if (node == node2)
            {
                return dir2;
            }

            Debug.LogError("Getting dir from node not on this road");
            return Vector2.zero;
        }

        public Vector2 GetEntryPoint(RoadNode node)
        {
            if (node == node1)
            {
                return node.point + dir1 * node.radius;
            }

            if (node == node2)
            {
                return node.point + dir2 * node.radius;
            }

            Debug.LogError("Getting entry from node not on this road");
            return Vector2.zero;
        }

        public float GetSideOfLine(Vector2 queryPoint)
        {
            return Mathf.Sign((node2.point.x - node1.point.x) * (queryPoint.y - node1.point.y) - (node2.point.y - node1.point.y) * (queryPoint.x - node1.point.x));
        }

        /// <summary>
        /// Given a node, returns the forward direction the road facing that node
        /// </summary>
        public Vector2 GetForwardFromNode(RoadNode node)
        {
            if (node == node1) return (GetEntryPoint(node2) - GetEntryPoint(node1)).normalized;
            if (node == node2) return (GetEntryPoint(node1) - GetEntryPoint(node2)).normalized;
            return Vector2.zero;
        }

        public Vector2 GetRightFromNode(RoadNode node)
        {
            Vector2 f = GetForwardFromNode(node);
            return new Vector2(f.y, -f.x);
        }

        public Location GetLocationOnRoad(Vector2 fromPoint, float maxDist = -1)
        {
            Vector2 t1 = GetEntryPoint(node1);
            Vector2 t2 = GetEntryPoint(node2);
            Vector2 tPoint = GetPointOnLine(t1, t2, fromPoint);

            Location rLoc = default;

            // A projection clamped to an entry point means the closest place is the node itself,
            // so a node location is returned.
            if (tPoint == t1)
            {
                tPoint = node1.point;
                rLoc = new Location(this.node1);
            }
            else if (tPoint == t2)
            {
                tPoint = node2.point;
                rLoc = new Location(this.node2);
            }
            else
            {
                // The parameter is measured from node1's centre to match GetPosition, so
                // node1.radius is added back.
                float l = (tPoint - t1).magnitude + this.node1.radius;
                rLoc = new Location(this, Mathf.Clamp01(l / length));
            }

            // A negative maxDist turns off the distance check.
            if (maxDist >= 0)
            {
                if ((tPoint - fromPoint).sqrMagnitude > maxDist * maxDist)
                    return null;
            }

            return rLoc;
        }

        public void Invalidate()
        {
            isValid = false;
        }
    }
}
