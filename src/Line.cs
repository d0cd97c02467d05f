using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A road between two nodes: one object under MapHolder per record of AirTable/Line. Its
/// movement cost is the record's base cost weighed by road, terrain and weather.
/// </summary>
public class Line : MonoBehaviour
{
    public static Game game;
    static List<Line> pool = new List<Line>();

    [Serializable]
    public class LineRecord
    {
        public string id = "", name = "", node1 = "", node2 = "", road = "", terrain = "";
        public int movpoints;
        public bool hidden;
    }

    public string uid;
    public Node node1, node2;
    public int movpoints;
    int baseMovpoints;
    RoadType road;
    TerrainType terrain;
    bool hidden, defaultHidden;
    public bool activePath;
    bool partOfPath;
    SpriteRenderer spriteRenderer, shadowRenderer;

    /// <summary>
    /// The records of AirTable/Line, after the nodes: each joins its two nodes.
    /// </summary>
    public static void LoadPool()
    {
        pool.Clear();
        foreach (string json in Node.ReadTable("Line"))
        {
            LineRecord record = JsonUtility.FromJson<LineRecord>(json);
            Node n1 = Node.FindByUID(record.node1), n2 = Node.FindByUID(record.node2);
            if (!n1 || !n2)
            {
                Debug.LogError("Line " + record.id + " joins a missing node");
                continue;
            }
            GameObject go = new GameObject(record.name);
            go.transform.SetParent(Map.mapHolder.transform, false);
            go.transform.position = (n1.transform.position + n2.transform.position) / 2f;
            Line line = go.AddComponent<Line>();
            line.spriteRenderer = go.AddComponent<SpriteRenderer>();
            GameObject shadow = new GameObject("Shadow");
            shadow.transform.SetParent(go.transform, false);
            line.shadowRenderer = shadow.AddComponent<SpriteRenderer>();
            line.uid = record.id;
            line.node1 = n1;
            line.node2 = n2;
            line.baseMovpoints = record.movpoints;
            line.road = String.ParseEnum(record.road, RoadType.NoRoad);
            line.terrain = String.ParseEnum(record.terrain, TerrainType.Inherited);
            line.hidden = line.defaultHidden = record.hidden;
            n1.lines.Add(line);
            n2.lines.Add(line);
            pool.Add(line);
        }
        UpdateDistances();
    }

    public static List<Line> GetPool(bool onlyShown = true)
    {
        List<Line> list = new List<Line>();
        foreach (Line line in pool) if (!onlyShown || !line.hidden) list.Add(line);
        return list;
    }

    public static Line FindByUID(string uid)
    {
        foreach (Line line in pool) if (line.uid == uid) return line;
        return null;
    }

    public static Line FindByName(string name)
    {
        foreach (Line line in pool) if (line.name == name) return line;
        return null;
    }

    /// <summary>
    /// The costs as the road, the terrain and the map's weather make them: each factor adds its
    /// share to the base cost, and the distance factor adds per unit of length.
    /// </summary>
    public static void UpdateDistances()
    {
        MovPointFactors f = game && game.map ? game.map.movPointFactors : null;
        foreach (Line line in pool)
        {
            if (f == null)
            {
                line.movpoints = line.baseMovpoints;
                continue;
            }
            float factor = 1f;
            factor += line.road == RoadType.PavedRoad ? f.pavedRoad : line.road == RoadType.DirtRoad ? f.dirtRoad : f.noRoad;
            switch (line.terrain)
            {
                case TerrainType.Terrain1: factor += f.terrain1; break;
                case TerrainType.Terrain2: factor += f.terrain2; break;
                case TerrainType.Terrain3: factor += f.terrain3; break;
                case TerrainType.Terrain4: factor += f.terrain4; break;
            }
            switch (game.map.weather)
            {
                case WeatherType.Weather1: factor += f.weather1; break;
                case WeatherType.Weather2: factor += f.weather2; break;
                case WeatherType.Weather3: factor += f.weather3; break;
                case WeatherType.Weather4: factor += f.weather4; break;
            }
            float length = Vector3.Distance(line.node1.transform.position, line.node2.transform.position);
            line.movpoints = Mathf.Max(1, Mathf.RoundToInt(line.baseMovpoints * factor + f.nodeDistance * length));
        }
    }

    // Lines come back as the map has them, before a save tells which are hidden.
    public static void ClearHistory()
    {
        foreach (Line line in pool) line.hidden = line.defaultHidden;
    }

    public static void Load(LineSave save)
    {
        Line line = FindByUID(save.uid);
        if (line) line.hidden = save.hidden;
    }

    public static void SetHidden(List<Line> lines, bool hide)
    {
        foreach (Line line in lines) if (line) line.hidden = hide;
        Node.RefreshAll();
        game.caravan.InvalidateMovementRange();
    }

    public static void RefreshAll()
    {
        foreach (Line line in pool) line.Refresh();
    }

    /// <summary>
    /// Hides or opens the road; with refresh the map shows the change at once.
    /// </summary>
    public void SetHidden(bool hide, bool refresh = false)
    {
        hidden = hide;
        if (!refresh) return;
        Node.RefreshAll();
        game.caravan.InvalidateMovementRange();
    }

    public bool IsHidden() => hidden;
    public int GetMovementPoints() => movpoints;

    public void MarkAsPath(bool path) => partOfPath = path;

    void Update()
    {
        if (game.caravan.IsNeedRefresh()) Refresh();
    }

    // A line shows while the map does and it is open; its colour follows the caravan's ranges.
    void Refresh()
    {
        bool visible = !hidden && game.map && game.map.IsVisible();
        gameObject.SetActive(visible);
        if (!visible || !spriteRenderer) return;
        int onPath = Mathf.Max(node1.GetMovDistanceOnPath(), node2.GetMovDistanceOnPath());
        game.caravan.UpdateRouteColor(spriteRenderer, shadowRenderer, activePath, partOfPath, onPath,
            node1.IsInsidePlanningRange() && node2.IsInsidePlanningRange(),
            node1.IsInsideMarchMovementRange() && node2.IsInsideMarchMovementRange(),
            node1.IsInsideMovementRange() && node2.IsInsideMovementRange(),
            node1.IsVisited() && node2.IsVisited(), null, this);
    }
}
