/*
 * Groups crew-combat units that share side, character, crew, prop, elite and leader flags; the
 * constructor copies these from one unit and sets the starting armed and fighting stance. The
 * tallies only accumulate, so a refresh needs ResetCounters followed by one UpdateCounters call
 * per unit, or counts double. The getters and Is* checks read those tallies. Companion fighter
 * counts keep a starting snapshot apart from the live counts, and a flag picks between them.
 * Display flags are set one way only and survive ResetCounters.
 */
using UnityEngine;

public class CrewCombatGroup{
    public CrewSide side;
    public GameCharacter gchar;
    public Crew crew;
    public Prop prop;
    public bool elite;
    public bool leader;
    public bool armed;
    /// <summary>
    /// healthyFighting and woundedFighting say whether the healthy and the wounded members fight;
    /// IsFighting is true if either is set.
    /// </summary>
    public bool healthyFighting;
    public bool woundedFighting;

    /// <summary>
    /// Rebuilt by UpdateCounters; they only grow until ResetCounters zeroes them.
    /// </summary>
    int unitCount;
    int healthyCount;
    int woundedCount;
    int takenCount;
    int deadCount;
    int combatStrength;
    int combatDefense;

    //----------- Save Companion Fight Section ------------
    private int companionFightersHealthyStart;
    /// <summary>
    /// The Start pair changes only through ResetStartingCompanionFighterCounters and
    /// UpdateStartingCompanionFighterCounters, so ResetCounters leaves it alone while clearing the
    /// live pair.
    /// </summary>
    private int companionFightersWoundedStart;
    private int companionFightersHealthy;
    private int companionFightersWounded;
    //-------------------------------

    private bool impervious;
    private bool enchanted;
    /// <summary>
    /// Nothing in this class sets these back to false, ResetCounters included.
    /// </summary>
    private bool forceShowHealthy;
    private bool forceShowTaken;
    private bool showDeadsQty;
    private bool showHealthyQty;
    private bool showTakenQty;
    public GroupStat stat;

    /// <summary>
    /// Workers start armed but not fighting. Slaves, bunk and passengers start unarmed. Other crew
    /// start armed and fighting in both circles. A player character fights only if its unit is not
    /// wounded and never in the wounded circle, while other characters fight fully. A group that is
    /// neither crew, passenger nor character keeps all three flags false.
    /// </summary>
    public CrewCombatGroup(CrewCombatUnit unit){
        side = unit.side;
        gchar = unit.gchar;
        crew = unit.crew;
        prop = unit.prop;
        elite = unit.elite;
        leader = unit.leader;

        if(IsCrew() || IsPassenger()){
            if(prop == Prop.Worker){ //workers start armed but frightened
                armed = true;
                healthyFighting = false;
                woundedFighting = false;
            } else if(prop == Prop.Slave || prop == Prop.Bunk || prop == Prop.Passenger){ //slaves passenger start frightened;
                armed = false;
                healthyFighting = false;
                woundedFighting = false;
            } else {
                armed = true;
                healthyFighting = true;            
                woundedFighting = true;
            }
        } else if(IsCharacter()){
            if(IsPlayer()){
                armed = true;
                healthyFighting = !unit.IsWounded();
                woundedFighting = false;
            } else {

                armed = true;
                healthyFighting = true;            
                woundedFighting = true;
            }
        }
    }

    /// <summary>
    /// Must run before a fresh pass of UpdateCounters, because that method only adds; the starting
    /// companion counts and the display flags survive it.
    /// </summary>
    public void ResetCounters(){
        this.unitCount = 0;
        this.healthyCount = 0;
        this.woundedCount = 0;
        this.takenCount = 0;
        this.deadCount = 0;
        this.combatStrength = 0;
        this.combatDefense = 0;
        this.companionFightersHealthy = 0;
        this.companionFightersWounded = 0;
        this.impervious = false;
        this.enchanted = false;
    }

    public void SetUnitCount(int val) => unitCount = val;

    public void SetHealthyCount(int val) => healthyCount = val;

    public void SetWoundedCount(int val) => woundedCount = val;

