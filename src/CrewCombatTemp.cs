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
	public int TargetCSDEF;
	public float worth;
	public int grit;
	public int demand;                      // percent of the default demand; 0 means 100
	public int vigilance, ambush, flee, chase;
	public float attibuteTemplateStrenghtModifier;
	public List<string> leaderIds = new List<string>();
	public List<string> eliteIds = new List<string>();
	public List<string> enemyIds = new List<string>();
	public MinMax leaderCount = new MinMax(0, 0);
	public MinMax eliteCount = new MinMax(0, 0);
	public MinMax enemyCount = new MinMax(0, 0);
	public string modsLeader = "";
	public string modsElite = "";
	public string modsNormal = "";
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
	public List<string> appeaseItemWantIds = new List<string>();
	public List<string> appeaseItemAcceptIds = new List<string>();
	public float mountChancePerUnit, beastChancePerUnit, slaveChancePerUnit, itemChancePerUnit, itemChancePerElite;

	Faction _faction;
	List<Faction> _factionFlags;
	List<Character> _leaders, _elites, _enemies;
	List<CrewCombatAttribute> _playerAttributes, _enemyAttributes, _optionalEnemyAttributes;
	List<Effect> _effects, _effectGroups;
	List<Goods> _goodsPool;
	List<Item> _itemPool, _itemPoolElite, _appeaseItemWant, _appeaseItemAccept;

	public Faction faction => _faction ??= Faction.FindByUID(factionId);
	public List<Faction> factionFlags => _factionFlags ??= Faction.FindAllByUID(factionFlagIds);
	public List<Character> leaders => _leaders ??= Character.FindAllByUID(leaderIds);
	public List<Character> elites => _elites ??= Character.FindAllByUID(eliteIds);
	public List<Character> enemies => _enemies ??= Character.FindAllByUID(enemyIds);
	public List<CrewCombatAttribute> playerAttributes => _playerAttributes ??= CrewCombatAttribute.FindAllByUID(playerAttributeIds);
	public List<CrewCombatAttribute> enemyAttributes => _enemyAttributes ??= CrewCombatAttribute.FindAllByUID(enemyAttributeIds);
	public List<CrewCombatAttribute> optionalEnemyAttributes => _optionalEnemyAttributes ??= CrewCombatAttribute.FindAllByUID(optionalEnemyAttributeIds);
	public List<Effect> effects => _effects ??= Effect.FindAllByUID(effectIds);
	public List<Effect> effectGroups => _effectGroups ??= Effect.FindAllByUID(effectGroupIds);
	public List<Goods> goodsPool => _goodsPool ??= Goods.FindAllByUID(goodsPoolIds);
	public List<Item> itemPool => _itemPool ??= Item.FindAllByUID(itemPoolIds);
	public List<Item> itemPoolElite => _itemPoolElite ??= Item.FindAllByUID(itemPoolEliteIds);
	public List<Item> appeaseItemWant => _appeaseItemWant ??= Item.FindAllByUID(appeaseItemWantIds);
	public List<Item> appeaseItemAccept => _appeaseItemAccept ??= Item.FindAllByUID(appeaseItemAcceptIds);

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	public int GetLeaderCountRandom() => leaderCount.GetRandomInt();
	public int GetEliteCountRandom() => eliteCount.GetRandomInt();
	public int GetEnemyCountRandom() => enemyCount.GetRandomInt();
}
