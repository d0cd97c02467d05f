/*
 * Holds one crew combat template row: plain fields filled when the table loads, id lists, and
 * properties that turn those ids into records on first read. Each such property calls the matching
 * lookup (Faction, Character, CrewCombatAttribute, Effect, Goods, Item), keeps the result in its
 * private cache field and returns that same object on later reads. The title falls back to the
 * name when empty, and leader, elite and plain enemy counts are drawn at random from their ranges
 * each time they are asked for.
 */
using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A crew combat template: the enemy's faction and characters, its attributes and effects, its
/// stances (vigilance, ambush, flee, chase), what it demands and accepts when appeased, and what
/// it may drop.
/// </summary>
public class CrewCombatTemp : AirTableItem<CrewCombatTemp>
{
	public string name;
	public string title;
	public string factionId;
	public int reputation;                  // gained with the faction when the player attacks
	public List<string> factionFlagIds = new List<string>();
	public EnemyDisposition enemyDisposition;
	public HealRestriction healRestriction;
	public bool surrenderNotAllowed;
	/// <summary>
	/// Read elsewhere; this class only stores it.
	/// </summary>
	public int TargetCSDEF;
	public float worth;
	public int grit;
	public int demand;                      // percent of the default demand; 0 means 100
	/// <summary>
	/// Four stance values of the enemy, one int each, stored as loaded.
	/// </summary>
	public int vigilance, ambush, flee, chase;
	public float attibuteTemplateStrenghtModifier;
	/// <summary>
	/// Character ids for the three tiers of the enemy crew, resolved by leaders, elites and
	/// enemies.
	/// </summary>
	public List<string> leaderIds = new List<string>();
	public List<string> eliteIds = new List<string>();
	public List<string> enemyIds = new List<string>();
	/// <summary>
	/// Each range defaults to 0 to 0 when the row gives none; the GetXCountRandom methods draw from
	/// these.
	/// </summary>
	public MinMax leaderCount = new MinMax(0, 0);
	public MinMax eliteCount = new MinMax(0, 0);
	public MinMax enemyCount = new MinMax(0, 0);
	/// <summary>
	/// Per-tier text strings, empty by default; this class does not parse them.
	/// </summary>
	public string modsLeader = "";
	public string modsElite = "";
	public string modsNormal = "";
	/// <summary>
	/// Attribute ids split three ways: the player's side, the enemy's fixed ones and the enemy's
	/// optional ones.
	/// </summary>
	public List<string> playerAttributeIds = new List<string>();
	public List<string> enemyAttributeIds = new List<string>();
	public List<string> optionalEnemyAttributeIds = new List<string>();
	public List<string> effectIds = new List<string>();
	public int effectChance;                // percent for each effect
	public List<string> effectGroupIds = new List<string>();
	public int effectGroupChance;           // percent for the whole group
	public List<string> goodsPoolIds = new List<string>();
	public List<string> itemPoolIds = new List<string>();
	public List<string> itemPoolEliteIds = new List<string>();
	/// <summary>
	/// Items the enemy asks for and items it takes when appeased, kept as two separate lists.
	/// </summary>
	public List<string> appeaseItemWantIds = new List<string>();
	public List<string> appeaseItemAcceptIds = new List<string>();
	/// <summary>
	/// Chances given per unit or per elite, stored as floats.
	/// </summary>
	public float mountChancePerUnit, beastChancePerUnit, slaveChancePerUnit, itemChancePerUnit, itemChancePerElite;

	/// <summary>
	/// Caches behind the lazy properties below; null means not yet resolved.
	/// </summary>
	Faction factionCache;
	List<Faction> factionFlagsCache;
	List<Character> leadersCache, elitesCache, enemiesCache;
	List<CrewCombatAttribute> playerAttributesCache, enemyAttributesCache, optionalEnemyAttributesCache;
	List<Effect> effectsCache, effectGroupsCache;
	List<Goods> goodsPoolCache;
	List<Item> itemPoolCache, itemPoolEliteCache, appeaseItemWantCache, appeaseItemAcceptCache;

	/// <summary>
	/// If FindByUID returns null the cache stays null, so the lookup runs again on the next read.
	/// </summary>
	public Faction faction { get { if (factionCache == null) factionCache = Faction.FindByUID(factionId); return factionCache; } }
	public List<Faction> factionFlags { get { if (factionFlagsCache == null) factionFlagsCache = Faction.FindAllByUID(factionFlagIds); return factionFlagsCache; } }
	/// <summary>
	/// The list is built once from leaderIds; changes to leaderIds after the first read are not
	/// seen.
	/// </summary>
	public List<Character> leaders { get { if (leadersCache == null) leadersCache = Character.FindAllByUID(leaderIds); return leadersCache; } }
	public List<Character> elites { get { if (elitesCache == null) elitesCache = Character.FindAllByUID(eliteIds); return elitesCache; } }
	public List<Character> enemies { get { if (enemiesCache == null) enemiesCache = Character.FindAllByUID(enemyIds); return enemiesCache; } }
	public List<CrewCombatAttribute> playerAttributes { get { if (playerAttributesCache == null) playerAttributesCache = CrewCombatAttribute.FindAllByUID(playerAttributeIds); return playerAttributesCache; } }
	public List<CrewCombatAttribute> enemyAttributes { get { if (enemyAttributesCache == null) enemyAttributesCache = CrewCombatAttribute.FindAllByUID(enemyAttributeIds); return enemyAttributesCache; } }
	public List<CrewCombatAttribute> optionalEnemyAttributes { get { if (optionalEnemyAttributesCache == null) optionalEnemyAttributesCache = CrewCombatAttribute.FindAllByUID(optionalEnemyAttributeIds); return optionalEnemyAttributesCache; } }
	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }
	public List<Effect> effectGroups { get { if (effectGroupsCache == null) effectGroupsCache = Effect.FindAllByUID(effectGroupIds); return effectGroupsCache; } }
	public List<Goods> goodsPool { get { if (goodsPoolCache == null) goodsPoolCache = Goods.FindAllByUID(goodsPoolIds); return goodsPoolCache; } }
	public List<Item> itemPool { get { if (itemPoolCache == null) itemPoolCache = Item.FindAllByUID(itemPoolIds); return itemPoolCache; } }
	public List<Item> itemPoolElite { get { if (itemPoolEliteCache == null) itemPoolEliteCache = Item.FindAllByUID(itemPoolEliteIds); return itemPoolEliteCache; } }
	public List<Item> appeaseItemWant { get { if (appeaseItemWantCache == null) appeaseItemWantCache = Item.FindAllByUID(appeaseItemWantIds); return appeaseItemWantCache; } }
	public List<Item> appeaseItemAccept { get { if (appeaseItemAcceptCache == null) appeaseItemAcceptCache = Item.FindAllByUID(appeaseItemAcceptIds); return appeaseItemAcceptCache; } }

	public override string GetName() => name;
	/// <summary>
	/// An empty or null title shows the name instead.
	/// </summary>
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	/// <summary>
	/// A new random draw on every call, so callers that need one count must keep the value.
	/// </summary>
	public int GetLeaderCountRandom() => leaderCount.GetRandomInt();
	public int GetEliteCountRandom() => eliteCount.GetRandomInt();
	public int GetEnemyCountRandom() => enemyCount.GetRandomInt();
}
