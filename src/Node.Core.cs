using System;
using System.Collections.Generic;
using System.Text.Json;
using TMPro;
using UnityEngine;
using Vagrus.UI;

/// <summary>
/// The map's nodes: one object under MapHolder per record of AirTable/Node, with its market,
/// tasks, passengers and rumors, the distances to the settlements and POIs around it, and the
/// radial menu of its actions.
/// </summary>
public partial class Node : MonoBehaviour
{
    public static Game game;
    static List<Node> pool = new List<Node>();
    static Dictionary<string, Node> poolUid = new Dictionary<string, Node>();
    public static List<NodeHistory> history = new List<NodeHistory>();
    public static List<NodeHistory> settlementHistory = new List<NodeHistory>();
    static GameObject nodeCanvasPrefab, radialMenuPrefab, nodeShadowPrefab;
    static RadialUI radialUI, radialUI2;
    static bool mapVisible = true;
    const int MaxRumorPerSettlement = 3;
    const int MaxPassengerPerSettlement = 4;
    const float shadowOffset = 0.15f;

    /// <summary>
    /// A node as the table gives it; enum fields hold the value's name.
    /// </summary>
    [Serializable]
    public class NodeRecord
    {
        public string id = "", name = "", description = "", settlement = "", poi = "", poiLevel = "", access = "";
        public float x, y;
        public int mansiolevel, contraband, slavery, eventDensity, crewCombatDensity;
        public float huntingMin, huntingMax, foragingMin, foragingMax;
        public string combatBack = "";
    }

    #region Record
    public string uid;
    string description;
    SettlementType settlement;
    POIType poi;
    POILevel poiLevel;
    public int mansiolevel, contraband, slavery;
    public BuildAccess access = BuildAccess.Public;
    int eventDensity, crewCombatDensity;
    float huntingMin, huntingMax, foragingMin, foragingMax;
    string combatBackId;
    bool built;
    #endregion

    #region Map
    public Region region;
    List<Region> regions = new List<Region>();
    public List<Line> lines = new List<Line>();
    List<NodeDistance> nodeDistances = new List<NodeDistance>();
    List<NodeDistance> poiDistances = new List<NodeDistance>();
    List<NodeDistance> centralDistances = new List<NodeDistance>();
    public NodeDistance nearSettlement, nearPoi;
    GameObject shadowNode, canvas;
    public Action ScheduledAction;
    #endregion

    #region State
    public bool visited, seen, marked;
    public bool activePath;
    bool partOfPath;
    int movDistanceOnPath;
    bool insidePlanningRange, insideMarchMovementRange, insideMovementRange;
    int unrest;
    SettlementType settlementOverride;
    POIType poiOverride;
    public int contrabandOverride, slaveryOverride, mansiolevelOverride;
    List<MarketProduct> products = new List<MarketProduct>();
    List<LastMarket> lastMarketList = new List<LastMarket>();
    List<TaskInstance> taskInstances = new List<TaskInstance>();
    List<Passenger> passengers = new List<Passenger>();
    public List<Rumor> rumors = new List<Rumor>();
    public List<ConditionEntry> conditionHistory = new List<ConditionEntry>();
    public List<BeastType> mansioBeasts = new List<BeastType>();
    public List<TaskGenerateDay> taskGenerateDays = new List<TaskGenerateDay>();
    public List<OfferGenerateDay> offerGenerateDays = new List<OfferGenerateDay>();
    int marketGenerateDay, rumorGenerateDay, passengerGenerateDay, mansioGenerateDay, chanceGenerateDay;
    public int conditionGenerateDay;
    int lastKnownMarketPriceDay;
    HFNodeChance huntingChance, foragingChance;
    #endregion

    void Awake()
    {
        LoadStaticResources();
    }

    #region Pool
    /// <summary>
    /// The records of AirTable/Node become node objects under MapHolder; lines and regions are
    /// read after them.
    /// </summary>
    public static void LoadPool()
    {
        pool.Clear();
        poolUid.Clear();
        foreach (string json in ReadTable("Node"))
        {
            NodeRecord record = JsonUtility.FromJson<NodeRecord>(json);
            GameObject go = new GameObject(record.name);
            go.transform.SetParent(Map.mapHolder.transform, false);
            go.transform.position = new Vector3(record.x, record.y, 0f);
            go.AddComponent<SpriteRenderer>();
            Node node = go.AddComponent<Node>();
            node.Apply(record);
            pool.Add(node);
            poolUid[node.uid] = node;
        }
    }

