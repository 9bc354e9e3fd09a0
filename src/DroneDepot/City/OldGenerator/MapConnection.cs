using System.Collections.Generic;
using UnityEngine;
using Vodeo;

namespace DroneDepot.City.OldGenerator
{
    public class MapConnection
    {
        // Nodes that this connection links
        public MapNode node1, node2;
        public float dist = 0;

        /// <summary>
        /// A side with no lot means this connection borders the outside of the map.
        /// </summary>
        public bool isEdge => leftLot == null || rightLot == null;

        public enum Type
        {
            NONE,
            RIVER,
            HIGHWAY
        }

        public Type type = Type.NONE;

        public bool isValid
        {
            get
            {
                if (node1 == null || node2 == null) return false;
                if (!node1.isValid || !node2.isValid) return false;
                return true;
            }
        }

        private CityGeneratorSettings settings => CityGeneratorOld.I.settings;

        // These will be null if the connection links to outside the map
        public LotFinder leftLot;
        public LotFinder rightLot;

        /// <summary>
        /// The actual width of the connection
        /// </summary>
        public float width
        {
            get
            {
                switch (type)
                {
                    case Type.RIVER:
                        // A river is flanked by a road on each side, so its width includes two
                        // road widths.
                        return settings.riverWidth + settings.roadWidth * 2;
                    case Type.HIGHWAY:
                        // Highway width grows with weight but is capped at highwayMaxWidth. Plain
                        // connections report width 0.
                        return Mathf.Min(weight * settings.highwayWidthAdd, settings.highwayMaxWidth);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Weight is how valuable it is, for example a main highway would have a weight of 5
        /// This weight is used when storing helper paths, to determine which ones may get overriden when out of space
        /// </summary>
        public float weight = 1;

        /// <summary>
        /// Whether or not this connection is traversable with A*, used for roads
        /// </summary>
        public bool canTraverse = true;

        /// <summary>
        /// Forward is from node 1 to node 2
        /// </summary>
        public Vector2 forward
        {
            get
            {
                return (node2.point - node1.point).normalized;
            }
        }

        /// <summary>
        /// Right is rotated forward by -90 degrees.
        /// </summary>
        public Vector2 right
        {
            get
            {
                Vector2 f = forward;
                return new Vector2(f.y, -f.x);
            }
        }

        /// <summary>
        /// The center of the entire connection.
        /// </summary>
        public Vector2 center
        {
            get
            {
                return (node1.point + node2.point) * 0.5f;
            }
        }

        /// <summary>
        /// Use this function to calculate distance instead of the built-in one
        /// That way the alogithm for caluclating distance can be easily
        /// optomized and changed later
        /// </summary>
        public void CalculateDist()
        {
            dist = (node1.point - node2.point).magnitude;
        }

        // Given one node, returns the other
        public MapNode GetOtherNode(MapNode node)
        {
            if (node == node1) return node2;
            if (node == node2) return node1;
            return null;
        }

        public float GetSideOfLine(Vector2 queryPoint)
        {
            // Sign of the 2D cross product: positive on the left of node1→node2, negative on the
            // right, and 0 on the line.
            return Mathf.Sign((node2.point.x - node1.point.x) * (queryPoint.y - node1.point.y) - (node2.point.y - node1.point.y) * (queryPoint.x - node1.point.x));
        }

        public Vector2 GetForwardFromNode(MapNode node)
        {
            if (node == node1) return forward;
            if (node == node2) return -forward;
            // Zero for a node not on this connection, so callers scaling by it get no offset.
            return Vector2.zero;
        }

        public static MapConnection Connect(MapNode node1, MapNode node2, CityGeneratorOld cityGenerator)
        {
            // Connecting already connected nodes is only logged. A duplicate connection is still
            // created.
            if (node1.IsConnected(node2))
            {
                Debug.LogError("Trying to connect nodes that are already connected");
            }

            MapConnection con = new MapConnection();

            con.node1 = node1;
            con.node2 = node2;
            con.CalculateDist();

            node1.connections.Add(con);
            node2.connections.Add(con);
            cityGenerator.connections.Add(con);
            // Both ends are re-sorted by angle, because walking the lot loop with
            // GetNextNodeInLoop depends on that order.
            node1.SortConnections();
            node2.SortConnections();
            return con;
        }

        public static void Disconnect(MapNode node1, MapNode node2, CityGeneratorOld cityGenerator)
        {
            MapConnection con = node1.GetConnection(node2);

            if (con == null)
            {
                Debug.LogWarning("Trying to disconnect nodes that are not connected");
                return;
            }

            node1.connections.Remove(con);
            node2.connections.Remove(con);
            cityGenerator.connections.Remove(con);
            node1.SortConnections();
            node2.SortConnections();
        }
    }
}