    public void SetTakenCount(int val) => takenCount = val;

    public void SetDeadCount(int val) => deadCount = val;

    public void ResetStartingCompanionFighterCounters(){
        this.companionFightersHealthyStart = 0;
        this.companionFightersWoundedStart = 0;
    }

    /// <summary>
    /// A unit that is neither healthy nor wounded is not counted.
    /// </summary>
    public void UpdateStartingCompanionFighterCounters(CrewCombatUnit unit){
        if(unit.IsHealthy()){
            this.companionFightersHealthyStart ++;
        } else if(unit.IsWounded()){
            this.companionFightersWoundedStart ++;
        }
    }

    /// <summary>
    /// Each unit lands in one bucket, checked in the order wounded, healthy, dead but not taken,
    /// taken; so a dead and taken unit counts only as taken. Strength and defense are added for
    /// every unit whatever its state, and one impervious or enchanted unit marks the whole group.
    /// </summary>
    public void UpdateCounters(CrewCombatUnit unit){
        unitCount ++;
        if(unit.IsWounded()) woundedCount ++;
        else if(unit.IsHealthy())  healthyCount ++;
        else if(unit.IsDead() && !unit.IsTaken()) deadCount ++;
        else if(unit.IsTaken()) takenCount ++;

        combatStrength += unit.GetCombatStrength();
        combatDefense += unit.GetDefense();
        impervious |= unit.IsImpervious();
        enchanted |= unit.IsEnchanted();

        // Live companion counts include only units in a save-companion fight, and only while
        // healthy or wounded.
        if(unit.IsSaveCompanionFight()){
            if(unit.IsHealthy()){
                this.companionFightersHealthy ++;
            } else if(unit.IsWounded()){
                this.companionFightersWounded ++;
            }
        }
    }

    public int GetUnitCount() => unitCount;

    public int GetHealthyCount() => healthyCount;

    public int GetWoundedCount() => woundedCount;

    public int GetDeadCount() => deadCount;

    public int GetTakenCount() => takenCount;

    public int GetNotDeadOrTakenCount() => healthyCount + woundedCount;

    public int GetCombatStrength() => combatStrength;

    public int GetCombatDefense() => combatDefense;

    public bool IsImpervious()  => impervious;

    public bool IsEnchanted()  => enchanted;

    /// <summary>
    /// Only armed player groups can toggle. For the healthy circle, the healthy flag flips only if
    /// healthy members exist; when there are no wounded, the wounded flag is copied from it. For
    /// example, 3 healthy and 0 wounded with both flags true turns both false. Otherwise the
    /// wounded flag flips only when wounded members exist.
    /// </summary>
    public void Toggle(bool healthyCircle){
        if(!IsArmed()) return;
        if(!IsPlayer()) return;
        if(healthyCircle){
            if(HasHealthy()) healthyFighting = !healthyFighting;
            if(HasWounded()) return;
            woundedFighting = healthyFighting; 
            return;
        }
        if(woundedCount > 0) woundedFighting = !woundedFighting; 
    }

    /// <summary>
    /// Arms the group and sets both circles fighting on either side, then tells the crew combat.
    /// Arming a crew slave group also costs a random Obedience amount drawn by Game.GetRandom(1,
    /// 3), which is negated and logged.
    /// </summary>
    public void Arm(){
        armed = true;
        healthyFighting = true;            
        woundedFighting = true;
        Game.game.crewCombat.AnyCrewForceArmed();
        if(IsCrew() && prop == Prop.Slave){
            int value = - Game.GetRandom(1, 3);
            Game.game.caravan.AddProperty(Prop.Obedience, value);
            Game.game.crewCombat.CombatLog(value.ToString() + " Obedience (arming your slaves)");
        }
    }
        

   
    public bool IsArmed() => armed;

    public bool IsFighting()  => IsHealthyFighting() || IsWoundedFighting();

    public bool IsHealthyFighting() => healthyFighting;

    public bool IsWoundedFighting() => woundedFighting;

