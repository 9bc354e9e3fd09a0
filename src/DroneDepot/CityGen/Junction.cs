/*
 * Groups junction data: a Junction is a set of grid cells plus the roads meeting there,
 * JunctionPoint ties a junction to a place on a road, and MapCell records what occupies a cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneDepot.CityGen
{
    public class Junction
    {
        public Vector2 position
        {
            get 
            {
                var pos = Vector2.zero;
                foreach(var coord in coords)
                {
                    pos += coord;
                }
                // Mean of the cell coordinates; e.g. (2,3) and (4,3) give (3,3), and no coords
                // give NaN components.
                return pos / coords.Count;
            }
        }
        public bool depotSpot;
        public HashSet<Vector2Int> coords = new HashSet<Vector2Int>();
        public HashSet<Road> roads = new HashSet<Road>();

        public SerializedCity.Node node;
    }

    public class JunctionPoint
    {
        public Junction junction;
        public Road road;
        public float roadP;
    }

    public class MapCell
    {
        public Junction junction;
        public Road road;
    }
}
