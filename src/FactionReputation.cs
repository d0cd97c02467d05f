/// <summary>
/// Pairs a faction with a reputation amount. AddReputation merges into a list: it adds onto an
/// existing entry for the same faction or appends a new one, and it ignores a missing faction or a
/// zero amount.
/// </summary>
public class FactionReputation
{
    public Faction faction;
    public int reputation;

    public FactionReputation(Faction faction, int reputation)
    {
        this.faction = faction;
        this.reputation = reputation;
    }

    public static void AddReputation(ref System.Collections.Generic.List<FactionReputation> list, Faction faction, int reputation)
    {
        if (!faction || reputation == 0)
            return;

        foreach (FactionReputation factionReputation in list)
            if (factionReputation.faction == faction)
            {
                factionReputation.reputation += reputation;
                return;
            }

        list.Add(new FactionReputation(faction, reputation));
    }

    public string GetName() => faction.GetName(false);
}
