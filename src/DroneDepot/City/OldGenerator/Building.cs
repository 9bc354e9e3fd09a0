/*
 * Describes a building as a polygon on a lot, plus per-edge fractional spans that can be set one
 * end at a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneDepot.City.OldGenerator
{
    public class Building
    {
        /// <summary>
        /// Span along the edge numbered edgeIndex, from fraction startP to endP.
        /// </summary>
        public struct EdgeSegment
        {
            public int edgeIndex;
            public float startP;
            public float endP;
        }

        public Lot onLot;
        public Polygon polygon = new Polygon();
        public Dictionary<int, EdgeSegment> edgeSegments = new Dictionary<int, EdgeSegment>();

        public Building() { }
        public Building(Polygon polygon) => this.polygon = polygon;

        /// <summary>
        /// Each setter keeps the other end of an existing entry, and a missing entry defaults to
        /// the full span 0 to 1.
        /// </summary>
        public void SetStart(int edgeIndex, float startP) => edgeSegments[edgeIndex] = new EdgeSegment() { edgeIndex = edgeIndex, startP = startP, endP = edgeSegments.ContainsKey(edgeIndex) ? edgeSegments[edgeIndex].endP : 1f };
        public void SetEnd(int edgeIndex, float endP) => edgeSegments[edgeIndex] = new EdgeSegment() { edgeIndex = edgeIndex, startP = edgeSegments.ContainsKey(edgeIndex) ? edgeSegments[edgeIndex].startP : 0f, endP = endP };
    }
}