    /// <summary>
    /// Any group that is neither character nor crew is named "Passengers".
    /// </summary>
    public string GetName(){
        if(IsCharacter()) return gchar.GameName(); 
        if(IsCrew()) return crew.GetName();
        return "Passengers";
    }

    public bool IsPlayer() => side == CrewSide.Player;

    public bool IsEnemy() => side == CrewSide.Enemy;

    /// <summary>
    /// True for an empty group too. IsWounded and IsHealthy split living groups by whether any
    /// member is wounded, so 2 healthy plus 1 wounded counts as wounded, not healthy.
    /// </summary>
    public bool IsDeadAll() => healthyCount + woundedCount == 0;

    public bool IsDeadAny() => deadCount > 0;

    public bool IsWounded() => !IsDeadAll() && woundedCount > 0;

    public bool IsHealthy() => !IsDeadAll() && woundedCount == 0;

    public bool HasWounded() => woundedCount > 0;

    public bool HasHealthy() => healthyCount > 0;

    public void ForceShowHealthy() => forceShowHealthy = true;

    public void ShowDeadsQty() => showDeadsQty = true;

    public void ShowTakenQty() => showTakenQty = true;

    public void ShowHealthyQty() => showHealthyQty = true;

    public void ForceShowTaken() => forceShowTaken = true;

    public bool IsShowDeadsQty() => showDeadsQty;

    public bool IsShowTakenQty() => showTakenQty;

    public bool IsShowHealthyQty() => showHealthyQty;

    public bool IsShowHealthy() => forceShowHealthy;

    public bool IsShowTaken() => forceShowTaken;

    public bool IsTaken() => takenCount > 0;

    public bool IsCharacter() => gchar != null;

    public bool IsCrew() => crew != null;

    public bool IsPassenger() => prop == Prop.Passenger;

    //-------- Match -------

    public bool IsMatch(Prop prop){
        // Enemy groups and character groups never match by prop.
        if(side != CrewSide.Player) return false;
        if(IsCharacter()) return false;
        if(this.prop != prop) return false;
        return true;
    }

    /// <summary>
    /// Crew and prop are not compared here, and elite and leader must equal the arguments, which
    /// default to false.
    /// </summary>
    public bool IsMatch(GameCharacter gchar, bool elite = false, bool leader = false){
        if(!IsCharacter()) return false;
        if(this.gchar != gchar) return false;
        if(this.elite != elite) return false;
        if(this.leader != leader) return false;
        return true;
    }

    public bool IsElite() => elite;

    public bool IsLeader() => leader;

    /// <summary>
    /// false returns the starting snapshot; true returns the live count from the last
    /// UpdateCounters pass.
    /// </summary>
    public int GetCompanionFightersHealthy(bool updateEnabled){
        if(!updateEnabled) return this.companionFightersHealthyStart;
        else return this.companionFightersHealthy;
    }

    public int GetCompanionFightersWounded(bool updateEnabled){
        if(!updateEnabled) return this.companionFightersWoundedStart;
        else return this.companionFightersWounded;
    }


    /// <summary>
    /// Compares the same six fields the constructor copies, so a group always matches the unit it
    /// was built from.
    /// </summary>
    public bool IsMatch(CrewCombatUnit unit){
        if(unit.side != side) return false;
        if(unit.elite != elite) return false;
        if(unit.leader != leader) return false;
        if(unit.gchar != gchar) return false;
        if(unit.crew != crew) return false;        
        if(unit.prop != prop) return false;
        return true;
    }

    //-------- Match -------

    public Sprite GetIcon(){
        // Checked in the order character, crew, passenger; a group that is none of these gets
        // null, and GetIconGray follows the same order.
        if(IsCharacter()) return gchar.character.GetIcon();
        if(IsCrew()) return crew.GetIcon();
        if(IsPassenger()) return Passenger.GetIcon();
        return null;
    }

    public Sprite GetIconGray(){
        if(IsCharacter()) return gchar.character.GetIconGray();
        if(IsCrew()) return crew.GetIconGray();
        if(IsPassenger()) return Passenger.GetIconGray();
        return null;
    }
}
