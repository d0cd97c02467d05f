/*
 * Models one participant in crew combat: a game character, a crew member, or a bare property such
 * as a passenger, each with integer life measured against maxlife. Life falls through Damage, Kill
 * and Take and rises through AddLife, HealToMax and Heal. Kill and Heal also add or remove crew
 * and passengers from the caravan, change enemy mount counts and update the owning group's stat
 * counters. Heal and SetCompanionFight use group without a null check, so group must be set before
 * they run. Strength and defense depend on the unit's kind and shrink when it is wounded, and the
 * methods that change state finish with Property.ClampAll.
 */
using System.Linq;
using UnityEngine;

public class CrewCombatUnit
{
    /// <summary>
    /// Owning group. It supplies the name, the armed state, the fighting stances and the stat
    /// counters that Damage, Kill and Heal update.
    /// </summary>
    public CrewCombatGroup group;

    public CrewSide side;
    public GameCharacter gchar;
    public Crew crew;
    public Prop prop;
    public bool elite;
    public bool leader;

    /// <summary>
    /// Life ceiling taken from CrewCombat.GetMaxLife; the wounded threshold is half of it.
    /// </summary>
    public int maxlife;

    public int life;
    public bool taken;

    /// <summary>
    /// For crew units this is a draw from the crew's supplyEquivalent; the other constructors set
    /// it to zero.
    /// </summary>
    public int supply;

    public bool companionFight;
    public bool saveCompanionFight;

    /// <summary>
    /// The character constructor sets this to -1, while the other constructors leave it at 0.
    /// </summary>
    public int companionFightVit;
    /// <summary>
    /// While this is non-zero, each Kill removes this much Grit from the caravan.
    /// </summary>
    public int gritsubIfKilled;

    public CrewCombatUnit(GameCharacter gchar, bool elite = false, bool leader = false)
    {
        // The side follows whether the character is the player, and player-side characters are
        // given the Companion property.
        side = (gchar.IsPlayer() ? CrewSide.Player : CrewSide.Enemy);
        this.gchar = gchar;
        this.elite = elite;
        this.leader = leader;
        if (side == CrewSide.Player)
            prop = Prop.Companion;
        // Characters look up maxlife with Prop.None, the character itself and the elite flag.
        maxlife = CrewCombat.GetMaxLife(Prop.None, gchar, elite);

        life = maxlife;
        taken = false;
        companionFightVit = -1;

        // Life starts full and is then lowered to match the character's current health.
        UpdateLifeFromVitality();

        supply = 0;

        Property.ClampAll();
    }

    public CrewCombatUnit(Crew crew)
    {
        side = CrewSide.Player;
        this.crew = crew;
        prop = crew.property.prop;
        // Crew and property units look up maxlife by property alone, with no character.
        maxlife = CrewCombat.GetMaxLife(prop, null);

        life = maxlife;
        taken = false;

        supply = crew.supplyEquivalent.GetRandomInt();

        Property.ClampAll();
    }

    /// <summary>
    /// Property-only unit with neither a character nor crew, so the kind checks treat it as a
    /// passenger or as nothing, and it falls to the passenger branch or to zero.
    /// </summary>
    public CrewCombatUnit(Prop prop)
    {
        side = CrewSide.Player;
        this.prop = prop;
        maxlife = CrewCombat.GetMaxLife(prop, null);
        life = maxlife;
        taken = false;

        supply = 0;

        Property.ClampAll();
    }

    public int GetCompanionFightVit()
    {
        return companionFightVit;
    }

    public bool IsCompanionFight()
    {
        return companionFight;
    }

    public bool IsSaveCompanionFight()
    {
        return saveCompanionFight;
    }

    public void SetSaveCompanionFight(bool active = true)
    {
        saveCompanionFight = active;
    }

    /// <summary>
    /// From now on strength and defense read as zero and the heal methods and Take do nothing; the
    /// group is told so that its companion-fighter counters include this unit.
    /// </summary>
    public void SetCompanionFight()
    {
        companionFight = true;
        group.UpdateStartingCompanionFighterCounters(this);
    }

    public string GetName()
    {
        return group.GetName();
    }

