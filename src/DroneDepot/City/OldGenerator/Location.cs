/*
 * A point attached either to a road node or to a fraction along a road, which registers itself
 * with its owner on creation and resolves to a position only while that owner is valid.
 */
using Delaunay.LR;
using UnityEngine;

namespace DroneDepot.City.OldGenerator
{
    public class Location
    {
        public Vector2 offset = Vector2.zero;

        public Location(Road road, float roadP)
        {
            this.road = road;
            this.roadP = roadP;
            this.road.attachedLocations.Add(this);
        }
        public Location(RoadNode node)
        {
            this.node = node;
            this.node.attachedLocations.Add(this);
        }
        public Road road { get; private set; }
        public float roadP { get; private set; }

        public RoadNode node { get; private set; }
        public bool onNode => node != null;
        public bool onRoad => road != null;

        public bool isValid => onNode && node.isValid || onRoad && road.isValid;

        /// <summary>
        /// Prefers the node; when neither owner is valid it logs an error and returns Vector2.zero,
        /// without the offset.
        /// </summary>
        public Vector2 GetPosition(bool withOffset = false)
        {
            var off = withOffset ? offset : Vector2.zero;
            if (onNode && node.isValid)
                return node.point + off;
            else if (onRoad && road.isValid)
                return road.GetPosition(roadP) + off;
            Debug.LogError("Invalid location");
            return Vector2.zero;
        }
    }
}