    // The records of a table under Resources/AirTable, one JSON text each.
    public static List<string> ReadTable(string table)
    {
        List<string> records = new List<string>();
        TextAsset asset = Resources.Load<TextAsset>("AirTable/" + table);
        using (JsonDocument doc = JsonDocument.Parse(asset.text))
            foreach (JsonElement element in doc.RootElement.EnumerateArray()) records.Add(element.GetRawText());
        return records;
    }

    void Apply(NodeRecord record)
    {
        uid = record.id;
        description = record.description;
        settlement = String.ParseEnum(record.settlement, SettlementType.None);
        poi = String.ParseEnum(record.poi, POIType.None);
        poiLevel = String.ParseEnum(record.poiLevel, POILevel.Unknown);
        access = String.ParseEnum(record.access, BuildAccess.Public);
        mansiolevel = record.mansiolevel;
        contraband = record.contraband;
        slavery = record.slavery;
        eventDensity = record.eventDensity;
        crewCombatDensity = record.crewCombatDensity;
        huntingMin = record.huntingMin;
        huntingMax = record.huntingMax;
        foragingMin = record.foragingMin;
        foragingMax = record.foragingMax;
        combatBackId = record.combatBack;
        built = true;
        UpdateNodeImage();
    }

    /// <summary>
    /// Distances from each node to the settlements, POIs and central nodes around it, and the
    /// nearest of them; the history starts empty.
    /// </summary>
    public static void InitializePool()
    {
        poolUid.Clear();
        foreach (Node node in pool) poolUid[node.uid] = node;
        ClearHistory();
        foreach (Node node in pool)
        {
            node.nodeDistances.Clear();
            node.poiDistances.Clear();
            node.centralDistances.Clear();
            node.nearSettlement = node.nearPoi = null;
            Dictionary<Node, Node> back;
            Dictionary<Node, int> costs = GetCosts(node, int.MaxValue, false, out back);
            foreach (KeyValuePair<Node, int> pair in costs)
            {
                if (pair.Key == node) continue;
                NodeDistance distance = new NodeDistance(pair.Key, pair.Value, CountSteps(back, pair.Key));
                if (pair.Key.IsSettlement()) node.nodeDistances.Add(distance);
                if (pair.Key.IsPOI()) node.poiDistances.Add(distance);
                if (pair.Key.IsCentralNode()) node.centralDistances.Add(distance);
                if (pair.Key.IsSettlement() && (node.nearSettlement == null || distance.movepoints < node.nearSettlement.movepoints)) node.nearSettlement = distance;
                if (pair.Key.IsPOI() && (node.nearPoi == null || distance.movepoints < node.nearPoi.movepoints)) node.nearPoi = distance;
            }
        }
    }

    public static List<Node> GetPool(bool onlyBuilt = true)
    {
        List<Node> list = new List<Node>();
        foreach (Node node in pool) if (!onlyBuilt || node.IsBuilt()) list.Add(node);
        return list;
    }

    public static Node FindByUID(string uid)
    {
        Node node;
        return !string.IsNullOrEmpty(uid) && poolUid.TryGetValue(uid, out node) ? node : null;
    }

    public static Node FindByName(string name)
    {
        foreach (Node node in pool) if (node.GetName() == name) return node;
        return null;
    }

    // By the name without its spaces, as asset ids are written.
    public static Node FindByCutName(string name)
    {
        foreach (Node node in pool) if (node.GetAssetID() == name) return node;
        return null;
    }

    public static Node GetRandomSettlement(Node except = null)
    {
        List<Node> settlements = new List<Node>();
        foreach (Node node in pool)
            if (node != except && node.IsBuilt() && node.IsSettlement() && Game.build.TestAccess(node.access)) settlements.Add(node);
        return settlements.Count > 0 ? settlements[Game.GetRandom(0, settlements.Count)] : null;
    }

