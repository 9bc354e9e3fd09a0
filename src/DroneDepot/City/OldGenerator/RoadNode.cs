/*
 * Models a point in the old generator's road graph: each node keeps its position, a radius and the
 * roads touching it, and answers adjacency queries by scanning that list. The constructor reads
 * the road width through CityGeneratorOld.I.settings, so that shared instance must exist before
 * any node is made. AddRoad fills only the direction for this node's end of the road, so both end
 * nodes must add a road for dir1 and dir2 to be set.
 */
using System.Collections.Generic;
using Vodeo;
using UnityEngine;
using System.Linq;

namespace DroneDepot.City.OldGenerator
{
    public class RoadNode
    {
        public Vector2 point { get; set; }
        public float radius { get; set; }
        public bool isValid { get; private set; }

        private CityGeneratorSettings settings => CityGeneratorOld.I.settings;
        public List<Road> roads = new List<Road>();
        public List<Location> attachedLocations = new List<Location>();

        public RoadNode(Vector2 point)
        {
            this.point = point;
            this.radius = settings.roadWidth;
            this.isValid = true;
        }

        /// <summary>
        /// Stores the unit vector pointing away from this node along the road; e.g. node1 at (0,0)
        /// and node2 at (3,4) give dir1 = (0.6, 0.8). Duplicate roads are not checked.
        /// </summary>
        public void AddRoad(Road road)
        {
            if (road.node1 == null || road.node2 == null)
            {
                Debug.LogError($"Adding invalid road");
            }
            if (road.node1 == this)
            {
                road.dir1 = (road.node2.point - road.node1.point).normalized;
            }
            else if (road.node2 == this)
            {
                road.dir2 = (road.node1.point - road.node2.point).normalized;
            }
            else
            {
                Debug.LogError("Adding road to node that is not connected!");
            }
            roads.Add(road);
        }

        public bool IsConnected(RoadNode toNode)
        {
            return GetRoad(toNode) != null;
        }

        /// <summary>
        /// Linear scan returning the first road whose far end is toNode, or null when none is
        /// found.
        /// </summary>
        public Road GetRoad(RoadNode toNode)
        {
            foreach (var road in roads)
            {
                if (road.GetOtherNode(this) == toNode)
                    return road;
            }
            return null;
        }
        public void SortConnections()
        {
            // Assigns a new sorted list, so any reference held to the old roads list keeps the
            // previous order.
            roads = roads.OrderBy(r => r.GetNodeDir(this).GetAngle().WrapAngle()).ToList();
        }

        public List<RoadNode> GetNeighbors()
        {
            List<RoadNode> neighbors = new List<RoadNode>();
            foreach (var road in roads)
            {
                neighbors.Add(road.GetOtherNode(this));
            }
            return neighbors;
        }

        /// <summary>
        /// The hash depends only on point, so moving a node while it sits in a hash-based
        /// collection would leave it under a stale hash.
        /// </summary>
        public override int GetHashCode()
        {
            return CityGeneratorOld.Hash(point);
        }
    }
}
