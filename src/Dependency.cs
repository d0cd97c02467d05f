/*
 * Declares six serializable condition records for properties, goods, equipment, items, gear and
 * characters. Each one pairs a target with a block index, negation and OR flags and an integer
 * value. The constructors copy every argument into the field of the same name and check nothing.
 * The flags are stored here only; nothing in these classes interprets them.
 */
using System;

/// <summary>
/// Serializable lets serializers that honour the attribute store these public fields, so renaming a
/// field can break data that has already been saved.
/// </summary>
[Serializable]
public class PropertyDependency
{
    /// <summary>
    /// The only record that carries both a property and a character, so one condition names a
    /// property together with a character.
    /// </summary>
    public int     blockidx;
    public Property property;
    public Character character;
    public bool logic_not;
    public bool logic_or;
    public bool equal;
    public int value;

    public PropertyDependency(int blockidx, Property property, Character character, bool logic_not, bool logic_or, bool equal, int value)
    {
        this.blockidx = blockidx;
        this.property = property;
        this.character = character;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.equal = equal;
        this.value = value;
    }
}

[Serializable]
public class GoodsDependency
{
    /// <summary>
    /// Three flags beyond the shared set: nostash, dostash and frompool. They are independent
    /// bools, and the constructor accepts any combination, including nostash and dostash both true.
    /// </summary>
    public int blockidx;
    public Goods goods;
    public bool logic_not;
    public bool logic_or;
    public bool nostash;
    public bool dostash;
    public bool frompool;
    public bool equal;
    public int value;

    public GoodsDependency(int blockidx, Goods goods, bool logic_not, bool logic_or, bool nostash, bool dostash, bool frompool, bool equal, int value)
    {
        this.blockidx = blockidx;
        this.goods = goods;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.nostash = nostash;
        this.dostash = dostash;
        this.frompool = frompool;
        this.equal = equal;
        this.value = value;
    }
}

[Serializable]
public class EquipmentDependency
{
    public int blockidx;
    public Equipment equipment;
    public bool logic_not;
    public bool logic_or;
    public int value;
    public bool checkMount;

    /// <summary>
    /// Unlike the property and goods records, value comes before the final bool checkMount here.
    /// Callers must keep that argument order.
    /// </summary>
    public EquipmentDependency(int blockidx, Equipment equipment, bool logic_not, bool logic_or, int value, bool checkMount)
    {
        this.blockidx = blockidx;
        this.equipment = equipment;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.value = value;
        this.checkMount = checkMount;
    }
}

[Serializable]
public class ItemDependency
{
    public int blockidx;
    public Item item;
    public bool logic_not;
    public bool logic_or;
    public int value;

    public ItemDependency(int blockidx, Item item, bool logic_not, bool logic_or, int value)
    {
        this.blockidx = blockidx;
        this.item = item;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.value = value;
    }
}

[Serializable]
public class GearDependency
{
    public int blockidx;
    public Gear gear;
    public bool logic_not;
    public bool logic_or;
    public int value;
    public bool checkMount;

    /// <summary>
    /// Gear uses the same argument order as equipment, with value before checkMount, so the two
    /// types can be built the same way.
    /// </summary>
    public GearDependency(int blockidx, Gear gear, bool logic_not, bool logic_or, int value, bool checkMount)
    {
        this.blockidx = blockidx;
        this.gear = gear;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.value = value;
        this.checkMount = checkMount;
    }
}

[Serializable]
public class CharacterDependency
{
    public int blockidx;
    public Character character;
    public bool logic_not;
    public bool logic_or;
    /// <summary>
    /// A character condition can hold a deployable flag, a Health and a CharacterStat together with
    /// one shared value.
    /// </summary>
    public bool deployable;
    public Health health;
    public CharacterStat stat;
    public int value;

    public CharacterDependency(
        int blockidx, Character character, bool logic_not, bool logic_or, bool deployable, Health health, CharacterStat stat, int value)
    {
        this.blockidx = blockidx;
        this.character = character;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.deployable = deployable;
        this.health = health;
        this.stat = stat;
        this.value = value;
    }
}