    public static bool IsVisited(string uid)
    {
        Node node = FindByUID(uid);
        return node && node.visited;
    }

    public static void ClearHistory()
    {
        history = new List<NodeHistory>();
        settlementHistory = new List<NodeHistory>();
    }

    /// <summary>
    /// Back to the state the map has before a game: nothing visited, no market, no offers.
    /// </summary>
    public void ResetNode()
    {
        visited = seen = marked = activePath = partOfPath = false;
        movDistanceOnPath = 0;
        insidePlanningRange = insideMarchMovementRange = insideMovementRange = false;
        unrest = 0;
        settlementOverride = SettlementType.None;
        poiOverride = POIType.None;
        contrabandOverride = slaveryOverride = mansiolevelOverride = 0;
        products.Clear();
        lastMarketList = new List<LastMarket>();
        taskInstances.Clear();
        passengers.Clear();
        rumors.Clear();
        conditionHistory.Clear();
        mansioBeasts.Clear();
        taskGenerateDays.Clear();
        offerGenerateDays.Clear();
        marketGenerateDay = rumorGenerateDay = passengerGenerateDay = mansioGenerateDay = chanceGenerateDay = conditionGenerateDay = 0;
        lastKnownMarketPriceDay = 0;
        huntingChance = foragingChance = null;
        ScheduledAction = null;
        UpdateNodeImage();
    }

    // Shadows and labels are made again, at the current graphics level.
    public static void ResetAll()
    {
        foreach (Node node in pool)
        {
            node.DestroyShadow();
            node.DestroyCanvas();
        }
        RefreshAll();
    }

    public static void StartGame(bool newgame)
    {
        UpdateNodeImages();
        RefreshAll();
    }

    public static void RefreshAll(bool updateImages = false)
    {
        foreach (Node node in pool)
        {
            if (updateImages) node.UpdateNodeImage();
            node.Refresh();
        }
        Line.RefreshAll();
    }

    public static void UpdateNodeImages()
    {
        foreach (Node node in pool) node.UpdateNodeImage();
    }

    // Hiding the map hides its nodes and lines; showing it brings back the visible ones.
    public static void SetVisible(bool show)
    {
        mapVisible = show;
        RefreshAll();
    }

    /// <summary>
    /// A node as saved; a node missing from the map is skipped.
    /// </summary>
    public static void Load(NodeSave save, int version)
    {
        Node node = FindByUID(save.uid);
        if (!node) return;
        node.visited = save.visited;
        node.seen = save.seen;
        node.marked = save.marked;
        node.unrest = save.unrest;
        // The types as saved, reset markers included, differ from the record's only by an override.
        node.settlementOverride = save.settlementType != node.settlement ? save.settlementType : SettlementType.None;
        node.poiOverride = save.poiType != node.poi ? save.poiType : POIType.None;
        node.contrabandOverride = save.contrabandOverride;
        node.slaveryOverride = save.slaveryOverride;
        node.mansiolevelOverride = save.mansiolevelOverride;
        node.mansioBeasts = new List<BeastType>(save.mansioBeasts);
        node.conditionHistory = new List<ConditionEntry>(save.conditionHistory);
        node.rumorGenerateDay = save.rumorGenerateDay;
        node.passengerGenerateDay = save.passengerGenerateDay;
        node.mansioGenerateDay = save.mansioGenerateDay;
        node.chanceGenerateDay = save.chanceGenerateDay;
        node.conditionGenerateDay = save.conditionGenerateDay;
        node.taskGenerateDays.Clear();
        foreach (TaskGenerateDaySave day in save.taskGenerateDays) node.taskGenerateDays.Add(new TaskGenerateDay(day));
        node.offerGenerateDays.Clear();
        foreach (OfferGenerateDaySave day in save.offerGenerateDays) node.offerGenerateDays.Add(new OfferGenerateDay(day));
        node.rumors.Clear();
        foreach (string rumor in save.rumors) if (Rumor.FindByUID(rumor)) node.rumors.Add(Rumor.FindByUID(rumor));
        node.passengers.Clear();
        foreach (string passenger in save.passengers) if (Passenger.FindByUID(passenger)) node.passengers.Add(Passenger.FindByUID(passenger));
        node.taskInstances.Clear();
        foreach (TaskInstanceSave task in save.taskInstances)
            if (task.CheckTaskUID() && task.CheckNodeUIDs() && task.CheckFactions()) node.taskInstances.Add(new TaskInstance(task));
        node.huntingChance = save.huntingChance;
        node.foragingChance = save.foragingChance;
    }

