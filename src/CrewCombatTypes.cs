/*
 * Holds the helper types behind the crew combat screen and its odds displays. CriticalTest turns
 * four percentage shares into one roll with four outcomes, and ChanceMeter shows those shares.
 * CrewChoiceBlock turns the crew strengths reported by Game.game.crewCombat into a shown chance
 * for a choice button. CrewCombatFlag builds one side's stat panel from named child objects:
 * Initialize sets which rows show, and each Update refreshes the numbers and the tooltip from
 * caravan properties. SaveCargoCrew snapshots the caravan's crew properties, cargo slots, supply
 * and beast type so that Restore can write them back.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds four outcome shares in percent. Test treats them as consecutive bands on the roll, so
/// callers in this code build them to total 100, with fail taking the remainder.
/// </summary>
public class CriticalTest
{
    public int rnd;
    public CriticalTestResult result;
    public int critFail, fail, success, critSuccess;

    public CriticalTest(int critFail, int fail, int success, int critSuccess)
    {
        this.critFail = critFail;
        this.fail = fail;
        this.success = success;
        this.critSuccess = critSuccess;
    }

    public CriticalTestResult Test()
    {
        // The roll is offset by one because it is compared against inclusive upper bounds, and
        // each band's bound is the running sum of the shares before it.
        rnd = 1 + Game.GetRandom(0, 100);
        // Example with shares 5/40/45/10: a roll of 3 gives CritFail, 30 gives Fail (at most 45),
        // 80 gives Success (at most 90) and 95 gives CritSuccess. critSuccess itself is never
        // read, because any roll above the first three sums lands in the last band.
        if (rnd <= critFail)
            result = CriticalTestResult.CritFail;
        else
        if (rnd <= critFail + fail)
            result = CriticalTestResult.Fail;
        else
        if (rnd <= critFail + fail + success)
            result = CriticalTestResult.Success;
        else
            result = CriticalTestResult.CritSuccess;

        return result;
    }

    /// <summary>
    /// Mirrors an outcome across the success line, so a critical fail becomes a critical success
    /// and a plain fail becomes a plain success. Any other value maps to Fail.
    /// </summary>
    public static CriticalTestResult SwapResult(CriticalTestResult result)
    {
        switch (result)
        {
            case CriticalTestResult.CritFail: return CriticalTestResult.CritSuccess;
            case CriticalTestResult.Fail: return CriticalTestResult.Success;
            case CriticalTestResult.Success: return CriticalTestResult.Fail;
            case CriticalTestResult.CritSuccess: return CriticalTestResult.CritFail;
        }

        return CriticalTestResult.Fail;
    }

    private string FormatTestResult(bool colorize)
    {
        string s = "";

        switch (result)
        {
            case CriticalTestResult.CritFail:
                if (colorize)
                    s += "<color=" + VisualTweak.VeryLowChanceColor + ">";
                s += "Critical fail";
                break;
            case CriticalTestResult.Fail:
                if (colorize)
                    s += "<color=" + VisualTweak.LowChanceColor + ">";
                s += "Fail";
                break;
            case CriticalTestResult.Success:
                if (colorize)
                    s += "<color=" + VisualTweak.HighChanceColor + ">";
                s += "Success";
                break;
            case CriticalTestResult.CritSuccess:
                if (colorize)
                    s += "<color=" + VisualTweak.VeryHighChanceColor + ">";
                s += "Critical success";
                break;
            default:
                s += "???";
                break;
        }

        if (colorize)
            s += "</color>";
        return s;
    }

    /// <summary>
    /// Appends the stored roll, so a Success on 62 reads Success (62). rnd is 0 until Test has run.
    /// </summary>
    public string Format(bool colorize = true) => FormatTestResult(colorize) + " (" + rnd + ")";
}

public class CharacterUnit
{
    public Character character;
    public CrewCombatUnit unit;
    public CharacterUnit(Character character, CrewCombatUnit unit)
    {
        this.character = character;
        this.unit = unit;
    }
}

public class SaveCargoCrew
{
    public int supply;
    public BeastType beast;
    public List<PropInstanceSave> saveProps;
    public List<CargoSlot> saveSlots;
    public bool needThrowOut;

    /// <summary>
    /// Reads live values through Game.game.caravan, so the caravan and its cargo must exist when
    /// this runs. Only the properties in PropList.CrewTotal are kept, and each slot is saved as a
    /// new CargoSlot built from the live one.
    /// </summary>
    public SaveCargoCrew()
    {
        saveProps = new List<PropInstanceSave>();
        foreach (Prop p in PropList.CrewTotal)
            saveProps.Add(new PropInstanceSave(Game.game.caravan.FindProperty(p)));
        saveSlots = new List<CargoSlot>();
        foreach (CargoSlot slot in Game.game.caravan.cargo.GetSlots())
            saveSlots.Add(new CargoSlot(slot));
        supply = Game.game.caravan.GetProperty(Prop.Supply, true);
        beast = Game.game.caravan.beastType;
        needThrowOut = Game.game.caravan.cargo.needThrowOut;
    }

    /// <summary>
    /// Slots are found again by their x,y coordinates, so the grid must still hold a slot at each
    /// saved position. Live slots that are not in the snapshot keep their current values.
    /// </summary>
    public void Restore()
    {
        Game.game.caravan.beastType = beast;
        foreach (CargoSlot saveSlot in saveSlots)
        {
            CargoSlot slot = Game.game.caravan.cargo.GetSlot(saveSlot.x, saveSlot.y);
            slot.goods = saveSlot.goods;
            slot.qty = saveSlot.qty;
            slot.avail = saveSlot.avail;
            slot.extra = saveSlot.extra;
            slot.stash = saveSlot.stash;
        }
        Game.game.caravan.SetProperty(Prop.Supply, supply);
        foreach (PropInstanceSave save in saveProps)
            Game.game.caravan.FindProperty(save.prop).Load(save);
        Game.game.caravan.cargo.needThrowOut = needThrowOut;
    }
}

public class CrewCombatFlag
{
    private bool player;
    private bool isInitiator;
    private CrewSide side;
    private CrewCombat crewCombat;
    private CrewCombatUI crewCombatUI;

    private GameObject holder;
    private Image initiator;
    private Image playerFlag;
    private Image enemyFlag;
    private Image icon1, icon2Axe, icon2Shield, icon3;
    public TextMeshProUGUI value1;
    public TextMeshProUGUI value2;
    public TextMeshProUGUI value3;
    private GameObject shadow1, shadow2, shadow3;

    private Tooltip tooltip;
    private string boxLinkId;

    /// <summary>
    /// Looks up children by fixed names (Initiator, PlayerFlag, Icon1, Value1, Shadow1, TooltipBox
    /// and so on), so the holder must keep those names.
    /// </summary>
    public CrewCombatFlag(CrewCombatUI crewCombatUI, Tooltip tooltip, GameObject holder, bool player, bool isInitiator)
    {
        this.holder = holder;
        this.crewCombatUI = crewCombatUI;
        this.tooltip = tooltip;

        crewCombat = Game.game.crewCombat;
        this.player = player;
        side = player ? CrewSide.Player : CrewSide.Enemy;
        this.isInitiator = isInitiator;

        initiator = holder.transform.Find("Initiator").GetComponent<Image>();
        playerFlag = holder.transform.Find("PlayerFlag").GetComponent<Image>();
        enemyFlag = holder.transform.Find("EnemyFlag").GetComponent<Image>();

        // Picks one faction at random from the combat template's list for the enemy flag image.
        // With no list, or an empty one, the existing sprite stays.
        Faction faction = null;
        if (crewCombat.template.factionFlags != null && crewCombat.template.factionFlags.Count > 0)
            faction = crewCombat.template.factionFlags[Game.GetRandom(0, crewCombat.template.factionFlags.Count)];
        if (faction)
            Game.UpdateSprite(enemyFlag, faction.GetFlag());

        icon1 = holder.transform.Find("Icon1").GetComponent<Image>();
        icon2Axe = holder.transform.Find("Icon2Axe").GetComponent<Image>();
        icon2Shield = holder.transform.Find("Icon2Shield").GetComponent<Image>();
        icon3 = holder.transform.Find("Icon3").GetComponent<Image>();

        value1 = holder.transform.Find("Value1").GetComponent<TextMeshProUGUI>();
        value2 = holder.transform.Find("Value2").GetComponent<TextMeshProUGUI>();
        value3 = holder.transform.Find("Value3").GetComponent<TextMeshProUGUI>();

        shadow1 = holder.transform.Find("Shadow1").gameObject;
        shadow2 = holder.transform.Find("Shadow2").gameObject;
        shadow3 = holder.transform.Find("Shadow3").gameObject;

        GameObject box = holder.transform.Find("TooltipBox").gameObject;
        // Concatenating the bool gives flag_stats_True or flag_stats_False, so the player and
        // enemy flags register distinct tooltip links.
        boxLinkId = "flag_stats_" + player;
        tooltip.AddLink("crewcombat", boxLinkId, "", holder, box, true);
    }

    private string FormatGeneralTooltip(string title, int val) => "<b><size=" + VisualTweak.TooltipHeaderSize + "%>" + title + "<indent=80%>" + val + "</indent></size></b>\n";

    /// <summary>
    /// Stacks the three stat tooltips, then the enchanted-damage property line, then a rounded
    /// summary line (the player's enchanted damage or the enemy's ward), then the ward property
    /// line.
    /// </summary>
    private string FormatStatTooltip(PropInstance prop1, PropInstance prop2, PropInstance prop3)
    {
        string s = "";

        s += prop1.GetTooltip(35, true, false, false);
        s += prop2.GetTooltip(side == CrewSide.Player ? 45 : 48, true, false, false);
        s += prop3.GetTooltip(47, true, false, false);

        s += "\n";
        s += Game.game.caravan.FindProperty(player ? Prop.EnchantedDamageOutput : Prop.EnchantedDamageInput).GetTooltip(0, true, false, false);
        if (side == CrewSide.Player)
            s += FormatGeneralTooltip("Enchanted Damage", Mathf.RoundToInt(crewCombat.GetEnchantedDMG(side)));
        else
            s += FormatGeneralTooltip("Impervious Ward", Mathf.RoundToInt(crewCombat.GetWard(side)));
        s += Game.game.caravan.FindProperty(player ? Prop.ImperviousWardOutput : Prop.ImperviousWardInput).GetTooltip(0, true, false, false);

        return s;
    }

    public void Initialize()
    {
        initiator.gameObject.SetActive(isInitiator);
        playerFlag.gameObject.SetActive(player);
        enemyFlag.gameObject.SetActive(!player);

        // Both flags test the enemy's defense base, so the middle axe/shield row shows or hides on
        // both sides together.
        bool defenseActive = crewCombat.GetDefenseBase(CrewSide.Enemy, true) > 0;

        icon1.gameObject.SetActive(true);
        icon2Axe.gameObject.SetActive(defenseActive && player);
        icon2Shield.gameObject.SetActive(defenseActive && !player);
        icon3.gameObject.SetActive(true);

        value1.gameObject.SetActive(true);
        value2.gameObject.SetActive(defenseActive);
        value3.gameObject.SetActive(true);

        shadow1.gameObject.SetActive(true);
        shadow2.gameObject.SetActive(defenseActive);
        shadow3.gameObject.SetActive(true);

        // Moves the top row up and the bottom row down by 40 to make room for the middle row. The
        // moves add to the current positions, so each further Initialize call on the same flag
        // shifts them again.
        if (defenseActive)
        {
            float offset = 40;
            icon1.gameObject.transform.localPosition += new Vector3(0, offset);
            icon3.gameObject.transform.localPosition -= new Vector3(0, offset);

            value1.gameObject.transform.localPosition += new Vector3(0, offset);
            value3.gameObject.transform.localPosition -= new Vector3(0, offset);

            shadow1.gameObject.transform.localPosition += new Vector3(0, offset);
            shadow3.gameObject.transform.localPosition -= new Vector3(0, offset);
        }
    }

    public void Update()
    {
        // While the round animations play, the shown numbers and the tooltip are left unchanged.
        if (crewCombat.crewCombatFightUI.IsPlayingRoundAnimations())
            return;

        bool defenseActive = crewCombat.GetDefenseBase(CrewSide.Enemy, true) > 0;

        Prop vitalityProp = player ? Prop.VitalityOutput : Prop.VitalityInput;
        Prop attackBaseProp = player ? Prop.AttackBaseOutput : Prop.AttackBaseInput;
        Prop defenseBaseProp = player ? Prop.DefenseBaseOutput : Prop.DefenseBaseInput;

        PropInstance vitality = Game.game.caravan.FindProperty(vitalityProp);
        PropInstance attackBase = Game.game.caravan.FindProperty(attackBaseProp);
        PropInstance defenseBase = Game.game.caravan.FindProperty(defenseBaseProp);

        // Without a defense row, the top value folds attack into vitality: vitality 12 with attack
        // 5 shows 17.
        string v = defenseActive ? vitality.Get(true).ToString() : (vitality.Get(true) + attackBase.Get(true)) + "";
        string v2 = attackBase.Get(true).ToString();
        string v3 = defenseBase.Get(true).ToString();

        // Pads every value to the width of the longest one, with a minimum of 3 characters, so the
        // three numbers line up.
        int length = Mathf.Max(new int[] { 3, v.Length, v2.Length, v3.Length });
        value1.text = GetFillerSpaces(v.Length, length) + v;
        value2.text = GetFillerSpaces(v2.Length, length) + v2;
        value3.text = GetFillerSpaces(v3.Length, length) + v3;

        tooltip.UpdateLink(boxLinkId, FormatStatTooltip(vitality, attackBase, defenseBase));
    }

    /// <summary>
    /// Adds two spaces per missing character, at most four times. A 1-character value in width 3
    /// gets four spaces, and any gap of four or more gets eight.
    /// </summary>
    private string GetFillerSpaces(int length, int maxLenght)
    {
        string fillerSpaces = "";
        for (int i = 0; i < maxLenght - length; i++)
        {
            if (i >= 4)
                break;

            fillerSpaces += "  ";
        }
        return fillerSpaces;
    }
}

public class CrewChoiceBlock
{
    private GameObject holder;
    public ButtonUI button;
    public TextMeshProUGUI odds;
    public TextMeshProUGUI chance;
    private bool visible;

    public CrewChoiceBlock(GameObject holder, System.Action clickMethod)
    {
        this.holder = holder;
        button = holder.transform.Find("Button").GetComponent<ButtonUI>();
        button.SetClickMethod(clickMethod);
        odds = holder.transform.Find("Odds").GetComponent<TextMeshProUGUI>();
        chance = holder.transform.Find("Chance").GetComponent<TextMeshProUGUI>();
    }

    public void Show(bool show = true)
    {
        visible = show;
        holder.SetActive(show);
    }

    /// <summary>
    /// Disabling also hides the odds and chance texts. Enabling does not show them again;
    /// ShowChance must be called for that.
    /// </summary>
    public void Enable(bool enable)
    {
        button.Enable(enable);
        if (!enable)
            ShowChance(false);
    }

    public void ShowChance(bool show = true)
    {
        odds.gameObject.SetActive(show);
        chance.gameObject.SetActive(show);
    }

    /// <summary>
    /// Estimates this choice's chance from the two sides' crew strength minus defense, with the
    /// enemy side scaled by the template strength factor. A hidden block skips the work.
    /// </summary>
    public void Update()
    {
        if (!visible)
            return;

        CrewCombat crewCombat = Game.game.crewCombat;

        float templateStrengthFactor = crewCombat.GetTemplateStrengthFactor();

        float my = crewCombat.GetCSMinusDefense(CrewSide.Player, false, false);
        float enemy = crewCombat.GetCSMinusDefense(CrewSide.Enemy, false) * templateStrengthFactor;

        // The flee choice also retitles its button from combat attributes, and the last attribute
        // check overrides the first two. It halves the player's strength and scales the enemy's by
        // the crave rate.
        if (this == crewCombat.crewCombatOpenUI.choiceFlee)
        {
            string fleeText = crewCombat.HasAttribute("recnAcHsmQshE5uCC") || crewCombat.HasAttribute("recVN3xhxic8sDT26") ? "Lure Away" : "Buy Off";
            if (crewCombat.HasAttribute("recIylqNd2SVjjoJb"))
                fleeText = "Flee";
            button.SetTitle(fleeText);

            my *= 0.5f;
            enemy *= crewCombat.GetCraveRate();
        }
        else
        if (this == crewCombat.crewCombatOpenUI.choiceFight)
        {
            enemy *= Game.game.caravan.GetProperty(Prop.Grit, true) / 100f;
        }

        // When the enemy strength is not positive, the ratio falls back to 1 and the chance below
        // is fixed at 100.
        float ratio = enemy > 0 ? my / enemy : 1;

        // Fleeing multiplies the ratio by the chase factor and then adds the starting demand.
        // Fighting halves it, and any other block keeps it unchanged.
        if (this == crewCombat.crewCombatOpenUI.choiceFlee)
        {
            ratio *= crewCombat.GetFleeChaseFactor();
            crewCombat.GetStartDemand(out float startDemand, true);
            ratio += startDemand;
        }
        else
        if (this == crewCombat.crewCombatOpenUI.choiceFight)
        {
            ratio *= 0.5f;
        }
        // Maps the ratio onto a flattened curve: ratio 4 reaches 100, ratio 1 gives 59 and ratio
        // 0.5 gives 46. The result is clamped to 0–100 before GetTestDifficultyText turns it into
        // text.
        int percent = enemy > 0 ? Mathf.Clamp((int)(100f * Mathf.Pow(ratio / 4f, 0.37f)), 0, 100) : 100;
        chance.text = Game.GetTestDifficultyText(percent, true, true);
    }
}

public class ChanceMeter
{
    public GameObject holder;
    private List<TextMeshProUGUI> chances;

    public ChanceMeter(GameObject root)
    {
        holder = root.transform.Find("Holder").gameObject;
        chances = new List<TextMeshProUGUI>();
        // Chance1 to Chance4 are stored in the order critical fail, fail, success, critical
        // success, which both SetChances overloads follow.
        for (int i = 1; i <= 4; i++)
            chances.Add(holder.transform.Find("Chance" + i).GetComponent<TextMeshProUGUI>());
    }

    public void SetChances(CriticalTest criticalTest)
    {
        chances[0].text = criticalTest.critFail + "%";
        chances[1].text = criticalTest.fail + "%";
        chances[2].text = criticalTest.success + "%";
        chances[3].text = criticalTest.critSuccess + "%";
    }

    public void SetChances(int critFail, int fail, int success, int critSuccess)
    {
        chances[0].text = critFail + "%";
        chances[1].text = fail + "%";
        chances[2].text = success + "%";
        chances[3].text = critSuccess + "%";
    }

    public void Show(bool show) => holder.SetActive(show);
}
