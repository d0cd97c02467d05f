/*
 * Node logic for the map: it loads the shared prefabs, adds a drop shadow, picks the map sprite
 * and builds location text. It also resolves a node's settlement or POI type through override
 * fields and decides whether mansio, faction and market features are open. It keeps a per-node
 * history of timed market conditions, which the static UpdateConditions pass adds to across the
 * whole node pool. For prices, GetWare and GetWareAtDay hand goods or equipment to a per-kind
 * routine. That routine reads ware properties from the node itself or from its near settlement,
 * then asks MarketTweak for quantity and price. For goods it also folds in imports and a dynamic
 * price shift driven by stock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Assets.Scripts.MapProclamationSystem;
public partial class Node : MonoBehaviour 
{
    /// <summary>
    /// Each prefab field is loaded only while it is still unset, so repeated calls from many nodes
    /// reuse one loaded asset. With `as GameObject`, an asset of another type leaves the field
    /// null, and the next call tries the load again.
    /// </summary>
    void LoadStaticResources()
    {
        //static prefab
        //load just the prefab instead of instantiating multiple gameobjects
        if(!nodeCanvasPrefab)
        nodeCanvasPrefab = Resources.Load("Nodes/Prefab/NodeCanvas") as GameObject;

        if(!radialMenuPrefab)
        radialMenuPrefab = Resources.Load("Nodes/Prefab/RadialUI") as GameObject;

        if(!nodeShadowPrefab)
        nodeShadowPrefab = Resources.Load("Nodes/Prefab/NodeShadow") as GameObject;
    }

    void CreateShadow()
    {
        // Guards against a second shadow, so only one child shadow exists per node however often
        // this runs.
        if(shadowNode)
            return;

        // At graphics levels without NodeShadow no shadow is made; a later call at a higher level
        // can still create it.
        if(!game.IsGfxLevel(GfxLevel.NodeShadow))
            return;

        shadowNode = GameObject.Instantiate(nodeShadowPrefab);

        // Shifts the shadow down and left in world space, e.g. a node at (10, 5) with shadowOffset
        // 0.2 puts the shadow at (9.8, 4.8).
        Vector3 pos = transform.position;
        pos.x -= shadowOffset;
        pos.y -= shadowOffset;

        // Parenting first means the local scale set below is relative to the node, so the shadow
        // follows the node's size.
        shadowNode.transform.SetParent(transform);
        shadowNode.transform.position = pos;
        shadowNode.transform.localScale = Vector3.one;
        shadowNode.transform.rotation = transform.rotation;
    }

    //assumes player is on map
    public void SwapEndOfPathNodeImage(bool endOfPath)
    {
        // Needs a SpriteRenderer on the same object. Sprite choice: endOfPath always gives the
        // current-node sprite. Otherwise a visited node gets the visited sprite only while node
        // tracking is on, and every other case gets the plain sprite.
        SpriteRenderer sr= GetComponent<SpriteRenderer>();

        string subfolder = Game.IsNodeTracking()? "map-node-visited": "map-node";
        
        //will set the sprite
        sr.sprite = Game.LoadSprite("Nodes/",  endOfPath? "map-node-current" : (visited? subfolder : "map-node"));
    }

    public void UpdateNodeImage()
    {
        // Same sprite choice as SwapEndOfPathNodeImage, minus the end-of-path case, so this
        // restores the normal look after the path moves on.
        SpriteRenderer sr= GetComponent<SpriteRenderer>();

        string subfolder = Game.IsNodeTracking()? "map-node-visited": "map-node";
        
        //will set the sprite
        sr.sprite = Game.LoadSprite("Nodes/", visited? subfolder : "map-node");
    }

    public string GetName()
    {
        return name;
    }

    public string GetShortName()
    {
        // When the name starts with "Node", returns the String.Sub slice after that prefix,
        // trimmed. Any other name comes back unchanged.
        string pfx = "Node";
        if(String.Sub(name, 0, pfx.Length) == pfx)
        return String.Sub(name, pfx.Length, 0).Trim();
        else
        return name;
    }

    //this will always return a region or a poi 
	public string GetLocationName(bool nearPoiName = false, bool forceRegionName = false, bool prepositionIN = false)
	{
		// Checks run in this order: a POI's own name (unless forceRegionName), then a visible
		// nearby POI, then a nearby settlement, then the parent region, then "?".
		if( !forceRegionName && IsPOI())
			return GetName();

        if(nearPoiName && nearPoi != null && nearPoi.node != null && nearPoi.node.IsVisibleOnChart())
		    return $"near {nearPoi.node.GetName()}";

        // A settlement only counts as near while movepoints is below 30 plus twice its level, e.g.
        // a City (level 6) gives 42 and a Village (level 4) gives 38.
        if(nearPoiName && nearSettlement != null && nearSettlement.node != null && nearSettlement.movepoints < 30 + nearSettlement.node.GetSettlementLevel() * 2)
            return $"near {nearSettlement.node.GetName()}";

        Region region = GetParentRegion();
        // prepositionIN only affects the region form, giving e.g. "in " plus the region name; POI
        // and "near" forms never get it.
        if(region)
            return $"{(prepositionIN?"in ":"")}{region.GetName()}";

        //this should not happen, because all nodes MUST be in a region
        return "?";
		
	}

    public string GetAssetID()
    {
        // Only spaces are removed, so "Old Well" becomes "OldWell"; case and other characters are
        // kept.
        return name.Replace(" ", "");
    }

    public bool IsPOI()
    {
        // Uses the effective types, so overrides count: a node whose POI was reset and whose
        // settlement was reset is not a POI.
        return GetSettlementType() != SettlementType.None || GetPOIType() != POIType.None;
    }

    public bool IsSettlement()
    {
        return GetSettlementType() != SettlementType.None;
    }

    public bool IsCentralNode()
    {
        string pfx = "Central-";
        // Pure name test on the "Central-" prefix, using the full name rather than the short name.
        return (String.Sub(GetName(), 0, pfx.Length) == pfx);
    }


    public void AddBeastType(BeastType beastType)
	{
        // Unknown is dropped, but duplicates are kept, so the same beast can be listed twice.
        if(beastType!= BeastType.Unknown) 
        mansioBeasts.Add(beastType);
	}

	public void ResetMansioBeastTypes()
	{
		mansioBeasts.Clear();
	}

	public List<BeastType> GetBeastTypes() 
    {
        // This getter changes the list. In the prologue the list is always reduced to just
        // Reptile. Elsewhere a list with fewer than two entries gets Reptile and Mammal appended,
        // e.g. [Mammal] becomes [Mammal, Reptile, Mammal].
        if (Game.IsPrologue()) 
        {
            mansioBeasts.Clear();
            mansioBeasts.Add(BeastType.Reptile);
        } 
        else if (mansioBeasts.Count < 2) 
        {
            mansioBeasts.Add(BeastType.Reptile);
            mansioBeasts.Add(BeastType.Mammal);
        }
        // Returns the live field, so callers that edit the result edit the node's beast list.
        return mansioBeasts;
    }

    public bool IsMansioBeastMatch(BeastType beastType)
    {
        // Goes through GetBeastTypes, so the prologue and minimum-two defaults apply to the match
        // as well.
        foreach(BeastType item in GetBeastTypes())
        {
            if(item == beastType)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first listed beast, in list order, that differs from beastType and is not
    /// Unknown. No random choice is made, and Unknown is returned when none qualifies.
    /// </summary>
    public BeastType GetRandomDifferentMansioBeast(BeastType beastType)
    {
        if(GetBeastTypes().Count <= 0)
            return BeastType.Unknown;

        foreach(BeastType item in GetBeastTypes())
        {
            if(item != beastType && item != BeastType.Unknown)

                return item;
        }
        return BeastType.Unknown;
    }



    public POILevel GetPOILevel(bool returnDefault = false)
    {
        // An explicitly stored poiLevel wins over anything derived from the types.
        if(poiLevel != POILevel.Unknown)
        return poiLevel;

        // Settlement types map to levels 2 to 4. Any other settlement value, including None, falls
        // through to the POI mapping below.
        switch(GetSettlementType())
        {
            case SettlementType.City:
                return POILevel.Level2;

            case SettlementType.Town:
            case SettlementType.OasisCamp:
            case SettlementType.Harbour:
                return POILevel.Level3;

            case SettlementType.Village:
            case SettlementType.Encampment:
            case SettlementType.MansioOnly:
                return POILevel.Level4;
        }

        switch (GetPOIType())
        {
            case POIType.RuinMajor:            
            case POIType.FortMajor:
            case POIType.FortTowers:
            case POIType.Mines:
            case POIType.Quarries:
                return POILevel.Level3;

            case POIType.RuinMinor:            
            case POIType.RuinSunken:
            case POIType.FortMinor:
                return POILevel.Level4;       

             // Unlisted POI types, such as Oasis, DefaultPOI or None, give Default only when
             // returnDefault is set and Level4 otherwise.
             default: return returnDefault? POILevel.Default : POILevel.Level4;
        }
    }

    public int GetSettlementLevel()
    { 
        // Ranks settlements from 1 (MansioOnly) to 6 (City), with 0 for no settlement. The market
        // check and the mansio-level fallback both read this scale.
        switch(GetSettlementType())
        {
            case SettlementType.MansioOnly: return 1; 
            case SettlementType.OasisCamp: return 2; 
            case SettlementType.Encampment: return 3; 
            case SettlementType.Village: return 4; 
            case SettlementType.Town:
            case SettlementType.Harbour: return 5; 
            case SettlementType.City: return 6;
            default: return 0;
        }
    }

    #region check whether a feature is enabled on map 

    public bool IsStoryEnabled()
    {
        // The prologue tutorial can hold stories back until its status flag opens them; outside it
        // any POI is story-enabled.
        if(Game.IsPrologueTutorial() && !Tutorial.status.storyEnabled)
        return false;

        return IsPOI();
    }
    
    public SettlementType GetSettlementType(bool forSaveOnly = false)
    {
        // ResetSettlement hides the base settlement as None for gameplay. Save code passes
        // forSaveOnly to get the marker back, so the reset survives a save.
        if(settlementOverride == SettlementType.ResetSettlement)
        {         
            if(forSaveOnly)
                return SettlementType.ResetSettlement;
                
            return SettlementType.None;
        }

        // Any other non-None override replaces the base settlement, so None can never act as an
        // override value.
        if(settlementOverride != SettlementType.None)
        return settlementOverride;

        return settlement;
    }

    public POIType GetPOIType(bool forSaveOnly = false)
    {
        // Mirrors GetSettlementType: ResetPOI hides the base POI except when reading for a save.
        if(poiOverride == POIType.ResetPOI)
        {
            if(forSaveOnly)
                return POIType.ResetPOI;

            return POIType.None;
        }

        if(poiOverride != POIType.None)
        return poiOverride;

        return poi;
    }

    public void OverridePOIType(POIType _poi)
    {
        // Any value other than ResetPOI also resets the settlement, so the node is treated as a
        // POI only. Passing None drops the POI override back to the base POI but still clears the
        // settlement.
        poiOverride = _poi;
        if(_poi != POIType.ResetPOI)
        settlementOverride = SettlementType.ResetSettlement;
    }

    public void OverrideSettlementType(SettlementType _settlement)
    {
        // Mirror of OverridePOIType: a real settlement value clears the POI through ResetPOI, so
        // the two overrides never both show.
        settlementOverride = _settlement;
        if(_settlement != SettlementType.ResetSettlement)
        poiOverride = POIType.ResetPOI;
    }

    public void OverrideContraband(int contraband)
	{
        // The getters treat 0 as "no override", so an override cannot force contraband to 0.
        contrabandOverride = contraband;
	}

    public void OverrideSlavery(int slavery)
	{
        slaveryOverride = slavery;
	}

    public void OverrideMansioLevel(int mansiolevel)
	{
        mansiolevelOverride = mansiolevel;
	}

    public void AddUnrest(int val)
	{
		// Adds to the current unrest through SetUnrest, so any bounds or side effects SetUnrest
		// applies also hold for increments.
		SetUnrest(unrest + val);
	}

    public int GetContraband()
    { 
        // A nonzero override wins; otherwise the base contraband value is used.
        if(contrabandOverride != 0)
        return contrabandOverride;
        return this.contraband;
    }
    public int GetSlavery()
    { 
        if(slaveryOverride != 0)
        return slaveryOverride;
        return this.slavery;
    }
    public int GetMansioLevel()
    { 
        // A nonzero override wins. A base level of 0 falls back to the settlement level, e.g. a
        // Town with no mansio level reports 5.
        if(mansiolevelOverride != 0)
        return mansiolevelOverride;
        
        if(this.mansiolevel == 0) return GetSettlementLevel();

        return this.mansiolevel;
    }

    public bool IsMansioEnabled()
    {
        // Checks run cheapest first: outpost, tutorial gate, then the ongoing battle. Only then
        // does the mansio level decide, so a node that is not a settlement and has no levels
        // reports no mansio.
        if(IsOutpost())
        return false;

        if(Game.IsPrologueTutorial() && !Tutorial.status.mansioEnabled)
        return false;

        if(IsOngoingTectumCarvosBattle())
		return false;

        return GetMansioLevel() > 0;
    }

    public bool HasFactionPresence(Faction faction)
    {
        // Any positive faction level counts as presence.
        return GetFactionLevel(faction) > 0;
    }

    public bool HasFactionPresence(Faction faction, int presence)
    {
        // Presence here means reaching at least the given level, e.g. level 2 passes a presence of
        // 2 but not 3.
        return GetFactionLevel(faction) >= presence;
    }

    public bool IsFactionEnabled(Faction faction)
    {
        // Needs the node-wide faction gate and this faction's own presence, so the general checks
        // cannot be skipped by asking about one faction.
        if(IsOutpost())
        return false;

        if(!IsFactionEnabled())
        return false;

        if(IsOngoingTectumCarvosBattle())
		return false;

        return HasFactionPresence(faction);
    }

    public bool IsFactionEnabled()
    {
        // Node-wide gate that the per-faction overload also uses.
        if(Game.IsPrologueTutorial() && !Tutorial.status.factionEnabled)
        return false;

        // In the vanilla tutorial, factions stay closed at one fixed node while the caravan is
        // there before the configured start day.
        if(Game.IsVanillaTutorial() && game.calendar.GetDayCount() < GeneralSettings.Faction_StartDayCountVanilla && game.caravan.curNode == FindByUID("nodhYqB3MJ8zed31f09g"))
        return false;

        if(IsOngoingTectumCarvosBattle())
		return false;

        // Open as soon as any available faction has presence here.
        foreach(Faction faction in Faction.GetAvailableFactions())
        {
            if(HasFactionPresence(faction))
            return true;            
        }

        return false;
    }

    public bool IsMarketEnabled()
    {
        if(IsOutpost())
        return false;

        if(Game.IsPrologueTutorial() && !Tutorial.status.marketEnabled)
        return false;

        if(IsOngoingTectumCarvosBattle())
		return false;

        // Needs level 2 or more, so MansioOnly settlements (level 1) and non-settlements (level 0)
        // have no market.
        return GetSettlementLevel() > 1;
    }

    public bool IsOutpost()
	{
		// MAKFAN 283 - Outpost should not forever offer men at arms
		if (GetUID() == "nodDBth3LdW7d69c602i") return true;

		return false;
	}

	public bool IsDesertedCove()
	{
		// Identified by a single fixed UID, like the outpost.
		if (GetUID() == "nod8iJC3P6aBzd31f00M") return true;

		return false;
	}
    #endregion /////////////////////////////////////////



    public bool IsTectumCarvos()
    {
        // Identity test by fixed UID, used by the battle checks below.
        return GetUID() == "nod694b3LdXBL69c6006";
    }

    public bool IsTectumCarvosBeforeBigBattle()
	{
        // Any other node is never "before the big battle".
        if(!IsTectumCarvos()) return false;

        Journal journal = Journal.FindByUID("4ND3V5VhWUCfwKwd");

        // True only while the battle journal exists and is not completed; a missing journal counts
        // as false.
        if (journal && !journal.IsCompleted())

            return true;

		return false;	
	}

    public bool IsOngoingTectumCarvosBattle()
	{		
        // Non-Tectum nodes never report a battle, so the checks in the feature gates cost only a
        // UID compare there.
        if(!IsTectumCarvos()) return false;

        Journal miniCarvosJournal = Journal.FindByUID("3N63V5VftUCfwKwc");
		Journal bigCarvosJournal = Journal.FindByUID("4ND3V5VhWUCfwKwd");

        // Either battle journal being assigned counts as ongoing. The mansio, faction and market
        // gates all close while this holds.
        if ((miniCarvosJournal && miniCarvosJournal.IsAssigned()) || 
            (bigCarvosJournal && bigCarvosJournal.IsAssigned()))
            return true;
            
		return false;	
	}



    #region format POI string
    public string FormatPOIType()
    {
        // Settlement first: an effective settlement always wins over any POI type. Because of the
        // override rules, ResetSettlement never reaches this switch.
        if(GetSettlementType() != SettlementType.None)
        switch (GetSettlementType()) 
        {		
            case SettlementType.Village:    return ChartTweak.Settlement_Village; 
            case SettlementType.Town:       return ChartTweak.Settlement_Town; ;          
            case SettlementType.City:       return ChartTweak.Settlement_City;
            case SettlementType.OasisCamp:  return ChartTweak.Settlement_OasisCamp;
            case SettlementType.Harbour:    return ChartTweak.Settlement_Harbour;
            case SettlementType.Encampment: return ChartTweak.Settlement_Encampment;
            case SettlementType.MansioOnly: return ChartTweak.Settlement_MansioOnly;
            default:                        return "Node";
		}

        // Only reached when there is no settlement. POI types without a label, such as ResetPOI,
        // end at "Node".
        if(GetPOIType() != POIType.None)
        switch (GetPOIType())
        {
            case POIType.Oasis:         return ChartTweak.POI_Oasis;
            case POIType.RuinMinor:        return ChartTweak.POI_RuinMinor;
            case POIType.RuinMajor:            return ChartTweak.POI_RuinMajor;
            case POIType.RuinSunken:            return ChartTweak.POI_RuinSunken;
            case POIType.FortMinor:            return ChartTweak.POI_FortMinor;
            case POIType.FortMajor:            return ChartTweak.POI_FortMajor;
            case POIType.FortTowers:            return ChartTweak.POI_FortTowers;
            case POIType.Mines:            return ChartTweak.POI_Mines;
            case POIType.Quarries:            return ChartTweak.POI_Quarries;
            case POIType.DefaultPOI:            return ChartTweak.POI_DefaultPOI;
        }

        return "Node";
    }

    /// <summary>
    /// Works on raw values, without overrides, e.g. for data not attached to a node.
    /// </summary>
    public static string FormatPOIType(SettlementType settlementType, POIType poiType)
    {   
        switch (settlementType) 
        {		
            case SettlementType.Village:    return ChartTweak.Settlement_Village; 
            case SettlementType.Town:       return ChartTweak.Settlement_Town; ;          
            case SettlementType.City:       return ChartTweak.Settlement_City;
            case SettlementType.OasisCamp:  return ChartTweak.Settlement_OasisCamp;
            case SettlementType.Harbour:    return ChartTweak.Settlement_Harbour;
            case SettlementType.Encampment: return ChartTweak.Settlement_Encampment;
            case SettlementType.MansioOnly: return ChartTweak.Settlement_MansioOnly;
        }

        // A settlement value outside the list, such as ResetSettlement, returns "Node" without
        // looking at the POI type.
        if(settlementType != SettlementType.None)
            return "Node";

        switch (poiType)
        {
            // None and ResetPOI fall through to the "Node" result.
            case POIType.None:           
            case POIType.ResetPOI:
                break;

            case POIType.Oasis:         return ChartTweak.POI_Oasis;
            case POIType.RuinMinor:        return ChartTweak.POI_RuinMinor;
            case POIType.RuinMajor:            return ChartTweak.POI_RuinMajor;
            case POIType.RuinSunken:            return ChartTweak.POI_RuinSunken;
            case POIType.FortMinor:            return ChartTweak.POI_FortMinor;
            case POIType.FortMajor:            return ChartTweak.POI_FortMajor;
            case POIType.FortTowers:            return ChartTweak.POI_FortTowers;
            case POIType.Mines:            return ChartTweak.POI_Mines;
            case POIType.Quarries:            return ChartTweak.POI_Quarries;
            case POIType.DefaultPOI:            return ChartTweak.POI_DefaultPOI;
        }

        return "Node";
    }
    #endregion
    
    #region dynamic market system
    public bool IsNeedSaveMarketProducts()
    {
        // Only settlements store market products for saving.
        if(!IsSettlement())
            return false;

        return true;
    }

    public List<MarketProduct> GetMarketProducts()
    {
        // Returns the live list, not a copy.
        return this.products;
    }

    public MarketProduct FindProduct(Faction faction, Goods goods, bool BuyOffer)
    {
        // Returns the first faction offer matching faction, goods and buy or sell side, in list
        // order, or null when none does.
        foreach(MarketProduct p in products)
            if(p.category == MarketCategory.Faction && p.faction == faction && p.goods == goods && p.buy == BuyOffer)
                return p;

        return null;
    }

    public MarketProduct FindProduct(Faction faction, Goods goods)
    {
        // Same as the overload above but ignores the buy flag, so it returns whichever side is
        // listed first.
        foreach(MarketProduct p in products)
            if(p.category == MarketCategory.Faction && p.faction == faction && p.goods == goods)
                return p;

        return null;
    }

    public MarketProduct FindProduct(Goods goods)
    {
        // Only Cargo entries match, so a faction offer for the same goods is never returned here.
        foreach(MarketProduct p in products)
            if(p.category == MarketCategory.Cargo && p.goods == goods)
                return p;

        return null;
    }

    public MarketProduct FindProduct(Equipment equipment)
    {
        foreach(MarketProduct p in products)
            if(p.category == MarketCategory.Equipment && p.equipment == equipment)
                return p;

        return null;
    }

    public int CountFactionOffers(Faction faction)
    {
        // A null faction is treated as having no offers.
        if(faction == null) return 0;

        int cnt = 0;
        foreach(MarketProduct p in GetMarketProducts())
            if(p.category == MarketCategory.Faction && p.faction == faction)
                cnt ++;

        return cnt;
    }

    public int GetProductPrice(string uid, bool simulate = false)
    {
        int price; int qty;
        // Prices at today's daystamp with imports on. An unknown uid leaves the price at 0.
        GetWare(uid, out price, out qty, simulate);
        return price;
    }

    public int GetProductPrice(Prop prop)
    {
        int price; int qty;
        // Crew lookup uses BeastType.Unknown, so the price does not depend on a beast type.
        GetCrew(prop, out price, out qty, BeastType.Unknown);
        return price;
    }

    public int GetLastKnownMarketPriceDay()
    {
        //Old save's store no value so use generation day
        if(lastKnownMarketPriceDay == 0)
            return GetMarketGenerateDay();

        return lastKnownMarketPriceDay;
    }

    #region Conditon History
    
    public List<ConditionEntry> GetConditions(int _daystamp = 0)
    {
        // A _daystamp of 0 means today, so day 0 itself cannot be asked for.
        int daystamp = _daystamp != 0 ? _daystamp : game.calendar.GetDayStamp();
        List<ConditionEntry> theList = new List<ConditionEntry>();

        foreach(ConditionEntry entry in conditionHistory)
        {
            // Active means start ≤ day < expire, e.g. an entry from 100 to 110 is active on days
            // 100 to 109.
            if(daystamp >= entry.startDaystamp && daystamp < entry.expireDaystamp)
                theList.Add(entry);
        }

        return theList;
    }

    List<ConditionEntry> FindProtectedConditions(int daystamp)
    {
        List<ConditionEntry> entryList = new List<ConditionEntry>();
        // Protection runs from start up to protectDaystamp. UpdateCondition sets that later than
        // expire, so a node stays blocked from new conditions after the active effect ends.
        foreach(ConditionEntry entry in conditionHistory)
            if(daystamp >= entry.startDaystamp && daystamp < entry.protectDaystamp)
                entryList.Add(entry);
        return entryList;
    }

    public bool HasCondition()
    {
        return GetConditions().Count > 0;
    }

    public bool HasCondition(NodeCondition condition)
    {
        foreach(ConditionEntry entry in GetConditions())
            if(entry.condition == condition)
                return true;

        return false;
    }

    public bool CanAddNewCondition()
    {
        // New conditions are allowed only when no entry is inside its protection window today.
        return GetProtectedConditions().Count == 0;
    }

    public List<ConditionEntry> GetProtectedConditions()
    {
        return FindProtectedConditions(game.calendar.GetDayStamp());
    }

    public void SetCondition(ConditionEntry conditionEntry)
    {
        bool found;
        // Deletes today's active entries one at a time, asking again after each removal, until
        // none is left. It then adds the new entry, so the node ends up with just this active
        // condition.
        do
        {
            found = false;
            foreach(ConditionEntry entry in GetConditions())
            {
                conditionHistory.Remove(entry);
                found = true;
                break;
            }
        }while(found);

        AddCondition(conditionEntry);
    }

    public void AddCondition(ConditionEntry conditionEntry)
    {
        bool found = false;
        foreach(ConditionEntry entry in conditionHistory)
        {
            // Merges with an existing entry of the same condition that has not expired by the new
            // start. That entry keeps its start but takes the new expire and protect days, e.g.
            // 100–110 plus a new 105–120 becomes 100–120.
            if(conditionEntry.condition == entry.condition && conditionEntry.startDaystamp < entry.expireDaystamp)
            {
                entry.expireDaystamp = conditionEntry.expireDaystamp;
                entry.protectDaystamp = conditionEntry.protectDaystamp;
                found = true;
                break;
            }
        }
        if(!found)
            conditionHistory.Add(new ConditionEntry(conditionEntry.condition, conditionEntry.startDaystamp, conditionEntry.expireDaystamp, conditionEntry.protectDaystamp));
    }

    public void RemoveCondition(NodeCondition condition)
    {
        foreach(ConditionEntry entry in conditionHistory)
        {
            // Only the first matching entry that is not yet expired is ended. Setting expire to
            // today makes it inactive now, while its protection window is left as it was.
            if(condition == entry.condition && game.calendar.GetDayStamp() < entry.expireDaystamp)
            {
                entry.expireDaystamp = game.calendar.GetDayStamp();
                return;
            }
        }
    }

    public void RemoveAllCondition()
    {
        conditionHistory.Clear();
    }

    private static bool ReachMaximumConditions()
    {
        int nodeCounter = 0;
        int hasCounter = 0;
        foreach(Node node in pool)
        {
            // Only built settlements count, both for the total and for those that currently have
            // an active condition.
            if(node.IsBuilt() && node.IsSettlement())
            {
                nodeCounter ++;
                if(node.HasCondition())
                    hasCounter ++;
            }
        }

        // With no eligible settlements, the cap counts as reached, so nothing is generated.
        if(nodeCounter == 0)
            return true;
        
        // Strictly above the rate, e.g. 3 of 10 nodes gives 0.3, which only blocks when
        // MaxNodeConditionRate is below 0.3.
        return (float)hasCounter / (float)nodeCounter > MarketTweak.MaxNodeConditionRate;
    }

    public static void UpdateConditions()
    {   
        // Static pass over the whole pool, doing nothing while conditions are disabled.
        if(!MarketTweak.IsEnableConditions())
            return;

        foreach(Node node in pool)
        {
            if(!node.IsBuilt() || !node.IsSettlement())
                continue;

            // Each node waits until its own scheduled generation day.
            if(Game.game.calendar.GetDayStamp() < node.conditionGenerateDay)
                continue;

            if(!Game.Test(MarketTweak.ConditionRenewChance))
                continue;
            
            // The whole pass stops at the cap, so nodes later in the pool are not visited this
            // time.
            if(ReachMaximumConditions())
                return;

            // The next attempt is scheduled even when protection blocks a new condition below,
            // e.g. today 50 with a range of 5 to 10 lands on a day from 55 to 60.
            node.conditionGenerateDay = Game.game.calendar.GetDayStamp() + Game.GetRandomIncludeMax(MarketTweak.ConditionUpdateMinDays, MarketTweak.ConditionUpdateMaxDays);

            if(node.CanAddNewCondition())
                node.UpdateCondition();
        }
    }

    void UpdateCondition()
    {
        // The condition is a random integer from Game.GetRandom(2, 99) cast to NodeCondition.
        NodeCondition condition = (NodeCondition)Game.GetRandom(2, 99);

        int minDays, maxDays;
        MarketTweak.GetConditionRandomDuration(out minDays, out maxDays);

        int startDaystamp = game.calendar.GetDayStamp();
        // Expire is start plus minDays and protect is expire plus maxDays, e.g. start 200, min 5,
        // max 20 gives expire 205 and protect 225.
        int expireDaystamp = startDaystamp + minDays;
        int protectDaystamp = expireDaystamp + maxDays;

        AddCondition(new ConditionEntry(condition, startDaystamp, expireDaystamp, protectDaystamp));

        // Old entries are pruned after each new condition, so the history does not grow without
        // bound.
        AutoCleanHistory();
    }

    void AutoCleanHistory()
    {
        // Entries whose protection ended before this cutoff are removed, e.g. today 300 with a
        // history of 60 days gives 240: protect 239 goes, 240 stays.
        int oldDays = game.calendar.GetDayStamp() - MarketTweak.NodeConditionDaysHistory;
        bool found;
        do
        {
            found = false;
            // The loop breaks after each removal and starts over, because removing from a List
            // while a foreach walks it would throw.
            foreach(ConditionEntry entry in conditionHistory)
            {
                if(entry.protectDaystamp < oldDays)
                {
                    conditionHistory.Remove(entry);
                    found = true;
                    break;
                }
            }
        }while(found);
    }
    #endregion


    List<Node> GetImportNodes(string uid, int nearNodes)
    {
        // Non-settlements and the outpost borrow their near settlement's position for the distance
        // sort, so nearSettlement must be set for those nodes.
        Node settlementNode = IsSettlement() && !IsOutpost() ? this : nearSettlement.node;
        List<Node> nodes = new List<Node>();

        int stackSize; int basePrice; WareRarity rarity; bool wareContraband;
        SourceLevelCategory sourceLevelCategory; 
        foreach(Node node in pool)
        {
            if(!node.IsSettlement()) continue;
            if(node == this) continue;
            // Properties are read from each candidate node, so the source category reflects that
            // node's own supply of the ware.
            if(!node.GetWareProperties(uid, out sourceLevelCategory, out rarity, out wareContraband, out basePrice, out stackSize)) continue;
            
            //exclude self producing & goods that speciality at desert
            if(MarketTweak.IsImportCategory(sourceLevelCategory)) continue;

            nodes.Add(node);
        }
        // Sorts candidates nearest first from the settlement node, so the cut below keeps the
        // closest sources.
        nodes.Sort(delegate(Node node, Node node1)
        {
            return Distance.Compare(settlementNode, node.GetMapPos(), settlementNode, node1.GetMapPos());
        });

        // nearNodes must not be negative, since GetRange would throw; 0 yields an empty list.
        if(nodes.Count > nearNodes)
            return nodes.GetRange(0, nearNodes);
        else
            return nodes;
    }

    bool GetWareProperties(string uid, out SourceLevelCategory sourceLevelCategory,
        out WareRarity rarity, out bool wareContraband, out int basePrice, out int stackSize)
    {
        basePrice = 0; stackSize = 0;

        sourceLevelCategory = SourceLevelCategory.None;
        rarity = WareRarity.Common;
        wareContraband = false;

        // Lookups are tried in the order goods, equipment, item, gear, and the first hit wins.
        // Only goods fill source category, stack size and contraband; the other kinds keep the
        // defaults None, 0 and false.
        Goods goods = Goods.FindByUID(uid);
        Equipment equipment = Equipment.FindByUID(uid);
        Item item = Item.FindByUID(uid);
        Gear gear = Gear.FindByUID(uid);        

        if(goods)
        {
            sourceLevelCategory = goods.GetSourceLevelCategory(this);
            basePrice = goods.price;
            stackSize = goods.qtyPerSlot;
            rarity = goods.rarity;
            wareContraband = goods.contraband;
            return true;
        }
        else if(equipment)
        {
            basePrice = equipment.price;
            rarity = equipment.rarity;
            return true;
        }
        else if(item)
        {
            basePrice = item.price;
            rarity = item.rarity;
            return true;
        }
        else if(gear)
        {
            basePrice = gear.price;
            rarity = gear.rarity;
            return true;
        }	
        return false;
    }

	public void GetCrew(Crew crew, Prop prop, out int price, out int qty, BeastType beastType = BeastType.Unknown)
	{
		price = 0;
		qty = 0;

		// The price ignores beastType; only the quantity uses it.
		if(crew)
		{
			price = MarketTweak.GetLocalPriceCrew(this, crew);
			qty = MarketTweak.GetLocalQtyCrew(this, prop, GetSlavery(), beastType);
		}
	}

    public void GetCrew(Prop prop, out int price, out int qty, BeastType beastType = BeastType.Unknown)
	{
        price = 0;
        qty = 0;

        // The crew is always looked up with BeastType.Unknown, whatever beastType is passed, which
        // then only shapes the quantity.
        Crew crew = Crew.FindByProperty(prop, BeastType.Unknown);
        if(crew)
        {
            price = MarketTweak.GetLocalPriceCrew(this, crew);
            qty = MarketTweak.GetLocalQtyCrew(this, prop, GetSlavery(), beastType);
        }
    }

    public bool GetWare(string uid, out int actualPrice, out int qty, bool simulate = false)
	{
		MinMax defQtyRange = new MinMax(0, 0f);
		MinMax defMarketRange = new MinMax(0, 1);
		actualPrice = 0;
		int normalizedPrice = 0;
		// Today's day with imports on. The quantity range, the market range and the normalized
		// price are all discarded.
		return GetWareAtDay(uid, game.calendar.GetDayStamp(), out actualPrice, out normalizedPrice, out qty, out defQtyRange, out defMarketRange, true, simulate);
	}

	public bool GetWareAtDay(string uid, int daystamp, out int actualPrice, out int normalizedPrice, out int qty, bool importEnabled = true,bool simulate = false)
	{
		MinMax defQtyRange = new MinMax(0, 0f);
		MinMax defMarketRange = new MinMax(0, 1);
		actualPrice = 0;
		normalizedPrice = 0;
		return GetWareAtDay(uid, daystamp, out actualPrice, out normalizedPrice, out qty, out defQtyRange, out defMarketRange, importEnabled, simulate);
	}

	public bool GetWareAtDay(string uid, int daystamp, out int actualPrice, out int normalizedPrice, out int qty, out MinMax defQtyRange, out MinMax defMarketRange,bool importEnabled = true,bool simulate = false) 
    {
        actualPrice = 0; normalizedPrice = 0; qty = 0;
        defQtyRange = new MinMax(0, 0f);
        defMarketRange = new MinMax(0, 1);

        Goods goods = Goods.FindByUID(uid);
        Equipment equipment = Equipment.FindByUID(uid);

        // Goods are checked before equipment. Items and gear return false here even though
        // GetWareProperties knows them.
        if(goods) 
            return GetWareAtDayGoods(uid, daystamp, out actualPrice, out normalizedPrice, out qty, out defQtyRange, out defMarketRange, importEnabled, simulate);
        else if(equipment)
            return GetWareAtDayEquipment(uid, daystamp, out actualPrice, out qty, out defQtyRange);

        return false;
    }

    bool GetWareAtDayEquipment(string uid, int daystamp, out int price, out int qty, out MinMax defQtyRange)
    {
        price = 0; qty = 0; 
        defQtyRange = new MinMax(0, 0f);

        int stackSize;
        int basePrice;
        WareRarity rarity;
        bool wareContraband;
        SourceLevelCategory sourceLevelCategory; 

        // Ware properties and conditions come from the settlement node, while price and quantity
        // are computed for this node with its own settlement type.
        Node settlementNode = IsSettlement() && !IsOutpost() ? this : nearSettlement.node;

        if(!settlementNode.GetWareProperties(uid, out sourceLevelCategory, out rarity, out wareContraband, out basePrice, out stackSize))
        {
            Console.WareDebug("ware " + uid + " not found");
            return false;
        }

        List<ConditionEntry> conditionList = settlementNode.GetConditions(daystamp);

        price = MarketTweak.GetLocalPriceEquipment(this, uid, conditionList, GetSettlementType(), basePrice, stackSize);
        // The last argument 0, 1 or 2 picks the value that goes to qty, minQty or maxQty.
        qty =  MarketTweak.GetLocalQtyEquipment(this, uid, conditionList, GetSettlementType(), rarity, wareContraband, stackSize, 0);
        float minQty = MarketTweak.GetLocalQtyEquipment(this, uid, conditionList, GetSettlementType(), rarity, wareContraband, stackSize, 1);
        float maxQty = MarketTweak.GetLocalQtyEquipment(this, uid, conditionList, GetSettlementType(), rarity, wareContraband, stackSize, 2);

        defQtyRange = new MinMax(minQty, maxQty);

        return true;
    }

	bool GetWareAtDayGoods(string uid, int daystamp, 
        out int actualPrice, out int normalizedPrice, out int qty, out MinMax defQtyRange, out MinMax defMarketRange,
        bool importEnabled, bool simulate = false) 
    {
        actualPrice = 0; normalizedPrice = 0; qty = 0;
        defQtyRange = new MinMax(0, 0f);
        defMarketRange = new MinMax(0, 1);

        int stackSize;
        int basePrice;
        WareRarity rarity;
        bool wareContraband;
        SourceLevelCategory sourceLevelCategory; 

        // Non-settlements and the outpost read ware data and conditions from their near
        // settlement.
        Node settlementNode = IsSettlement() && !IsOutpost() ? this : nearSettlement.node;

        if(!settlementNode.GetWareProperties(uid, out sourceLevelCategory, out rarity, out wareContraband, out basePrice, out stackSize))
        {
            Console.WareDebug("ware " + uid + " not found");
            return false;
        }

        // Without imports, a ware this settlement has no source category for is not sold at all.
        if(!importEnabled && sourceLevelCategory == SourceLevelCategory.None)        return false;

        if(importEnabled) 
        Console.WareDebug("node=" + GetName() + " nearSettlement=" + settlementNode.GetName() + " ware=" + Game.GetWareName(uid,true) + " sourceLevelCategory=" + sourceLevelCategory.ToString() + " rarity=" + rarity.ToString() + " wareContraband=" + wareContraband.ToString() + " basePrice=" + basePrice.ToString() + " stackSize=" + stackSize.ToString());

        List<ConditionEntry> historyEntryList = new List<ConditionEntry>();//all exporter condition
        List<ConditionEntry> ignoreEntryList = new List<ConditionEntry>();//allow exporter condition - if round=1 and  importEnabled=false will enable
        
		//Important! Compute the observed (defQtyRange) range BEFORE - not after - _import occurs.
        float minQty = MarketTweak.GetLocalQtyGoods(this, uid, daystamp, !importEnabled, historyEntryList, ignoreEntryList, sourceLevelCategory, GetSettlementType(), rarity, wareContraband, simulate, 1);
        float maxQty = MarketTweak.GetLocalQtyGoods(this, uid, daystamp, !importEnabled, historyEntryList, ignoreEntryList, sourceLevelCategory, GetSettlementType(), rarity, wareContraband, simulate, 2);
        defQtyRange = new MinMax(minQty, maxQty);

		//ADVANCED MARKET
		float baseRate = MarketTweak.GetBaseSellRate(settlementNode.GetSettlementLevel(), sourceLevelCategory);
		// Goods.FindByUID cannot return null here, since the dispatcher only routes here after
		// finding the goods. levelsFactor grows with the cube of baseRate plus the stack worth
		// factor.
		float levelsFactor = 12 * Mathf.Pow((baseRate + Goods.FindByUID(uid).GetStackWorthFactor(0.3f)), 3f);

		// The market's reference level is the middle of the quantity range raised by levelsFactor.
		// The dynamic band spreads around it, e.g. min 10, max 30 and levelsFactor 4 give 24 and
		// levelsAboveSales 14, so a range factor of 0.5 gives a band of 17 to 31.
		float minDefMarket = (minQty + maxQty) / 2f + levelsFactor;
		float levelsAboveSales = minDefMarket - minQty;
		int minDyn = Mathf.Max(0, Mathf.RoundToInt(minDefMarket - MarketTweak.DynamicPriceRangeFactor * levelsAboveSales));
		int maxDyn = Mathf.Max(0, Mathf.RoundToInt(minDefMarket + MarketTweak.DynamicPriceRangeFactor * levelsAboveSales));

		defMarketRange = new MinMax(minDyn, maxDyn);

		//END ADVANCED MARKET


		historyEntryList = settlementNode.GetConditions(daystamp);

		if (importEnabled)
		{
			string s = "Conditions(" + historyEntryList.Count.ToString() + ")\n";
			foreach (ConditionEntry entry in historyEntryList)
				s += Console.FormatConditionEntry(entry, daystamp);
			Console.WareDebug(s);
		}

		#region computes local prices


		int supplyQty = 0, importQty = 0;
        float purchRef = 0, salesRef = 0;

        if(importEnabled)
        {
            if(MarketTweak.IsImportCategory(sourceLevelCategory))
                Console.WareDebug("Need to import!");
            else
                Console.WareDebug("Import is optional!");
            
			// The lists pass by ref, so what the import step leaves in them drives the calls
			// below. A failed import only aborts when the category requires importing; otherwise
			// pricing goes on with whatever supply and reference values it produced.
			if (GetImportLocalPrice(uid, ref historyEntryList, ref ignoreEntryList, out supplyQty, out purchRef, out salesRef, out importQty, basePrice) == false && MarketTweak.IsImportCategory(sourceLevelCategory))
            {
                Debug.LogError("Cannot import ware: " + Game.GetWareName(uid,true) + " from " + settlementNode.GetName());
                return false;
            }
        }

        // The final quantity uses the updated lists, while defQtyRange kept the pre-import range.
        qty = MarketTweak.GetLocalQtyGoods(this, uid, daystamp, !importEnabled, historyEntryList, ignoreEntryList, sourceLevelCategory, GetSettlementType(), rarity, wareContraband, simulate);

		normalizedPrice = MarketTweak.GetLocalPriceGoods(this, uid, daystamp, !importEnabled, historyEntryList, ignoreEntryList, sourceLevelCategory, GetSettlementType(), basePrice, rarity, supplyQty, purchRef, salesRef, simulate);
		// The normalized price is the base that GetDynamicPrice shifts by stock level.
		actualPrice = normalizedPrice;
		#endregion
		GetDynamicPrice(uid, ref actualPrice, qty, defMarketRange, sourceLevelCategory);
        return true;
    }

	public void GetDynamicPrice(string uid, ref int price, int qty, MinMax defMarketRange, SourceLevelCategory sourceLevelCategory)
	{
		Goods goods = Goods.FindByUID(uid);
		if (!goods)
			return;

		// One prologue node keeps its normalized prices.
		if (Game.IsPrologue() && GetUID() == "nod5n8z3KmLqu035000y")
			return;

		int normPrice = price;
		// Stack size is used as a divisor below, so 0 is replaced by 1.
		int stackSize = goods.GetStackSize() == 0 ? 1 : goods.GetStackSize(); //never give a 0 

		//no price change -
		if (defMarketRange.TestRangeInt(qty, true))
			return;

		//calculate number above sales units
		int minDef;
		int maxDef;
		// The midpoint is at least 1, so the division below never divides by zero.
		defMarketRange.GetIntRange(out minDef, out maxDef);
		float midPointDefMarket = Mathf.Max(1, (minDef + maxDef) / 2f);

		float baseRate = MarketTweak.GetBaseSellRate(GetSettlementLevel(), sourceLevelCategory);

		// Negative when short (qty below minDef), positive when in surplus (qty above maxDef),
		// measured from the nearer band edge.
		int qtyAbove = defMarketRange.TestRangeInt(qty, true) ? 0 : (qty < minDef) ? qty - minDef : qty - maxDef;
		float nAboveUnits = Mathf.Abs(qtyAbove) / midPointDefMarket;

		//Calculate a percentage to be a fraction of stackSize as a price changing factor. A goods will be affected 50% while some 100%
		float pctSalesRegion = (qty < minDef) ? baseRate : 1f - baseRate;
		// Short supply starts from baseRate and surplus from 1 − baseRate, then scales by 0.75
		// plus the source category's enum value over 40.
		pctSalesRegion *= 0.75f + ((int)sourceLevelCategory / 40f);
		// Rarity damps the effect: Ample and Common ×0.6, Limited ×0.7, Rare ×0.8, and any other
		// rarity is left at full strength.
		switch (goods.rarity)
		{
			case WareRarity.Ample: // wheat
			case WareRarity.Common: // salt
				pctSalesRegion *= 0.6f;
				break;
			case WareRarity.Limited: // gold
				pctSalesRegion *= 0.7f;
				break;
			case WareRarity.Rare: // dynamite
				pctSalesRegion *= 0.8f;
				break;
		}
        // Negating makes the shift oppose qtyAbove: shortage (negative qtyAbove) raises the price
        // and surplus lowers it.
        pctSalesRegion = -Mathf.Pow(pctSalesRegion, MarketTweak.DynamicPriceElasticityFactor);
		// For example, band 10–20, qty 5, stack 10 and a factor of −0.3 give qtyAbove −5 and
		// nAboveUnits 5/15 ≈ 0.333. The multiplier is then 1 + (−0.3 × −5 × 0.333 / 10) = 1.05.
		float multiplier = 1f + (pctSalesRegion * qtyAbove * nAboveUnits / stackSize);

		//potential prices
		float minPriceMult = Mathf.Max(0.5f, Mathf.Min(0.75f - nAboveUnits / 100f, baseRate));
		float maxPriceMult = Mathf.Min(2.5f, 1f + baseRate / 2f + nAboveUnits / 100f);

		// Following the example, 100 × 1.05 = 105 lies inside 60 to about 130, so the price
		// becomes 105.
		price = Mathf.RoundToInt(Mathf.Clamp(normPrice * multiplier, normPrice * minPriceMult, normPrice * maxPriceMult));
	}
    #endregion
}