    public static void LoadMarket(SettlementMarket market)
    {
        Node node = FindByUID(market.node);
        if (!node) return;
        node.products.Clear();
        foreach (MarketProductSave product in market.products) node.products.Add(new MarketProduct(product));
        node.LoadLastMarket(market.lastMarketList);
        node.marketGenerateDay = market.marketGenerateDay;
        node.lastKnownMarketPriceDay = market.lastKnownMarketPriceDay;
    }
    #endregion

    #region Distances
    /// <summary>
    /// Least movement costs from a node to every node reachable within maxCost over lines not
    /// hidden; onlyKnown keeps to nodes seen or visited. back leads each node to the one before.
    /// </summary>
    static Dictionary<Node, int> GetCosts(Node from, int maxCost, bool onlyKnown, out Dictionary<Node, Node> back)
    {
        Dictionary<Node, int> costs = new Dictionary<Node, int>();
        back = new Dictionary<Node, Node>();
        List<Node> open = new List<Node> { from };
        costs[from] = 0;
        while (open.Count > 0)
        {
            Node node = open[0];
            foreach (Node other in open) if (costs[other] < costs[node]) node = other;
            open.Remove(node);
            foreach (Line line in node.lines)
            {
                if (!line || line.IsHidden()) continue;
                Node next = line.node1 == node ? line.node2 : line.node1;
                if (!next || !next.IsBuilt() || onlyKnown && !next.seen && !next.visited) continue;
                int cost = costs[node] + line.movpoints;
                if (cost > maxCost) continue;
                int known;
                if (costs.TryGetValue(next, out known) && known <= cost) continue;
                costs[next] = cost;
                back[next] = node;
                if (!open.Contains(next)) open.Add(next);
            }
        }
        return costs;
    }

    static int CountSteps(Dictionary<Node, Node> back, Node to)
    {
        int steps = 0;
        for (Node n = to; back.ContainsKey(n); n = back[n]) steps++;
        return steps;
    }

    /// <summary>
    /// The cheapest way from one node to another within maxMovpoints; preferred keeps to known
    /// nodes. movpoints gets its cost; an empty list and 0 when there is none.
    /// </summary>
    public static List<Node> PathFinding(Node from, Node to, ref int movpoints, int maxMovpoints, bool preferred)
    {
        movpoints = 0;
        List<Node> path = new List<Node>();
        if (!from || !to) return path;
        Dictionary<Node, Node> back;
        Dictionary<Node, int> costs = GetCosts(from, maxMovpoints, preferred, out back);
        if (!costs.ContainsKey(to)) return path;
        for (Node node = to; node; node = back.ContainsKey(node) ? back[node] : null) path.Insert(0, node);
        movpoints = costs[to];
        return path;
    }

    /// <summary>
    /// The cost of the first count nodes of a path (all of it for 0).
    /// </summary>
    public static int GetPathMovePoints(List<Node> path, int count)
    {
        int end = count <= 0 ? path.Count : Mathf.Min(count, path.Count);
        int points = 0;
        for (int i = 1; i < end; i++)
        {
            Line line = FindLineByNodes(path[i - 1], path[i]);
            if (line) points += line.movpoints;
        }
        return points;
    }

    /// <summary>
    /// From the distances kept for this node's settlements, POIs and central nodes; with
    /// pathFinding, any other node is searched for.
    /// </summary>
    public int GetMovementDistanceFrom(Node node, bool pathFinding = true)
    {
        if (!node || node == this) return 0;
        foreach (List<NodeDistance> list in new List<NodeDistance>[] { nodeDistances, poiDistances, centralDistances })
            foreach (NodeDistance distance in list)
                if (distance.node == node) return distance.movepoints;
        if (!pathFinding) return 0;
        int movpoints = 0;
        PathFinding(this, node, ref movpoints, int.MaxValue, false);
        return movpoints;
    }

