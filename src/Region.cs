/*
 * LoadPool reads every Region record, creates a child GameObject of the map holder named after it,
 * copies the chart-text layout onto a Region component and links each listed node to it both ways.
 * The static pool then serves the lookups, while each region's unrest is reset by ClearHistory and
 * restored from a RegionSave by Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A region of the map: one object under MapHolder per record of AirTable/Region, read after the
/// nodes, whose records it names. Its name is laid out on the chart as the record says.
/// </summary>
public class Region : MonoBehaviour
{
    public static Game game;
    static List<Region> pool = new List<Region>();
    public static List<RegionHistory> history = new List<RegionHistory>();

    [Serializable]
    public class RegionRecord
    {
        public string id = "", name = "", title = "", poiLevel = "";
        public string[] nodes = new string[0];
        public float textX, textY, curveRadius, curveAngle, characterSpacing, lineSpacing;
        public bool curveText, curveFlip;
    }

    public string uid;
    string title;
    public POILevel poiLevel;
    public Vector3 textPosition;
    public bool curveText, curveFlip;
    public float curveRadius, curveAngle, characterSpacing, lineSpacing;
    List<Node> nodes = new List<Node>();
    int unrest;

    public static void LoadPool()
    {
        pool.Clear();
        foreach (string json in Node.ReadTable("Region"))
        {
            RegionRecord record = JsonUtility.FromJson<RegionRecord>(json);
            // The record name becomes the GameObject's name, which is what GetName and FindByName
            // read.
            GameObject go = new GameObject(record.name);
            go.transform.SetParent(Map.mapHolder.transform, false);
            Region region = go.AddComponent<Region>();
            region.uid = record.id;
            region.title = record.title;
            // An unparsed level becomes None, which GetPool(true) leaves out.
            region.poiLevel = String.ParseEnum(record.poiLevel, POILevel.None);
            region.textPosition = new Vector3(record.textX, record.textY, 0f);
            region.curveText = record.curveText;
            region.curveFlip = record.curveFlip;
            region.curveRadius = record.curveRadius;
            region.curveAngle = record.curveAngle;
            region.characterSpacing = record.characterSpacing;
            region.lineSpacing = record.lineSpacing;
            foreach (string id in record.nodes)
            {
                Node node = Node.FindByUID(id);
                // Ids with no matching node are skipped; a repeated id would be added twice.
                if (!node) continue;
                region.nodes.Add(node);
                node.AddRegion(region);
            }
            pool.Add(region);
        }
    }

    public static List<Region> GetPool(bool onlyCharted = false)
    {
        // A new list on each call, so callers may change it without touching the pool.
        List<Region> list = new List<Region>();
        foreach (Region region in pool) if (!onlyCharted || region.poiLevel != POILevel.None) list.Add(region);
        return list;
    }

    public static Region FindByUID(string uid)
    {
        foreach (Region region in pool) if (region.uid == uid) return region;
        return null;
    }

    public static Region FindByName(string name)
    {
        foreach (Region region in pool) if (region.name == name) return region;
        return null;
    }

    public static void ClearHistory()
    {
        // A new list replaces the old one, so anything still holding the old list keeps its
        // entries.
        history = new List<RegionHistory>();
        foreach (Region region in pool) region.unrest = 0;
    }

    public static void Load(RegionSave save)
    {
        Region region = FindByUID(save.uid);
        // A save for an unknown uid is ignored.
        if (region) region.unrest = save.unrest;
    }

    public string GetName() => name;
    public string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
    public string GetUID() => uid;
    public List<Node> GetNodes() => nodes;

    public int GetUnrest() => unrest;
    /// <summary>
    /// Unrest never goes below 0: AddUnrest(-5) at unrest 3 sets it to 0.
    /// </summary>
    public void SetUnrest(int value) => unrest = Mathf.Max(0, value);
    public void AddUnrest(int value) => SetUnrest(unrest + value);
}