    /// <summary>
    /// Maps character health onto combat life. Hurt or Wounded scales maxlife by vitality rate, so
    /// with maxlife 6 and rate 0.5 the result is 3.
    /// </summary>
    public void UpdateLifeFromVitality()
    {
        if (!IsCharacter())
            return;

        // Health values not listed below leave life unchanged.
        switch (gchar.GetHealth())
        {
            case Health.SeverelyWounded:
            case Health.MortallyWounded:
            case Health.MarkedToKill:
                life = 0;
                break;
            case Health.Hurt:
            case Health.Wounded:
                life = Mathf.RoundToInt(gchar.GetVitalityRate() * maxlife);
                break;
            case Health.Maximum:
            case Health.AnyHurt:
                life = maxlife;
                break;
        }

        Property.ClampAll();
    }

    public bool IsCharacter()
    {
        return gchar != null;
    }

    public bool IsPlayerCharacter()
    {
        return (side == CrewSide.Player) && IsCharacter();
    }

    public bool IsEnemyCharacter()
    {
        return (side == CrewSide.Enemy) && IsCharacter();
    }

    public bool IsCrew()
    {
        return (crew != null);
    }

    public bool IsPassenger()
    {
        return (prop == Prop.Passenger);
    }

    public bool IsElite()
    {
        return elite;
    }

    public bool IsLeader()
    {
        return leader;
    }

    public bool IsHealthy()
    {
        return (!IsDead() && !IsWounded());
    }

    public bool IsWounded()
    {
        // Uses the integer half of maxlife: with maxlife 5 the threshold is 2, so life 2 is
        // wounded and life 3 is healthy.
        return (!IsDead() && (life <= (maxlife / 2)));
    }

    public bool IsDead()
    {
        // A taken unit counts as dead whatever its life.
        return ((life <= 0) || IsTaken());
    }

    public bool IsNotHealtyOrTaken()
    {
        // True for wounded or dead units that were not taken.
        return (!IsHealthy() && !IsTaken());
    }

    public bool IsTaken()
    {
        return taken;
    }

    /// <summary>
    /// Turns the hero's combat outcome into unit damage. With maxlife 6 and life 6, a hurt and
    /// wounded hero drops life to 5 and then to 4, because 5 is still above the threshold 3; a
    /// severe wound kills outright.
    /// </summary>
    public void UpdateStatsFromHeroCombat(CombatCharacter cchar)
    {
        if (cchar == null)
            return;

        // Because of the life > 2 guard, hurt alone never takes life below 2.
        if (cchar.IsHurtInCombat() && (life > 2))
            Damage();

        if (cchar.IsWoundedInCombat() && !IsWounded())
            Damage();

        if (cchar.IsSeverelyWoundedInCombat())
            Kill();

        Property.ClampAll();
    }

    /// <summary>
    /// Adds one life up to maxlife; companion-fight units keep their life as it is.
    /// </summary>
    public void AddLife()
    {
        if (IsCompanionFight())
            return;
   
        life++;
        if (life > maxlife)
            life = maxlife;

        Property.ClampAll();
    }

    public void HealToMax()
    {
        if (IsCompanionFight())
            return;

        life = maxlife;

        Property.ClampAll();
    }

    public bool CanFight()
    {
        if (IsDead())
            return false;

        if (!group.IsArmed())
            return false;

        return true;
    }

    /// <summary>
    /// A living unit in an armed group fights only if the group's stance for its condition, healthy
    /// or wounded, allows it.
    /// </summary>
    public bool IsFighting()
    {
        if (!CanFight())
            return false;

        if (IsHealthy() && group.IsHealthyFighting())
            return true;

        if (IsWounded() && group.IsWoundedFighting())
            return true;

        return false;
    }

    /// <summary>
    /// Strength is chosen by kind in the order character, crew, passenger average, then scaled by
    /// WoundedCSFactor when wounded; dead and companion-fight units give zero.
    /// </summary>
    public int GetCombatStrength()
    {
        if (IsDead())
            return 0;

        if (IsCompanionFight())
            return 0;

        int cs = 0;
        if (IsCharacter())
            cs = gchar.GetCombatStrength(IsElite(), IsLeader());
        else if (IsCrew())
            cs = crew.GetCombatStrength();
        else if (IsPassenger())
            cs = Game.game.caravan.passengerHolder.GetAvgPassengerCombatStrength();

        if (IsWounded())
            cs = Mathf.RoundToInt(cs * CrewCombatTweak.WoundedCSFactor);

        return cs;
    }