    public int GetMovementDaysFrom(Node node) => Mathf.CeilToInt(GetMovementDistanceFrom(node) / (float)MarketTweak.MovementPointPerDays);

    /// <summary>
    /// The nodes whose cost from here lies between minRange and maxRange, in one of the regions
    /// when regions are given.
    /// </summary>
    public List<Node> GetNodesInRange(float maxRange, float minRange, bool onlyBuilt, bool withThis, List<Node> exclude, List<Region> inRegions)
    {
        List<Node> nodes = new List<Node>();
        Dictionary<Node, Node> back;
        foreach (KeyValuePair<Node, int> pair in GetCosts(this, maxRange >= int.MaxValue ? int.MaxValue : (int)maxRange, false, out back))
        {
            Node node = pair.Key;
            if (pair.Value < minRange || node == this && !withThis) continue;
            if (onlyBuilt && !node.IsBuilt()) continue;
            if (exclude != null && exclude.Contains(node)) continue;
            if (inRegions != null && inRegions.Count > 0 && !inRegions.Exists(r => node.regions.Contains(r))) continue;
            nodes.Add(node);
        }
        return nodes;
    }

    public Node[] GetNeighbours()
    {
        List<Node> neighbours = new List<Node>();
        foreach (Line line in lines)
            if (line && !line.IsHidden()) neighbours.Add(line.node1 == this ? line.node2 : line.node1);
        return neighbours.ToArray();
    }

    public Vector2 GetMapPos() => transform.position;

    // Where the node lies seen from another, in degrees from the axis, counter-clockwise.
    public float GetAngle(Node from, Vector3 axis)
    {
        Vector3 d = transform.position - from.transform.position;
        float angle = (float)((Math.Atan2(d.y, d.x) - Math.Atan2(axis.y, axis.x)) * 180.0 / Math.PI);
        return angle < 0 ? angle + 360f : angle;
    }
    public List<Region> GetRegions() => regions;
    public Region GetParentRegion() => region;

    // Regions read after the nodes tell each node where it lies; the first is its own.
    public void AddRegion(Region r)
    {
        if (regions.Contains(r)) return;
        regions.Add(r);
        if (!region) region = r;
    }
    #endregion

    #region Markers
    public bool IsBuilt() => built;
    public bool IsVisited() => visited;
    public void MarkAsSeen() => seen = true;
    public bool IsMarked() => marked;
    public void Mark(bool mark) => marked = mark;
    public void ToggleMark() => marked = !marked;

    public void MarkAsPath(bool path)
    {
        partOfPath = path;
        if (!path) movDistanceOnPath = 0;
    }

    // On the map while the map shows and some road to it is open, or the caravan is there.
    bool IsVisible()
    {
        if (!mapVisible) return false;
        if (game && game.caravan && game.caravan.curNode == this) return true;
        foreach (Line line in lines) if (line && !line.IsHidden()) return true;
        return false;
    }

    public bool IsVisibleOnChart() => visited || seen || marked;
    public bool IsTaskDestinationVisible() => IsVisibleOnChart() && Game.build.TestAccess(access);

    public int GetFactionLevel(Faction faction) => faction ? faction.GetLocationLevel(this) : 0;

    public int GetUnrest() => unrest;
    public void SetUnrest(int value) => unrest = Mathf.Max(0, value);

    public int GetEventDensity() => eventDensity;
    public int GetCrewCombatDensity() => crewCombatDensity;

    // Settlements rest by their mansio; elsewhere there is no rest to be had.
    public int GetRestLevel() => IsSettlement() && IsMansioEnabled() ? TweakFunctions.GetSettlementRestLevel(this) : 0;

    // News of a market tells its prices as they stood that day.
    public void BuyNews(int dayCount) => UpdateLastKnownMarketPriceDay(dayCount);

    public Sprite LoadRegionImageAsset(bool nodeFirst)
    {
        if (nodeFirst && IsPOI())
        {
            Sprite sprite = Game.LoadSprite("Locations/", GetAssetID(), false);
            if (sprite) return sprite;
        }
        return Game.LoadSprite("Locations/", region ? region.GetName().Replace(" ", "") : "");
    }
    #endregion

