/*
 * A circular area with a center, the node it snaps to, and the clusters it shares highways with.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneDepot.City.OldGenerator
{
    public class Cluster
    {
        public Vector2 center;
        public MapNode centerNode;
        public float radius;

        public List<Cluster> connections = new List<Cluster>();
    }
}
