/*
 * A road is a polyline path with size, speed and the junction points along it; startPoint and
 * endPoint read the path's ends, so they fail while the path is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneDepot.CityGen
{
    public class Road
    {
        public List<Vector2> path;

        public Vector2 startPoint => path[0];
        public Vector2 endPoint => path[path.Count - 1];

        public int size = 1;
        public float speed = 0.5f;
        public List<JunctionPoint> junctions = new List<JunctionPoint>();

        public Road()
        {
            path = new List<Vector2>();
        }

        public Road(List<Vector2> path)
        {
            // Keeps the caller's list itself, so later changes to it change this road.
            this.path = path;
        }
    }
}
