using UnityEngine;

/// <summary>
/// Restores by item UID; a UID that can't be found leaves item null, which Format reports.
/// </summary>
[System.Serializable]
public class ItemAction
{
    public Item item;
    public int value;       //value for directed actions like gold transaction, +-50 gold
    public int value2;      //additional value
    public int rvalue;      //generated value via event var
    public ValueType type;  //none, fixed or range

    public int minchange; //range for market qty change
    public int maxchange; //range for market qty change
    public int afterdays;  //0, must be put into package automatically or later. Negative - remove goods. Positive - delayed delivery or removal
    public bool remove;     //event removes goods - var value determines amount to remove
    public bool hide;       //event removes from unread action if player already manually read text
    public bool random;     //action occurs by random chance

    public MarketBlock marketBlock;

    public ItemAction()
    {
    }

    /// <summary>
    /// Every field is copied from the save with no checks; only the item is looked up again.
    /// </summary>
    public ItemAction(ItemActionSave save)
    {
        item        = Item.FindByUID(save.item);
        value       = save.value;
        value2      = save.value2;
        rvalue      = save.rvalue;
        type        = save.type;
        minchange   = save.minchange;
        maxchange   = save.maxchange;
        afterdays   = save.afterdays;
        remove      = save.remove;
        hide        = save.hide;
        random      = save.random;
        marketBlock = save.marketBlock;
    }

    public string Format()
    {
        if (!item) return "null item";
        return "item=" + item.GetName() + " value=" + rvalue.ToString();
    }
}

/// <summary>
/// Built like ItemAction but for gear; a missing gear UID leaves gear null.
/// </summary>
[System.Serializable]
public class GearAction
{
    public Gear gear;
    public int value;       //value for directed actions like gold transaction, +-50 gold
    public int value2;      //additional value
    public int rvalue;      //generated value via event var
    public ValueType type;  //none, fixed or range

    public int minchange; //range for market qty change
    public int maxchange; //range for market qty change
    public int afterdays;  //0, must be put into package automatically or later. Negative - remove goods. Positive - delayed delivery or removal
    public bool remove;     //event removes goods - var value determines amount to remove
    public bool hide;       //event removes from unread action if player already manually read text
    public bool random;     //action occurs by random chance

    public MarketBlock marketBlock;

    public GearAction()
    {
    }

    /// <summary>
    /// Every field is copied from the save with no checks; only the gear is looked up again.
    /// </summary>
    public GearAction(GearActionSave save)
    {
        gear        = Gear.FindByUID(save.gear);
        value       = save.value;
        value2      = save.value2;
        rvalue      = save.rvalue;
        type        = save.type;
        minchange   = save.minchange;
        maxchange   = save.maxchange;
        afterdays   = save.afterdays;
        remove      = save.remove;
        hide        = save.hide;
        random      = save.random;
        marketBlock = save.marketBlock;
    }

    public string Format()
    {
        if (!gear) return "null gear";
        return "gear=" + gear.GetName() + " value=" + rvalue.ToString();
    }
}

/// <summary>
/// Has no value2 or rvalue, so Format prints the authored value.
/// </summary>
[System.Serializable]
public class EquipmentAction
{
    public Equipment equipment;
    public int value;       //value for directed actions like gold transaction, +-50 gold
    public ValueType type;  //none, fixed or range

    public int minchange; //range for market qty change
    public int maxchange; //range for market qty change
    public int afterdays;  //0, must be put into package automatically or later. Negative - remove goods. Positive - delayed delivery or removal
    public bool remove;     //event removes goods - var value determines amount to remove
    public bool hide;       //event removes from unread action if player already manually read text
    public bool random;     //action occurs by random chance

    public MarketBlock marketBlock;
    public EquipmentAction()
    {
    }

    /// <summary>
    /// A missing equipment UID leaves equipment null, which Format reports.
    /// </summary>
    public EquipmentAction(EquipmentActionSave save)
    {
        equipment   = Equipment.FindByUID(save.equipment);
        value       = save.value;
        type        = save.type;
        minchange   = save.minchange;
        maxchange   = save.maxchange;
        afterdays   = save.afterdays;
        remove      = save.remove;
        hide        = save.hide;
        random      = save.random;
        marketBlock = save.marketBlock;
    }

    public string Format()
    {
        if (!equipment) return "null equipment";
        return "equipment=" + equipment.GetName() + " value=" + value.ToString();
    }
}