    // The backdrop of a hero combat here; with fallback, that of the nearest settlement.
    public CombatBack LoadCombatBackground(bool fallback)
    {
        CombatBack back = CombatBack.FindByUID(combatBackId);
        if (!back && fallback && nearSettlement != null && nearSettlement.node != this) back = nearSettlement.node.LoadCombatBackground(false);
        return back;
    }

    #region Hunting and foraging
    /// <summary>
    /// The hunting and foraging odds within the node's range, rolled again on a new day after the
    /// day they were last rolled or used; without newDay only missing ones are rolled.
    /// </summary>
    public void BuildHFChances(bool newDay = true)
    {
        bool renew = newDay && game.calendar.GetDayCount() > chanceGenerateDay;
        if (renew || huntingChance == null || !huntingChance.valid)
            huntingChance = new HFNodeChance(huntingMin, huntingMax, Game.GetFloatRandom(huntingMin, huntingMax));
        if (renew || foragingChance == null || !foragingChance.valid)
            foragingChance = new HFNodeChance(foragingMin, foragingMax, Game.GetFloatRandom(foragingMin, foragingMax));
        RefreshChanceGenerateDay();
    }

    public void RefreshChanceGenerateDay() => chanceGenerateDay = game.calendar.GetDayCount();

    public HFNodeChance GetHuntingChance() => huntingChance;
    public HFNodeChance GetForagingChance() => foragingChance;

    // Every hunt or forage thins the game left here.
    public void DecreaseHuntingChance(float value) => Decrease(huntingChance, value);
    public void DecreaseForagingChance(float value) => Decrease(foragingChance, value);

    static void Decrease(HFNodeChance chance, float value)
    {
        if (chance == null) return;
        chance.max = Mathf.Max(0f, chance.max - value);
        chance.min = Mathf.Min(chance.min, chance.max);
        chance.rnd = Mathf.Min(chance.rnd, chance.max);
    }
    #endregion

    #region Canvas
    // The name of a POI above it; in test builds also its cost on the planned path.
    void CreateCanvas(bool debugInfo)
    {
        if (!canvas)
        {
            canvas = Instantiate(nodeCanvasPrefab, transform);
            canvas.transform.position = transform.position;
        }
        TextMeshProUGUI text = canvas.transform.Find("Name").GetComponent<TextMeshProUGUI>();
        text.text = (IsPOI() ? GetShortName() : "") + (debugInfo && partOfPath ? " (" + movDistanceOnPath + ")" : "");
    }
    #endregion

    #region Radial menu
    public static void CloseRadialUI()
    {
        DestroyRadials();
        Tooltip.ActivatePage("radialmenu", false);
    }

    static void DestroyRadials()
    {
        if (radialUI) Destroy(radialUI.gameObject);
        if (radialUI2) Destroy(radialUI2.gameObject);
        radialUI = radialUI2 = null;
    }

    public static GameObject GetTutorialRightRadialButton() => radialUI ? radialUI.GetTutorialRightButton() : null;

    /// <summary>
    /// The menu at the clicked node: at the caravan's node its own actions (camp, enter or
    /// explore or scout, hunt and forage); at another, moving or marching there and what can be
    /// done on arrival, with the cost. While a path is planned the caravan's own node keeps its
    /// menu as well.
    /// </summary>
    static void CreateRadials(Node node)
    {
        if (!Tutorial.status.nodeActionsEnabled && Game.IsPrologueTutorial()) return;
        Caravan caravan = game.caravan;
        Node cur = caravan.curNode;
        if (node == cur || caravan.IsEmptyPath())
        {
            radialUI = CreateRadial(cur);
            SetCurrentNodeButtons(radialUI, cur);
            return;
        }
        radialUI = CreateRadial(node);
        int cost = GetPathMovePoints(caravan.movePath, 0);
        bool march = cost > caravan.GetMove();
        bool reach = cost <= caravan.GetMove() + caravan.GetMarch() || caravan.freemove;
        radialUI.SetDistanceDisplayed(!reach ? RadialMovementType.Unavailable : march ? RadialMovementType.March : RadialMovementType.Move, cost);
        if (reach)
        {
            radialUI.SetLeft(march ? RadialType.March : RadialType.Move, node.ButtonMove);
            if (node.IsPOI()) radialUI.SetRight(march ? RadialType.MarchEnter : RadialType.MoveEnter, node.ButtonMoveEnter);
            else if (caravan.CanExplore(node, false)) radialUI.SetRight(march ? RadialType.MarchExplore : RadialType.MoveExplore, node.ButtonMoveExplore);
        }
        radialUI2 = CreateRadial(cur);
        SetCurrentNodeButtons(radialUI2, cur);
    }