    public int GetDefense()
    {
        if (IsDead())
            return 0;

        if (IsCompanionFight())
            return 0;


        int def = 0;
        if (IsCharacter())
            def = gchar.GetDefense(IsElite(), IsLeader());
        else if (IsCrew())
            def = crew.GetDefense();
        else if (IsPassenger())
            def = Game.game.caravan.passengerHolder.GetAvgPassengerDefense();

        if (IsWounded())
            def = Mathf.RoundToInt(def * CrewCombatTweak.WoundedDefFactor);

        // Impervious units keep at least 1 defense when the computed value is zero.
        if ((def == 0) && IsImpervious())
            def += 1;

        return def;
    }

    /// <summary>
    /// Doubled defense plus half the strength, with a floor of 4: defense 3 and strength 4 give 8,
    /// while defense 0 and strength 2 give 1, raised to 4.
    /// </summary>
    public int GetDefenseAgainstTake()
    {
        return Mathf.Max(Mathf.RoundToInt((GetDefense() * 2) + (GetCombatStrength() / 2f)), 4);
    }

    public bool IsEnchanted()
    {
        // Characters answer for themselves. Crew units count as enchanted under a caravan-wide
        // status, or else under the armed-crew or the general caravan enchantment, depending on
        // their property.
        if (IsCharacter())
            return gchar.IsEnchanted();
        if (IsCrew())
        {
            if (Game.game.caravan.HasStatus(Property.GetEnchanted()))
                return true;
            if (((prop == Prop.Fighter) || (prop == Prop.Outrider) || (prop == Prop.Scout)) && Game.game.caravan.IsEnchantedArmedCrew())
                return true;
            if (((prop == Prop.Slave) || (prop == Prop.Worker) || (prop == Prop.Passenger)) && Game.game.caravan.IsEnchanted())
                return true;
        }

        return false;
    }

    public bool IsImpervious()
    {
        if ((side == CrewSide.Enemy) ? Game.game.crewCombat.HasEnemyAttribute("recq5tm9JEFvlcgUB") : Game.game.crewCombat.HasPlayerAttribute("recq5tm9JEFvlcgUB")) // imp perk
            return true;

        if (IsCharacter())
        {
            if (gchar.perks.HasPerk(Perk.GetImpervious()))
                return true;
            return false;
        }
        return false;
    }

    /// <summary>
    /// Removes one life and returns false only when life is already zero. Reaching zero runs Kill,
    /// and a player character at half life or below is set to Wounded.
    /// </summary>
    public bool Damage()
    {
        if (life == 0)
            return false;

        if (group == null || group.stat == null)
            Debug.Log("unit without group stat: " + gchar.GetName());
        else group.stat.damageCount++;

        life--;
        if (life == 0)
            Kill();
        else if (IsWounded() && IsCharacter() && (side == CrewSide.Player)) 
            gchar.SetHealth(Health.Wounded, true);

        Property.ClampAll();
        
        return true;
    }

    /// <summary>
    /// Sets taken before Kill so that the group stat records a take rather than a kill.
    /// </summary>
    public void Take()
    {
        if (IsCompanionFight())
            return;

        taken = true;
        Kill();
    }

