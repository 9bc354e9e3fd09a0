/*
 * Builds a procedural city map on a grid of mapWidth by mapHeight cells and stores the result as a
 * SerializedCity node graph. Generate runs the whole pipeline in order: it cuts a river band
 * across the map rectangle, turns the remaining land into land regions, and splits each land
 * region into Voronoi city regions whose edges become roads. Regions styled as a medium grid are
 * sliced into blocks and lots, and the lot outlines become small roads. AddRoad rasterizes every
 * road into the shared grid and creates or merges Junction objects where roads meet. Junctions are
 * then ordered along each road and written into saveState as nodes, connections, lots, depots and
 * neighborhoods. The isGenerating flag keeps runs from overlapping, while gizmos draw each
 * intermediate stage and a context menu item saves the result as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Delaunay.Geo;
using Delaunay;
using UnityEngine;
using UnityEngine.InputSystem;
using ClipperLib;
using Vodeo;

namespace DroneDepot.CityGen
{
    public class CityGenerator : MonoBehaviour
    {
        /// <summary>
        /// Distance tolerance used in two places: matching the endpoints of a shared edge in
        /// GetSimilarEdge, and extending slice lines past a rotated rectangle so that each cut
        /// crosses the whole polygon.
        /// </summary>
        public const float kEdgeFudge = 10;

        /// <summary>
        /// Hashed into UnityEngine.Random.InitState at the start of every Generate.
        /// SaveCityInEditor also uses it as the file name.
        /// </summary>
        public string seed = "AAAAAA";
        /// <summary>
        /// When set, each run replaces seed with a new 7-character random string before seeding, so
        /// each run produces a different map.
        /// </summary>
        public bool generateNewSeed;
        /// <summary>
        /// When false, only the first entry of cityRegions gets the MediumGrid style and every
        /// other region gets None.
        /// </summary>
        public bool multiRegion;
        /// <summary>
        /// When false, edges for which IsBorder returns true get no road. Such edges are then
        /// neither rasterized nor carved out of their regions.
        /// </summary>
        public bool edgeRoads;

        /// <summary>
        /// These dimensions set both the land rectangle from (0,0) to (mapWidth,mapHeight) and the
        /// size of grid, whose valid cell indices run from 0 to mapWidth-1 and 0 to mapHeight-1.
        /// </summary>
        [Header("Size")]
        public int mapWidth = 1000;
        public int mapHeight = 1777;

        /// <summary>
        /// Total number of Voronoi sites, shared out across the land regions in proportion to their
        /// areas.
        /// </summary>
        public int numPoints = 20;


        /// <summary>
        /// River endpoints fall within riverCenterOffset of the midpoint of a map side. The first
        /// noise pair is applied to the centerline and is bounds-checked; the second pair is
        /// applied to both banks without any check.
        /// </summary>
        [Header("River")]
        public float riverCenterOffset = 200;
        public int riverNoiseRepeat = 1;
        public float riverMeanderIntensity = 1;
        public float riverWidthStart = 10;
        /// <summary>
        /// Shift of the second bank from the first at the river's start and end, blended linearly
        /// along the control points.
        /// </summary>
        public float riverWidthEnd = 10;
        public float riverOffset = 10;
        public int riverNoiseRepeat2 = 1;
        public float riverMeanderIntensity2 = 1;

        /// <summary>
        /// Sites that land within pointEdgeBuffer of any map side are redrawn. Land pieces whose
        /// triangulated area is at or below regionMinArea are dropped.
        /// </summary>
        [Header("Land Regions")]
        public float pointEdgeBuffer = 100;
        public float regionMinArea = 2000;

        /// <summary>
        /// Outline sides longer than minEdgeLength become two-point edges that neighbouring regions
        /// can share. Runs of shorter sides are chained into a single edge.
        /// </summary>
        [Header("City Regions")]
        public float minEdgeLength = 100;
        /// <summary>
        /// Each of highwayNoiseCount passes adds noise of intensity highwayNoise to the edges that
        /// can have a neighbour.
        /// </summary>
        public float highwayNoise = 0.1f;
        public int highwayNoiseCount = 3;

        [Header("City Style: Dense Urban")]
        public float denseGridSize = 10f;

        /// <summary>
        /// Block sizes are random multiples of the zone increment. With a min of 2, a max of 4 and
        /// an increment of 20, each step is 40, 60 or 80 units.
        /// </summary>
        [Header("City Style: Medium Grid")]
        public float mediumGridZoneIncrement = 20;
        public int mediumMinZoneSize = 2;
        public int mediumMaxZoneSize = 4;
        /// <summary>
        /// Target lot size used to decide how many cuts each block gets in each direction.
        /// </summary>
        public float mediumGridLotWidth = 5;
        public float mediumGridLotHeight = 10;

        /// <summary>
        /// Each toggle draws one stage in OnDrawGizmos, and only once that stage's data exists.
        /// </summary>
        [Header("Gizmos")]
        public bool drawRiver;
        public bool drawRiverBeziers;
        public bool drawRegionPoints;
        public bool drawLandRegions;
        public bool drawLandRegionTris;
        public bool drawCityEdges;
        public bool drawCityEdgeConnections;
        public bool drawCityRegions;
        public bool drawRoads;
        public bool drawJunctions;
        public bool drawNodeGraph;

        // vars
        private BezierPath riverBez1;
        /// <summary>
        /// riverBez2 is the second bank: a copy of the centerline's control points shifted by the
        /// blended width offsets.
        /// </summary>
        private BezierPath riverBez2;
        /// <summary>
        /// riverPath is the sampled centerline. riverOutline is the closed river polygon made from
        /// both banks, later clipped and expanded.
        /// </summary>
        private List<Vector2> riverPath;
        private List<Vector2> riverOutline;
        /// <summary>
        /// All of these lists are rebuilt on every Generate and read by OnDrawGizmos.
        /// </summary>
        private List<LandRegion> landRegions;
        private List<CityRegion> cityRegions;
        private List<CityRegion.Edge> allEdges;
        private List<Road> allRoads;
        private List<Junction> allJunctions;
        private List<Vector2> randomPoints;
        private List<List<Vector2>> clippedZones;
        /// <summary>
        /// Holds one MapCell per integer cell, left null where no road was rasterized. AddRoad
        /// clears a cell's road when it gives the cell a junction, so a cell holds either a road or
        /// a junction.
        /// </summary>
        private MapCell[,] grid;
        /// <summary>
        /// Counts the cells that AddRoad created during the current run; it is logged at the end.
        /// </summary>
        private int totalCells;
        /// <summary>
        /// Set when Generate starts and cleared when it returns or throws. While set, it blocks new
        /// runs and saving.
        /// </summary>
        private bool isGenerating;
        /// <summary>
        /// Replaced with a fresh SerializedCity at the node-graph stage of each successful run.
        /// SaveCityInEditor writes it to disk.
        /// </summary>
        [HideInInspector]
        public SerializedCity saveState;

        private void Awake()
        {
            // Generates once when the component loads.
            RunGenerate();
        }

        private void Update()
        {
            // Pressing space requests a new run; RunGenerate drops the request if a run is already
            // in progress.
            if (Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                RunGenerate();
            }
        }

        /// <summary>
        /// Fire-and-forget entry point. Because Generate is awaited here, any exception it throws
        /// ends up in this catch instead of being lost.
        /// </summary>
        private async void RunGenerate()
        {
            // A second request during a run only logs and returns, so two runs never work on the
            // shared fields at the same time.
            if (isGenerating)
            {
                Debug.Log("Already generating");
                return;
            }

            try
            {
                await Generate();
            }
            catch (Exception e)
            {
                // Generate clears isGenerating only on its own return paths, so it is cleared here
                // as well; otherwise an exception would block every later run.
                e.HandleException();
                isGenerating = false;
            }
        }

        /// <summary>
        /// Runs the full pipeline and yields frames along the way. It returns saveState on success,
        /// or null when no valid river could be made in 20 attempts.
        /// </summary>
        private async Task<SerializedCity> Generate()
        {
            isGenerating = true;

            if (generateNewSeed)
            {
                seed = VoHelp.RandomString(7, false);
            }
            // Every UnityEngine.Random draw below follows from this seed.
            UnityEngine.Random.InitState(seed.GetHashCode());

            // A new grid discards all road cells from the previous run before any road is added.
            grid = new MapCell[mapWidth, mapHeight];
            totalCells = 0;

            // land region setup
            List<Vector2> landOutline = new()
            {
                new Vector2(0, 0),
                new Vector2(mapWidth, 0),
                new Vector2(mapWidth, mapHeight),
                new Vector2(0, mapHeight),
            };

            // Side indices as GetPointAtEdge uses them: 0 is y=0, 1 is x=0, 2 is y=mapHeight, 3 is
            // x=mapWidth. The shuffle randomizes which side the river starts from.
            VoDeck<int> edgesDeck = new(1); // at 0, at 1, at 2, at 3
            edgesDeck.Add(0); 
            edgesDeck.Add(1);
            edgesDeck.Add(2);
            edgesDeck.Add(3);
            edgesDeck.Shuffle();

            // river setup
            Vector2 riverWidth0 = Vector2.zero;
            Vector2 riverWidth1 = Vector2.zero;
            // Up to 20 attempts. Each attempt makes up to 20 picks, where a pick is a random
            // centerline that must survive its bounds-checked noise passes, and the attempt is
            // then validated by clipping.
            int tryCount = 0;
            while (tryCount < 20)
            {
                bool failed = true;
                // The loop ends at the first pick whose noise passes all stay in bounds. If
                // riverNoiseRepeat is 0, the first pick is accepted without any noise.
                for (int pick = 0; failed && pick < 20; pick++)
                {
                    int riverEdge0 = edgesDeck.Draw();
                    // The end side is two steps on from the start side, wrapped with Wrap(0, 4).
                    int riverEdge1 = (riverEdge0 + 2).Wrap(0, 4);
                    // GetPointAtEdge adds the offset on sides 0 and 1 and subtracts it on sides 2
                    // and 3. Using dir for the start and -dir for the end therefore puts both
                    // endpoints on the same side of centre. For example, with side 0 then side 2,
                    // dir 1 and width 1000, both x values are 500 plus a positive amount.
                    int dir = UnityEngine.Random.value > 0.5f ? 1 : -1;
                    Vector2 riverP0 = GetPointAtEdge(riverEdge0, dir);
                    Vector2 riverP3 = GetPointAtEdge(riverEdge1, -dir);
                    // riverC is the average of the two endpoints and the map centre. It is used as
                    // both inner control points, so the first curve is one cubic segment pulled
                    // toward the centre.
                    Vector2 riverC = (riverP0 + riverP3 + new Vector2(mapWidth * 0.5f, mapHeight * 0.5f)) / 3f;
                    riverBez1 = new BezierPath();
                    riverBez1.points.Add(riverP0);
                    riverBez1.points.Add(riverC);
                    riverBez1.points.Add(riverC);
                    riverBez1.points.Add(riverP3);

                    // Endpoints on side 1 or 3 (x=0 or x=mapWidth) shift the second bank
                    // vertically. Endpoints on side 0 or 2 shift it along -x, so the bank offset
                    // runs along the map side that the river meets.
                    if (riverEdge0 == 1 || riverEdge0 == 3)
                    {
                        riverWidth0 = Vector2.up * riverWidthStart;
                    }
                    else
                    {
                        riverWidth0 = -Vector2.right * riverWidthStart;
                    }
                    if (riverEdge1 == 1 || riverEdge1 == 3)
                    {
                        riverWidth1 = Vector2.up * riverWidthEnd;
                    }
                    else
                    {
                        riverWidth1 = -Vector2.right * riverWidthEnd;
                    }
                    // stop bendy fix
                    if ((riverEdge0 == 2 && riverEdge1 == 3) ||  (riverEdge0 == 3 && riverEdge1 == 2))
                    {
                        riverWidth1 *= -1;
                    }
                    else if ((riverEdge0 == 0 && riverEdge1 == 1) ||  (riverEdge0 == 1 && riverEdge1 == 0))
                    {
                        riverWidth1 *= -1;
                    }

                    failed = false;
                    // Each pass tries up to 20 noise samples. A sample is kept only if every
                    // control point passes IsInBounds. If all 20 fail, failed stays true, the
                    // passes stop, and the pick loop draws another start side.
                    for (int noise = 0; noise < riverNoiseRepeat; noise++)
                    {
                        BezierPath riverAdjust = null;
                        int tries = 0;
                        failed = true;
                        while (failed && tries < 20)
                        {
                            riverAdjust = BezierPath.AddNoise(riverBez1, riverMeanderIntensity);
                            failed = false;
                            foreach (Vector2 controlPoint in riverAdjust.points)
                            {
                                if (!IsInBounds(controlPoint))
                                {
                                    failed = true;
                                    break;
                                }
                            }
                            tries++;
                        }
                        if (failed) break;
                        else riverBez1 = riverAdjust;
                    }
                }

                riverBez2 = new BezierPath();
                // A new list is made so that shifting the second bank leaves riverBez1's points
                // unchanged; Vector2 is a value type.
                riverBez2.points = new List<Vector2>(riverBez1.points);
                int jCount = riverBez2.points.Count;
                for (int j = 0; j < jCount; j++)
                {
                    // t runs from 0 at the first point to 1 at the last. With 4 points the blends
                    // are 0, 1/3, 2/3 and 1, so the last point gets the whole end width.
                    float t = Mathf.Clamp01((float)j / (jCount - 1));
                    riverBez2.points[j] += Vector2.Lerp(riverWidth0, riverWidth1, t);
                }

                // These passes add noise to each bank separately and are not bounds-checked, so
                // the outline is validated by clipping below.
                for (int noise = 0; noise < riverNoiseRepeat2; noise++)
                {
                    riverBez1 = BezierPath.AddNoise(riverBez1, riverMeanderIntensity2);
                    riverBez2 = BezierPath.AddNoise(riverBez2, riverMeanderIntensity2);
                }
                if (!failed)
                {
                    // Bank one in order, followed by bank two reversed, forms one closed ring
                    // around the water.
                    riverPath = riverBez1.GetPath();
                    List<Vector2> riverReverse = riverBez2.GetPath();
                    riverReverse.Reverse();
                    riverOutline = riverBez1.GetPath();
                    riverOutline.AddRange(riverReverse);

                    // The river is accepted only if clipping it to the map gives at most one
                    // polygon and simplifying that polygon also gives at most one, which rules out
                    // bands split apart or twisted by the noise. The kept outline is grown by
                    // ExpandShape with round joins.
                    List<List<Vector2>> testClip = VoHelp2D.ClipShapeIntersectMulti(riverOutline, landOutline);
                    if (testClip.Count <= 1)
                    {
                        List<List<Vector2>> testSimplify = VoHelp2D.SimplifyShape(testClip[0]);
                        if (testSimplify.Count <= 1)
                        {
                            riverOutline = VoHelp2D.ExpandShape(testSimplify[0], 1f, 1f, jointType: JoinType.jtRound);
                            break;
                        }
                    }
                }
                tryCount++;
            }
            // An attempt is counted only once it has failed, so a river found on the 20th attempt
            // leaves tryCount at 19. tryCount reaches 20 only when all 20 attempts failed.
            // Generation then stops with no city and clears isGenerating, so a later run can start.
            if (tryCount == 20)
            {
                // With riverOutline null, the land stages are never reached, and gizmos that need
                // riverBez1 and riverBez2 still show the last attempt.
                riverOutline = null;
                Debug.LogWarning("Failed to generate river");
                isGenerating = false;
                return null;
            }

            // Determine main land outline
            landRegions = new List<LandRegion>();
            // The map rectangle minus the river. This normally leaves land on both banks, and more
            // pieces if the river cuts off corners.
            List<List<Vector2>> landOutlines;
            // simply determine all land
            landOutlines = VoHelp2D.ClipShapeDifferenceMulti(landOutline, riverOutline);

            // Each piece is triangulated, and the triangle areas are summed into totalArea. That
            // total filters out small pieces here and weights site sampling later.
            foreach (List<Vector2> outline in landOutlines)
            {
                LandRegion region = new();
                region.outline = outline;
                VoHelp2D.ShapeToMesh(outline, out region.verts, out region.tris);
                region.totalArea = 0;
                // tris holds three vertex indices per triangle, so 12 indices give 4 triangle
                // areas.
                region.triArea = new float[region.tris.Length / 3];
                for (int tri = 0; tri < region.tris.Length; tri += 3)
                {
                    int triIndex = tri / 3;
                    region.triArea[triIndex] = VoHelp2D.GetTriangleArea(region.verts[region.tris[tri]],
                        region.verts[region.tris[tri + 1]], region.verts[region.tris[tri + 2]]);
                    region.totalArea += region.triArea[triIndex];
                }
                if (region.totalArea > regionMinArea)
                {
                    landRegions.Add(region);
                }
            }

            // generate random points
            randomPoints = new List<Vector2>();
            // Each site is drawn by GetRandomLandSiteSpot, so larger land regions receive
            // proportionally more sites.
            for (int points = 0; points < numPoints; points++)
            {
                randomPoints.Add(GetRandomLandSiteSpot());
            }

            // Create city regions according to the random points
            cityRegions = new List<CityRegion>();
            // clippedZones is reset here but never filled in this method.
            clippedZones = new List<List<Vector2>>();
            allEdges = new List<CityRegion.Edge>();

            // Each land region gets its own Voronoi diagram built from only the sites inside it,
            // bounded by the whole map. Each cell is then clipped to the region outline, so city
            // regions never cross the river.
            foreach (LandRegion landRegion in landRegions)
            {
                List<Vector2> sitesInRegion = new List<Vector2>();
                foreach (Vector2 randomPoint in randomPoints)
                {
                    if (VoHelp2D.IsPointInPolygon(randomPoint, landRegion.outline))
                    {
                        sitesInRegion.Add(randomPoint);
                    }
                }
                Voronoi voro = new(sitesInRegion, new Rect(0, 0, mapWidth, mapHeight));

                // I separated these for readability.
                for (int siteIndex = 0; siteIndex < sitesInRegion.Count; siteIndex++)
                {
                    // Every site in this land region gets its CityRegion before any outline is
                    // walked.
                    voro.Region(sitesInRegion[siteIndex]);
                    CityRegion region = new();
                    region.voronoiSite = sitesInRegion[siteIndex];
                    cityRegions.Add(region);
                }

                for (int siteIndex = 0; siteIndex < sitesInRegion.Count; siteIndex++)
                {
                    // Single requires exactly one CityRegion per site position.
                    CityRegion region = GetCityRegion(sitesInRegion[siteIndex]);
                    List<List<Vector2>> intersections = VoHelp2D.ClipShapeIntersectMulti(landRegion.outline,
                        voro.Region(sitesInRegion[siteIndex]));
                    // A Voronoi cell that does not overlap the land produces no city region and is
                    // removed.
                    if (intersections.Count == 0)
                    {
                        cityRegions.Remove(region);
                        continue;
                    }
                    // When clipping splits a cell into several pieces, only the largest by area is
                    // kept as the region's shape.
                    List<Vector2> intersectGeo = null;
                    float maxArea = 0;
                    foreach (List<Vector2> intersect in intersections)
                    {
                        float area = VoHelp2D.GetArea(intersect);
                        if (area > maxArea)
                        {
                            maxArea = area;
                            intersectGeo = intersect;
                        }
                    }
                    // A side longer than minEdgeLength becomes a two-point edge, reused if a
                    // neighbour already made one with endpoints within kEdgeFudge in either order.
                    // Shorter sides are chained. For example, with sides of length 30, 40 and 150
                    // and minEdgeLength 100, v0 to v2 become one chained edge and v2 to v3 becomes
                    // a two-point edge.
                    for (int outlineIndex = 0; outlineIndex < intersectGeo.Count; outlineIndex++)
                    {
                        Vector2 p0 = intersectGeo[outlineIndex];
                        Vector2 p1 = intersectGeo[(outlineIndex + 1).WrapCount(intersectGeo.Count)];
                        Vector2 delta = p0 - p1;
                        if (delta.magnitude > minEdgeLength)
                        {
                            // The matched edge gains this region as well, so both neighbours hold
                            // the same Edge object. Later changes to its path and its road
                            // therefore apply to both regions.
                            CityRegion.Edge edge = GetSimilarEdge(p0, p1);
                            if (edge != null)
                            {
                                edge.regions.Add(region);
                                region.edges.Add(edge);
                            }
                            else
                            {
                                CityRegion.Edge newEdge = new();
                                newEdge.path = new List<Vector2>();
                                newEdge.path.Add(p0);
                                newEdge.path.Add(p1);
                                newEdge.regions.Add(region);
                                // canHaveNeighbor is the opposite of IsBorder. Edges with it false
                                // are skipped by GetSimilarEdge, highway noise and base-edge
                                // selection, and receive road sizes of 1 or 2.
                                newEdge.canHaveNeighbor = !newEdge.IsBorder(this);
                                region.edges.Add(newEdge);
                                allEdges.Add(newEdge);
                            }
                        }
                        else
                        {
                            // Starts a chain of short sides at p0. The inner loop below adds
                            // vertices until it reaches a long side or has wrapped past vertex 0.
                            CityRegion.Edge newEdge = new();
                            newEdge.path = new List<Vector2>();
                            newEdge.path.Add(p0);
                            Vector2 prevP = p0;
                            outlineIndex++;
                            // The loop goes up to Count + 1, so the chain can wrap around to
                            // vertex 0. When a long side is found, outlineIndex steps back two, so
                            // that after its own increment the outer loop handles that long side
                            // from the last short vertex.
                            for (; outlineIndex < intersectGeo.Count + 1; outlineIndex++)
                            {
                                p0 = intersectGeo[(outlineIndex).WrapCount(intersectGeo.Count)];
                                delta = prevP - p0;
                                if (delta.magnitude > minEdgeLength)
                                {
                                    outlineIndex -= 2;
                                    break;
                                }
                                newEdge.path.Add(p0);
                                prevP = p0;
                            }
                            region.edges.Add(newEdge);
                            allEdges.Add(newEdge);
                        }
                    }
                    if (!region.isComplete)
                    {
                        // Generation goes on after this warning; it only reports whether the
                        // region has any edge that cannot have a neighbour.
                        bool includesRiver = region.edges.Any(e => !e.canHaveNeighbor);
                        Debug.LogWarning($"{cityRegions.IndexOf(region)}: Incomplete region detected. Has river: {includesRiver}");
                    }
                }
            }

            allRoads = new List<Road>();
            allJunctions = new List<Junction>();

            // Generate noise for highways
            foreach (CityRegion.Edge edge in allEdges)
            {
                // Only shareable edges get noise. Because the edge object is shared, both
                // neighbouring regions see the same curved path.
                if (edge.canHaveNeighbor)
                {
                    BezierPath bezier = BezierPath.FromPath(edge.path);
                    for (int noise = 0; noise < highwayNoiseCount; noise++)
                    {
                        bezier = BezierPath.AddNoise(bezier, highwayNoise);
                    }
                    edge.path = bezier.GetPath();
                }
            }

            // Style the city zones
            for (int i = 0; i < cityRegions.Count; i++)
            {
                // PreStyleRegion may straighten a shared edge, so it runs before roads are
                // assigned and the road follows the straightened path.
                CityRegion region = cityRegions[i];
                if (i == 0 || multiRegion)
                {
                    PreStyleRegion(region, RegionStyle.MediumGrid);
                }
                else
                {
                    PreStyleRegion(region, RegionStyle.None);
                }
            }

            // Assign roads to edges
            foreach (CityRegion.Edge edge in allEdges)
            {
                // Shared edges get 3 or 4 lanes and the others get 1 or 2. The random speed,
                // between 0.5 and 1, is the lane spacing in GetRenderedRoadPaths.
                int size;
                if (edge.canHaveNeighbor)
                {
                    size = VoHelp.CoinFlip() ? 3 : 4;
                }
                else
                {
                    size = VoHelp.CoinFlip() ? 1 : 2; 
                }

                if (edgeRoads || !edge.IsBorder(this))
                {
                    edge.road = AddRoad(edge.path, size, UnityEngine.Random.Range(0.5f, 1f));
                }
                
            }
            // Clip out the roads
            foreach (CityRegion region in cityRegions)
            {
                // Each road's outline is subtracted from the region in turn, keeping the largest
                // remaining piece. If a subtraction leaves nothing, the previous carved outline is
                // kept and ":(" is logged.
                region.carvedOutline = region.outline;
                foreach (CityRegion.Edge edge in region.edges)
                {
                    if (edge.road != null)
                    {
                        List<List<Vector2>> geos = VoHelp2D.ClipShapeDifferenceMulti(region.carvedOutline,
                            GetRoadOutline(edge.road));
                        List<Vector2> largest = null;
                        float area = 0;
                        foreach (List<Vector2> geo in geos)
                        {
                            float geoArea = VoHelp2D.GetArea(geo);
                            if (geoArea > area)
                            {
                                largest = geo;
                                area = geoArea;
                            }
                        }
                        if (largest != null)
                        {
                            region.carvedOutline = largest;
                        }
                        else
                        {
                            Debug.Log(":(");
                        }
                    }
                }
            }

            // populate road-city zones
            for (int i = 0; i < cityRegions.Count; i++)
            {
                // Regions are styled one at a time, with a frame yielded between them; each
                // StyleRegion also yields inside its own loops.
                Debug.Log($"Populating Region {i + 1}/{cityRegions.Count}");
                await StyleRegion(cityRegions[i]);
                await AsyncUtils.WaitOneFrame();
            }

            // Records where each junction lies on each road through it. roadP from DelerpPath is
            // later used for sorting and for ClipPath.
            Debug.Log("Processing Junctions");
            int countLinks = 0;
            foreach (Junction junction in allJunctions)
            {
                foreach (Road road in junction.roads)
                {
                    JunctionPoint jp = new JunctionPoint();
                    jp.junction = junction;
                    jp.road = road;
                    jp.roadP = VoHelp2D.DelerpPath(road.path, junction.position);
                    road.junctions.Add(jp);
                }
                // Yields one frame every 100 junctions, starting with the first one.
                if (countLinks % 100 == 0)
                {
                    await AsyncUtils.WaitOneFrame();
                }
                countLinks++;
            }
            // After sorting by roadP, adjacent JunctionPoints in a road's list are consecutive
            // junctions along that road.
            foreach (Road road in allRoads)
            {
                road.junctions.Sort((JunctionPoint a, JunctionPoint b) =>
                {
                    return a.roadP.CompareTo(b.roadP);
                });
            }

            // Build node graph w/ paths
            Debug.Log("Building Node Graph");
            // All ids start at 1, so 0 can mean "unset"; the neighborhood step relies on this for
            // lot.neighborhood.
            saveState = new SerializedCity();
            saveState.nodes = new List<SerializedCity.Node>();
            saveState.connections = new List<SerializedCity.NodeConnection>();
            saveState.lots = new List<SerializedCity.Lot>();
            saveState.neighborhoods = new List<SerializedCity.Neighborhood>();
            saveState.depots = new List<SerializedCity.Depot>();
            uint nodeId = 1;
            uint connectionId = 1;
            uint neighborhoodId = 1;
            uint lotId = 1;
            uint depotId = 1;
            
            // Each junction becomes exactly one node, created lazily by whichever visit reaches it
            // first. Along every road, a junction links to the previous and next junctions, using
            // the stretch of road between their roadP values. AreNodesConnected keeps the same
            // pair from being added again when the other end is visited, so two nodes get one
            // connection even if two roads join them.
            foreach (Junction junction in allJunctions)
            {
                if (junction.node == null)
                {
                    junction.node = AddNode(junction);
                }

                foreach (Road road in junction.roads)
                {
                    // Single expects exactly one JunctionPoint for this junction on this road.
                    JunctionPoint jp = road.junctions.Single(jp => jp.junction == junction);
                    int index = road.junctions.IndexOf(jp);
                    // prev
                    if (index > 0)
                    {
                        JunctionPoint prev = road.junctions[index - 1];
                        if (prev.junction.node == null)
                        {
                            prev.junction.node = AddNode(prev.junction);
                        }
                        if (!AreNodesConnected(prev.junction.node, junction.node))
                        {
                            List<Vector2> path = VoHelp2D.ClipPath(road.path, prev.roadP, jp.roadP);
                            AddConnection(path, prev.junction.node, jp.junction.node, road);
                        }
                    }
                    // next
                    if (index < road.junctions.Count - 1)
                    {
                        JunctionPoint next = road.junctions[index + 1];
                        if (next.junction.node == null)
                        {
                            next.junction.node = AddNode(next.junction);
                        }
                        if (!AreNodesConnected(next.junction.node, junction.node))
                        {
                            List<Vector2> path = VoHelp2D.ClipPath(road.path, jp.roadP, next.roadP);
                            AddConnection(path, jp.junction.node, next.junction.node, road);
                        }
                    }
                }
            }
            // Each connection gets one lot at its midpoint; connectionP 0.5 matches the LerpPath
            // fraction used for its position.
            foreach (SerializedCity.NodeConnection connection in saveState.connections)
            {
                var lot = new SerializedCity.Lot();
                lot.id = lotId;
                lot.connection = connection.id;
                lot.connectionP = 0.5f;
                lot.position = VoHelp2D.LerpPath(connection.path, 0.5f);
                saveState.lots.Add(lot);
                lotId++;
            }
            // A depot is placed at every junction that AddRoad flagged as a depotSpot.
            foreach (Junction junction in allJunctions)
            {
                if (junction.depotSpot)
                {
                    var depot = new SerializedCity.Depot();
                    depot.id = depotId;
                    depot.position = junction.position;
                    saveState.depots.Add(depot);
                    depotId++;
                }
            }
            // neighborhoods
            foreach (CityRegion region in cityRegions)
            {
                // Regions are processed in order, and a lot is claimed by the first carved outline
                // that contains it. Lots inside no carved outline keep neighborhood 0.
                var neighborhood = new SerializedCity.Neighborhood();
                neighborhood.id = neighborhoodId;
                neighborhood.outline = region.carvedOutline;
                saveState.neighborhoods.Add(neighborhood);
                foreach (SerializedCity.Lot lot in saveState.lots)
                {
                    if (lot.neighborhood == 0)
                    {
                        if (VoHelp2D.IsPointInPolygon(lot.position, region.carvedOutline))
                        {
                            lot.neighborhood = neighborhood.id;
                        }
                    }
                }
                neighborhoodId++;

                await AsyncUtils.WaitOneFrame();
            }

            // totalCells counts only cells created in this run, because it is reset when the grid
            // is rebuilt.
            Debug.Log("Road Cells: " + totalCells);
            Debug.Log("Junctions: " + allJunctions.Count);

            Debug.Log("<color=green>Complete!</color>");
            isGenerating = false;
            return saveState;

            // Returns a point on the given side, offset from that side's midpoint by a random
            // fraction of riverCenterOffset. For example, with width 1000, offset 200, value 0.5
            // and dir 1, side 0 gives (600, 0), and side 2 with dir -1 gives (600, mapHeight). Any
            // index other than 0 to 2 maps to side 3.
            Vector2 GetPointAtEdge(int edgeIndex, int dir)
            {
                switch (edgeIndex)
                {
                    case 0:
                        return new Vector2(mapWidth * 0.5f + riverCenterOffset * UnityEngine.Random.value * dir, 0);
                    case 1:
                        return new Vector2(0, mapHeight * 0.5f + riverCenterOffset * UnityEngine.Random.value * dir);
                    case 2:
                        return new Vector2(mapWidth * 0.5f - riverCenterOffset * UnityEngine.Random.value * dir, mapHeight);
                    case 3:
                    default:
                        return new Vector2(mapWidth, mapHeight * 0.5f - riverCenterOffset * UnityEngine.Random.value * dir);
                }
            }

            // Picks a land region with probability proportional to its area. For example, with
            // areas 300 and 700 and a ticket of 450, the first region is skipped and the remaining
            // 150 falls within the second. Points within pointEdgeBuffer of any side are redrawn
            // by recursion. With no land regions the loop never runs, so an error is logged and
            // (0,0) is returned.
            Vector2 GetRandomLandSiteSpot()
            {
                float totalArea = 0;
                foreach (LandRegion region in landRegions)
                {
                    totalArea += region.totalArea;
                }
                float ticket = totalArea * UnityEngine.Random.value;
                foreach (LandRegion region in landRegions)
                {
                    if (ticket < region.totalArea)
                    {
                        Vector2 point = region.GetRandomPoint();
                        if (point.x < pointEdgeBuffer || point.y < pointEdgeBuffer)
                        {
                            return GetRandomLandSiteSpot();
                        }
                        if (point.x > mapWidth - pointEdgeBuffer || point.y > mapHeight - pointEdgeBuffer)
                        {
                            return GetRandomLandSiteSpot();
                        }
                        return point;
                    }
                    ticket -= region.totalArea;
                }
                Debug.LogError("Should never get here.");
                return Vector2.zero;
            }

            // Looks a region up by its exact site position; Single throws unless exactly one
            // region matches.
            CityRegion GetCityRegion(Vector2 site)
            {
                return cityRegions.Single(n => n.voronoiSite == site);
            }

            // Searches every region's shareable edges and compares only their first two path
            // points with p0 and p1, in either order, within kEdgeFudge. It is called during
            // outline walking, before noise lengthens any path.
            CityRegion.Edge GetSimilarEdge(Vector2 p0, Vector2 p1)
            {
                foreach (CityRegion region in cityRegions)
                {
                    foreach (CityRegion.Edge edge in region.edges)
                    {
                        if (edge.canHaveNeighbor)
                        {
                            if (VoHelp.IsClose(edge.path[0], p0, kEdgeFudge) && VoHelp.IsClose(edge.path[1], p1, kEdgeFudge))
                            {
                                return edge;
                            }
                            else if (VoHelp.IsClose(edge.path[0], p1, kEdgeFudge) && VoHelp.IsClose(edge.path[1], p0, kEdgeFudge))
                            {
                                return edge;
                            }
                        }
                    }
                }
                return null;
            }

            // Ids come from the nodeId local of Generate, so they run 1, 2, 3 and so on in
            // creation order.
            SerializedCity.Node AddNode(Junction junction)
            {
                SerializedCity.Node node = new SerializedCity.Node();
                node.id = nodeId;
                node.position = junction.position;
                saveState.nodes.Add(node);
                nodeId++;
                return node;
            }

            // Copies the road's size and speed so the node graph can redraw the lanes without the
            // Road object.
            SerializedCity.NodeConnection AddConnection(List<Vector2> path, SerializedCity.Node node1, SerializedCity.Node node2, Road road)
            {
                SerializedCity.NodeConnection conn = new SerializedCity.NodeConnection();
                conn.id = connectionId;
                conn.path = path;
                conn.node1 = node1.id;
                conn.node2 = node2.id;
                conn.size = road.size;
                conn.speed = road.speed;
                saveState.connections.Add(conn);
                connectionId++;
                return conn;
            }

            // Linear scan of all connections in either node order. SingleOrDefault would throw on
            // two matches, but every AddConnection is preceded by this check, so duplicates are
            // never added.
            bool AreNodesConnected(SerializedCity.Node node1, SerializedCity.Node node2)
            {
                return saveState.connections.SingleOrDefault(c => c.HasNode(node1) && c.HasNode(node2)) != null;
            }
        }

        /// <summary>
        /// For MediumGrid, the shareable edge with the largest GetPathLengthSqr becomes the base
        /// edge. Its path, already noised, is replaced by a straight line between its endpoints,
        /// which also changes it for the neighbouring region. A region with no shareable edge falls
        /// back to None.
        /// </summary>
        private void PreStyleRegion(CityRegion region, RegionStyle style)
        {
            region.style = style;
            if (style == RegionStyle.MediumGrid)
            {
                CityRegion.Edge edge = null;
                float length = 0;
                foreach (CityRegion.Edge e in region.edges)
                {
                    if (e.canHaveNeighbor)
                    {
                        float testLength = VoHelp2D.GetPathLengthSqr(e.path);
                        if (testLength > length)
                        {
                            edge = e;
                            length = testLength;
                        }
                    }
                }
                if (edge != null)
                {
                    Vector2 start = edge.startPoint;
                    Vector2 end = edge.endPoint;
                    edge.path = new List<Vector2>();
                    edge.path.Add(start);
                    edge.path.Add(end);
                    region.baseEdge = edge;
                }
                else
                {
                    Debug.LogWarning("No edge to flatten.");
                    region.style = RegionStyle.None;
                }
            }
        }

        /// <summary>
        /// Only MediumGrid regions do any work here. A rectangle aligned with the base edge is cut
        /// into rows and columns of random size, each block is cut into a lot grid, and the lot
        /// outlines are turned into deduplicated paths. Those paths are clipped to the region and
        /// added as single-lane roads.
        /// </summary>
        private async Task StyleRegion(CityRegion region)
        {
            List<Vector2> innerOutline = region.outline;
            // The grid is laid over an expanded outline so that it covers the region edges. Lines
            // that fall outside are removed later by ConstrainPathsInsidePolygon against the
            // unexpanded outline.
            List<Vector2> outerOutline = VoHelp2D.ExpandShape(innerOutline, 2f, 60f, jointType: JoinType.jtSquare);

            if (region.style == RegionStyle.MediumGrid)
            {
                CityRegion.Edge baseEdge = region.baseEdge;
                Vector2 flatBase0 = baseEdge.startPoint;
                Vector2 flatBase1 = baseEdge.endPoint;
                Vector2 baseUp = VoHelp2D.GetPerpendicularVector((flatBase0 - flatBase1).normalized);
                if (!VoHelp2D.IsPointInPolygon(((flatBase0 + flatBase1) * 0.5f) + baseUp, innerOutline))
                {
                    baseUp *= -1;
                }

                // The rectangle is aligned with the straightened base edge, so the grid's rows run
                // parallel to it.
                RotatedBounds bounds = GetRotatedBounds(outerOutline, baseEdge.startPoint, baseEdge.endPoint);
                List<List<Vector2>> vertZones = new List<List<Vector2>>();
                vertZones.Add(bounds.path);

                // The slice lines extend kEdgeFudge past the rectangle at both ends, so each cut
                // fully crosses every zone.
                Vector2 sliceLine0 = bounds.min - bounds.right * kEdgeFudge;
                Vector2 sliceLine1 = bounds.min + bounds.widthRight + bounds.right * kEdgeFudge;

                Debug.Log("Medium Grid: Slicing Height");
                float atHeight = 0f;
                int zonesCreated = 0;
                // Cut heights accumulate. The integer Random.Range excludes its maximum, which is
                // why one is added to mediumMaxZoneSize. Max(..., 1) forces progress if the
                // increment is zero or negative, and the last cut may fall beyond the rectangle.
                while (atHeight < bounds.height)
                {
                    atHeight += Mathf.Max(UnityEngine.Random.Range(mediumMinZoneSize,
                        mediumMaxZoneSize + 1) * mediumGridZoneIncrement, 1f);
                    vertZones = VoHelp2D.SlicePolygons(vertZones, sliceLine0 + bounds.up * atHeight,
                        sliceLine1 + bounds.up * atHeight);
                    zonesCreated++;
                    // Yields one frame every third cut.
                    if (zonesCreated % 3 == 0)
                    {
                        await AsyncUtils.WaitOneFrame();
                    }
                }

                List<List<Vector2>> subZones = new List<List<Vector2>>();

                sliceLine0 = bounds.min - bounds.up * kEdgeFudge;
                sliceLine1 = bounds.min + bounds.heightUp + bounds.up * kEdgeFudge;

                Debug.Log("Medium Grid: Slicing Width");
                // Each row is cut across the full bounds width using its own random sequence, so
                // column lines do not line up from row to row.
                foreach (List<Vector2> vertZone in vertZones)
                {
                    List<List<Vector2>> innerZones = new List<List<Vector2>>();
                    innerZones.Add(vertZone);
                    int zonesCount = 0;
                    float atWidth = 0f;
                    while (atWidth < bounds.width)
                    {
                        atWidth += Mathf.Max(UnityEngine.Random.Range(mediumMinZoneSize,
                            mediumMaxZoneSize + 1) * mediumGridZoneIncrement, 1f);
                        innerZones = VoHelp2D.SlicePolygons(innerZones, sliceLine0 + bounds.right * atWidth,
                            sliceLine1 + bounds.right * atWidth);
                        zonesCount++;
                        if (zonesCount % 5 == 0)
                        {
                            await AsyncUtils.WaitOneFrame();
                        }
                    }

                    subZones.AddRange(innerZones);
                }

                Debug.Log("Medium Grid: Slicing Subzones");
                List<List<Vector2>> lots = new List<List<Vector2>>();
                int numSubZones = 0;
                foreach (List<Vector2> subZone in subZones)
                {
                    // Each block gets its own bounds, aligned with its first side from subZone[0]
                    // to subZone[1], computed on a slightly expanded copy. For example, width 60
                    // and a lot width of 5 give floor(56/5) = 11 cuts.
                    RotatedBounds subBounds = GetRotatedBounds(VoHelp2D.ExpandShape(subZone, 2f, 0.5f,
                        jointType: JoinType.jtRound), subZone[0], subZone[1]);
                    int numHorz = Mathf.FloorToInt((subBounds.width - 4) / mediumGridLotWidth);
                    int numVert = Mathf.FloorToInt((subBounds.height - 4) / mediumGridLotHeight);
                    // A coin flip swaps the two cut counts, so the lot grid can come out turned
                    // relative to the block.
                    if (VoHelp.CoinFlip())
                    {
                        int temp = numHorz;
                        numHorz = numVert;
                        numVert = temp;
                    }
                    List<List<Vector2>> zones = new List<List<Vector2>>();
                    zones.Add(subZone);
                    sliceLine0 = subBounds.min - subBounds.up * kEdgeFudge;
                    sliceLine1 = subBounds.min + subBounds.heightUp + subBounds.up * kEdgeFudge;
                    // Cuts fall at width times h/numHorz plus 2, for h from 0 to numHorz-1; with
                    // width 60 and 11 cuts the first two are at 2 and about 7.45. When a count is
                    // zero or negative, its loop does nothing and the block stays whole in that
                    // direction.
                    for (int horz = 0; horz < numHorz; horz++)
                    {
                        float percent = Mathf.Clamp01((float)horz / numHorz);
                        float atWidth = subBounds.width * percent + 2f;
                        zones = VoHelp2D.SlicePolygons(zones, sliceLine0 + subBounds.right * atWidth, sliceLine1 + subBounds.right * atWidth);
                    }
                    sliceLine0 = subBounds.min - subBounds.right * kEdgeFudge;
                    sliceLine1 = subBounds.min + subBounds.widthRight + subBounds.right * kEdgeFudge;
                    for (int vert = 0; vert < numVert; vert++)
                    {
                        float percent = Mathf.Clamp01((float)vert / numVert);
                        float atLotHeight = subBounds.height * percent + 2f;
                        zones = VoHelp2D.SlicePolygons(zones, sliceLine0 + subBounds.up * atLotHeight, sliceLine1 + subBounds.up * atLotHeight);
                    }
                    lots.AddRange(zones);

                    numSubZones++;
                    if (numSubZones % 3 == 0)
                    {
                        await AsyncUtils.WaitOneFrame();
                    }
                }

                Debug.Log("Medium Grid: Polygons -> Paths");
                // Lots that share sides would otherwise produce the same line many times;
                // GetPathsFromPolygons keeps each stretch only once.
                List<List<Vector2>> paths = await GetPathsFromPolygons(lots);

                Debug.Log("Medium Grid: Constrain inside region");
                List<List<Vector2>> constrained = VoHelp2D.ConstrainPathsInsidePolygon(paths, region.outline);

                Debug.Log("Medium Grid: Populate Roads");

                int roadCount = 0;
                foreach (List<Vector2> c in constrained)
                {
                    // AddRoad returns null for any constrained path with fewer than 2 points, and
                    // that result is ignored here.
                    AddRoad(c, 1, 1f);
                    roadCount++;
                    if (roadCount % 100 == 0)
                    {
                        await AsyncUtils.WaitOneFrame();
                    }
                }
            }

            // right is the unit direction from flatEdge1 to flatEdge0, and up is flipped if needed
            // so that it points into the outline from the edge midpoint. The outline is rotated by
            // -angle about that midpoint so the edge becomes axis-aligned, and its bounding box is
            // taken. The (xMin, yMax) corner is rotated back as the origin of the four-corner
            // path.
            static RotatedBounds GetRotatedBounds(List<Vector2> regionOutline, Vector2 flatEdge0, Vector2 flatEdge1)
            {
                RotatedBounds result = new RotatedBounds();
                Vector2 center = (flatEdge0 + flatEdge1) * 0.5f;
                result.right = (flatEdge0 - flatEdge1).normalized;
                result.up = VoHelp2D.GetPerpendicularVector(result.right);
                if (!VoHelp2D.IsPointInPolygon(center + result.up, regionOutline))
                {
                    result.up *= -1;
                }
                result.angle = VoHelp2D.GetAngle(result.right);
                Rect rotatedRect = VoHelp2D.GetPathBounds(VoHelp2D.RotatePathAroundOrigin(
                    new List<Vector2>(regionOutline), center, -result.angle));
                result.origin = VoHelp2D.RotatePointAroundOrigin(new Vector2(rotatedRect.xMin, rotatedRect.yMax),
                    center, result.angle);
                result.width = rotatedRect.width;
                result.height = rotatedRect.height;
                result.path = new List<Vector2>();
                result.path.Add(result.origin);
                result.path.Add(result.origin + result.widthRight);
                result.path.Add(result.origin + result.widthRight + result.heightUp);
                result.path.Add(result.origin + result.heightUp);
                return result;
            }
        }

        /// <summary>
        /// Each lot polygon is split into two open halves that share vertex floor(n/2) and close
        /// back to vertex 0. For example, n=4 gives [v0,v1,v2] and [v2,v3,v0]. Each half is
        /// stripped of stretches already in results.
        /// </summary>
        private async Task<List<List<Vector2>>> GetPathsFromPolygons(List<List<Vector2>> polygons)
        {
            List<List<Vector2>> results = new List<List<Vector2>>();

            Debug.Log("GetPathsFromPolygons: Subdividing");

            // Let's put a little subdivision back into the top algo.  We will half our polygons into top and bottom
            // half, essentially, to introduce even greater efficiency.

            Debug.Log("GetPathsFromPolygons: Removing redundancies");
            foreach (List<Vector2> polygon in polygons)
            {
                int polygonCount = polygon.Count;
                if (polygonCount < 3)
                {
                    Debug.LogWarning("Dropped poly");
                    // not a polygon
                    continue;
                }
                // Polygons with fewer than 3 points are skipped with a warning before this split.
                int symmetricalCount = Mathf.FloorToInt(polygonCount / 2f);

                List<Vector2> path0 = new List<Vector2>();
                List<Vector2> path2 = new List<Vector2>();
                for (int i = 0; i < polygonCount; i++)
                {
                    if (i <= symmetricalCount)
                    {
                        path0.Add(polygon[i]);
                    }
                    if (i >= symmetricalCount)
                    {
                        path2.Add(polygon[i]);
                    }
                }
                path2.Add(polygon[0]);
                
                List<List<Vector2>> pendingResults0 = await RemoveReduntantPaths(path0, results);
                List<List<Vector2>> pendingResults2 = await RemoveReduntantPaths(path2, results);

                // The pending pieces were checked against results before anything from this
                // polygon was added. Checking again matters because results grows inside these
                // loops, so each piece is tested against the pieces added just before it,
                // including those from the other half.
                foreach (List<Vector2> path in pendingResults0)
                {
                    results.AddRange(await RemoveReduntantPaths(path, results));
                }
                foreach (List<Vector2> path in pendingResults2)
                {
                    results.AddRange(await RemoveReduntantPaths(path, results));
                }
            }

            return results;
        }

        /// <summary>
        /// For each existing path, collects the indices of this path's vertices that lie within
        /// closeCheck of any of its vertices. Runs of consecutive indices become ranges that
        /// GetChoppedPaths removes. The cost is proportional to this path's vertex count times each
        /// other path's vertex count, with a frame yielded every 5000 paths.
        /// </summary>
        private async Task<List<List<Vector2>>> RemoveReduntantPaths(List<Vector2> path, List<List<Vector2>> otherPaths)
        {
            float closeCheck = 0.25f;
            var removeStrings = new List<(int, int)>();

            int numVerts = path.Count;

            int count = 0;
            foreach (List<Vector2> testPolygon in otherPaths)
            {
                List<int> closeIndices = new List<int>();
                int testNumVerts = testPolygon.Count;

                for (int vertIndexA = 0; vertIndexA < numVerts; vertIndexA++)
                {
                    for (int vertIndexB = 0; vertIndexB < testNumVerts; vertIndexB++)
                    {
                        // An index can be added once for every close vertex it matches;
                        // GetRemoveStrings skips the repeats after sorting.
                        if (VoHelp.IsClose(path[vertIndexA], testPolygon[vertIndexB], closeCheck))
                        {
                            closeIndices.Add(vertIndexA);
                        }
                    }
                }

                (int, int)[] newRemoveStrings = GetRemoveStrings(closeIndices).ToArray();
                removeStrings.AddRange(newRemoveStrings);

                count++;
                if (count % 5000 == 0)
                {
                    await AsyncUtils.WaitOneFrame();
                }
            }

            return GetChoppedPaths(path, removeStrings);
        }

        /// <summary>
        /// Turns a list of indices into inclusive ranges of at least two consecutive indices; a
        /// lone index produces no range. For example, [1,2,3,5,7,8] gives (1,3) and (7,8). The list
        /// is sorted in place.
        /// </summary>
        private List<(int, int)> GetRemoveStrings(List<int> vertList)
        {
            List<(int, int)> removeStrings = new List<(int, int)>();
            if (vertList.Count > 0)
            {
                vertList.Sort();

                // endIndex starts at -2 so that a first index of 0 is not taken as directly
                // following it.
                int startIndex = -1; 
                int endIndex = -2;
                bool inRange = false;
                foreach (int vertIndex in vertList)
                {
                    // Duplicate indices equal endIndex and are skipped without changing any state.
                    if (vertIndex != endIndex)
                    {
                        if (inRange)
                        {
                            if (vertIndex != endIndex + 1)
                            {
                                removeStrings.Add((startIndex, endIndex));
                                inRange = false;
                            }
                        }
                        else if (vertIndex == endIndex + 1)
                        {
                            startIndex = endIndex;
                            inRange = true;
                        }
                        endIndex = vertIndex;
                    }
                }
                if (inRange)
                {
                    removeStrings.Add((startIndex, endIndex));
                }
            }
            return removeStrings;
        }

        /// <summary>
        /// Removes the given vertex ranges from path and returns the pieces left over, each keeping
        /// the range endpoints it touches so that pieces join up. With no ranges, the result holds
        /// the original path list itself.
        /// </summary>
        private List<List<Vector2>> GetChoppedPaths(List<Vector2> path, List<(int, int)> removeStrings)
        {
            // chop up create new path
            var returnPaths = new List<List<Vector2>>();
            if (removeStrings.Count > 0)
            {
                // The lowest one is first.  Overlaps are NOT accounted for.
                removeStrings.Sort((tuple1, tuple2) =>
                {
                    // Sorting by start lets a single forward scan merge ranges.
                    return tuple1.Item1.CompareTo(tuple2.Item1);
                });

                // Now merge all overlap.
                var mergedStrings = new List<(int, int)>();
                
                int stringIndex = 0;
                while (stringIndex < removeStrings.Count)
                {
                    (int, int) checkString = removeStrings[stringIndex];
                    stringIndex++;
                    while (stringIndex < removeStrings.Count)
                    {
                        // these ranges overlap and merge
                        if (checkString.Item2 >= removeStrings[stringIndex].Item1)
                        {
                            // Ranges that overlap or share an endpoint merge; for example, (1,3)
                            // and (3,5) become (1,5).
                            checkString.Item2 = Mathf.Max(removeStrings[stringIndex].Item2, checkString.Item2);

                            stringIndex++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    mergedStrings.Add(checkString);
                }

                // Each piece runs from the end of the previous range up to the start of the next.
                // For example, with 10 vertices and ranges (1,3) and (7,8), the pieces are v0 to
                // v1, v3 to v7 and v8 to v9. A range starting at 0 would give a one-vertex piece,
                // and count > 1 drops it.
                int atIndex = 1;
                foreach ((int, int) rs in mergedStrings)
                {
                    int start = atIndex - 1;
                    int count = rs.Item1 - start + 1;
                    if (count > 1)
                    {
                        returnPaths.Add(path.GetRange(start, count));
                    }
                    atIndex = rs.Item2 + 1;
                }
                // Adds the remaining tail after the last range, from its last vertex to the end.
                if (atIndex < path.Count)
                {
                    int start = atIndex - 1;
                    int count = path.Count - start;
                    returnPaths.Add(path.GetRange(start, count));
                }
            }
            else
            {
                returnPaths.Add(path);
            }

            return returnPaths;
        }

        /// <summary>
        /// Convenience overload for a straight two-point road.
        /// </summary>
        private Road AddRoad(Vector2 start, Vector2 end, int size, float speed)
        {
            List<Vector2> path = new List<Vector2>();
            path.Add(start);
            path.Add(end);
            return AddRoad(path, size, speed);
        }

        /// <summary>
        /// Registers the road and rasterizes each of its lanes into grid. Empty cells are claimed
        /// for the road, and a cell another road already holds becomes a junction. Paths with fewer
        /// than 2 points are rejected with null before anything is recorded.
        /// </summary>
        private Road AddRoad(List<Vector2> path, int size, float speed)
        {
            if (path.Count < 2)
            {
                return null;
            }

            Road road = new Road(path);
            road.size = size;
            road.speed = speed;
            allRoads.Add(road);
            
            foreach (List<Vector2> roadPath in GetRenderedRoadPaths(road))
            {
                Vector2Int[] gridPath = VoHelp2D.RasterizePath(roadPath);
                foreach (Vector2Int gridCoords in gridPath)
                {
                    // RasterizePath can return coordinates off the grid, and those are skipped.
                    if (!IsInBounds(gridCoords)) continue;

                    MapCell cell = grid[gridCoords.x, gridCoords.y];
                    if (cell == null)
                    {
                        cell = new MapCell();
                        cell.road = road;
                        grid[gridCoords.x, gridCoords.y] = cell;
                        totalCells++;

                        // some extra massaging for the edge.  if we make it an edge junction so we can
                        // detect where the junctions are
                        if (gridCoords.x == 0 || gridCoords.x == mapWidth - 1 ||
                            gridCoords.y == 0 || gridCoords.y == mapHeight - 1)
                        {
                            cell.junction = new Junction();
                            cell.junction.roads.Add(road);
                            cell.junction.coords.Add(gridCoords);
                            allJunctions.Add(cell.junction);
                            cell.road = null;
                        }
                    }
                    else if (cell.junction != null)
                    {
                        // junction handling
                        cell.junction.roads.Add(road);
                        // Once more than two roads meet, the junction becomes a depot spot if the
                        // narrowest of them has exactly 3 lanes. For example, sizes 3, 4 and 3
                        // qualify, while any 1-lane grid road or all-4 highways do not. The flag
                        // is never cleared afterwards.
                        if (cell.junction.roads.Count > 2)
                        {
                            int minSize = int.MaxValue;
                            foreach (Road r in cell.junction.roads)
                            {
                                minSize = Mathf.Min(minSize, r.size);
                            }
                            if (minSize == 3)
                            {
                                cell.junction.depotSpot = true;
                            }
                        }
                    }
                    else if (cell.road != road) // middle of road or alleyway
                    {
                        // Neighbouring cells that are already junctions decide the outcome: with
                        // none a new junction is made, with one it is reused, and with several
                        // they are merged.
                        var nearbyJunctions = GetNearbyJunctions(gridCoords);
                        if (nearbyJunctions.Count == 0)
                        {
                            cell.junction = new Junction();
                            allJunctions.Add(cell.junction);
                        }
                        else if (nearbyJunctions.Count == 1)
                        {
                            cell.junction = nearbyJunctions.First();
                        }
                        else
                        {
                            // The merged junctions are removed from allJunctions, their road and
                            // cell sets are combined, and every one of their cells is pointed at
                            // the new junction, so no cell is left referring to a removed
                            // junction.
                            Junction newJunction = new Junction();
                            foreach (Junction oldJunction in nearbyJunctions)
                            {
                                allJunctions.Remove(oldJunction);
                                newJunction.roads.UnionWith(oldJunction.roads);
                                newJunction.coords.UnionWith(oldJunction.coords);
                            }
                            foreach (Vector2Int coords in newJunction.coords)
                            {
                                grid[coords.x, coords.y].junction = newJunction;
                            }
                            cell.junction = newJunction;
                            allJunctions.Add(newJunction);
                        }
                        // Both the previous occupant and the new road join the junction, and the
                        // cell drops its road, so each cell holds either a road or a junction.
                        cell.junction.roads.Add(cell.road);
                        cell.junction.roads.Add(road);
                        cell.junction.coords.Add(gridCoords);
                        cell.road = null;
                    }
                }
            }
            return road;
        }

        /// <summary>
        /// Collects the distinct junctions on this cell and on its in-bounds neighbours in
        /// surroundDirs; the set removes repeats when several cells belong to one junction.
        /// </summary>
        private HashSet<Junction> GetNearbyJunctions(Vector2Int coords)
        {
            HashSet<Junction> junctions = new HashSet<Junction>();
            MapCell curCell = grid[coords.x, coords.y];
            if (curCell != null && curCell.junction != null)
            {
                junctions.Add(curCell.junction);
            }
            foreach (Vector2Int direction in VoHelp2D.surroundDirs)
            {
                Vector2Int combined = coords + direction;
                if (IsInBounds(combined))
                {
                    curCell = grid[combined.x, combined.y];
                    if (curCell != null && curCell.junction != null)
                    {
                        junctions.Add(curCell.junction);
                    }
                }
            }
            return junctions;
        }

        private List<List<Vector2>> GetRenderedRoadPaths(Road road)
        {
            return GetRenderedRoadPaths(road.path, road.size, road.speed);
        }

        /// <summary>
        /// Produces size parallel copies of the path, spaced speed apart and centred on it. For
        /// example, size 4 with speed 0.5 gives offsets -0.75, -0.25, 0.25 and 0.75. The
        /// perpendicular comes from the overall start-to-end direction, so every vertex of a lane
        /// is shifted the same way, even on curves.
        /// </summary>
        private List<List<Vector2>> GetRenderedRoadPaths(List<Vector2> roadPath, int size, float speed)
        {
            List<List<Vector2>> paths = new List<List<Vector2>>();
            Vector2 start = roadPath[0];
            Vector2 end = roadPath[roadPath.Count - 1];
            Vector2 perp = VoHelp2D.GetPerpendicularVector((end - start).normalized);
            float road0offset = -(size - 1) * speed * 0.5f;
            for (int i = 0; i < size; i++)
            {
                List<Vector2> path = new List<Vector2>();
                Vector2 offset = perp * (road0offset + i * speed);
                for (int j = 0; j < roadPath.Count; j++)
                {
                    path.Add(roadPath[j] + offset);
                }
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// Builds a closed band of total width size times speed: one side of the path forward, then
        /// the other side backward. For example, size 4 with speed 0.5 gives a band 2 wide,
        /// reaching 0.25 past the outer lanes.
        /// </summary>
        private List<Vector2> GetRoadOutline(Road road)
        {
            var perp = VoHelp2D.GetPerpendicularVector((road.endPoint - road.startPoint).normalized);
            float roadOffset = -road.size * road.speed;
            Vector2 offset = perp * roadOffset * 0.5f;
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i < road.path.Count; i++)
            {
                points.Add(road.path[i] + offset);
            }
            for (int i = road.path.Count - 1; i >= 0; i--)
            {
                points.Add(road.path[i] - offset);
            }
            return points;
        }

        /// <summary>
        /// This check for continuous points includes mapWidth and mapHeight themselves. The
        /// Vector2Int version excludes them, because they are one past the last grid index.
        /// </summary>
        private bool IsInBounds(Vector2 point)
        {
            if (point.x < 0)
            {
                return false;
            }
            if (point.y < 0)
            {
                return false;
            }
            if (point.x > mapWidth)
            {
                return false;
            }
            if (point.y > mapHeight)
            {
                return false;
            }
            return true;
        }

        private bool IsInBounds(Vector2Int coordinates)
        {
            if (coordinates.x < 0)
            {
                return false;
            }
            if (coordinates.y < 0)
            {
                return false;
            }
            if (coordinates.x >= mapWidth)
            {
                return false;
            }
            if (coordinates.y >= mapHeight)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every layer checks its own toggle and checks its data for null, since the fields stay
        /// null until a run reaches that stage.
        /// </summary>
        private void OnDrawGizmos()
        {
            // Edges are drawn once for each region that holds them. Shareable edges are yellow and
            // the others red; an optional cyan line joins each region's site to the midpoint of
            // each of its shared edges.
            if (drawCityEdges && cityRegions != null)
            {
                foreach (CityRegion region in cityRegions)
                {
                    for (int i = 0; i < region.edges.Count; i++)
                    {
                        CityRegion.Edge edge = region.edges[i];
                        Gizmos.color = edge.canHaveNeighbor ? Color.yellow : Color.red;
                        VoHelp2D.DrawPathGizmos(edge.path, false);
                        if (drawCityEdgeConnections && edge.canHaveNeighbor)
                        {
                            Gizmos.color = Color.cyan;
                            Gizmos.DrawLine(region.voronoiSite, VoHelp2D.LerpPath(edge.path, 0.5f));
                        }
                    }
                }
            }
            if (drawCityRegions && cityRegions != null)
            {
                Gizmos.color = Color.magenta;
                foreach (CityRegion region in cityRegions)
                {
                    if (region.carvedOutline != null)
                    {
                        VoHelp2D.DrawPathGizmos(region.carvedOutline, true);
                    }
                }
            }
            if (drawRiverBeziers && riverBez1 != null)
            {
                // Consecutive segments share endpoints, so segment s uses points 3s to 3s+3. The
                // lines drawn are its two handles, from each endpoint to its control point.
                for (int segment = 0; segment < riverBez1.numSegments; segment++)
                {
                    int pointIndex = segment * 3;
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(riverBez1.points[pointIndex], riverBez1.points[pointIndex + 1]);
                    Gizmos.DrawWireSphere(riverBez1.points[pointIndex + 1], 2f);
                    Gizmos.DrawLine(riverBez1.points[pointIndex + 3], riverBez1.points[pointIndex + 2]);
                    Gizmos.DrawWireSphere(riverBez1.points[pointIndex + 2], 2f);
                }
            }
            if (drawRiver && riverBez1 != null && riverBez2 != null)
            {
                Gizmos.color = Color.cyan;
                VoHelp2D.DrawPathGizmos(riverBez1.GetPath(), false);
                VoHelp2D.DrawPathGizmos(riverBez2.GetPath(), false);
            }
            if (drawLandRegionTris && landRegions != null)
            {
                Gizmos.color = Color.blue;
                foreach (LandRegion region in landRegions)
                {
                    for (int tri = 0; tri < region.tris.Length; tri += 3)
                    {
                        Vector3 vertA = region.verts[region.tris[tri]];
                        Vector3 vertB = region.verts[region.tris[tri + 1]];
                        Vector3 vertC = region.verts[region.tris[tri + 2]];
                        Gizmos.DrawLine(vertA, vertB);
                        Gizmos.DrawLine(vertB, vertC);
                        Gizmos.DrawLine(vertC, vertA);
                    }
                }
            }
            if (drawLandRegions && landRegions != null)
            {
                Gizmos.color = Color.yellow;
                foreach (LandRegion region in landRegions)
                {
                    VoHelp2D.DrawPathGizmos(region.outline, true);
                }
            }
            if (drawRegionPoints && randomPoints != null)
            {
                Gizmos.color = Color.white;
                foreach (Vector2 point in randomPoints)
                {
                    Gizmos.DrawWireSphere(point, 2f);
                }
            }
            // Roads are drawn lane by lane, just as they were rasterized.
            if (drawRoads && allRoads != null)
            {
                Gizmos.color = Color.white;
                foreach (Road road in allRoads)
                {
                    foreach (List<Vector2> path in GetRenderedRoadPaths(road))
                    {
                        VoHelp2D.DrawPathGizmos(path, false);
                    }
                }
            }
            if (drawJunctions && allJunctions != null)
            {
                Gizmos.color = Color.green;
                foreach (Junction junction in allJunctions)
                {
                    Gizmos.DrawWireSphere(junction.position, 2f);
                }
            }
            // Draws the saved result itself: nodes, connections re-rendered from their stored size
            // and speed, lots, neighborhood outlines and depots.
            if (drawNodeGraph && saveState != null)
            {
                Gizmos.color = Color.cyan;
                foreach (SerializedCity.Node node in saveState.nodes)
                {
                    Gizmos.DrawWireSphere(node.position, 0.25f);
                }
                Gizmos.color = Color.yellow;
                foreach (SerializedCity.NodeConnection connection in saveState.connections)
                {
                    foreach (List<Vector2> path in GetRenderedRoadPaths(connection.path, connection.size, connection.speed))
                    {
                        VoHelp2D.DrawPathGizmos(path, false);
                    }
                }
                Gizmos.color = Color.blue;
                foreach (SerializedCity.Lot lot in saveState.lots)
                {
                    Gizmos.DrawWireSphere(lot.position, 0.25f);
                }
                Gizmos.color = Color.magenta;
                foreach (SerializedCity.Neighborhood neighborhood in saveState.neighborhoods)
                {
                    VoHelp2D.DrawPathGizmos(neighborhood.outline, true);
                }
                Gizmos.color = Color.green;
                foreach (SerializedCity.Depot depot in saveState.depots)
                {
                    Gizmos.DrawWireSphere(depot.position, 5f);
                }
            }
        }

        /// <summary>
        /// Refuses to save until a run has finished. The file goes to a SavedCities folder under
        /// Application.dataPath, named after the current seed, as JSON from
        /// saveState.ToJson(false).
        /// </summary>
        [ContextMenu("Save City")]
        private void SaveCityInEditor()
        {
            if (saveState == null || isGenerating)
            {
                Debug.LogWarning("Not done generating!");
                return;
            }
            string filePath = Application.dataPath + "/SavedCities/" + seed + ".citygen";
            string json = saveState.ToJson(false);
            File.WriteAllText(filePath, json);
            Debug.Log("Saved!");
        }
    }
}
