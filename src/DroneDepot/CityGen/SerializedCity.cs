/*
 * Flat, Unity-serializable snapshot of a generated city, holding neighborhoods, road nodes, the
 * connections between them, lots and depots in public lists. Objects point to each other by uint
 * id rather than by reference. A node's connection list, a connection's two endpoints and a lot's
 * neighborhood and connection are therefore found by looking the id up in these lists.
 */
using System.Collections.Generic;
using UnityEngine;
using DroneDepot.CityGen;
using Vodeo;


namespace DroneDepot.CityGen
{
    [System.Serializable]
    public class SerializedCity : SerializableState
    {
        public List<Neighborhood> neighborhoods;
        public List<Node> nodes;
        public List<NodeConnection> connections;
        public List<Lot> lots;
        public List<Depot> depots;

        [System.Serializable]
        public class Node
        {
            public uint id;
            public Vector2 position;
            public List<uint> connections;
        }

        [System.Serializable]
        public class NodeConnection
        {
            public uint id;
            public uint node1;
            public uint node2;
            public int size;
            public float speed;
            public List<Vector2> path;

            /// <summary>
            /// Compares ids only, so either endpoint matches; passing null throws when id is read.
            /// </summary>
            public bool HasNode(Node node)
            {
                return this.node1 == node.id || this.node2 == node.id;
            }
        }
        
        [System.Serializable]
        public class Lot
        {
            public uint id;
            public uint neighborhood;
            public uint connection;
            public float connectionP;
            public Vector2 position;
        }
    
        [System.Serializable]
        public class Neighborhood
        {
            public uint id;
            public List<Vector2> outline;
        }
        
        [System.Serializable]
        public class Depot
        {
            public uint id;
            public Vector2 position;
        }
    }
}
