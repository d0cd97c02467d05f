/*
 * Tracks the live, per-run state of one character on top of its static Character record: current
 * stats, modifier offsets, property values, timed statuses, perks, skill levels and a health tier.
 * ReloadStats copies base stats from the Character. UpdateModifiers runs gear, perk and status
 * effects through ApplyModifierEffects and stores each result as an offset, which the getters add
 * to the stored values. The health tier and the wound statuses are kept in step: SetHealth swaps
 * the wound status, AddStatus with a wound goes through UpdateHealth, and UpdateStatuses steps
 * expired wounds down one tier. Most mutators finish by calling Property.InvalidateCache. The
 * class also feeds the character UI through ICharacterDisplay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Vagrus;
using Vagrus.Data;
using System.Linq;

/// <summary>
/// ICharacterDisplay is implemented explicitly, so its members can only be reached through an
/// interface reference, never directly on a GameCharacter.
/// </summary>
public class GameCharacter : ICharacterDisplay
{
    /// <summary>
    /// Set to !character.enemy in the constructor, taken from the source character when copying,
    /// and reset by ReloadStats on any call other than the initial one. UpdateHealth refuses to act
    /// while this is false.
    /// </summary>
    public bool player;

    public Character character;

    public PerkManager perks;

    /// <summary>
    /// Holds one group per level-1 skill. Inside a group, index i holds the skill for level i+1,
    /// and the group's level field is 1-based.
    /// </summary>
    public List<LevelsOfSkill> levelsOfSkills;

    /// <summary>
    /// The current wound tier. It is normally changed through SetHealth, which also swaps the
    /// matching wound status. UpdateHealthFromStatus and the copy constructor write it directly.
    /// </summary>
    Health health;
    /// <summary>
    /// These are stored values without modifiers; the getters add the matching mod field. Vitality
    /// and power are current amounts, capped by maxvitality and maxpower.
    /// </summary>
    public int initiative;
    public int vitality;
    public int armor;
    public int evade;
    public int block;
    public int actions;
    public int accuracy;
    public int power;
    public int fireresist;
    public int electricresist;
    public int mindresist;
    public int coldresist;
    public int magicresist;
    public int impedresist;
    public int bleedresist;
    public int poisonresist;

    /// <summary>
    /// Caps used by the Add* clamps and the GetMax* getters, each combined with its mod field.
    /// ReloadStats fills maxvitality and maxpower from the Character.
    /// </summary>
    int maxvitality;
    int maxpower;
    int maxaccuracy;
    int maxinitiative;
    int maxarmor;
    int maxblock;
    int maxevade;

    /// <summary>
    /// Each mod field is the gap between the modified and the base Character value for one
    /// ImpactProperty, as computed by UpdateModifiers. For example, base armor 3 that comes out as
    /// 5 after effects stores modarmor = 2.
    /// </summary>
    int modinitiative;
    int modvitality;
    int modarmor;
    int modevade;
    int modblock;
    int modactions;
    int modaccuracy;
    int modpower;
    int modfireresist;
    int modelectricresist;
    int modmindresist;
    int modcoldresist;
    int modmagicresist;
    int modimpedresist;
    int modbleedresist;
    int modpoisonresist;

    /// <summary>
    /// Keyed by Prop. The constructor replaces it with the instances created for the Companion
    /// target category.
    /// </summary>
    public Dictionary<Prop, PropInstance> properties = new Dictionary<Prop, PropInstance>();
    /// <summary>
    /// Active timed statuses. AddStatus refreshes an existing entry instead of adding a second one.
    /// LoadPropertyStatus appends without checking, which is why RemoveStatus removes every match.
    /// </summary>
    public List<PropertyStatus> propertyStatusList = new List<PropertyStatus>();

    /// <summary>
    /// Build order matters. The PerkManager is linked back to this object first, skill groups are
    /// built before ReloadStats(true) sets base stats, full health and full vitality and power, and
    /// only then are property instances created. When gchar is given, its stats, caps, offsets,
    /// health, player flag and perks are copied over the fresh values. Statuses are not copied,
    /// because the list is cleared and left empty.
    /// </summary>
    public GameCharacter(Character character, GameCharacter gchar = null)
    {
        this.character = character;
        perks = new PerkManager(PerkGroup.Companion);
        perks.SetGameCharacter(this);
        player = !character.enemy;
        GenerateLevelsOfSkills();
        ReloadStats(true);

        properties = Property.CreateProperties(PropertyTargetCategory.Companion, this);

        propertyStatusList.Clear();

        if (gchar != null)
        {
            player = gchar.player;
            // This is a reference copy, so both objects share one PerkManager. SetGameCharacter
            // then points that shared manager at the new object.
            perks = gchar.perks;
            perks.SetGameCharacter(this);
            health = gchar.health;
            initiative = gchar.initiative;
            vitality = gchar.vitality;
            armor = gchar.armor;
            evade = gchar.evade;
            block = gchar.block;
            actions = gchar.actions;
            accuracy = gchar.accuracy;
            power = gchar.power;
            fireresist = gchar.fireresist;
            electricresist = gchar.electricresist;
            mindresist = gchar.mindresist;
            coldresist = gchar.coldresist;
            magicresist = gchar.magicresist;
            impedresist = gchar.impedresist;
            bleedresist = gchar.bleedresist;
            poisonresist = gchar.poisonresist;
            maxvitality = gchar.maxvitality;
            maxpower = gchar.maxpower;
            maxaccuracy = gchar.maxaccuracy;
            maxinitiative = gchar.maxinitiative;
            maxarmor = gchar.maxarmor;
            maxblock = gchar.maxblock;
            maxevade = gchar.maxevade;
            modinitiative = gchar.modinitiative;
            modvitality = gchar.modvitality;
            modarmor = gchar.modarmor;
            modevade = gchar.modevade;
            modblock = gchar.modblock;
            modactions = gchar.modactions;
            modaccuracy = gchar.modaccuracy;
            modpower = gchar.modpower;
            modfireresist = gchar.modfireresist;
            modelectricresist = gchar.modelectricresist;
            modmindresist = gchar.modmindresist;
            modcoldresist = gchar.modcoldresist;
            modmagicresist = gchar.modmagicresist;
            modimpedresist = gchar.modimpedresist;
            modbleedresist = gchar.modbleedresist;
            modpoisonresist = gchar.modpoisonresist;

            // Copies values pair by pair for every pool property. A property missing from either
            // map is skipped, and the new instance keeps its created value.
            foreach (Property key in Property.GetAvailablePool())
            {
                PropInstance src = Property.FindByProperty(gchar.properties, key);
                PropInstance dest = Property.FindByProperty(properties, key);
                if (dest != null && src != null) dest.CloneFrom(src);
            }
        }
        Property.InvalidateCache();
    }

    #region ICharacterDisplay Implementation

    Character ICharacterDisplay.Character => this.character;
    GameCharacter ICharacterDisplay.GameCharacter => this;

    string ICharacterDisplay.Name => GameName();
    Sprite ICharacterDisplay.Icon => character.GetIcon();
    Sprite ICharacterDisplay.Portrait => character.GetPortrait();
    string ICharacterDisplay.Story => character.story;
    string ICharacterDisplay.Loyalty => Character.FormatLoyaltyString(this);
    /// <summary>
    /// The displayed level is the Prowess property, not a separate level field.
    /// </summary>
    int ICharacterDisplay.Level => GetProperty(Prop.Prowess);
    bool ICharacterDisplay.IsObstacle => character.obstacle;
    /// <summary>
    /// This returns the player flag negated.
    /// </summary>
    bool ICharacterDisplay.IsEnemy => !player;
    bool ICharacterDisplay.IsElite => false;
    bool ICharacterDisplay.IsLeader => false;

    /// <summary>
    /// GetVitality can raise the stored vitality to keep the total at 1 or more, so reading this
    /// text can change state.
    /// </summary>
    string ICharacterDisplay.StatVitality => GetVitality() + "/" + GetMaxVitality();
    string ICharacterDisplay.StatArmor => GetProperty(ImpactProperty.ARM) + "";
    string ICharacterDisplay.StatDodge => GetProperty(ImpactProperty.EVD) + "";
    string ICharacterDisplay.StatPower => GetPower() + "/" + GetMaxPower();
    string ICharacterDisplay.StatInitiative => GetProperty(ImpactProperty.INI) + "";
    string ICharacterDisplay.StatAccuracy => GetProperty(ImpactProperty.ACC) + "%";
    /// <summary>
    /// Obstacles show an empty string. Everyone else shows the downed threshold from
    /// GetDownedMaxVitality.
    /// </summary>
    string ICharacterDisplay.StatDownedVitality => character.obstacle ? "" : GetDownedMaxVitality() + "";
    string ICharacterDisplay.StatRegeneration => "0";
    string ICharacterDisplay.StatBlock => GetProperty(ImpactProperty.BLC) + "%";
    string ICharacterDisplay.StatPowerRegenaration => "0";
    string ICharacterDisplay.StatAction => GetProperty(ImpactProperty.ACT) + "";
    string ICharacterDisplay.StatUpkeep => Character.FormatUpkeepString(GetUpkeep());
    string ICharacterDisplay.ResistImpediment => GetProperty(ImpactProperty.RESImped) + "%";
    string ICharacterDisplay.ResistBleed => GetProperty(ImpactProperty.RESBleed) + "%";
    string ICharacterDisplay.ResistFire => GetProperty(ImpactProperty.RESFire) + "%";
    string ICharacterDisplay.ResistElectric => GetProperty(ImpactProperty.RESElectric) + "%";
    string ICharacterDisplay.ResistMagic => GetProperty(ImpactProperty.RESMagic) + "%";
    string ICharacterDisplay.ResistPoison => GetProperty(ImpactProperty.RESPoison) + "%";
    string ICharacterDisplay.ResistCold => GetProperty(ImpactProperty.RESCold) + "%";
    string ICharacterDisplay.ResistMind => GetProperty(ImpactProperty.RESMind) + "%";

    #endregion

    public bool IsPlayer()
    {
        return player;
    }

    //Companion Properties
    public PropInstance FindProperty(string name)
    {
        return FindProperty(String.ParseEnum<Prop>(name, Prop.None));
    }

    public PropInstance FindProperty(Prop prop)
    {
        return properties.ContainsKey(prop) ? properties[prop] : null;
    }

    /// <summary>
    /// A missing property is logged as an error and reads as 0. total is passed through to
    /// PropInstance.Get unchanged.
    /// </summary>
    public int GetProperty(Prop prop, bool total = true)
    {
        PropInstance instance = this.FindProperty(prop);
        if (instance == null)
        {
            Debug.LogError("Property " + prop.ToString() + " not found.");
            return 0;
        }
        return instance != null ? instance.Get(total) : 0;
    }

    /// <summary>
    /// The default cap is 3. Each listed character UID selects three journal entries, and the most
    /// advanced completed one raises the cap to 5, 7 or 9. For example, if the second entry is
    /// completed but the third is not, the cap is 7. A UID with no case keeps all three null and
    /// the cap stays 3. Trusted test builds always get 9.
    /// </summary>
    public int GetMaxCharProwess()
    {
        int max = 3;

        Journal third = null;
        Journal second = null;
        Journal first = null;

        if (character != null)
        {
            switch (character.GetUID())
            {
                case "recbQNPNaK2LaLDtc":
                    first = Journal.FindByUID("G3n3QjrFAF3xXZFy");
                    second = Journal.FindByUID("Hh53UosLkbQEUDN1");
                    third = Journal.FindByUID("CQe3Uot3ybQEUDN4");
                    break;
                case "rec7Bqsvv8jVYpUHN":
                    first = Journal.FindByUID("13M3UMJp1fN5u6Nk");
                    second = Journal.FindByUID("6LD3UwN9hPdtk6DT");
                    third = Journal.FindByUID("vkh3Uok7AbQEUfv7");
                    break;
                case "recdlxUA6jJuT3jAn":
                    first = Journal.FindByUID("xi33UMFpbfN5u6Ne");
                    second = Journal.FindByUID("rQt3TxcQHMwtUBcE");
                    third = Journal.FindByUID("AYU3UZag4UJ6zvQd");
                    break;
                case "recQNRuGWAUw1WlY7":
                    first = Journal.FindByUID("Mk63UQMezfN5u0aV");
                    second = Journal.FindByUID("t5e3UiVL8UJ6zFf6");
                    third = Journal.FindByUID("7QL3UiVsbUJ6zFf9");
                    break;
                case "recNgchf1uPAD7X8K":
                    first = Journal.FindByUID("kYv3TkumRh4s2GTw");
                    second = Journal.FindByUID("6Cq3UbTQKUJ6zAvu");
                    third = Journal.FindByUID("mq73UcGouUJ6z6R9");
                    break;
                case "reccwHK6CZzPmxclL":
                    first = Journal.FindByUID("JTv3UP5emfN5u5aV");
                    second = Journal.FindByUID("kBH3UhbqWUJ6zi65");
                    third = Journal.FindByUID("vkG3UhejuUJ6zF93");
                    break;
                case "recMuEpzE6eYXCK0Y":
                    first = Journal.FindByUID("USz3VDk4qFbM3SZX");
                    second = Journal.FindByUID("P9g3VDk7tFbM3SZY");
                    third = Journal.FindByUID("ovS3VDn2jFbM3px8");
                    break;
                case "rec387kUISBEZo7an":
                    first = Journal.FindByUID("m2y3UE8izfN5uR3P");
                    second = Journal.FindByUID("Yrj3ULMvFsDifK6P");
                    third = Journal.FindByUID("Tp13ULpcZfN5uK2b");
                    break;
                case "rec2ot5Asw7c0Wjo1":
                    first = Journal.FindByUID("3hP3USxpAbzHCwYE");
                    second = Journal.FindByUID("6NM3USxhnbzHCwYD");
                    third = Journal.FindByUID("ssF3Uopi9bQEUWFn");
                    // For this character the third entry has a fallback. If the first candidate is
                    // missing or not completed, another journal entry is used instead.
                    if (third && third.IsCompleted()) { }
                    else third = Journal.FindByUID("4SD3UopwVbQEUWFp");
                    break;
                case "rec5NraMnK6lWWnhP":
                    first = Journal.FindByUID("prow3journal");
                    second = Journal.FindByUID("prow6journal");
                    third = Journal.FindByUID("prow9journal");
                    break;
                case "reci5xCVTNilNukXj":
                    first = Journal.FindByUID("prow3journal");
                    second = Journal.FindByUID("prow6journal");
                    third = Journal.FindByUID("prow9journal");
                    break;
                case "recAzOO3RS1OI6U6G":
                    first = Journal.FindByUID("2fD3Wuy8rNSKLuaM");
                    second = Journal.FindByUID("BWR3WnUQq4aQZq1u");
                    third = Journal.FindByUID("qav3WQtU9iZX4NWJ");
                    break;
            }

            // Checked from the highest tier down, so a completed later entry wins regardless of
            // the earlier ones. The implicit bool test skips entries that were not found.
            if (third && third.IsCompleted()) max = 9;
            else if (second && second.IsCompleted()) max = 7;
            else if (first && first.IsCompleted()) max = 5;
        }

        if (Game.build.IsTrustedTest()) max = 9;

        return max;
    }

    /// <summary>
    /// Two zero-cost cases come first: one specific status, or a character reporting
    /// IsChangedGorGoro. Otherwise base upkeep gets 2 per prowess level above 1 unless a second
    /// status waives that, plus DeputyUpkeepBonus for each caravan role held by this Character. For
    /// example, upkeep 3 at prowess 4 with no role gives 3 + 2*3 = 9.
    /// </summary>
    public int GetUpkeep()
    {
        if (HasStatus(Property.FindByUID("recenbTPIS3xELJOj"))) return 0;
        if (character.IsChangedGorGoro()) return 0;
        int add = character.upkeep;
        if(!HasStatus(Property.FindByUID("recdCKTzzL7lVfvDz"))) add += 2 * (GetProperty(Prop.Prowess) - 1);
        // Roles are matched by Character reference. A character holding two roles gets the bonus
        // twice.
        foreach (CaravanRole crole in Game.game.caravan.role.GetRoles())
            if (crole.character == this.character)
                add += GeneralSettings.DeputyUpkeepBonus;
        return add;
    }

    /// <summary>
    /// Writes through PropInstance.Set with false as the second argument. A missing property is
    /// only logged.
    /// </summary>
    public void SetProperty(Prop prop, int value)
    {
        PropInstance instance = this.FindProperty(prop);
        if (instance == null)
        {
            Debug.LogError("Property " + prop.ToString() + " not found.");
            return;
        }
        if (instance != null) instance.Set(value, false);
    }

    /// <summary>
    /// A loss of Loyalty is ignored for characters reporting IsChangedRenkailon, unless the caller
    /// marks it as an alignment impact. Gains and other properties always go through.
    /// </summary>
    public void AddProperty(Prop prop, int value, bool alignmentImpact = false)
    {
        if (prop == Prop.Loyalty && !alignmentImpact && value < 0 && character && character.IsChangedRenkailon()) return;

        PropInstance instance = this.FindProperty(prop);
        if (instance == null)
        {
            Debug.LogError("Property " + prop.ToString() + " not found.");
            return;
        }
        if (instance != null) instance.Add(value, false);
    }

    //Statuses
    public PropertyStatus FindStatus(Property property)
    {
        foreach (PropertyStatus status in propertyStatusList)
            if (status.property == property)
                return status;
        return null;
    }

    /// <summary>
    /// Restores one saved status with its saved expiry. An unknown UID is dropped without a
    /// message. Status perks are not granted and modifiers are not recomputed here.
    /// </summary>
    public void LoadPropertyStatus(PropertyStatusSave propStatusSave)
    {
        Property property = Property.FindByUID(propStatusSave.property);
        if (property)
            propertyStatusList.Add(new PropertyStatus(property, propStatusSave.expires));
        Property.InvalidateCache();
    }

    /// <summary>
    /// Returns an empty string when no Character is attached.
    /// </summary>
    public string GetUID()
    {
        if (character != null)
        {
            return character.GetUID();
        }
        else return "";
    }

    /// <summary>
    /// Only Companion-category properties are accepted. A wound property is first checked with
    /// UpdateHealth in simulate mode, so it is refused for enemies and for any move to a better
    /// tier than the current one. When accepted, UpdateHealthFromStatus sets the tier directly and
    /// trims vitality, without calling SetHealth again. This matters because SetHealth itself calls
    /// AddStatus for wounds.
    /// </summary>
    public bool AddStatus(Property property, int expires = 0)
    {
        if (property.targetCategory != PropertyTargetCategory.Companion)
        {
            Debug.LogError("Cannot set property " + property.GetName() + " as companion status");
            return false;
        }

        if (StatusToHealth(property) != Health.Unknown)
        {
            if (UpdateHealth(StatusToHealth(property), false, true))
                UpdateHealthFromStatus(property);
            else return false;
        }

        // An existing status only has its expiry refreshed and returns early. Its perks are not
        // granted a second time, and modifiers are not recomputed.
        PropertyStatus status = FindStatus(property);
        if (status != null)
        {
            if (expires != 0)
                status.expires = expires;
            else
                status.UpdateExpire();
            return true;
        }

        //not found in list, add new
        if (expires != 0)
            status = new PropertyStatus(property, expires);
        else
            status = new PropertyStatus(property);

        // A new status grants its perks. The caravan then re-collects statuses with effects, and
        // if this status has effects, all properties are clamped before modifiers are recomputed.
        propertyStatusList.Add(status);

        property.AddStatusPerks(this);

        Game.game.caravan.CollectStatusesWithEffects();
        if (status.property.statusEffects.Count > 0)
        {

            Property.ClampAll();
            UpdateModifiers();
        }

        return true;
    }

    /// <summary>
    /// Walks backwards so that removing an entry does not skip the next one, and removes every copy
    /// of the property. For a Companion property it returns true even when nothing was found, and
    /// the caravan re-collection still runs.
    /// </summary>
    public bool RemoveStatus(Property property)
    {
        if (property.targetCategory != PropertyTargetCategory.Companion)
        {
            Debug.LogError("Cannot remove property " + property.GetName() + " as companion status");
            return false;
        }

        bool hasEffects = false;

        for (int i = propertyStatusList.Count - 1; i >= 0; i--)
        {
            PropertyStatus status = propertyStatusList[i];
            if (status.property == property)
            {
                propertyStatusList.Remove(status);
                property.RemoveStatusPerks(this);

                if (property.statusEffects.Count > 0)
                    hasEffects = true;
            }
        }

        Game.game.caravan.CollectStatusesWithEffects();
        if (hasEffects)
        {
            Property.ClampAll();
            UpdateModifiers();
        }

        return true;
    }

    /// <summary>
    /// A non-Companion property is logged as an error and reads as absent.
    /// </summary>
    public bool HasStatus(Property property)
    {
        if (property.targetCategory != PropertyTargetCategory.Companion)
        {
            Debug.LogError("Cannot get property " + property.GetName() + " as companion status");
            return false;
        }

        return FindStatus(property) != null;
    }

    /// <summary>
    /// Weighs each active status by how it names the perk: granted counts +1, granted at level 2
    /// counts +2, and removed counts -1. For example, status A grants the perk and status B grants
    /// it at level 2, giving {A:1, B:2} with count 3.
    /// </summary>
    public Dictionary<Property, int> FindStatusesByGrantedPerk(Perk perk, out int count)
    {
        Dictionary<Property, int> returnstatus = new Dictionary<Property, int>();
        count = 0;
        foreach (PropertyStatus status in propertyStatusList)
        {
            Property property = status.property;
            foreach (Perk statusPerk in property.perkGranted)
                if (statusPerk == perk)
                {
                    returnstatus.Add(property, 1);
                    count += 1;
                }
            foreach (Perk statusPerk in property.perkGrantedLevel2)
                if (statusPerk == perk)
                {
                    returnstatus.Add(property, 2);
                    count += 2;
                }
            foreach (Perk statusPerk in property.perkRemoved)
                if (statusPerk == perk)
                {
                    returnstatus.Add(property, -1);
                    count -= 1;
                }
        }
        return returnstatus;
    }

    /// <summary>
    /// Walks forward and steps i back after each removal, so the entry that shifts into the freed
    /// slot is still checked.
    /// </summary>
    public void UpdateStatuses()
    {
        bool updated = false;

        for (int i = 0; i < propertyStatusList.Count; i++)
        {
            PropertyStatus status = propertyStatusList[i];
            if (status.IsExpired())
            {
                updated = true;
                propertyStatusList.Remove(status);
                i--;

                //logging
                string template = TextTemplate.GetText(TextTemplateType.GameLog, "CompanionHealFromTo", true);
                template = template.Replace("%character%", this.GameName());
                template = template.Replace("%wound1%", status.property.GetTitle().ToString());

                // An expired wound moves one tier toward health: mortally to severely wounded,
                // severely wounded to wounded, and wounded to hurt. The log names both the old and
                // the new condition.
                if (status.property == Property.GetMortallyWounded())
                {
                    template = template.Replace("%wound2%", "<i>" + Property.GetSeverelyWounded().GetTitle() + "</i>");
                    SetHealth(Health.SeverelyWounded);
                }
                else if (status.property == Property.GetSeverelyWounded())
                {
                    template = template.Replace("%wound2%", "<i>" + Property.GetWounded().GetTitle() + "</i>");
                    SetHealth(Health.Wounded);
                }
                else if (status.property == Property.GetWounded())
                {
                    template = template.Replace("%wound2%", "<i>" + Property.GetHurt().GetTitle() + "</i>");
                    SetHealth(Health.Hurt);
                }
                else
                {
                    // Hurt and every other expired status take this branch. It uses the shorter
                    // heal template and sets health to AnyHurt.
                    template = TextTemplate.GetText(TextTemplateType.GameLog, "CompanionHeal", true);
                    template = template.Replace("%character%", this.GameName());
                    template = template.Replace("%wound1%", status.property.GetTitle().ToString());
                    SetHealth(Health.AnyHurt);
                }

                // The entry is tagged with the companion's record id so the log can group it under
                // that person.
                GameLogUI.Add(GameLogType.People, template, "companion_" + character.airtableUID);
            }
        }

        // Clamping and recomputing modifiers run once after the loop, not once for each expired
        // status.
        if (updated)
        {
            Property.ClampAll();
            UpdateModifiers();
        }
    }

    /// <summary>
    /// Returns the stored value plus its modifier, or the stored value alone when addmod is false.
    /// Any ImpactProperty without a case, RESAll for example, returns -1 as a sentinel.
    /// </summary>
    public int GetProperty(ImpactProperty property, bool addmod = true)
    {

        int value = 0;

        switch (property)
        {
            case ImpactProperty.INI:
                value = this.initiative + (addmod ? modinitiative : 0);
                break;
            case ImpactProperty.VIT:
                value = this.vitality + (addmod ? modvitality : 0);
                break;
            case ImpactProperty.ARM:
                value = this.armor + (addmod ? modarmor : 0);
                break;
            case ImpactProperty.EVD:
                value = this.evade + (addmod ? modevade : 0);
                break;
            case ImpactProperty.BLC: // Block
                value = this.block + (addmod ? modblock : 0);
                break;
            case ImpactProperty.ACT: // Actions
                value = this.actions + (addmod ? modactions : 0);
                break;
            case ImpactProperty.ACC: // Accuracy
                value = this.accuracy + (addmod ? modaccuracy : 0);
                break;
            case ImpactProperty.POW: // Power
                value = this.power + (addmod ? modpower : 0);
                break;
            case ImpactProperty.RESFire:
                value = this.fireresist + (addmod ? modfireresist : 0);
                break;
            case ImpactProperty.RESElectric:
                value = this.electricresist + (addmod ? modelectricresist : 0);
                break;
            case ImpactProperty.RESMind:
                value = this.mindresist + (addmod ? modmindresist : 0);
                break;
            case ImpactProperty.RESCold:
                value = this.coldresist + (addmod ? modcoldresist : 0);
                break;
            case ImpactProperty.RESMagic:
                value = this.magicresist + (addmod ? modmagicresist : 0);
                break;
            case ImpactProperty.RESImped:
                value = this.impedresist + (addmod ? modimpedresist : 0);
                break;
            case ImpactProperty.RESBleed:
                value = this.bleedresist + (addmod ? modbleedresist : 0);
                break;
            case ImpactProperty.RESPoison:
                value = this.poisonresist + (addmod ? modpoisonresist : 0);
                break;
            default:
                return -1;
        }

        return value;
    }

    /// <summary>
    /// Writes the stored value only; modifiers are untouched. A property without a case is ignored,
    /// but the cache is still invalidated.
    /// </summary>
    void SetProperty(ImpactProperty property, int value)
    {
        switch (property)
        {
            case ImpactProperty.INI:
                this.initiative = value;
                break;
            case ImpactProperty.VIT:
                this.vitality = value;
                break;
            case ImpactProperty.ARM:
                this.armor = value;
                break;
            case ImpactProperty.EVD:
                this.evade = value;
                break;
            case ImpactProperty.BLC: // Block
                this.block = value;
                break;
            case ImpactProperty.ACT: // Actions
                this.actions = value;
                break;
            case ImpactProperty.ACC: // Accuracy
                this.accuracy = value;
                break;
            case ImpactProperty.POW: // Power
                this.power = value;
                break;
            case ImpactProperty.RESFire:
                this.fireresist = value;
                break;
            case ImpactProperty.RESElectric:
                this.electricresist = value;
                break;
            case ImpactProperty.RESMind:
                this.mindresist = value;
                break;
            case ImpactProperty.RESCold:
                this.coldresist = value;
                break;
            case ImpactProperty.RESMagic:
                this.magicresist = value;
                break;
            case ImpactProperty.RESImped:
                this.impedresist = value;
                break;
            case ImpactProperty.RESBleed:
                this.bleedresist = value;
                break;
            case ImpactProperty.RESPoison:
                this.poisonresist = value;
                break;
        }
        Property.InvalidateCache();
    }

    /// <summary>
    /// Only UpdateModifiers writes through this setter, which stores offsets, not totals.
    /// </summary>
    void SetModProperty(ImpactProperty property, int value)
    {
        switch (property)
        {
            case ImpactProperty.INI:
                this.modinitiative = value;
                break;
            case ImpactProperty.VIT:
                this.modvitality = value;
                break;
            case ImpactProperty.ARM:
                this.modarmor = value;
                break;
            case ImpactProperty.EVD:
                this.modevade = value;
                break;
            case ImpactProperty.BLC: // Block
                this.modblock = value;
                break;
            case ImpactProperty.ACT: // Actions
                this.modactions = value;
                break;
            case ImpactProperty.ACC: // Accuracy
                this.modaccuracy = value;
                break;
            case ImpactProperty.POW: // Power
                this.modpower = value;
                break;
            case ImpactProperty.RESFire:
                this.modfireresist = value;
                break;
            case ImpactProperty.RESElectric:
                this.modelectricresist = value;
                break;
            case ImpactProperty.RESMind:
                this.modmindresist = value;
                break;
            case ImpactProperty.RESCold:
                this.modcoldresist = value;
                break;
            case ImpactProperty.RESMagic:
                this.modmagicresist = value;
                break;
            case ImpactProperty.RESImped:
                this.modimpedresist = value;
                break;
            case ImpactProperty.RESBleed:
                this.modbleedresist = value;
                break;
            case ImpactProperty.RESPoison:
                this.modpoisonresist = value;
                break;
        }
        Property.InvalidateCache();
    }

    public string GameName(bool shortName = false)
    {
        return character.GameName(shortName);
    }

    public string GetName()
    {
        return character.GetName();
    }

    //Reset everything to original
    public void ReloadStats(bool initial = false)
    {
        foreach (ImpactProperty property in Enum.GetValues(typeof(ImpactProperty)))
        {
            switch (property)
            {
                case ImpactProperty.VIT:
                    maxvitality = character.vitality;
                    break;
                case ImpactProperty.POW:
                    maxpower = character.power;
                    break;
                default:
                    SetProperty(property, character.GetProperty(property));
                    break;
            }
        }

        UpdateModifiers();

        if (character.enemy || initial)
        {
            SetHealth(Health.Maximum);
            vitality = GetMaxVitality();
            power = character.power;
        }

        if (!initial)
            player = !character.enemy;

        Property.InvalidateCache();
    }

    /// <summary>
    /// Adds each initial perk at its level. For non-enemies it then checks the data in three passes
    /// and collects warnings: initial perks against their recursive dependencies, initial levels
    /// against the character's maximums, and maximum perks against their direct dependencies.
    /// Entries at level 0 never produce messages.
    /// </summary>
    public void LoadInitialPerks()
    {
        List<PerkEntry> perklist = Perk.GetInitialForCharacter(this.character);
        List<PerkEntry> required = new List<PerkEntry>();
        List<PerkEntry> maximumPerks = Perk.GetMaximumForCharacter(this.character);
        string log = "";
        string logLeveled = "";
        string logTemp = "";
        string logTempLeveled = "";
        bool found = false;

        foreach (PerkEntry entry in perklist)
        {
            required.Clear();
            // The list is cleared and refilled for each entry. For example, if perk X at level 2
            // needs Y at 2 but Y is listed at 1, the message reads "current 1 vs required 2".
            required.AddRange(entry.perk.GetRecursiveDependencies());
            perks.AddBase(entry.perk, entry.GetLevel(true), true);

            if (!this.character.enemy)
            {
                foreach (PerkEntry prq in required)
                {
                    found = false;
                    logTemp = "";
                    foreach (PerkEntry test in perklist)
                    {
                        if (test.perk == prq.perk)
                        {
                            found = true;
                            if (test.GetLevel(true) < prq.GetLevel(true))
                            {
                                if (entry.GetLevel(true) != 0)
                                    logTemp += this.character.GetName() + "'s " + entry.perk.GetName() + " has a missing dependency:" +
                                        prq.perk.GetName() + " current " + test.GetLevel(true).ToString() + " vs required " + prq.GetLevel(true) +
                                        ". Fix Airtable/Perks/";
                                break;
                            }
                            else break;
                        }
                    }
                    if (!found && entry.GetLevel(true) != 0)
                        logTemp += this.character.GetName() + "'s " + entry.perk.GetName() + " has a missing dependency:" +
                            prq.perk.GetName() + " current 0 vs required " + prq.GetLevel(true) +
                            ". Fix Airtable/Perks/";
                    if (logTemp.Length > 0)
                        log += logTemp + "\n";
                }
            }

            // Levels

            if (!this.character.enemy)
            {
                found = false;
                logTempLeveled = "";
                foreach (PerkEntry test in maximumPerks)
                {
                    if (entry.perk == test.perk)
                    {
                        found = true;
                        if (entry.GetLevel(true) > test.GetLevel(true))
                        {
                            if (entry.GetLevel(true) != 0)
                                logTempLeveled += this.character.GetName() + "'s " + entry.perk.GetName() + " is higher than its maximum. Current "
                                    + entry.GetLevel(true).ToString() + " vs max " + test.GetLevel(true) +
                                    ". Fix Airtable/Perks/";
                            break;
                        }
                        else break;
                    }
                }
                if (!found && entry.GetLevel(true) != 0) logTempLeveled += this.character.GetName() + "'s " + entry.perk.GetName() + " is higher than its maximum. Current "
                                + entry.GetLevel(true).ToString() + " vs max 0. Fix Airtable/Perks/";
                if (logTempLeveled.Length > 0)
                    logLeveled += logTempLeveled + "\n";
            }
        }

        // This pass uses only the direct dependencies, and compares them within the maximum list,
        // so a perk whose prerequisite can never reach the needed level is reported.
        if (!this.character.enemy)
            foreach (PerkEntry entry in maximumPerks)
            {
                required.Clear();
                required.AddRange(entry.perk.GetDependencies());
                foreach (PerkEntry prq in required)
                {
                    found = false;
                    logTemp = "";
                    foreach (PerkEntry test in maximumPerks)
                    {
                        if (test.perk == prq.perk)
                        {
                            found = true;

                            if (test.GetLevel(true) < prq.GetLevel(true))
                            {
                                if (entry.GetLevel(true) != 0)
                                    logTemp += this.character.GetName() + "'s " + entry.perk.GetName() + " cannot be reached due to a missing dependency:" +
                                        prq.perk.GetName() + " max " + test.GetLevel(true).ToString() + " vs required " + prq.GetLevel(true) +
                                        ". Fix Airtable/Perks/";
                                break;
                            }
                            else break;
                        }
                    }
                    if (!found && entry.GetLevel(true) != 0)
                        logTemp += this.character.GetName() + "'s " + entry.perk.GetName() + " cannot be reached due to a missing dependency:" +
                            prq.perk.GetName() + " max 0 vs required " + prq.GetLevel(true) +
                            ". Fix Airtable/Perks/";

                    if (logTemp.Length > 0)
                        log += logTemp + "\n";
                }
            }
        // Dependency problems and level problems are logged as two separate warnings.
        if (log.Length > 0) Debug.LogWarning(log);
        if (logLeveled.Length > 0) Debug.LogWarning(logLeveled);
        Property.InvalidateCache();
    }

    /// <summary>
    /// True when the character has the Unstoppable perk, and always true for the character UIDs
    /// listed here, whatever their perks.
    /// </summary>
    public bool IsEnchanted()
    {
        if (perks.HasPerk(Perk.GetUnstoppable())) return true;
        if (character.GetUID() == "recQNRuGWAUw1WlY7") return true;
        if (character.GetUID() == "reccwHK6CZzPmxclL" || character.GetUID() == "recWcmdPNhaP9GoNI" ||
            character.GetUID() == "recYkGDkiyF3inRLI" || character.GetUID() == "recGcT6yo75DfEMBb") return true;
        if (character.GetUID() == "recjJ0jIPl4e6aI81" || character.GetUID() == "rec5NraMnK6lWWnhP") return true;
        return false;
    }

    /// <summary>
    /// Compares by entry name. The loop breaks on the first match, so the index is below the count
    /// only when a match was found. An empty list gives false.
    /// </summary>
    public bool HasPerk(string perkName)
    {
        int i;
        for (i = 0; i < perks.GetEntries().Count; i++)
        {
            if (perkName == perks.GetEntries()[i].GetName())
            {
                break;
            }
        }
        return i < perks.GetEntries().Count;
    }

    /// <summary>
    /// Lists the character's maximum entries that are not already counted as owned. An owned perk
    /// counts only if it is available and the build version is at least the perk's version, or the
    /// build is a trusted test. Otherwise it is listed again as available.
    /// </summary>
    public List<PerkEntry> GetAvailablePerks(PerkType perkType = PerkType.Unknown)
    {
        List<PerkEntry> avail = new List<PerkEntry>();
        List<PerkEntry> current = perkType == PerkType.Unknown ? perks.GetEntries() : perks.GetEntriesByType(perkType);
        List<PerkEntry> maximumPerks = Perk.GetMaximumForCharacter(this.character, perkType);
        foreach (PerkEntry max in maximumPerks)
        {

            bool found = false;
            foreach (PerkEntry cur in current)
            {
                if (cur.perk == max.perk && (cur.perk.IsAvailable() && GeneralSettings.BuildVersion >= cur.perk.version || Game.build.IsTrustedTest()))
                {
                    found = true;
                }
            }
            if (!found)
                avail.Add(max);
        }
        return avail;
    }

    /// <summary>
    /// Includes every CaravanRole perk entry whatever its level. IsRoleAvailableAndActive
    /// additionally requires a level above 0.
    /// </summary>
    public List<RoleType> GetAvailableRoles()
    {
        List<PerkEntry> current = perks.GetEntriesByType(PerkType.CaravanRole);
        List<RoleType> availRoles = new List<RoleType>();
        foreach (PerkEntry cur in current)
        {
            availRoles.Add(cur.perk.ToRole());
        }
        return availRoles;
    }

    public bool IsRoleAvailable(RoleType roleType)
    {
        List<RoleType> availRoles = GetAvailableRoles();
        foreach (RoleType role in availRoles)
        {
            if (role == roleType)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsRoleAvailableAndActive(RoleType roleType)
    {
        List<PerkEntry> currentRoles = perks.GetEntriesByType(PerkType.CaravanRole);
        foreach (PerkEntry cur in currentRoles)
        {
            if (cur.GetLevel(true) > 0 && cur.perk.ToRole() == roleType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hirelings that do not fight, and characters that are mortally or severely wounded, cannot be
    /// deployed.
    /// </summary>
    public bool IsDeployable()
    {
        if (character.IsHirelingNoFight() || health == Health.MortallyWounded || health == Health.SeverelyWounded)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Keeps only level-1 skills, so each group appears once. Move and mediate skills are excluded
    /// unless asked for, and null slots are skipped by the implicit bool test.
    /// </summary>
    public List<Skill> GetBaseSkills(bool includeMove = false, bool includeMediate = false)
    {
        List<Skill> baseSkills = new List<Skill>();
        foreach (Skill skill in character.skills)
        {
            if (skill)
                if (includeMove || !skill.IsMove())
                    if (includeMediate || !skill.mediate)
                        if (skill.level == 1)
                            baseSkills.Add(skill);
        }
        return baseSkills;
    }

    /// <summary>
    /// The id for level 1 is the asset id, and a level n above 1 appends "-n". For example, asset
    /// id "strike" at level 3 looks for "strike-3". The search goes through the Character's skills
    /// by GetID.
    /// </summary>
    Skill __GetGivenLevelOfSkill(Skill skill, int level)
    {
        string uid = skill.GetAssetID();
        if (level > 1)
            uid += "-" + level;
        foreach (Skill s in character.skills)
        {
            if (s && s.GetID() == uid)
            {
                return s;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves are included but mediate skills are not, so mediate skills get no group and
    /// GetLevelsOfSkill returns null for them. Levels 1 to 9 are collected until the first missing
    /// level. For example, if levels 1 and 2 exist and 3 does not, the group holds two skills even
    /// if level 4 exists.
    /// </summary>
    public void GenerateLevelsOfSkills()
    {
        this.levelsOfSkills = new List<LevelsOfSkill>();
        foreach (Skill skill in GetBaseSkills(true))
        {
            LevelsOfSkill levels = new LevelsOfSkill();
            this.levelsOfSkills.Add(levels);
            for (int i = 1; i < 10; i++)
            {
                Skill s = __GetGivenLevelOfSkill(skill, i);
                if (s == null)
                {
                    break;
                }
                levels.skills.Add(s);
            }
            // A starting prowess above 1 sets the group's level from GetStartingSkillLevel. For
            // example, prowess 6 gives level 3.
            if (character.startingProwess > 1)
                levels.SetLevel(GetStartingSkillLevel(character.startingProwess));
        }
    }

    /// <summary>
    /// Matches any level in the group, so passing a level-2 skill still finds its group.
    /// </summary>
    public LevelsOfSkill GetLevelsOfSkill(Skill skill)
    {
        foreach (LevelsOfSkill levels in this.levelsOfSkills)
        {
            foreach (Skill s in levels.skills)
                if (s == skill)
                    return levels;
        }
        return null;
    }

    /// <summary>
    /// With a 1-based level, skills[level] is the next skill. For example, at level 3 of a
    /// three-level skill, nextLevel 4 exceeds the count and the result is null.
    /// </summary>
    public Skill GetSkillNextLevel(Skill skill)
    {

        LevelsOfSkill levels = GetLevelsOfSkill(skill);
        if (levels == null)
            return null;
        int levelCount = levels.skills.Count;
        int nextLevel = levels.level + 1;
        if (nextLevel > levelCount)
            return null;
        return levels.skills[nextLevel - 1];
    }

    /// <summary>
    /// Players use their current group levels. For others the level comes from prowess and is
    /// capped by the number of levels the skill has. For example, prowess 4 gives level 2, but a
    /// skill with only one level yields its level-1 form.
    /// </summary>
    public List<Skill> GetSkillsForCChar(int templateProwess = -1)
    {
        if (player)
            return GetSkills();

        List<Skill> skills = new List<Skill>();
        int prowess = templateProwess != -1 ? templateProwess : character.startingProwess;
        int level = GetStartingSkillLevel(prowess);
        foreach (Skill skill in GetBaseSkills())
        {
            int curLevel = Mathf.Min(GetLevelsOfSkill(skill).skills.Count, level);
            Skill sskill = GetGivenLevelOfSkill(skill, curLevel);
            if (sskill != null)
                skills.Add(sskill);
        }
        return skills;
    }

    /// <summary>
    /// Prowess 1 to 2 gives level 1, prowess 3 to 5 gives level 2, and prowess 6 or more gives
    /// level 3.
    /// </summary>
    public int GetStartingSkillLevel(int templateProwess = 1)
    {
        int prowess = templateProwess;
        return prowess > 5 ? 3 : prowess > 2 ? 2 : 1;
    }

    /// <summary>
    /// Uses the higher of the stored level and the level implied by prowess, capped by the number
    /// of levels. For example, stored level 1, prowess 7 (level 3) and two levels give skills[1].
    /// </summary>
    public Skill GetSkillCurLevel(Skill skill, int templateProwess = 1)
    {
        LevelsOfSkill levels = GetLevelsOfSkill(skill);
        if (levels == null)
            return null;
        int level = Mathf.Min(levels.skills.Count, Mathf.Max(GetStartingSkillLevel(templateProwess), levels.level));
        return levels.skills[level - 1];
    }

    /// <summary>
    /// Returns null for an unknown skill or for a level above the number of levels in the group.
    /// </summary>
    public Skill GetGivenLevelOfSkill(Skill skill, int level)
    {
        LevelsOfSkill levels = GetLevelsOfSkill(skill);
        if (levels == null)
            return null;
        int levelCount = levels.skills.Count;
        if (level > levelCount)
            return null;
        return levels.skills[level - 1];
    }

    /// <summary>
    /// Returns each group's skill at its current level. This differs from GetBaseSkills, which
    /// returns level-1 skills.
    /// </summary>
    public List<Skill> GetSkills(bool includeMove = false, bool includeMediate = false)
    {
        List<Skill> skills = new List<Skill>();

        foreach (LevelsOfSkill levels in this.levelsOfSkills)
        {
            Skill skill = levels.skills[levels.level - 1];
            if (includeMove || !skill.IsMove())
                if (includeMediate || !skill.mediate)
                    skills.Add(skill);
        }
        return skills;
    }

    //Change Vit/Arm/Ini
    public bool AddVitality(int add, bool simulate = false)
    {
        if (simulate) return true;
        vitality += add;
        int current = GetVitality();

        if (current < 0)
            vitality = 0 - modvitality;
        else if (current > GetWoundedMaxVitality())
            vitality = GetWoundedMaxVitality() - modvitality;
        else if (current > GetMaxVitality())
            vitality = GetMaxVitality() - modvitality;

        Property.InvalidateCache();
        return true;
    }

    /// <summary>
    /// Unlike vitality, this clamp uses the stored value without the modifier, between 0 and
    /// GetMaxAccuracy, which does include the modifier. The other Add* methods below follow the
    /// same pattern.
    /// </summary>
    public bool AddAccuracy(int add, bool simulate = false)
    {
        if (simulate) return true;
        accuracy += add;
        if (accuracy < 0)
            accuracy = 0;
        else if (accuracy > GetMaxAccuracy())
            accuracy = GetMaxAccuracy();
        Property.InvalidateCache();
        return true;
    }

    public bool AddArmor(int add, bool simulate = false)
    {
        if (simulate) return true;
        armor += add;
        if (armor < 0)
            armor = 0;
        else if (armor > GetMaxArmor())
            armor = GetMaxArmor();
        Property.InvalidateCache();
        return true;
    }

    public bool AddBlock(int add, bool simulate = false)
    {
        if (simulate) return true;
        block += add;
        if (block < 0)
            block = 0;
        else if (block > GetMaxBlock())
            block = GetMaxBlock();
        Property.InvalidateCache();
        return true;
    }

    public bool AddEvade(int add, bool simulate = false)
    {
        if (simulate) return true;
        evade += add;
        if (evade < 0)
            evade = 0;
        else if (evade > GetMaxEvade())
            evade = GetMaxEvade();
        Property.InvalidateCache();
        return true;
    }

    public bool AddInitiative(int add, bool simulate = false)
    {
        if (simulate) return true;
        initiative += add;
        if (initiative < 0)
            initiative = 0;
        else if (initiative > GetMaxInitiative())
            initiative = GetMaxInitiative();
        Property.InvalidateCache();
        return true;
    }

    public bool AddPower(int add, bool simulate = false)
    {
        if (simulate) return true;
        power += add;
        if (power < 0)
            power = 0;
        else if (power > GetMaxPower())
            power = GetMaxPower();
        Property.InvalidateCache();
        return true;
    }

    /// <summary>
    /// Fails for hirelings, for characters with alignment 0, and during the prologue. It goes
    /// through AddProperty without the alignment flag, so the IsChangedRenkailon rule on losses
    /// applies.
    /// </summary>
    public bool AddLoyalty(int add, bool simulate = false)
    {
        if (simulate) return true;
        if (character.IsHireling() || character.alignment == 0) return false;
        if (Game.IsPrologue()) return false;
        AddProperty(Prop.Loyalty, add);
        Property.InvalidateCache();
        return true;
    }

    public bool IsMaxHealth()
    {
        return health == Health.Maximum;
    }

    public int GetMaxVitality(bool addmod = true)
    {
        if (!addmod)
            return this.maxvitality;
        return this.maxvitality + modvitality;
    }

    /// <summary>
    /// Floored at 0, so a large negative power modifier cannot show a negative cap. GetPower uses
    /// the same floor.
    /// </summary>
    public int GetMaxPower(bool addmod = true)
    {
        return Mathf.Max(0, !addmod ? this.maxpower : this.maxpower + modpower);
    }

    public int GetMaxInitiative(bool addmod = true)
    {
        if (!addmod)
            return this.maxinitiative;
        return this.maxinitiative + modinitiative;
    }

    public int GetMaxArmor(bool addmod = true)
    {
        if (!addmod)
            return this.maxarmor;
        return this.maxarmor + modarmor;
    }

    public int GetMaxBlock(bool addmod = true)
    {
        if (!addmod)
            return this.maxblock;
        return this.maxblock + modblock;
    }

    public int GetMaxEvade(bool addmod = true)
    {
        if (!addmod)
            return this.maxevade;
        return this.maxevade + modevade;
    }

    public int GetMaxAccuracy(bool addmod = true)
    {
        if (!addmod)
            return this.maxaccuracy;
        return this.maxaccuracy + modaccuracy;
    }

    public int GetMaxLoyalty()
    {
        return GeneralSettings.MaximumLoyalty;
    }

    public int GetMinLoyalty()
    {
        return GeneralSettings.MinimumLoyalty;
    }

    /// <summary>
    /// Reading vitality can change it, because ClampVitality runs first.
    /// </summary>
    public int GetVitality(bool addmod = true)
    {
        ClampVitality();
        return addmod ? this.vitality + modvitality : this.vitality;
    }

    /// <summary>
    /// A zero maximum gives 0 rather than a division by zero. For example, 15 of 20 gives 0.75.
    /// </summary>
    public float GetVitalityRate()
    {
        int vitMax = GetMaxVitality();
        if (vitMax == 0) return 0;
        return (float)GetVitality() / (float)vitMax;
    }

    /// <summary>
    /// Keeps the total at 1 or more by adjusting the stored value. For example, with mod -3 and a
    /// stored 2, the total is -1, so the stored value becomes 4.
    /// </summary>
    public void ClampVitality()
    {
        if (this.vitality + modvitality < 1)
            this.vitality = 1 - modvitality;
    }

    public int GetPower(bool addmod = true)
    {
        return Mathf.Max(0, !addmod ? this.power : this.power + modpower);
    }

    public int GetAccuracy(bool addmod = true)
    {
        if (!addmod)
            return this.accuracy;
        return this.accuracy + modaccuracy;
    }

    public int GetArmor(bool addmod = true)
    {
        if (!addmod)
            return this.armor;
        return this.armor + modarmor;
    }

    public int GetBlock(bool addmod = true)
    {
        if (!addmod)
            return this.block;
        return this.block + modblock;
    }

    public int GetEvade(bool addmod = true)
    {
        if (!addmod)
            return this.evade;
        return this.evade + modevade;
    }

    public int GetInitiative(bool addmod = true)
    {
        if (!addmod)
            return this.initiative;
        return this.initiative + modinitiative;
    }

    /// <summary>
    /// For example, initiative 10, tactical level 2, max vitality 20 and max power 8 give 40/10 =
    /// 4. Two actions at an average damage of 3 add 6, and prowess 4 adds 2, for 12. A non-leader
    /// gets +1.25, making 13.25. Elites are then multiplied by EliteCSFactor, and the caravan's
    /// companion or enemy CS property is added before rounding. The result is floored at 0.
    /// </summary>
    public int GetCombatStrength(bool elite = false, bool leader = false)
    {
        float cs = ((GetInitiative() + (float)character.GetTacticalLevel() + GetMaxVitality() + GetMaxPower()) / 10.0f) + (GetProperty(ImpactProperty.ACT) * (float)character.GetAvgDmg()) + (GetProperty(Prop.Prowess) / 2.0f);
        cs += leader ? 0 : 1.25f;
        cs *= elite ? CrewCombatTweak.EliteCSFactor : 1;
        cs += IsPlayer() ? Game.game.caravan.GetProperty(Prop.CompanionCS) : elite ? Game.game.caravan.GetProperty(Prop.EnemyEliteCS) : Game.game.caravan.GetProperty(Prop.EnemyCS);
        return Mathf.Max(0, (int)Mathf.Round(cs));
    }

    /// <summary>
    /// The armor term is (armor * 0.88)^1.2, so armor 5 gives about 5.92. The better of evade and
    /// block is divided by 120, so 30 gives 0.25, and max vitality is divided by 37.
    /// </summary>
    public int GetDefense(bool elite = false, bool leader = false)
    {
        float def = Mathf.Pow((float)GetArmor() * 0.88f, 1.2f) + (float)Mathf.Max(GetEvade(), GetBlock()) / 120.0f + (GetMaxVitality() / 37.0f);

        // The resistances are summed and scaled by 4/9000. RESAll has no case in GetProperty, so
        // it contributes -1. For example, eight resistances of 20 give 159 * 4/9000, about 0.07.
        float resistCount = 0.0f;
        resistCount += GetProperty(ImpactProperty.RESFire);
        resistCount += GetProperty(ImpactProperty.RESElectric);
        resistCount += GetProperty(ImpactProperty.RESMind);
        resistCount += GetProperty(ImpactProperty.RESCold);
        resistCount += GetProperty(ImpactProperty.RESBleed);
        resistCount += GetProperty(ImpactProperty.RESPoison);
        resistCount += GetProperty(ImpactProperty.RESMagic);
        resistCount += GetProperty(ImpactProperty.RESImped);
        resistCount += GetProperty(ImpactProperty.RESAll);
        resistCount *= 4.0f / 9000f;

        def += resistCount;
        // Non-leaders get +0.5. Elites and double-position layouts get their tweak bonuses, and
        // the caravan's companion or enemy defense is added before rounding and flooring at 0.
        def += leader ? 0 : 0.5f;
        def += elite ? CrewCombatTweak.EliteDefFactor + Game.game.caravan.GetProperty(Prop.EnemyEliteDef) : 0;
        def += character.layout == CharacterLayout.DoublePos ? CrewCombatTweak.DoublePoDefFactor : 0;
        def += IsPlayer() ? Game.game.caravan.GetProperty(Prop.CompanionDef) : Game.game.caravan.GetProperty(Prop.EnemyDef);
        return Mathf.Max(0, (int)Mathf.Round(def));
    }

    /// <summary>
    /// Changes only the base cap. Current vitality is not trimmed here.
    /// </summary>
    public void UpdateMaxVitality(int maxvit)
    {
        maxvitality = maxvit;
        Property.InvalidateCache();
    }

    /// <summary>
    /// The downed threshold is DownedVitalityRate times the modified max vitality. One specific
    /// status halves it before rounding.
    /// </summary>
    public int GetDownedMaxVitality()
    {
        return Mathf.RoundToInt( (HasStatus(Property.FindByUID("recBfmXbhu1FuYEoy")) ? 0.5f : 1) * CombatTweak.DownedVitalityRate * GetMaxVitality());
    }

    /// <summary>
    /// Each wound tier caps vitality at a rate of the modified maximum, and mortally wounded allows
    /// only 1. Maximum, AnyHurt and any other tier fall back to the full maximum. addmod affects
    /// only that fallback.
    /// </summary>
    public int GetWoundedMaxVitality(bool addmod = true)
    {
        if (health == Health.Hurt) return Mathf.RoundToInt(CombatTweak.HurtMaxVitalityRate * GetMaxVitality());
        if (health == Health.Wounded) return Mathf.RoundToInt(CombatTweak.WoundedMaxVitalityRate * GetMaxVitality());
        if (health == Health.SeverelyWounded) return Mathf.RoundToInt(CombatTweak.SeverelyWoundedMaxVitalityRate * GetMaxVitality());
        if (health == Health.MortallyWounded) return 1;
        return GetMaxVitality(addmod);
    }

    /// <summary>
    /// For player characters the combat result sets the tier: dead gives severely wounded, downed
    /// gives wounded, below half the maximum gives Hurt, and below the maximum gives AnyHurt. The
    /// tier is forced, so it may move in either direction. For example, 9 of 20 gives Hurt. The
    /// combat character's vitality is then trimmed to the tier cap and copied back as the stored
    /// value, and a downed and dead character keeps a total of 1.
    /// </summary>
    public void UpdateVitality(CombatCharacter cchar)
    {
        Health h = Health.Maximum;

        if (cchar.player)
        {
            if (cchar.IsDead()) h = Health.SeverelyWounded;
            else if (cchar.IsDowned()) h = Health.Wounded;
            else if (cchar.vitality < GetMaxVitality() / 2) h = Health.Hurt;
            else if (cchar.vitality < GetMaxVitality()) h = Health.AnyHurt;
            else if (cchar.vitality == GetMaxVitality()) h = Health.Maximum;

            UpdateHealth(h, true);
        }
        if (cchar.vitality > GetWoundedMaxVitality()) cchar.vitality = GetWoundedMaxVitality();

        if (cchar.IsDowned() && cchar.IsDead()) vitality = 1 - modvitality;
        else vitality = cchar.vitality - modvitality;

        Property.InvalidateCache();
    }

    /// <summary>
    /// forceMax sets vitality to the tier cap. Otherwise only the excess above the cap is removed.
    /// Both use values without modifiers.
    /// </summary>
    public bool UpdateVitalityFromHealth(bool forceMax = false)
    {
        int vitMax = GetVitality(false);
        if (forceMax) vitality = GetWoundedMaxVitality(false);
        else vitality = Mathf.Min(vitMax, GetWoundedMaxVitality(false));
        Property.InvalidateCache();
        return true;
    }

    /// <summary>
    /// Thresholds are checked from the worst tier up, each a rounded rate of the base maximum, so
    /// the first one vitality does not exceed decides the tier. Full vitality gives Maximum.
    /// </summary>
    public bool UpdateHealthFromVitality()
    {
        if (vitality <= Mathf.RoundToInt(CombatTweak.SeverelyWoundedMaxVitalityRate * GetMaxVitality(false))) SetHealth(Health.SeverelyWounded);
        else if (vitality <= Mathf.RoundToInt(CombatTweak.WoundedMaxVitalityRate * GetMaxVitality(false))) SetHealth(Health.Wounded);
        else if (vitality <= Mathf.RoundToInt(CombatTweak.HurtMaxVitalityRate * GetMaxVitality(false))) SetHealth(Health.Hurt);
        else if (vitality < GetMaxVitality(false)) SetHealth(Health.AnyHurt);
        else SetHealth(Health.Maximum);
        return true;
    }

    public void UpdateStatusFromHealth() {
        SetHealth(GetHealth());
    }

    /// <summary>
    /// Uses the given property, or the current wound status if none is given. The tier is written
    /// directly, without adding or removing statuses, and vitality is trimmed to the new cap. A
    /// non-wound property leaves the tier unchanged.
    /// </summary>
    public void UpdateHealthFromStatus(Property property = null)
    {
        Health h = StatusToHealth(property != null ? property : GetHealthStatus());
        if (h != Health.Unknown)
        {
            this.health = h;
            UpdateVitalityFromHealth();
        }
        Property.InvalidateCache();
    }

    /// <summary>
    /// If several wound statuses are present, the first match in this order wins: wounded,
    /// severely, mortally, hurt.
    /// </summary>
    public Property GetHealthStatus()
    {
        if (HasStatus(Property.GetWounded())) return Property.GetWounded();
        else if (HasStatus(Property.GetSeverelyWounded())) return Property.GetSeverelyWounded();
        else if (HasStatus(Property.GetMortallyWounded())) return Property.GetMortallyWounded();
        else if (HasStatus(Property.GetHurt())) return Property.GetHurt();
        else return null;
    }

    /// <summary>
    /// HealthToStatus below is the inverse mapping. Tiers with no wound status give Unknown or
    /// null.
    /// </summary>
    public Health StatusToHealth(Property property)
    {
        if (property == Property.GetWounded()) return Health.Wounded;
        else if (property == Property.GetSeverelyWounded()) return Health.SeverelyWounded;
        else if (property == Property.GetMortallyWounded()) return Health.MortallyWounded;
        else if (property == Property.GetHurt()) return Health.Hurt;
        else return Health.Unknown;
    }

    public Property HealthToStatus(Health health)
    {
        switch (health)
        {
            case Health.MortallyWounded: return Property.GetMortallyWounded();
            case Health.SeverelyWounded: return Property.GetSeverelyWounded();
            case Health.Wounded: return Property.GetWounded();
            case Health.Hurt: return Property.GetHurt();
            default: return null;
        }
    }

    /// <summary>
    /// Reads the stored health field and steps it one tier toward health. Maximum, AnyHurt and
    /// every other tier give Unknown, which ImproveHealth ignores.
    /// </summary>
    public Health GetNextHealth(Health currentHealth)
    {
        switch (health)
        {
            case Health.MortallyWounded: return Health.SeverelyWounded;
            case Health.SeverelyWounded: return Health.Wounded;
            case Health.Wounded: return Health.Hurt;
            case Health.Hurt: return Health.AnyHurt;
        }
        return Health.Unknown;
    }

    public void ImproveHealth()
    {
        Health nextHealth = GetNextHealth(GetHealth());
        if (nextHealth != Health.Unknown)
            SetHealth(nextHealth);
    }

    /// <summary>
    /// Nothing happens unless the tier changes. On a change, all four wound statuses are removed
    /// and the matching one is added. AddStatus then runs its own wound check against the new tier
    /// and trims vitality. Tiers without a wound status, such as AnyHurt or Maximum, end up with
    /// none.
    /// </summary>
    public void SetHealth(Health health, bool updateVit = false)
    {
        Health oldHealth = this.health;
        this.health = health;

        if (oldHealth != health)
        {
            RemoveStatus(Property.GetHurt());
            RemoveStatus(Property.GetWounded());
            RemoveStatus(Property.GetSeverelyWounded());
            RemoveStatus(Property.GetMortallyWounded());

            float authorityPenalty = TweakFunctions.GetAuthorityImpact();

            if (health == Health.Wounded)
            {
                AddStatus(Property.GetWounded());
            }
            else if (health == Health.SeverelyWounded)
            {
                // The comparison uses the Health enum's numeric order, so reordering that enum
                // changes when this penalty applies.
                if (oldHealth < health)
                {
                    // For example, an authority impact of 1.0 gives round(5) = 5, doubled to 10
                    // loyalty lost unless the character reports IsChangedRenkailon. The log entry
                    // is written only when AddLoyalty accepted the loss.
                    int loy = Mathf.RoundToInt(5 * authorityPenalty) * (!character.IsChangedRenkailon() ? 2 : 1);
                    if (loy > 0 && AddLoyalty(-loy, false))
                    {
                        string template = TextTemplate.GetText(TextTemplateType.GameLog, "MoralityDislike", true).Replace(
                            "%characters%", character.GetName()
                            );
                        GameLogUI.Add(GameLogType.People, template, "companion_" + character.airtableUID);
                    }
                }

                AddStatus(Property.GetSeverelyWounded());
            }
            else if (health == Health.MortallyWounded)
            {
                AddStatus(Property.GetMortallyWounded());
            }
            else if (health == Health.Hurt)
            {
                AddStatus(Property.GetHurt());

            }

            if (updateVit) UpdateVitalityFromHealth();
            Property.InvalidateCache();
        }
    }

    /// <summary>
    /// MemberwiseClone is shallow. The copy shares the perk manager, the property map, the status
    /// list and the skill groups with this object.
    /// </summary>
    public GameCharacter CopyThis()
    {
        return (GameCharacter)this.MemberwiseClone();
    }

    public Health GetHealth()
    {
        return this.health;
    }

    public bool IsMortallyWounded()
    {
        return this.health == Health.MortallyWounded;
    }

    public bool IsSeverelyWounded()
    {
        return this.health == Health.SeverelyWounded;
    }

    public bool IsWounded()
    {
        return this.health == Health.Wounded;
    }

    public bool IsHurt()
    {
        return this.health == Health.Hurt;
    }

    /// <summary>
    /// Enemies are refused. Unless force is set, a move to a better tier than the current one is
    /// refused, and Unknown is always refused. Staying on the same tier or getting worse is
    /// allowed. For example, from Wounded a request for Hurt fails, but one for SeverelyWounded
    /// succeeds. simulate returns the verdict without changing anything.
    /// </summary>
    public bool UpdateHealth(Health health, bool force = false, bool simulate = false)
    {
        if (!player)
        {
            Debug.LogWarning("Cannot update health for enemy: " + GetName());
            return false;
        }

        if (!force)
        {
            //Trying to go back in health
            if (health == Health.Maximum && (this.health == Health.AnyHurt ||
                                             this.health == Health.Hurt ||
                                             this.health == Health.Wounded ||
                                             this.health == Health.SeverelyWounded ||
                                             this.health == Health.MortallyWounded)) return false;
            if (health == Health.AnyHurt && (this.health == Health.Hurt ||
                                             this.health == Health.Wounded ||
                                             this.health == Health.SeverelyWounded ||
                                             this.health == Health.MortallyWounded)) return false;
            if (health == Health.Hurt && (this.health == Health.Wounded ||
                                             this.health == Health.SeverelyWounded ||
                                             this.health == Health.MortallyWounded)) return false;
            if (health == Health.Wounded && (this.health == Health.SeverelyWounded ||
                                             this.health == Health.MortallyWounded)) return false;
            if (health == Health.SeverelyWounded && this.health == Health.MortallyWounded) return false;
            if (health == Health.Unknown) return false;

        }

        if (!simulate) SetHealth(health, true);
        return true;
    }

    public static string FormatHealth(Health health)
    {
        return String.EnumToReadable<Health>(health);
    }

    // Heal then return result as string to be logged
    public string Heal(CriticalTestResult result, bool healBoost, ref int medKitUsed)
    {
        string glog = "";

        // In test builds one specific status forces a critical failure.
        if (Game.IsTest() && HasStatus(Property.FindByUID("recrVVGb94KJDh8Tr"))) result = CriticalTestResult.CritFail;

        // Another status blocks healing entirely and returns an empty log.
        if (HasStatus(Property.FindByUID("recSiZpFLhMBywX90"))) return "";

        // A non-hireling who is mortally wounded is lifted to severely wounded before the roll,
        // and vitality is trimmed to the tier cap.
        if (!character.IsHireling() && IsMortallyWounded()) SetHealth(Health.SeverelyWounded);
        UpdateVitalityFromHealth();

        // A character already at full vitality is set to Maximum, and nothing is logged.
        if (GetVitality() == GetMaxVitality())
        {
            SetHealth(Health.Maximum);
            return "";
        }

        // With one specific perk at level 1 or more, vitality first gains the tier cap amount.
        // AddVitality clamps this to the cap.
        if (perks.GetLevel(Perk.FindByUID("recMSglXJfctB1DFp")) >= 1) AddVitality(GetWoundedMaxVitality());

        // These snapshots are taken after the pre-roll adjustments and are what the log compares
        // against.
        Health oldHealth = GetHealth();
        int oldVitality = GetVitality();

        // The boost doubles only the perk-based part of each heal. medkitChance scales the later
        // medkit roll.
        float healMultiplier = healBoost ? 2 : 1;
        int medkitChance = 1;

        // Easy mode improves the tier by one step before the roll.
        if (Game.IsEasyMode())
            ImproveHealth();

        int healedAmount = Game.IsEasyMode() ? 2 : 0;

        switch (result)
        {

            // A hireling at 1 vitality without a boost drops a tier: mortally wounded becomes
            // MarkedToKill, and severely wounded becomes mortally wounded. Above 1 vitality, a
            // wounded or severely wounded character loses 1 vitality unless boosted.
            case CriticalTestResult.CritFail:
                if (oldVitality == 1 && character.IsHireling() && !healBoost)
                    if (IsMortallyWounded()) SetHealth(Health.MarkedToKill);
                    else if (IsSeverelyWounded()) SetHealth(Health.MortallyWounded);

                if (oldVitality > 1)
                {
                    if (IsSeverelyWounded() || IsWounded())
                        if (healBoost) { } //nothing happens
                        else
                        {
                            healedAmount = -1;
                            AddVitality(healedAmount);
                        }
                }

                break;
            // Below the cap, the heal is round(perk level / 4 * multiplier). For example, perk
            // level 4 with a boost gives 2. At the cap, or when boosted, the tier improves, though
            // mortally and severely wounded need the boost. Worse tiers give a higher medkit
            // chance.
            case CriticalTestResult.Fail:
                if (oldVitality < GetWoundedMaxVitality())
                {
                    healedAmount = Mathf.RoundToInt(0 + (perks.GetLevel(Perk.FindByUID("recqraJXubHlu4Kyn")) / 4.0f) * healMultiplier);
                    AddVitality(healedAmount);
                }

                if ((GetVitality() == GetWoundedMaxVitality() | healBoost))
                    if (IsMortallyWounded() && healBoost)
                    {
                        SetHealth(Health.SeverelyWounded);
                        medkitChance = 12;
                    }
                    else if (IsSeverelyWounded() && healBoost)
                    {
                        SetHealth(Health.Wounded);
                        medkitChance = 8;
                    }
                    else if (IsWounded())
                    {
                        SetHealth(Health.Hurt);
                        medkitChance = 4;
                    }
                    else if (IsHurt())
                    {
                        SetHealth(Health.AnyHurt);
                        medkitChance = 2;
                    }

                break;
            // At the cap, or when boosted, the tier improves first. Then 1 plus the perk part is
            // healed, rounded by Mathf.RoundToInt. For example, perk level 2 without a boost gives
            // 1.5, which rounds to 2.
            case CriticalTestResult.Success:
                if ((oldVitality == GetWoundedMaxVitality() | healBoost))
                    if (IsMortallyWounded())
                    {
                        SetHealth(Health.SeverelyWounded);
                        medkitChance = 4;
                    }
                    else if (IsSeverelyWounded())
                    {
                        SetHealth(Health.Wounded);
                        medkitChance = 2;
                    }
                    else if (IsWounded())
                        SetHealth(Health.Hurt);
                    else if (IsHurt())
                        SetHealth(Health.AnyHurt);

                if (GetVitality() < GetWoundedMaxVitality())
                {
                    healedAmount = Mathf.RoundToInt(1 + (perks.GetLevel(Perk.FindByUID("recqraJXubHlu4Kyn")) / 4.0f) * healMultiplier);
                    AddVitality(healedAmount);
                }

                break;
            // A critical success can jump two tiers: mortally wounded becomes wounded, and
            // severely wounded becomes hurt. Wounded or hurt becomes AnyHurt. Then 2 plus the perk
            // part is healed.
            case CriticalTestResult.CritSuccess:

                if (IsMortallyWounded())
                {
                    SetHealth(Health.Wounded);
                    medkitChance = 3;
                }
                if (IsSeverelyWounded())
                {
                    SetHealth(Health.Hurt);
                    medkitChance = 2;
                }
                else if (IsWounded() || IsHurt())
                    SetHealth(Health.AnyHurt);

                if (GetVitality() < GetWoundedMaxVitality())
                {
                    healedAmount = Mathf.RoundToInt(2 + (perks.GetLevel(Perk.FindByUID("recqraJXubHlu4Kyn")) / 4.0f) * healMultiplier);
                    AddVitality(healedAmount);
                }

                break;
        }

        // Reaching full vitality by any path ends at Maximum.
        if (GetVitality() == GetMaxVitality()) SetHealth(Health.Maximum);

        // Only boosted heals roll for medkit use. The chance is UseMedkitChance times the case's
        // factor, and each use takes one medkit from crew combat.
        if (healBoost && Game.Test(CrewCombatTweak.UseMedkitChance * medkitChance))
        {
            Game.game.crewCombat.UseMedkit(1);
            medKitUsed++;
        }

        Health health = GetHealth();
        // The logged amount is the real vitality change, which overwrites the amounts set in the
        // cases above.
        healedAmount = GetVitality() - oldVitality;
        // The tier text is left empty when the tier did not change, when it started at AnyHurt, or
        // when it ended at MarkedToKill, Maximum or AnyHurt. Full recovery and death are logged by
        // their own blocks below.
        string changeHealth = oldHealth == health || oldHealth == Health.AnyHurt ||
                              health == Health.MarkedToKill || health == Health.Maximum ||
                              health == Health.AnyHurt
            ? ""
            : health.ToString();

        // Falls back to the full name when the short name is empty.
        string displayName = GameName(true) == string.Empty ? GameName(false) : GameName(true);

        if (healedAmount != 0 || changeHealth.Length > 0)
        {
            string templateColor = healedAmount < 0 ? VisualTweak.Red : VisualTweak.Green;
            string templateLeft = "";
            string templateRight = "";
            // The left column holds the name and the signed vitality change. The right column
            // holds the tier text. A left column under 13 characters also takes the verb,
            // otherwise the verb moves to the right column.
            if (healedAmount != 0)
                templateLeft = templateLeft + displayName + "<indent=70%><color=" + templateColor + ">" +
                                    String.Sign(healedAmount) + "</color></indent> vit\n";
            else if (changeHealth.Length > 0)
                templateLeft += displayName;
            if (changeHealth.Length > 0)
                if (templateLeft.Length < 13)
                {
                    // "healed" or "fallen" is chosen by enum order: a lower new value counts as
                    // healed.
                    templateLeft = templateLeft + (health < oldHealth ? " healed" : " fallen") + "\n";
                    templateRight = templateRight + "to <i>" + changeHealth + "</i>\n";
                }
                else
                {
                    templateLeft += healedAmount != 0 ? "" : "\n";
                    templateRight = templateRight + (health < oldHealth ? "healed" : "fallen") +
                                          (changeHealth.Length > 12 ? "\n" : " ") + "to <i>" + changeHealth + "</i>\n";
                }

            // A recovery from a wound tier to AnyHurt or Maximum names the tier the character
            // healed from, because changeHealth is empty in that case.
            if (oldHealth != Health.AnyHurt)
                if ((health == Health.AnyHurt || health == Health.Maximum) && oldHealth > health)
                    if (templateLeft.Length < 13)
                    {
                        templateLeft += " healed\n";
                        templateRight = templateRight + "from <i>" + oldHealth.ToString() + "</i>\n";
                    }
                    else
                    {
                        templateLeft += healedAmount != 0 ? "" : "\n";
                        templateRight = templateRight + "healed from <i>" + oldHealth.ToString() + "</i>\n";
                    }
            glog += templateLeft;
            glog += templateRight;
        }

        if (health == Health.MarkedToKill)
        {
            glog = glog + displayName + " has\ndied of " + character.GetCharacterPronoun(true) + " wounds.";
        }

        // A non-empty fragment ends with the heal-row sprite tag.
        if (glog.Length > 0)
            glog += "<sprite=\"result_heal_row\" index=0>";

        return glog;
    }

    /// <summary>
    /// For each ImpactProperty with a base value other than -1, the base value is run through the
    /// effect chain and the difference is stored as that property's offset. For example, base armor
    /// 3 that comes out as 5 stores modarmor = 2.
    /// </summary>
    public void UpdateModifiers()
    {
        foreach (ImpactProperty property in Enum.GetValues(typeof(ImpactProperty)))
        {
            int value = character.GetProperty(property);

            if (value != -1)
            {
                ApplyModifierEffects(property, ref value);
                SetModProperty(property, value - character.GetProperty(property));
            }
        }
        Property.InvalidateCache();
    }

    /// <summary>
    /// Collects every applicable modifier in a fixed order: mount gear first, then perks, then
    /// statuses. ModValue.ApplyChain then applies the whole chain to value. An effect aimed at
    /// RESAll applies to every property that Impact.IsRESAll accepts. Properties are matched by
    /// comparing names as strings.
    /// </summary>
    public void ApplyModifierEffects(ImpactProperty property, ref int value)
    {
        List<ModValue> chain = new List<ModValue>();

        //MOUNT GEARS
        foreach (UniGear gear in Game.game.caravan.gearHolder.GetMountGears(character))
        {
            ModValue mod = ImpactBlock.GetModValue(gear.gear.effectsOld, property);
            if (mod != null)
            {
                chain.Add(mod);
            }
        }

        //PERK MODIFIERS - Looping through all perks and their levels of effects
        foreach (PerkEntry perkE in perks.GetEntriesWithEffects())
        {
            foreach (Effect effect in perkE.perk.effects)
                if (effect.property != null)
                    if (effect.property.GetName().ToString() == property.ToString() ||
                        effect.property.GetName().ToString() == "RESAll" && Impact.IsRESAll(property))
                    {
                        // A perk's modifier is added once per base level, so a level-3 perk
                        // applies its mod three times.
                        for (int i = 0; i < perkE.GetBaseLevel(); i++)
                        {
                            if (effect.mod != null) chain.Add(effect.mod);
                        }
                    }
        }

        //PERK STATUS MODIFIERS
        foreach (PropertyStatus status in propertyStatusList)
            if (status.property.statusEffects.Count > 0)
            {
                foreach (Effect effect in status.property.statusEffects)
                    if (effect.property != null)
                        if (effect.property.GetName().ToString() == property.ToString() || 
                        effect.property.GetName().ToString() == "RESAll" && Impact.IsRESAll(property))
                        {
                            if (effect.mod != null) chain.Add(effect.mod);
                        }
            }

        ModValue.ApplyChain(chain, ref value, true);
        Property.InvalidateCache();
    }

    #region ICharacterDisplay Implementation

    List<Skill> ICharacterDisplay.GetBaseSkills() => GetBaseSkills();
    PerkEntry[] ICharacterDisplay.GetPerks() => perks.GetEntries().ToArray();
    /// <summary>
    /// Builds one display entry per active status, in list order, with its title, description,
    /// short duration and long tooltip.
    /// </summary>
    StatusEffectDisplay[] ICharacterDisplay.GetStatusEffects()
    {
        List<StatusEffectDisplay> returnStatusList = new List<StatusEffectDisplay>();
        for (int i = 0; i < propertyStatusList.Count; i++)
            returnStatusList.Add(new StatusEffectDisplay{Name = propertyStatusList[i].property.GetTitle(), Description = propertyStatusList[i].property.GetDescription(), Duration = propertyStatusList[i].FormatDuration(false), DurationLong = propertyStatusList[i].property.GetStatusTooltip(true, true)});
        return returnStatusList.ToArray();
    }

    /// <summary>
    /// Always returns exactly two entries, one for each mount gear slot index, 0 and 1.
    /// </summary>
    UniGear[] ICharacterDisplay.GetEquippedGears()
    {
        UniGear[] equippedGears = new UniGear[2];
        for (int i = 0; i < 2; i++)
            equippedGears[i] = Game.game.caravan.gearHolder.GetMountGear(character, i);
        return equippedGears;
    }

    #endregion
}