    /// <summary>
    /// Zeroes life, charges grit and updates stats, then acts by kind: player characters become
    /// severely wounded, crew leave the caravan and passengers leave the fighter pool. With
    /// duringheal set, the death is tallied separately and the demand updates are skipped.
    /// </summary>
    public bool Kill(bool duringheal = false)
    {
        life = 0;

        if (gritsubIfKilled != 0)
            Game.game.caravan.AddProperty(Prop.Grit, -gritsubIfKilled, false);

        if (group == null || group.stat == null)
        {
            Debug.Log("unit without group stat: " + gchar.GetName());
        }
        else
        {
            if (taken)
                group.stat.takenCount++;
            else
                group.stat.killCount++;
        }

        CrewCombat cc = Game.game.crewCombat;


        if (IsCharacter() && (side == CrewSide.Player))
        {
            gchar.SetHealth(Health.SeverelyWounded, true);
        }
        else if (IsCrew())
        {
            Game.game.caravan.AddCrew(prop, -1);

            if (prop == Prop.Outrider)
            {
                // Outside healing, a GetRandom(0, 100) roll below 75 leaves a mount the enemy can
                // reclaim. A higher roll counts a dead mount unless either listed enemy attribute
                // is present, and during healing the mount always counts as dead.
                if (Game.GetRandom(0, 100) < 75 && !duringheal)
                {
                    Game.game.crewCombat.CombatLogDebug("One mount survived after it's rider died and fallen on the enemies hands [-1 Outrider +1 Mount to enemyprop]");
                    cc.enemyProp.reclaimableMounts += 1;
                }
                else if(!duringheal)
                {
                    if(!cc.HasEnemyAttribute("recuUgfy7PXSLHDyv") && !cc.HasEnemyAttribute("recVN3xhxic8sDT26"))
                        Game.game.crewCombat.enemyProp.deadMounts += 1; 
                }
                else
                {
                    Game.game.crewCombat.CombatLogDebug("Both fighter and mount died  [-1 Outrider  +1 deadmount]");
                    Game.game.crewCombat.enemyProp.deadMounts += 1;
                }
            }


            // Crew deaths during healing get their own tally; other crew deaths can add to the
            // enemy's fulfilled demand, scaled by demandEqualiser.
            if (duringheal)
            {
                group.stat.killDuringHeal++;
                Game.game.crewCombat.CombatLogDebug(Game.game.caravan.FindProperty(prop).GetName() + "-1");
            }
            else
            {
                if (cc.HasEnemyAttribute("recIylqNd2SVjjoJb"))
                    cc.fulfilledDemand += Mathf.RoundToInt(1 * cc.demandEqualiser);

                if (cc.HasEnemyAttribute("recpjS1O15WGBP6gI") && (prop == Prop.Outrider) && !taken) // fulfill demand mounts for non taken kills
                    cc.CalculateFulFilledDemand(prop);
            }
        }
        else if (IsPassenger())
        {
            Game.game.caravan.passengerHolder.RemoveFighter(1);
        }

        

        Property.ClampAll();
        return true;
    }

    /// <summary>
    /// Returns whether anything was healed. healDead allows reviving dead crew and passengers,
    /// while characters heal through their own health model and always report true.
    /// </summary>
    public bool Heal(bool healDead, CriticalTestResult result, int _usemedkitChance = 100)
    {
        if (IsCompanionFight())
            return false;

        int usemedkitChance = _usemedkitChance != 100 ? CrewCombatTweak.UseMedkitChance : 100;

        int addedHP = 0;
        bool healed = false;
        if (IsCharacter())
        {
            // Life and health are saved first so the outcome can be classed as a revival or a
            // wound heal.
            var before = life;
            Health healthBefore = gchar.GetHealth(); 

            gchar.Heal(result, true, ref addedHP);
            gchar.UpdateVitalityFromHealth(false);
     
            UpdateLifeFromVitality();

            // Health is compared by enum order. A rise from mortal or severe wounds counts as a
            // revival and takes back one recorded kill.
            if ((gchar.GetHealth() > healthBefore) && (healthBefore == Health.MortallyWounded || healthBefore == Health.SeverelyWounded))
            {
                group.stat.healFromDeadCount++;
                group.stat.killCount--;
            }
            else if (life > before)
                group.stat.healFromWoundedCount++;
            healed = true;
        }
        else if (IsCrew())
        {
            if (IsDead() && healDead)
            {
                HealToMax();
                // Revival puts back the crew member that Kill removed from the caravan.
                Game.game.caravan.AddCrew(prop, 1, false, false, 0, 0, false);

                group.stat.healFromDeadCount++;
                group.stat.killCount--;
                
                // A revived outrider returns its mount, so the enemy loses one reclaimable mount.
                if (prop == Prop.Outrider)
                    Game.game.crewCombat.enemyProp.reclaimableMounts -= 1;

                healed = true;
            }
            else if (IsWounded())
            {
                // Living wounded crew are restored to full without changing caravan counts.
                HealToMax();
                group.stat.healFromWoundedCount++;
                healed = true;
            }
        }
        else if (IsPassenger())
        {
            if (IsDead() && healDead)
            {
                HealToMax();
                // Undoes Kill, which removed one fighter from the passenger pool.
                Game.game.caravan.passengerHolder.AddFighter(1);
                group.stat.healFromDeadCount++;
                group.stat.killCount--;
                healed = true;
            }
            else if (IsWounded())
            {
                HealToMax();
                group.stat.healFromWoundedCount++;
                healed = true;
            }
        }

        // A medkit is used only after a successful heal, and only if Game.Test passes on the
        // chosen chance.
        if (healed && Game.Test(usemedkitChance))
            Game.game.crewCombat.UseMedkit();

        Property.ClampAll();
        return healed;
    }
}