    static RadialUI CreateRadial(Node node)
    {
        RadialUI radial = Instantiate(radialMenuPrefab).GetComponent<RadialUI>();
        radial.transform.position = node.transform.position;
        radial.SetTooltip(radial.gameObject.AddComponent<Tooltip>());
        radial.SetDistanceDisplayed(RadialMovementType.Current, 0);
        return radial;
    }

    static void SetCurrentNodeButtons(RadialUI radial, Node node)
    {
        Caravan caravan = game.caravan;
        if (caravan.CanCamp(node, false)) radial.SetLeft(RadialType.Camp, node.ButtonCamp, node.ButtonCamp, node.ButtonQuickCamp);
        if (caravan.CanEnterSettlement(node, false)) radial.SetRight(RadialType.Enter, node.ButtonEnter);
        else if (caravan.CanExplore(node, false)) radial.SetRight(RadialType.Explore, node.ButtonExplore);
        else if (Game.IsScoutingEnabled() && caravan.CanScout(node, false)) radial.SetRight(RadialType.Scout, ButtonScout);
        if (caravan.CanHF()) radial.SetBottom(RadialType.HuntForage, ButtonHuntForage);
    }

    void ButtonMove() => game.caravan.StartMoving();
    void ButtonEnter() => ButtonEnterSettlement();
    void ButtonExplore() => ButtonExploreHere();
    void ButtonCamp() => ButtonCampHere();
    void ButtonQuickCamp() => ButtonQuickCampHere();

    // Sets out, and enters or explores on arrival.
    void ButtonMoveEnter()
    {
        ScheduledAction = () => ButtonEnterSettlement();
        game.caravan.StartMoving();
    }

    void ButtonMoveExplore()
    {
        ScheduledAction = () => ButtonExploreHere();
        game.caravan.StartMoving();
    }

    static void ButtonScout()
    {
        CloseRadialUI();
        game.caravan.OpenUI(MenuType.Scout);
    }

    static void ButtonHuntForage()
    {
        CloseRadialUI();
        game.caravan.OpenHuntForageUI();
    }

    /// <summary>
    /// Only at the caravan's node and outside the settlement; false when it cannot be entered.
    /// </summary>
    public bool ButtonEnterSettlement(bool hotkey = false)
    {
        Caravan caravan = game.caravan;
        if (this != caravan.curNode || caravan.InSettlement() || !caravan.CanEnterSettlement(this)) return false;
        CloseRadialUI();
        caravan.ClearPath();
        caravan.EnterSettlement();
        return true;
    }

    /// <summary>
    /// The exploration costs its movement and starts the event found here.
    /// </summary>
    public void ButtonExploreHere(bool hotkey = false)
    {
        Caravan caravan = game.caravan;
        if (this != caravan.curNode || !caravan.CanExplore(this)) return;
        CloseRadialUI();
        GameEvent gameEvent = caravan.exploreEvent;
        caravan.exploreEvent = null;
        caravan.SubtractMovementPoints(CaravanTweak.ExploreMovementPoints);
        GameEvent.TriggerNewEvent(gameEvent, this, caravan.EventCallBack);
    }

    public void ButtonCampHere(bool hotkey = false)
    {
        Caravan caravan = game.caravan;
        if (this != caravan.curNode || !caravan.CanCamp(this)) return;
        CloseRadialUI();
        caravan.ClearPath();
        caravan.OpenCampUI();
    }

    public void ButtonQuickCampHere(bool hotkey = false)
    {
        Caravan caravan = game.caravan;
        if (this != caravan.curNode || !caravan.CanCamp(this)) return;
        CloseRadialUI();
        caravan.ClearPath();
        caravan.QuickCamp();
    }
    #endregion
}
