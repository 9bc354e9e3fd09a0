/*
 * Builds a city map from random clusters of points: a Voronoi diagram of those points becomes a
 * graph of nodes and connections, which is merged where nodes are close, crossed by a river and by
 * highways found with A*, turned into roads, and cut into lots that receive buildings. All stages
 * run in order inside GenerateVoronoi and share the fields it fills, so later stages depend on
 * earlier ones; GetPath, for one, needs clusters with center nodes. A new map is built on enable
 * and on every key press, and the instance last enabled is kept in I. OnDrawGizmos draws whatever
 * results exist, per the settings' draw flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Delaunay;
using Delaunay.Geo;
using UnityEngine.InputSystem;
using System.Linq;
using Delaunay.LR;
using System;
using Vodeo;

namespace DroneDepot.City.OldGenerator
{
    public class CityGeneratorOld : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recently enabled instance.
        /// </summary>
        public static CityGeneratorOld I;
        public CityGeneratorSettings settings;

        private List<MapNode> nodes;
        private List<Lot> lots;
        private List<Vector2> edgePoints;
        /// <summary>
        /// Recreated empty at the start of each graph stage, then read by the road stage and the
        /// gizmos.
        /// </summary>
        public List<MapConnection> connections { get; private set; }

        /// <summary>
        /// Builds immediately, so settings must be assigned before the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            I = this;
            GenerateMap();
        }

        private void Update()
        {
            if(Keyboard.current.anyKey.wasPressedThisFrame)
                GenerateMap();
        }

        private void GenerateMap()
        {
            GenerateVoronoi();
        }
        private List<Vector2> points;
        private List<LineSegment> edges;
        private List<List<MapNode>> highways;
        private List<List<MapNode>> rivers;

        private List<RoadNode> roadNodes;
        private List<Road> roads;
        private List<Cluster> clusters;

        /// <summary>
        /// Runs every generation stage in sequence; restarts counts the recursive retries made when
        /// clusters cannot be placed, capped at 10.
        /// </summary>
        private void GenerateVoronoi(int restarts = 0)
        {
            int safety = 0;
            int clusterCount = 0;
            do
            {
                // Each cluster gets 100 tries of its own. One that runs out of them stops the
                // attempt, and the outer loop retries.
                safety = 0;
                clusters = new List<Cluster>();
                for (int i = 0; i < settings.numClusters && safety < 100; i++)
                {
                    float radius = 0f;
                    Vector2 c = Vector2.zero;
                    safety = 0;
                    // Draws a radius and a center that keeps the whole circle plus pointInset
                    // inside the map, retrying while it overlaps an earlier cluster. Example:
                    // radius 5 and inset 10 on a 75 by 50 map give x in 15..60 and y in 15..35.
                    do
                    {
                        radius = UnityEngine.Random.Range(settings.minClusterRadius, settings.maxClusterRadius);
                        var insetPlusR = radius + settings.pointInset;
                        c = new Vector2(UnityEngine.Random.Range(insetPlusR, settings.mapWidth - insetPlusR), UnityEngine.Random.Range(insetPlusR, settings.mapHeight - insetPlusR));
                        safety++;
                    } while (IsInsideCluster(c, radius, clusters) && safety < 100);

                    var newCluster = new Cluster();
                    newCluster.radius = radius;
                    newCluster.center = c;
                    clusters.Add(newCluster);
                }
                clusterCount++;
            } while (safety >= 100 && clusterCount < 20);

            // After 20 failed attempts the method starts over by recursion, up to 10 times. Then
            // the clusters don't fit on the map, and generation stops.
            if (clusterCount >= 20)
            {
                if (restarts < 10)
                    GenerateVoronoi(restarts + 1);
                else
                    Debug.LogWarning("clusters failed");
                return;
            }

            points = new List<Vector2>();
            // Generate points
            foreach (var cluster in clusters)
            {
                // The +1 makes maxPointsPerCluster inclusive, since the integer overload of
                // Random.Range excludes its upper bound.
                int clusterPointCount = UnityEngine.Random.Range(settings.minPointsPerCluster, settings.maxPointsPerCluster + 1);
                for (int i = 0; i < clusterPointCount; i++)
                {
                    Vector2 p = Vector2.zero;
                    safety = 0;
                    // Samples at a random angle and a distance of 1 to radius from the center.
                    // PointIsTooClose, a local function declared further down, checks every point
                    // accepted so far, other clusters' included; after 100 rejections the point is
                    // dropped, so a cluster can end up with fewer points.
                    do
                    {
                        var angle = UnityEngine.Random.Range(0f, 360f);
                        var dist = UnityEngine.Random.Range(1f, cluster.radius);
                        p = cluster.center + VoHelp2D.GetVector(angle, dist);
                        safety++;
                    } while (PointIsTooClose(p) && safety < 100);
                    if (safety < 100)
                        points.Add(p);
                }
            }
            // Edges are bounded by the map rectangle, and endpoints on its sides are what the
            // border lists below pick up.
            Voronoi v = new Voronoi(points, new Rect(0, 0, settings.mapWidth, settings.mapHeight));
            edges = v.VoronoiDiagram();

            /*
             * Creates graph
             */
            var nodeLookup = new Dictionary<int, MapNode>();
            // nodeLookup, declared just above, merges endpoints by Hash, so endpoints that round
            // to the same hundredths share one node, and each node pair is connected at most once.
            connections = new List<MapConnection>();
            foreach (var edge in edges)
            {
                // Both endpoints of every edge must be set, or .Value throws.
                var p0 = edge.p0.Value;
                var p1 = edge.p1.Value;
                var p0h = Hash(p0);
                var p1h = Hash(p1);
                if (!nodeLookup.ContainsKey(p0h))
                    nodeLookup.Add(p0h, new MapNode(p0));
                if (!nodeLookup.ContainsKey(p1h))
                    nodeLookup.Add(p1h, new MapNode(p1));

                if (!nodeLookup[p0h].IsConnected(nodeLookup[p1h]))
                    MapConnection.Connect(nodeLookup[p0h], nodeLookup[p1h], this);
            }

            // The four corners are added as nodes if absent so the border chains can reach them;
            // they get connections only from those chains.
            Vector2[] corners = new Vector2[] { new Vector2(0, 0), new Vector2(settings.mapWidth, 0), new Vector2(0f, settings.mapHeight), new Vector2(settings.mapWidth, settings.mapHeight) };
            foreach (var corner in corners)
            {
                var cornerHash = Hash(corner);
                if (!nodeLookup.ContainsKey(cornerHash))
                    nodeLookup.Add(cornerHash, new MapNode(corner));
            }

            var topList = new List<MapNode>();
            var leftList = new List<MapNode>();
            var rightList = new List<MapNode>();
            var botList = new List<MapNode>();

            // Sorts valid nodes lying exactly on the map bounds into the four border lists; a
            // corner lands in one vertical and one horizontal list because the x and y tests are
            // independent.
            foreach (var n in nodeLookup.Values)
            {
                if (!n.isValid) continue;
                if (n.point.x == 0)
                {
                    leftList.Add(n);
                }
                else if (n.point.x == settings.mapWidth)
                {
                    rightList.Add(n);
                }
                if (n.point.y == 0)
                {
                    botList.Add(n);
                }
                else if (n.point.y == settings.mapHeight)
                {
                    topList.Add(n);
                }
            }
            // Sorting along each side makes consecutive entries neighbours on that side.
            topList = topList.OrderBy(n => n.point.x).ToList();
            botList = botList.OrderBy(n => -n.point.x).ToList();
            leftList = leftList.OrderBy(n => -n.point.y).ToList();
            rightList = rightList.OrderBy(n => n.point.y).ToList();

            // True when testPoint is closer than minPointSpread to any accepted point, compared as
            // squared distances.
            bool PointIsTooClose(Vector2 testPoint)
            {
                float minSqrDist = settings.minPointSpread * settings.minPointSpread;
                foreach (Vector2 p in points)
                {
                    if ((p - testPoint).sqrMagnitude < minSqrDist)
                        return true;
                }
                return false;
            }

            // Chains each side's nodes with non-traversable connections; lot finding walks them
            // like any connection, while GetPath skips them.
            for (int i = 1; i < topList.Count; i++)
            {
                MapConnection.Connect(topList[i - 1], topList[i], this).canTraverse = false;
            }
            for (int i = 1; i < botList.Count; i++)
            {
                MapConnection.Connect(botList[i - 1], botList[i], this).canTraverse = false;
            }
            for (int i = 1; i < leftList.Count; i++)
            {
                MapConnection.Connect(leftList[i - 1], leftList[i], this).canTraverse = false;
            }
            for (int i = 1; i < rightList.Count; i++)
            {
                MapConnection.Connect(rightList[i - 1], rightList[i], this).canTraverse = false;
            }

            //Collapse close nodes
            foreach (var node in nodeLookup.Values)
            {
                if (!node.isValid) continue;
                foreach (var c in new List<MapConnection>(node.connections))
                {
                    if (!c.isValid) continue;
                    if (c.dist >= settings.collapseNodeDist) continue;
                    var otherNode = c.GetOtherNode(node);
                    CollapseNodes(node, otherNode);
                }
            }

            //Snap cluster centers to node closest to point
            foreach (var cluster in clusters)
            {
                MapNode closestNode = null;
                float closestDist = float.MaxValue;
                foreach (var node in nodeLookup.Values)
                {
                    if (node.isValid)
                    {
                        var vec = node.point - cluster.center;
                        var dist = vec.sqrMagnitude;
                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            closestNode = node;
                        }
                    }
                }
                cluster.center = closestNode.point;
                cluster.centerNode = closestNode;
            }
            // Collects valid top and bottom border nodes, corners left out, as river start and end
            // candidates.
            var topEdgeNodes = new List<MapNode>();
            var botEdgeNodes = new List<MapNode>();

            foreach (var node in nodeLookup.Values)
            {
                if (node.isValid && node.point.x != 0f && node.point.x != settings.mapWidth)
                {
                    if (node.point.y == 0)
                        botEdgeNodes.Add(node);
                    else if (node.point.y == settings.mapHeight)
                        topEdgeNodes.Add(node);
                }
            }
            var pathStart = topEdgeNodes.PickRandom();
            var pathEnd = botEdgeNodes.PickRandom();
            rivers = new List<List<MapNode>>();
            // The river is routed with every cluster center closed, so it passes around them;
            // GetPath gives null when no route exists.
            rivers.Add(GetPath(pathStart, pathEnd, false));

            bool prevNodeCollapsed = false;
            foreach (var river in rivers)
            {
                if (river == null)
                {
                    Debug.LogWarning("river failed");
                    break;
                }

                // Walks consecutive river pairs. A step shorter than collapseRiverDist that is
                // neither the first nor the last step and doesn't directly follow a collapse is
                // merged, and RemoveAt with i-- keeps the walk on the merged node; every other
                // step becomes a RIVER connection with weight 0, which GetPath then refuses to
                // cross.
                for (int i = 1; i < river.Count; i++)
                {
                    var node = river[i - 1];
                    var node2 = river[i];
                    var dirVec = node.point - node2.point;
                    if (dirVec.magnitude < settings.collapseRiverDist && i > 1 && i < river.Count - 1 && !prevNodeCollapsed)
                    {
                        CollapseNodes(node, node2);
                        river.RemoveAt(i);
                        i--;
                        prevNodeCollapsed = true;
                    }
                    else
                    {
                        var c = node.GetConnection(node2);
                        c.weight = 0f;
                        c.type = MapConnection.Type.RIVER;
                        prevNodeCollapsed = false;
                    }
                }
            }

            // First pass links each cluster by highway to its nearest cluster not yet linked to
            // it; a link is recorded only if a path is found.
            highways = new List<List<MapNode>>();
            foreach (var cluster in clusters)
            {
                Cluster closest = null;
                float closestDist = float.MaxValue;
                foreach (var c in clusters)
                {
                    if (cluster == c) continue;
                    if (cluster.connections.Contains(c)) continue;//already highway
                    var vec = c.center - cluster.center;
                    var dist = vec.sqrMagnitude;
                    if (dist < closestDist)
                    {
                        closest = c;
                        closestDist = dist;
                    }
                }

                if (closest != null)
                    AddHighway(cluster, closest);
            }

            // Second pass makes at most one more highway attempt per cluster: to the first
            // shuffled other cluster that passes the highwayChance roll, or to the first one at
            // all when either side has no highway yet.
            foreach (var cluster in clusters)
            {
                // The other clusters are visited in a random order.
                var shuffled = new List<Cluster>(clusters);
                shuffled.Shuffle();
                foreach (var otherCluster in shuffled)
                {
                    if (cluster == otherCluster) continue;//itself
                    if (cluster.connections.Contains(otherCluster)) continue;//already highway;
                    var chanceOverride = cluster.connections.Count == 0 || otherCluster.connections.Count == 0;
                    if (UnityEngine.Random.value <= settings.highwayChance || chanceOverride)
                    {
                        AddHighway(cluster, otherCluster);
                        break;
                    }
                }
            }

            //Create roads
            roads = new List<Road>();
            var roadNodeLookup = new Dictionary<int, RoadNode>();
            foreach (MapConnection conn in connections)
            {
                if (conn.type == MapConnection.Type.RIVER) continue;//Don't make roads for rivers
                if (conn.node1.IsEdgeNode() && conn.node2.IsEdgeNode()) continue;//Don't make road if connection is only edges
                // Each MapNode gets one RoadNode, keyed by the node object rather than by
                // position, created on first sight and linked back through roadNode; its radius is
                // refreshed each time the node appears.
                var n1h = conn.node1.GetHashCode();
                var n2h = conn.node2.GetHashCode();
                if (!roadNodeLookup.ContainsKey(n1h))
                {
                    roadNodeLookup[n1h] = new RoadNode(conn.node1.point);
                    conn.node1.roadNode = roadNodeLookup[n1h];
                }
                if (!roadNodeLookup.ContainsKey(n2h))
                {
                    roadNodeLookup[n2h] = new RoadNode(conn.node2.point);
                    conn.node2.roadNode = roadNodeLookup[n2h];
                }
                roadNodeLookup[n1h].radius = conn.node1.GetIntersectionRadius();
                roadNodeLookup[n2h].radius = conn.node2.GetIntersectionRadius();
                roads.Add(new Road(roadNodeLookup[n1h], roadNodeLookup[n2h], conn.width));
            }

            roadNodes = new List<RoadNode>(roadNodeLookup.Values);

            //Find lots
            var lotFinders = new List<LotFinder>();
            // From each valid node, every connection that still lacks a lot on a side starts a
            // walk that follows GetNextNodeInLoop until it returns to the start, collecting one
            // closed loop of nodes.
            foreach (var node in nodeLookup.Values)
            {
                if (!node.isValid) continue;//Skip node
                foreach (var conn in node.connections)
                {
                    if (conn.leftLot != null && conn.rightLot != null) continue;

                    var lotFinder = new LotFinder();
                    lotFinder.mapNodes.Add(node);
                    MapNode prevNode = node;
                    var nextNode = conn.GetOtherNode(node);
                    while (nextNode != node)
                    {
                        MapNode currTemp = nextNode;
                        lotFinder.mapNodes.Add(nextNode);
                        nextNode = nextNode.GetNextNodeInLoop(prevNode);
                        prevNode = currTemp;
                    }

                    // A loop whose min is the origin and whose max is the far corner spans the
                    // whole map, so it is the outer boundary and not a lot.
                    if (lotFinder.min == Vector2.zero && lotFinder.max == new Vector2(settings.mapWidth, settings.mapHeight)) continue;//ignore outer loop

                    lotFinder.CalculatePolygon();

                    //Assign loop as left or right lot of it's connections
                    bool hasExtraLotOnConn = false;
                    Vector2 center = lotFinder.polygon.center;
                    // The side comes from the angle of the connection's center seen from the
                    // loop's center: a negative wrapped angle prefers leftLot, otherwise rightLot,
                    // each falling back to the other free side.
                    foreach (var c in lotFinder.mapBorders)
                    {
                        if (VoHelp.WrapAngle(VoHelp2D.GetAngle(c.center - center)) < 0)
                        {
                            if (c.leftLot == null)
                                c.leftLot = lotFinder;
                            else if (c.rightLot == null)
                                c.rightLot = lotFinder;
                            else
                                hasExtraLotOnConn = true;
                        }
                        else
                        {
                            if (c.rightLot == null)
                                c.rightLot = lotFinder;
                            else if (c.leftLot == null)
                                c.leftLot = lotFinder;
                            else
                                hasExtraLotOnConn = true;
                        }
                    }

                    // A loop that met a connection with both sides taken is dropped, and the sides
                    // it did claim are cleared so other loops can take them.
                    if (!hasExtraLotOnConn)
                        lotFinders.Add(lotFinder);
                    else
                    {
                        foreach (var c in lotFinder.mapBorders)
                        {
                            if (c.leftLot == lotFinder) c.leftLot = null;
                            else if (c.rightLot == lotFinder) c.rightLot = null;
                        }
                    }
                }
            }

            // Loops under sizeSingleThreshold become no lot. Each polygon corner is tied to the
            // first RoadNode of the loop within twice that node's radius, compared as squares, or
            // stays null; a radius of 0.5 accepts corners up to 1 unit away.
            lots = new List<Lot>();
            foreach (var l in lotFinders)
            {
                if (l.polygon.area >= settings.sizeSingleThreshold)
                {
                    var newLot = new Lot(l.polygon);
                    lots.Add(newLot);

                    foreach (var point in newLot.polygon.points)
                    {
                        Location location = null;
                        foreach (var node in l.mapNodes)
                        {
                            var roadNode = node.roadNode;
                            if (roadNode != null)
                            {
                                var maxSqrDist = roadNode.radius * 2;
                                maxSqrDist *= maxSqrDist;
                                var vec = roadNode.point - point;

                                if (vec.sqrMagnitude <= maxSqrDist)
                                {
                                    location = new Location(roadNode);
                                    break;
                                }
                            }
                        }
                        newLot.corners.Add(location);
                    }
                }
            }

            // The local roads is the lot's own road list, not the field. Corners still null are
            // placed on the first of those roads that GetLocationOnRoad accepts, with road.width +
            // roadWidth passed along, and can stay null.
            foreach (var lot in lots)
            {
                var roads = lot.GetRoads();
                for (int i = 0; i < lot.corners.Count; i++)
                {
                    if (lot.corners[i] == null)
                    {
                        foreach (var road in roads)
                        {
                            var loc = road.GetLocationOnRoad(lot.polygon.points[i], road.width + settings.roadWidth);
                            if (loc != null)
                            {
                                lot.corners[i] = loc;
                                break;
                            }
                        }
                    }
                }

                // Large lots get rows of small buildings, compact middling ones are sliced, and
                // the rest hold one building.
                if (lot.polygon.area >= settings.sizeDenseThreshold)
                    lot.GenerateBuildingsSmall();
                else if (lot.polygon.area >= settings.sizeSliceThreshold && lot.polygon.ppScore >= settings.slicePPThreshold)
                    lot.GenerateBuildingsSlice();
                else
                    lot.GenerateBuildingSingle();
            }
        }

        /// <summary>
        /// A* over traversable connections, costing each step dist / weight so heavier connections
        /// are cheaper and weight 0 blocks them; the heuristic is straight-line distance between
        /// node points.
        /// </summary>
        private List<MapNode> GetPath(MapNode start, MapNode end, bool centerAllowed = true)
        {
            HashSet<MapNode> closedSet = new HashSet<MapNode>();
            HashSet<MapNode> openSet = new HashSet<MapNode>();
            Dictionary<MapNode, MapNode> cameFrom = new Dictionary<MapNode, MapNode>();
            Dictionary<MapNode, float> gScores = new Dictionary<MapNode, float>();
            Dictionary<MapNode, float> fScores = new Dictionary<MapNode, float>();

            // With centerAllowed false every cluster center node starts closed, so the path cannot
            // pass through one, or end at one.
            if (!centerAllowed)
            {
                foreach (var cluster in clusters)
                {
                    closedSet.Add(cluster.centerNode);
                }
            }

            openSet.Add(start);

            gScores[start] = 0f;
            fScores[start] = GetHeuristicEstimate(start, end);

            while (openSet.Count > 0)
            {
                float lowest = float.MaxValue;
                MapNode currentNode = null;
                // The open set is scanned in full for the lowest f-score on each step.
                foreach (var node in openSet)
                {
                    if (fScores[node] < lowest)
                    {
                        lowest = fScores[node];
                        currentNode = node;
                    }
                }

                openSet.Remove(currentNode);
                closedSet.Add(currentNode);

                foreach (var conn in currentNode.connections)
                {
                    if (!conn.canTraverse) continue;//not a real connection
                    var neighbor = conn.GetOtherNode(currentNode);

                    if (closedSet.Contains(neighbor) || conn.weight == 0)
                    {
                        continue; // We skip if already searched or a river
                    }
                    else
                    {
                        // Example: a 4-unit connection costs 4 at weight 1 and 0.4 at weight 10,
                        // as on a highway.
                        float gScore = gScores[currentNode] + conn.dist / conn.weight;
                        if (!openSet.Contains(neighbor)) // Discover node
                        {
                            openSet.Add(neighbor);
                        }
                        else if (gScore >= gScores[neighbor])   // We already have a better path
                        {
                            continue;
                        }
                        cameFrom[neighbor] = currentNode;
                        gScores[neighbor] = gScore;
                        fScores[neighbor] = gScore + GetHeuristicEstimate(neighbor, end);
                    }
                }
            }

            // An unreachable end, or end equal to start, has no cameFrom entry, so the result is
            // null.
            if (!cameFrom.ContainsKey(end))
                return null;

            // Follows cameFrom back from end, so the list runs from end to start.
            var path = new List<MapNode>();
            MapNode pathNode = end;
            while (pathNode != null)
            {
                path.Add(pathNode);
                if (cameFrom.ContainsKey(pathNode))
                {
                    pathNode = cameFrom[pathNode];
                }
                else
                {
                    pathNode = null;
                }
            }
            return path;
        }

        private float GetHeuristicEstimate(MapNode n0, MapNode n1)
        {
            return (n0.point - n1.point).magnitude;
        }

        /// <summary>
        /// Merges nodeLoser into nodeWinner. The winner takes the loser's position if the loser is
        /// an edge node, keeps its own if only the winner is one, and otherwise moves to the
        /// midpoint, so winner (0,0) and loser (2,0) give (1,0). The loser's other neighbours are
        /// reconnected to the winner unless already linked, and the loser is invalidated.
        /// </summary>
        private void CollapseNodes(MapNode nodeWinner, MapNode nodeLoser)
        {
            // Unconnected nodes only log an error; the merge still proceeds.
            if (nodeWinner.GetConnection(nodeLoser) == null)
            {
                Debug.LogError("Trying to collapse nodes that are not connected!");
            }

            if (nodeLoser.IsEdgeNode())
            {
                nodeWinner.point = nodeLoser.point;
            }
            else if (!nodeWinner.IsEdgeNode())
            {
                nodeWinner.point = Vector2.Lerp(nodeWinner.point, nodeLoser.point, 0.5f);
            }

            MapConnection.Disconnect(nodeWinner, nodeLoser, this);

            foreach (var otherNode in nodeLoser.GetNeighbors())
            {
                MapConnection.Disconnect(nodeLoser, otherNode, this);

                if (!nodeWinner.IsConnected(otherNode))
                    MapConnection.Connect(nodeWinner, otherNode, this);
            }
            nodeLoser.Invalidate();
        }

        /// <summary>
        /// Records the cluster pair only when a path exists, so a failed pair can be tried again.
        /// Each step's weight is multiplied by 10, dividing its A* cost by 10, so later highways
        /// find it cheaper to reuse.
        /// </summary>
        private void AddHighway(Cluster cluster1, Cluster cluster2)
        {
            var path = GetPath(cluster1.centerNode, cluster2.centerNode, true);
            if (path != null)
            {
                highways.Add(path);
                cluster1.connections.Add(cluster2);
                cluster2.connections.Add(cluster1);
                for (int i = 1; i < path.Count; i++)
                {
                    var node = path[i - 1];
                    var node2 = path[i];
                    var conn = node.GetConnection(node2);
                    conn.weight = conn.weight * 10f;
                    conn.type = MapConnection.Type.HIGHWAY;
                }
            }
        }

        /// <summary>
        /// True when a circle of this radius at point overlaps any cluster, comparing the squared
        /// distance with the squared sum of radii; radii 5 and 10 with centers 15 apart only touch,
        /// and 225 &lt; 225 is false.
        /// </summary>
        private bool IsInsideCluster(Vector2 point, float radius, List<Cluster> clusters)
        {
            foreach (var c in clusters)
            {
                var sqrRadii = Mathf.Pow(radius + c.radius, 2);

                if ((c.center - point).sqrMagnitude < sqrRadii)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Position key rounded to hundredths: (1.234, 5.678) becomes the string "123|568", whose
        /// hash is the key, so points that round alike share a key.
        /// </summary>
        public static int Hash(Vector2 vec) => string.Format("{0}|{1}", Mathf.RoundToInt(vec.x * 100f), Mathf.RoundToInt(vec.y * 100f)).GetHashCode();

        /// <summary>
        /// Draws only in play mode, each layer behind its settings flag and a null check, since
        /// generation can stop early. Connections are blue for rivers, green for highways and grey
        /// otherwise, overridden by yellow for edges and red when invalid.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;
            Gizmos.color = Color.cyan;
            if (settings.drawPoints && points != null)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    Gizmos.DrawSphere(points[i], 0.2f);
                }
                if (clusters != null)
                {
                    Gizmos.color = Color.red;
                    foreach (var cluster in clusters)
                    {
                        Gizmos.DrawSphere(cluster.center, 0.4f);
                    }
                }
            }

            if (connections != null && settings.drawConnections)
            {
                foreach (var conn in connections)
                {
                    switch (conn.type)
                    {
                        case MapConnection.Type.RIVER: Gizmos.color = Color.blue; break;
                        case MapConnection.Type.HIGHWAY: Gizmos.color = Color.green; break;
                        default: Gizmos.color = Color.grey; break;
                    }

                    if (conn.isEdge)
                    {
                        Gizmos.color = Color.yellow;
                    }
                    if (!conn.isValid)
                    {
                        Gizmos.color = Color.red;
                    }

                    Vector2 p1 = conn.node1.point;
                    Vector2 p2 = conn.node2.point;
                    if (conn.width == 0f)
                    {
                        Gizmos.DrawLine(p1, p2);
                    }
                    else
                    {
                        // normVec is dirVec turned 90 degrees clockwise, (1,0) giving (0,-1); a
                        // connection with width is drawn as two lines half the width to each side.
                        Vector2 dirVec = (p2 - p1).normalized;
                        Vector2 normVec = new Vector2(dirVec.y, -dirVec.x);
                        Gizmos.DrawLine(p1 - normVec * conn.width * 0.5f, p2 - normVec * conn.width * 0.5f);
                        Gizmos.DrawLine(p1 + normVec * conn.width * 0.5f, p2 + normVec * conn.width * 0.5f);

                        Gizmos.color = Color.grey;
                        Gizmos.DrawLine(p1, p2);
                    }
                }
            }

            if (lots != null)
            {
                foreach (var lot in lots)
                {
                    if (settings.drawLots)
                    {
                        Gizmos.color = Color.red;
                        lot.polygon.DrawGizmos();

                        Gizmos.color = Color.cyan;
                        for (int i = 0; i < lot.corners.Count; i++)
                        {
                            if (lot.corners[i] != null)
                                Gizmos.DrawLine(lot.polygon.points[i], lot.corners[i].GetPosition());
                            else
                                Gizmos.DrawWireSphere(lot.polygon.points[i], 0.5f);

                        }
                    }

                    if (settings.drawBuildings)
                    {
                        Gizmos.color = Color.yellow;
                        foreach (var b in lot.buildings)
                        {
                            b.polygon.DrawGizmos();
                        }
                    }
                }
            }

            if (roads != null && settings.drawRoads)
            {
                Gizmos.color = Color.green;
                foreach (var r in roads)
                {
                    Gizmos.DrawLine(r.GetEntryPoint(r.node1), r.GetEntryPoint(r.node2));
                }

                foreach (var n in roadNodes)
                {
                    Gizmos.DrawWireSphere(n.point, n.radius);
                }
            }
        }
    }
}
