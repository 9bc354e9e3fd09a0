using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vodeo;

namespace DroneDepot.City.OldGenerator
{
    public class MapNode
    {
        private CityGeneratorSettings settings => CityGeneratorOld.I.settings;

        // Connections this node has with other nodes
        public List<MapConnection> connections = new List<MapConnection>();

        // Point of this node
        public Vector2 point { get; set; }

        // Validity state of node
        public bool isValid { get; private set; }

        // The road node along the road that this map node is attached to (if there is one)
        public RoadNode roadNode = null;

        public MapNode(Vector2 point)
        {
            this.point = point;
            isValid = true;
        }

        /// <summary>
        /// Invalidates node, marking it to be removed when cleaning up citygrid
        /// </summary>
        public void Invalidate()
        {
            isValid = false;
        }

        /// <summary>
        /// Gets the connection with a given node. Returns null if there isn't one.
        /// </summary>
        public MapConnection GetConnection(MapNode otherNode)
        {
            foreach (MapConnection c in connections)
            {
                if (c.GetOtherNode(this) == otherNode)
                {
                    return c;
                }
            }
            return null;
        }

        public void SortConnections()
        {
            // Orders connections by the angle toward the other node. This must be kept after any
            // change to connections, because loop walking relies on it.
            connections = connections
                .OrderBy(c => VoHelp.WrapAngle(VoHelp2D.GetAngle(c.GetOtherNode(this).point - point)))
                .ToList();
        }

        public List<MapNode> GetNeighbors()
        {
            List<MapNode> nodes = new List<MapNode>();

            foreach (MapConnection c in connections)
            {
                nodes.Add(c.GetOtherNode(this));
            }

            return nodes;
        }

        /// <summary>
        /// Takes the connection just before the incoming one in angle order, wrapping to the last
        /// entry. Walking this way traces one block face. It expects fromNode to be connected,
        /// because a missing connection gives index -1, which wraps to the last entry.
        /// </summary>
        public MapNode GetNextNodeInLoop(MapNode fromNode)
        {
            MapConnection fromConnection = this.GetConnection(fromNode);
            int ind = connections.IndexOf(fromConnection) - 1;
            if (ind < 0) ind = connections.Count - 1;
            return connections[ind].GetOtherNode(this);
        }

        /// <summary>
        /// Returns the width of the road that is the widest among all the attached roads.
        /// </summary>
        public float GetMaxConnectionWidth()
        {
            float maxWidth = 0;

            foreach (MapConnection c in connections)
            {
                maxWidth = Mathf.Max(c.width, maxWidth);
            }

            return maxWidth;
        }

        /// <summary>
        /// Max connection width, but takes only non-river connections into account
        /// </summary>
        public float GetIntersectionRadius()
        {
            float maxWidth = 0;

            foreach (MapConnection c in connections)
            {
                if (c.type != MapConnection.Type.RIVER)
                    maxWidth = Mathf.Max(c.width, maxWidth);
            }

            // At least half a road width, even when the node has only rivers or plain connections.
            return Mathf.Max(maxWidth, settings.roadWidth) * 0.5f;
        }

        public bool IsConnected(MapNode otherNode)
        {
            return this.GetConnection(otherNode) != null;
        }

        /// <summary>
        /// Checks whether a node is on the edge of the map or not
        /// </summary>
        public bool IsEdgeNode()
        {
            // Uses exact float equality, so only nodes placed exactly on the map border count as
            // edge nodes.
            return point.x == 0 || point.x == settings.mapWidth || point.y == 0 || point.y == settings.mapHeight;
        }

        // This is used in FindIntersections to prevent duplicate intersections
        // Does not use base.GetHashCode because two nodes never have the same position,
        // while two vectors could potentially have the same hashcode
        public override int GetHashCode()
        {
            return CityGeneratorOld.Hash(point);
        }
    }
}
