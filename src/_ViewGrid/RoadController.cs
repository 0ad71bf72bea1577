/*
 * Keeps the road network as a list of straight, axis-aligned edges between two points, each drawn
 * as one stretched sprite. Every edge wraps a RoadEdgeData object that is also stored in
 * saveData.roadEdges, so adding and removing edges keeps the saved list in step. Removed edges go
 * to a pool and keep their GameObject, which AddRoadEdge reuses before creating a new edge.
 * Initialise must run before any other call, because the edge lists are null until then; Draw then
 * spawns and places sprites for edges not yet drawn. After loading, InitialisePostLoad rebuilds
 * the live edges from the saved data.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RoadControllerSaveData : ISaveData
{
    /// <summary>
    /// The same RoadEdgeData instances are referenced by live RoadEdge objects, so removing an edge
    /// also removes its entry here.
    /// </summary>
    public List<RoadController.RoadEdgeData> roadEdges = new List<RoadController.RoadEdgeData>();
}

public class RoadController : MonoBehaviour, ISaveable
{

    private static bool DEBUG_ROADS = false;
    public Sprite[] RoadSprites;
    public Sprite[] WallSprites;
    public Sprite BorderSprite;
    public GameObject roadPrefab;
    /// <summary>
    /// Live edges, in insertion order; Draw, GetClosestRoadEdge and CheckRoadModifications iterate
    /// only this list.
    /// </summary>
    private List<RoadEdge> edges;
    /// <summary>
    /// Pool of removed edges whose GameObjects are hidden but kept, so reusing one avoids cloning
    /// the prefab again.
    /// </summary>
    private List<RoadEdge> unusedEdges;

    public bool testScene;

    public RoadControllerSaveData saveData = new RoadControllerSaveData();
    public ISaveData SaveData
    {
        get { return saveData; }
    }

    /// <summary>
    /// Sprite thickness in world units; Draw also adds it to each road's length, so a segment
    /// extends half this amount past each endpoint.
    /// </summary>
    public float roadHeight = 0.125f;

    public float roadSpriteScale = 1f;
    private void Awake()
    {
        // Outside the test scene nothing calls Initialise here, so another component must call it
        // before roads are added or drawn.
        if (testScene)
        {
            Initialise();
        }
    }

    public void Initialise()
    {
        edges = new List<RoadEdge>();
        unusedEdges = new List<RoadEdge>();
    }

    [System.Serializable]
    public class SerializableVector2
    {
        public float x;
        public float y;

        public SerializableVector2(float valueX, float valueY)
        {
            x = valueX; y = valueY;
        }

        public SerializableVector2(Vector2 v)
        {
            x = v.x; y = v.y;
        }
    }

    [System.Serializable]
    public class RoadEdgeData
    {
        public SerializableVector2 p1;
        public SerializableVector2 p2;
        public RoadEdgeType type;
    }

    /// <summary>
    /// Pairs the saved edge data with runtime-only state: whether it has been drawn and the
    /// GameObject showing it.
    /// </summary>
    public class RoadEdge
    {
        public RoadEdgeData edgeData;

        public RoadEdgeType Type
        {
            get { return edgeData.type; }
        }

        public Vector2 vPos1
        {
            get { return new Vector2(edgeData.p1.x, edgeData.p1.y); }
            // Assigning replaces p1 with a new object rather than changing the existing one.
            set { edgeData.p1 = new SerializableVector2(value.x, value.y); }
        }

        public Vector2 vPos2
        {
            get { return new Vector2(edgeData.p2.x, edgeData.p2.y); }
            set { edgeData.p2 = new SerializableVector2(value.x, value.y); }
        }

        /// <summary>
        /// Draw handles only edges where this is false; AddRoadEdge sets it back to false when it
        /// reuses a pooled edge.
        /// </summary>
        public bool drawn;
        public GameObject spawnedRoadGO1;
        public Vector2 MidPoint
        {
            get { return (vPos1 + vPos2) / 2f; }
        }
    }

    public void Clear()
    {
        foreach (var edge in edges)
        {
            // The Contains check keeps an edge from entering the pool twice.
            if (!unusedEdges.Contains(edge))
            {
                unusedEdges.Add(edge);
                edge.spawnedRoadGO1.SetActiveFast(false);
            }
        }
        edges.Clear();
        // Save data is emptied too, so saving after Clear stores no roads.
        saveData.roadEdges.Clear();
    }

    public void CheckRoadModification(RoadEdge edge)
    {
        // The sprite is chosen from the terrain under the edge's midpoint.
        var pos = edge.MidPoint;
        var tile = Game.I.mapController.GetTerrain(pos);
        // Relies on Draw having already spawned the edge's GameObject.
        var sprd = edge.spawnedRoadGO1.GetComponent<SpriteRenderer>();

        if (tile == null || !tile.HasTerrainDef)
        {
            // With no terrain or no terrain definition, the sprite is removed and the road is not
            // shown.
            sprd.sprite = null;
            return;
        }
        // Road edges take the sprite at the tile's RoadIndex; Wall edges keep their sprite; any
        // other type returns here unchanged.
        switch (edge.Type)
        {
            default:
                return;
            case RoadEdgeType.Road:
                sprd.sprite = RoadSprites[tile.Definition.RoadIndex];
                break;

            case RoadEdgeType.Wall:
                break;
        }

        switch (edge.Type)
        {
            case RoadEdgeType.Border:
                sprd.sprite = BorderSprite;
                break;
        }
    }

    public void CheckRoadModifications()
    {
        foreach (var edge in edges)
        {
            CheckRoadModification(edge);
        }
    }

    void Update()
    {
        // Nothing runs until a game instance exists and has started.
        if (!Game.I || !Game.I.GameIsStarted())
            return;

        if(TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.N))
        {
            // Debug key N re-skins every live edge against the terrain now under it.
            CheckRoadModifications();
        }

        // Everything below runs only in the test scene.
        if (!testScene)
            return;
        if (Input.GetMouseButtonDown(0))
        {
            var pos = (Vector2)Game.I.MainCamera.ScreenToWorldPoint(Input.mousePosition);
            // The click is snapped to the pixel grid with a half-pixel offset.
            pos = ViewGrid.Align(pos);
            var closestVec = GetClosestRoadEdge(pos);
            Vector2 otherVec = Vector2.zero;
            if (closestVec != null)
            {
                // The new road starts at whichever endpoint of the nearest road is closer to the
                // click; with no road yet, it starts at the origin.
                otherVec = Vector2.SqrMagnitude(pos - closestVec.vPos1) < Vector2.SqrMagnitude(pos - closestVec.vPos2) ? closestVec.vPos1 : closestVec.vPos2;
            }

            var xd = Mathf.Abs(pos.x - otherVec.x);
            var yd = Mathf.Abs(pos.y - otherVec.y);
            var cPos = pos;
            // Keeps the larger offset so the new edge is axis-aligned: from (1,1), a click at
            // (3,1.2) gives xd 2 and yd 0.2, so the road ends at (3,1).
            if (xd > yd)
            {
                cPos.y = otherVec.y;
            }
            else
            {
                cPos.x = otherVec.x;
            }

            AddNewRoadEdge(otherVec, cPos, RoadEdgeType.Road);
        }

        if (TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.Space))
        {
            Clear();
        }

        // Called every frame here, but it only processes edges not yet drawn.
        Draw();

    }


    public RoadEdge GetClosestRoadEdge(Vector2 villagePos)
    {
        float closestSq = float.PositiveInfinity;
        RoadEdge closestEdge = null;
        foreach (var edge in edges)
        {
            if (edge.Type == RoadEdgeType.Road)
            {
                // The score is the sum of squared distances to both endpoints, not the distance to
                // the segment: point (0,0) and edge (1,0)-(3,0) score 1 + 9 = 10. Only Road edges
                // count; with none, null is returned.
                float sqDist = Vector2.SqrMagnitude(villagePos - edge.vPos1) + Vector2.SqrMagnitude(villagePos - edge.vPos2);
                if (sqDist < closestSq)
                {
                    closestSq = sqDist;
                    closestEdge = edge;
                }
            }
        }
        return closestEdge;
    }

    public void Draw()
    {
        int newRoads = 0;
        for (int i = 0; i < edges.Count; i++)
        {
            var readEdge = edges[i];
            if (!readEdge.drawn)
            {
                newRoads++;
                readEdge.drawn = true;

                // Edges are treated as axis-aligned: zero x change means vertical, anything else
                // horizontal.
                var sub = readEdge.vPos2 - readEdge.vPos1;
                if (readEdge.spawnedRoadGO1 == null)
                {
                    // The clone is created once per edge and stays with it through pooling, so
                    // later draws only re-enable it.
                    var clone = roadPrefab.Clone();
                    clone.transform.SetParent(transform);
                    readEdge.spawnedRoadGO1 = clone;

                    if (Creature.OPTIMIZE_SHADERS)
                    {
                        MapTerrain.ApplyWaveParameters(WaveType.None, readEdge.spawnedRoadGO1);
                    }
                }

                readEdge.spawnedRoadGO1.SetActiveFast(true);

                var sTr = readEdge.spawnedRoadGO1.transform;

                // The sprite is centred on the edge's midpoint in this controller's local space.
                sTr.localPosition = (Vector3)(readEdge.vPos1 + readEdge.vPos2) / 2f;

                var sr = readEdge.spawnedRoadGO1.GetComponent<SpriteRenderer>();
                if (sub.x == 0)
                {
                    sr.size = new Vector3(roadHeight, sub.y * roadSpriteScale + Mathf.Sign(sub.y) * roadHeight, 1f);
                }
                else
                {
                    // Width is the length plus roadHeight, signed with the direction: sub.x 2,
                    // scale 1 and roadHeight 0.125 give 2.125 by 0.125.
                    sr.size = new Vector3((sub.x) * roadSpriteScale + Mathf.Sign(sub.x) * roadHeight, roadHeight, 1f); ;
                }
                if (ObjectUtils.NotNull(Game.I))
                {
                    // The depth fix and the border sprite apply only when a game instance exists.
                    sTr.position = Game.I.grid.FixPosDepthOnGrid(sTr.position);

                    if (readEdge.edgeData.type == RoadEdgeType.Border)
                    {
                        sr.sprite = BorderSprite;
                    }
                }
                    
            }
        }

    }

    public RoadEdge AddNewRoadEdge(Vector2 vilPos1, Vector2 vilPos2, RoadEdgeType type)
    {
        // Only new edges are recorded in save data here; AddRoadEdge alone is used on load so
        // saved entries are not added twice.
        var edgeData= new RoadEdgeData() { p1 = new SerializableVector2(vilPos1), p2 = new SerializableVector2(vilPos2), type =  type};
        saveData.roadEdges.Add(edgeData);

        return AddRoadEdge(edgeData);
    }
    private RoadEdge AddRoadEdge(RoadEdgeData data)
    {
        RoadEdge newEdge = null;
        if (unusedEdges.Count > 0)
        {
            // Takes the most recently pooled edge; it gets the new data and is marked undrawn so
            // Draw shows it again.
            newEdge = unusedEdges[unusedEdges.Count - 1];
            unusedEdges.RemoveAt(unusedEdges.Count - 1);
            newEdge.drawn = false;
            newEdge.edgeData = data;
        }
        else
        {
            newEdge = new RoadEdge { edgeData = data };
        }
        edges.Add(newEdge);
        return newEdge;
    }

    public void RemoveRoadEdge(RoadEdge edge)
    {
        // Expects a drawn edge, since its GameObject is hidden directly.
        edge.spawnedRoadGO1.SetActiveFast(false);
        if (!unusedEdges.Contains(edge))
        {
            unusedEdges.Add(edge);
        }

        // Runs backwards so RemoveAt does not skip the element after a removed one.
        for (int i = edges.Count - 1; i >= 0; i--)
        {
            var cRoadEdge = edges[i];
            // SerializableVector2 is a class with no equality operator shown, so this compares
            // references and matches edges sharing the same point objects as the given edge.
            if (cRoadEdge.edgeData.p2 == edge.edgeData.p2 && cRoadEdge.edgeData.p1 == edge.edgeData.p1)
            {
                edges.RemoveAt(i);
                saveData.roadEdges.Remove(cRoadEdge.edgeData);
            }
        }
    }

    /// <summary>
    /// The parameter hides the field of the same name; each listed edge is removed one by one.
    /// </summary>
    public void DeleteRoad(List<RoadEdge> edges)
    {
        foreach (var edge in edges)
        {
            RemoveRoadEdge(edge);
        }
    }

    public void InitialisePostLoad()
    {
        // Border edges stay in the save data but are not rebuilt as live edges.
        foreach (var edgeData in saveData.roadEdges)
        {
            if (edgeData.type != RoadEdgeType.Border)
                AddRoadEdge(edgeData);
        }

        // Spawns sprites for all rebuilt edges, since every one starts undrawn.
        Draw();
    }
}
