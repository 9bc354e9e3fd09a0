/*
 * Asset holding the values the generator reads: cluster and point counts, map size, spacing and
 * collapse distances, highway chance, road width, and the lot-area thresholds that pick how a lot
 * is built on.
 */
using UnityEngine;

namespace DroneDepot.City.OldGenerator
{
    public class CityGeneratorSettings : ScriptableObject
    {
        public int numClusters = 3;
        /// <summary>
        /// Both bounds are inclusive, since the generator draws Random.Range(min, max + 1).
        /// </summary>
        public int minPointsPerCluster = 5;
        public int maxPointsPerCluster = 10;
        public float highwayWidthAdd = 0.1f;

        [Header("Debug")]
        public bool drawPoints;
        public bool drawConnections;
        public bool drawLots;
        public bool drawBuildings;
        public bool drawRoads;

        /// <summary>
        /// The map spans 0..mapWidth by 0..mapHeight; nodes exactly on these bounds are chained
        /// into border connections.
        /// </summary>
        public int mapWidth = 75;
        public int mapHeight = 50;

        [Header("Voronoi")]
        public int pointInset = 10;
        public float minPointSpread = 2f;
        public int minClusterRadius = 5;
        public int maxClusterRadius = 15;
        /// <summary>
        /// Connections shorter than this have their two nodes merged.
        /// </summary>
        public float collapseNodeDist = 1f;

        [Header("Rivers")]
        public float collapseRiverDist = 4f;
        public float riverWidth = 3f;

        [Range(0, 1)]
        [Header("Highways")]
        public float highwayChance = 0.25f;
        public float meanderDist = 5f;
        public float meanderSpread = 5f;
        public float edgeSnap = 1f;
        public float highwayMaxWidth = 1.2f;

        [Header("Roads")]
        public float roadWidth = 0.2f;

        [Header("Lots")]
        public float lotSplitMaxArea = 20;
        public float lotSplitMinArea = 10;

        [Range(0, 1)]
        public float lotSplitMinPP = 0.1f;

        [Header("Buildings")]
        public float buildingMinWidth = 0.4f;
        public float buildingMaxWidth = 1f;
        public float buildingMinDepth = 0.4f;
        public float buildingMaxDepth = 1f;

        /// <summary>
        /// Loops under sizeSingleThreshold get no lot; lots at or above sizeDenseThreshold get rows
        /// of small buildings.
        /// </summary>
        public float sizeDenseThreshold = 10f;
        public float sizeSliceThreshold = 5f;
        public float sizeSingleThreshold = 1f;
        [Range(0, 1f)]
        public float slicePPThreshold = 0.1f;
    }
}
