/*
 * Drives the on-screen widget for one crew combat group. It finds its child objects under a
 * Holder, links to a CrewCombatGroup, and on each Update call refreshes vibration, the timed
 * death, damage, heal and taken effects, button states, borders and the holder position. The Play
 * methods only record start and end times; the matching Update step turns each effect on while
 * Time.time is inside its window. Child circles and boxes are created here and refreshed from
 * Update, and the arm, plus and minus buttons call back into the caravan and crew combat.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CrewCircleGroup
{
    /// <summary>
    /// This is read from Game.game in the constructor, so the game's crew combat must exist before
    /// any group is built.
    /// </summary>
    CrewCombat crewCombat;

    CrewCircle healthyCircle;
    CrewCircle woundedCircle;
    CrewCircleBox healthyBox;
    CrewCircleBox woundedBox;
    CrewCircleDoubleBox strengthBox;

    bool player;
    int unitpage;
    public CrewCombatGroup crewCombatGroup;
    public CrewSlotCategory slot;

    /// <summary>
    /// The counter is shared by every instance; each TooltipInitialize call takes the next value
    /// into circleIdx, so indices are unique per call, not per group.
    /// </summary>
    static int circleIdxCount = 0;
    int circleIdx;

    GameObject root;
    public GameObject holder;
    GameObject border2HP;
    GameObject borderPurple;
    GameObject borderElite;
    GameObject borderElitePurple;
    GameObject dead;
    GameObject deathAnim;
    GameObject damageAnim;
    GameObject healAnim;
    GameObject takenAnim;
    bool killSfxPlayed;
    bool damageSfxPlayed;
    bool healSfxPlayed;
    bool takenSfxPlayed;
    /// <summary>
    /// Start times queued by PlayVibration. GetVibrationTime scans them in insertion order for the
    /// first one whose window covers the current time.
    /// </summary>
    List<float> vibrationPool;

    /// <summary>
    /// Each start/end pair marks a Time.time window. A start of 0 means the effect was never
    /// scheduled, and the Update steps test start &gt; 0 to keep it off.
    /// </summary>
    float deathAnimStart;
    float deathAnimEnd;
    float damageAnimStart;
    float damageAnimEnd;
    float healAnimStart;
    float healAnimEnd;
    float takenAnimStart;
    float takenAnimEnd;

    ButtonUI buttonArm;
    ButtonUI buttonPlus;
    ButtonUI buttonMinus;
    Tooltip tooltip;
    string uiName;
    GameObject uiHolder;

    /// <summary>
    /// These are set by StartInitialAnimation. Until then initAnimEndTime is 0, so Update snaps the
    /// holder straight to its default position.
    /// </summary>
    float initAnimStartTime;
    float initAnimEndTime;
    float initAnimStep;

    Vector3 position;
    Vector3 damageOrigScale;
    Vector3 damageOrigPosition;

    /// <summary>
    /// show gates all of Update; updateEnabled gates everything in Update after the circles.
    /// </summary>
    bool updateEnabled;
    bool show;

    /// <summary>
    /// Child paths such as Holder and Rear/Border2HP must exist, or Find returns null and the
    /// gameObject access throws. unitpage is -1 when no page is given.
    /// </summary>
    public CrewCircleGroup(GameObject root, bool player, int unitpage = -1)
    {
        crewCombat = Game.game.crewCombat;

        this.root = root;
        this.player = player;
        this.unitpage = unitpage;

        holder = root.transform.Find("Holder").gameObject;
        border2HP = holder.transform.Find("Rear/Border2HP").gameObject;
        borderElite = holder.transform.Find("Rear/BorderElite").gameObject;
        borderPurple = holder.transform.Find("Rear/BorderPurple").gameObject;
        borderElitePurple = holder.transform.Find("Rear/BorderElitePurple").gameObject;
        deathAnim = holder.transform.Find("DeathAnim").gameObject;
        damageAnim = holder.transform.Find("DamageAnim").gameObject;
        healAnim = holder.transform.Find("HealAnim").gameObject;
        takenAnim = holder.transform.Find("TakenAnim").gameObject;

        // The damage effect's original scale and position are kept so UpdateDamageAnim can set
        // them from these values each frame instead of compounding its changes.
        damageOrigScale = damageAnim.transform.localScale;
        damageOrigPosition = damageAnim.transform.localPosition;

        buttonArm = holder.transform.Find("ButtonArm").GetComponent<ButtonUI>();
        buttonArm.SetClickMethod(ArmClick);
        buttonArm.InitializeTooltip("crewcombat");

        buttonPlus = holder.transform.Find("ButtonPlus").GetComponent<ButtonUI>();
        buttonPlus.SetClickMethod(PlusClick);
        buttonPlus.InitializeTooltip("crewcombat");

        buttonMinus = holder.transform.Find("ButtonMinus").GetComponent<ButtonUI>();
        buttonMinus.SetClickMethod(MinusClick);
        buttonMinus.InitializeTooltip("crewcombat");

        dead = holder.transform.Find("Dead").gameObject;

        healthyCircle = new CrewCircle(this, holder.transform.Find("Healthy").gameObject, true);
        woundedCircle = new CrewCircle(this, holder.transform.Find("Wounded").gameObject, false);

        healthyBox = new CrewCircleBox(this, holder.transform.Find("HealthyUnits").gameObject, CircleBoxCategory.Healthy);
        woundedBox = new CrewCircleBox(this, holder.transform.Find("WoundedUnits").gameObject, CircleBoxCategory.Wounded);

        strengthBox = new CrewCircleDoubleBox(this, holder.transform.Find("Center").gameObject, CircleBoxCategory.Strength);
        
        // The Strength child is hidden; strength is shown through strengthBox, built on the Center
        // child.
        holder.transform.Find("Strength").gameObject.SetActive(false);

        border2HP.SetActive(false);
        borderPurple.SetActive(false);
        borderElite.SetActive(false);
        borderElitePurple.SetActive(false);

        buttonArm.Visible(false);
        buttonPlus.Visible(false);
        buttonMinus.Visible(false);

        dead.SetActive(false);

        deathAnimStart = 0f;
        damageAnimStart = 0f;
        healAnimStart = 0f;
        takenAnimStart = 0f;

        vibrationPool = new List<float>();
        killSfxPlayed = false;
        damageSfxPlayed = false;
        healSfxPlayed = false;
        takenSfxPlayed = false;

        updateEnabled = true;
        show = true;

        // Update runs once so the widget starts in its refreshed state. The steps in this class
        // that read crewCombatGroup return early while it is still null.
        Update();
    }

    public void StartInitialAnimation()
    {
        if (crewCombatGroup == null)
            return;

        // The start is delayed by a random 0 to 0.2 s, but the end is measured from now, so the
        // slide lasts AnimationLength minus that delay. The holder is lifted 40 to 60 units and
        // stays there until the start; Update then eases it back to zero.
        initAnimStartTime = Time.time + UnityEngine.Random.Range(0f, 0.2f);
        initAnimEndTime = Time.time + CrewCombatUI.AnimationLength;
        // The per-frame easing step for SmoothVector is picked between 0.03 and 0.04, so groups
        // settle at slightly different speeds.
        initAnimStep = UnityEngine.Random.Range(0.03f, 0.04f);
        position = GetPosition() + new Vector3(UnityEngine.Random.Range(0f, 0f), UnityEngine.Random.Range(40f, 60f), 0f);
        SetPosition(position);
    }

    public void TooltipInitialize(Tooltip tooltip, string uiName, GameObject uiHolder)
    {
        this.tooltip = tooltip;
        this.uiName = uiName;
        this.uiHolder = uiHolder;

        // Only strengthBox receives the tooltip wiring, along with root and this index.
        circleIdx = circleIdxCount++;
        strengthBox.TooltipInitialize(tooltip, uiName, root, circleIdx);
    }

    public bool IsPlayer()
    {
        return player;
    }

    public bool IsEnemy()
    {
        return !player;
    }

    public int GetPage()
    {
        return unitpage;
    }

    /// <summary>
    /// A group can be linked only once: if one is already linked, this returns false and changes
    /// nothing. The slot then picks tooltip texts. A Slave slot (unless lootGroup is set) or a
    /// Passenger slot retargets the arm button. An Outrider slot retargets the plus and minus
    /// buttons, and their disabled texts switch to the Ambush variants when the player has the
    /// attribute checked there. A Slave slot with lootGroup set keeps the default tooltips.
    /// </summary>
    public bool LinkCrewCombatGroup(CrewCombatGroup crewCombatGroup, CrewSlotCategory slot, bool lootGroup = false)
    {
        if (this.crewCombatGroup != null)
            return false;

        this.crewCombatGroup = crewCombatGroup;
        this.slot = slot;

        if(slot == CrewSlotCategory.Slave && !lootGroup)
        {
            buttonArm.UpdateTooltip(Tooltip.GetDescription("CrewCombatSlavesArmButton"));
            buttonArm.UpdateInactiveTooltip(Tooltip.GetDescription("CrewCombatSlavesArmDisabledButton"));
        }
        else if (slot == CrewSlotCategory.Passenger)
        {
            buttonArm.UpdateTooltip(Tooltip.GetDescription("CrewCombatPassengersArmButton"));
            buttonArm.UpdateInactiveTooltip(Tooltip.GetDescription("CrewCombatPassengersArmDisabledButton"));
        }
        else if (slot == CrewSlotCategory.Outrider)
        {
            buttonPlus.UpdateTooltip(Tooltip.GetDescription("CrewCombatOutriderPlusButton"));
            buttonPlus.UpdateInactiveTooltip(Tooltip.GetDescription(crewCombat.HasPlayerAttribute("recPCa6Grzm6clxrR") ? "CrewCombatOutriderPlusDisabledButtonAmbush" : "CrewCombatOutriderPlusDisabledButton"));
            buttonMinus.UpdateTooltip(Tooltip.GetDescription("CrewCombatOutriderMinusButton"));
            buttonMinus.UpdateInactiveTooltip(Tooltip.GetDescription(crewCombat.HasPlayerAttribute("recPCa6Grzm6clxrR") ? "CrewCombatOutriderMinusDisabledButtonAmbush" : "CrewCombatOutriderMinusDisabledButton"));
        }

        return true;
    }

    void SetPosition(Vector3 pos)
    {
        holder.transform.localPosition = pos;
    }

    Vector3 GetPosition()
    {
        return holder.transform.localPosition;
    }

    public GameObject GetRoot()
    {
        return root;
    }

    public GameObject GetHolder()
    {
        return holder;
    }

    void ArmClick()
    {
        if (crewCombatGroup == null)
            return;

        if (crewCombatGroup.IsCrew() || crewCombatGroup.IsPassenger())
        {
            // Crew and passenger groups need confirmation. The warning text key is the group's
            // prop followed by ArmedWarning, and ArmConfirmed is passed as the message box
            // callback; other groups arm at once.
            string clickedwarning = crewCombatGroup.prop + "ArmedWarning";
            string warning = TextTemplate.GetText(TextTemplateType.CrewCombat, clickedwarning);
            Game.game.caravan.OpenMessageBoxUI(warning, ArmConfirmed);
            return;
        }
        ArmConfirmed();
    }

    void ArmConfirmed()
    {
        // The caravan UI is invalidated before arming. crewCombatGroup is not rechecked here, so
        // this relies on ArmClick having found it non-null.
        Game.game.caravan.InvalidateUI();
        crewCombatGroup.Arm();
    }

    void PlusClick()
    {
        if (!IsButtonPlusEnabled())
            return;

        // PlusClick tests the widget's slot while MinusClick tests the linked group's prop, so
        // PlusClick needs no linked group.
        if (slot != CrewSlotCategory.Outrider)
            return;

        // Holding either Shift key moves 10 outriders per click instead of 1. All unit quantities
        // are refreshed afterwards so every widget shows the new counts.
        int qty = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        Game.game.caravan.MountOutriders(qty);
        Game.game.crewCombat.UpdateAllUnitQty();
    }

    void MinusClick()
    {
        if (crewCombatGroup == null)
            return;

        if (!IsButtonMinusEnabled())
            return;

        if (!crewCombatGroup.IsMatch(Prop.Outrider))
            return;

        int qty = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        Game.game.caravan.UnmountOutriders(qty);
        Game.game.crewCombat.UpdateAllUnitQty();
    }

    public void PlayVibration(float delay = 0f)
    {
        float startTime = Time.time + delay;
        vibrationPool.Add(startTime);
    }

    /// <summary>
    /// Returns the window of the first queued vibration that contains Time.time, with both bounds
    /// excluded; when none is active, both outputs stay 0. For example, with duration 0.5 and a
    /// start at 10.0, a call at 10.2 yields 10.0 and 10.5.
    /// </summary>
    void GetVibrationTime(out float vs, out float ve)
    {
        float duration = CrewCombatTweak.RoundAnimationVibrationDurationPerGroup;
        vs = 0f;
        ve = 0f;
        foreach (float startTime in vibrationPool)
        {
            if (Time.time > startTime && Time.time < startTime + duration)
            {
                vs = startTime;
                ve = startTime + duration;
                return;
            }
        }
    }

    void UpdateVibration()
    {
        if (crewCombatGroup == null)
            return;

        if (!crewCombat.IsFight() && !crewCombat.IsFleeFight())
            return;

        if (!crewCombat.crewCombatFightUI.IsPlayingRoundAnimations())
            return;

        float vs, ve;
        GetVibrationTime(out vs, out ve);
        // The vs > 0 test treats the zero output of GetVibrationTime as no vibration. A group
        // whose units are all dead never shakes.
        bool vibrating = vs > 0f && Time.time > vs && Time.time < ve;
        if (crewCombatGroup.IsDeadAll())
            vibrating = false;

        // The X strength is negated for the enemy side so the shake leans the other way. For a
        // player group with X strength 10, X is drawn between -5 and 10, and Y between minus and
        // plus half the Y strength. Outside a vibration the holder is set back to zero.
        float maxVibrationX = (crewCombatGroup.side == CrewSide.Enemy ? -1 : 1) * CrewCombatTweak.RoundAnimationVibrationStrengthX;
        float maxVibrationY = CrewCombatTweak.RoundAnimationVibrationStrengthY;

        Vector2 vibration = Vector2.zero;
        if (vibrating)
            vibration = new Vector2(Game.GetFloatRandom(-maxVibrationX / 2f, maxVibrationX), Game.GetFloatRandom(-maxVibrationY / 2f, maxVibrationY / 2f));

        SetPosition(vibration);
    }

    /// <summary>
    /// This only records the window and animator speed; UpdateDeathAnim shows the effect and plays
    /// the death sound once when the window opens. Each call resets the sound flag, so the next
    /// window plays the sound again.
    /// </summary>
    public void PlayKillAnim(float delay = 0f, float duration = 5f, float speed = 1f)
    {
        deathAnimStart = Time.time + delay;
        deathAnimEnd = deathAnimStart + duration;
        deathAnim.transform.GetComponent<Animator>().speed = speed;

        killSfxPlayed = false;
    }

    void UpdateDeathAnim()
    {
        if(crewCombatGroup == null)
        {
            deathAnim.SetActive(false);
            return;
        }

        // Both bounds are strict, so the effect is off at exactly the start and end times. An
        // active window also turns the full Update back on.
        bool enable = deathAnimStart > 0f && Time.time > deathAnimStart && Time.time < deathAnimEnd;

        if (enable)
            EnableUpdate(true);

        deathAnim.SetActive(enable);

        if(enable && !killSfxPlayed)
        {
            killSfxPlayed = true;
            crewCombat.crewCombatUI.PlaySfx(SfxAsset.CrewCombatDeath);
        }
    }

    public void PlayDamageAnim(float delay = 0f, float duration = 5f, float speed = 1f)
    {
        damageAnimStart = Time.time + delay;
        damageAnimEnd = damageAnimStart + duration;
        damageAnim.transform.GetComponent<Animator>().speed = speed;

        damageSfxPlayed = false;
    }

    void UpdateDamageAnim()
    {
        if (crewCombatGroup == null)
        {
            damageAnim.SetActive(false);
            return;
        }

        bool enable = damageAnimStart > 0f && Time.time > damageAnimStart && Time.time < damageAnimEnd;

        if (enable)
            EnableUpdate(true);

        damageAnim.SetActive(enable);

        // Player groups keep the original scale and position. Enemy groups get the X scale
        // mirrored and the X position shifted by 100, always computed from the saved originals.
        float sign = (IsPlayer() ? 1 : -1);
        float xPosMod = (IsPlayer() ? 0 : 100);

        damageAnim.transform.localScale = new Vector3(damageOrigScale.x * sign, damageOrigScale.y, damageOrigScale.z);
        damageAnim.transform.localPosition = new Vector3(damageOrigPosition.x + xPosMod, damageOrigPosition.y, damageOrigPosition.z);

        if (enable && !damageSfxPlayed)
        {
            damageSfxPlayed = true;
            crewCombat.crewCombatUI.PlaySfx(SfxAsset.Blood);
        }
    }

    /// <summary>
    /// Unlike the other Play methods, this sets no animator speed, and its window defaults to 1 s.
    /// </summary>
    public void PlayHealAnim(float delay = 0f, float duration = 1f)
    {
        healAnimStart = Time.time + delay;
        healAnimEnd = healAnimStart + duration;

        healSfxPlayed = false;
    }

    void UpdateHealAnim()
    {
        if (crewCombatGroup == null)
        {
            healAnim.SetActive(false);
            return;
        }

        bool enable = healAnimStart > 0f && Time.time > healAnimStart && Time.time < healAnimEnd;

        if (enable)
            EnableUpdate(true);

        healAnim.SetActive(enable);

        if (enable && !healSfxPlayed)
        {
            healSfxPlayed = true;
        }
    }

    public void PlayTakenAnim(float delay = 0f, float duration = 5f, float speed = 1f)
    {
        takenAnimStart = Time.time + delay;
        takenAnimEnd = takenAnimStart + duration;
        takenAnim.transform.GetComponent<Animator>().speed = speed;

        takenSfxPlayed = false;
    }

    void UpdateTakenAnim()
    {
        if (crewCombatGroup == null)
        {
            takenAnim.SetActive(false);
            return;
        }

        bool enable = takenAnimStart > 0f && Time.time > takenAnimStart && Time.time < takenAnimEnd;

        if (enable)
            EnableUpdate(true);

        takenAnim.SetActive(enable);

        if (enable && !takenSfxPlayed)
        {
            takenSfxPlayed = true;
        }
    }

    /// <summary>
    /// Clearing this freezes everything Update does after the circles, until an active window in
    /// one of the animation update steps turns it back on.
    /// </summary>
    public void EnableUpdate( bool enable)
    {
        updateEnabled = enable;
    }

    /// <summary>
    /// Arm is usable only when the fight UI exists, no round animation is playing, and the fight is
    /// not a flee fight.
    /// </summary>
    bool IsButtonArmEnabled()
    {
        if (crewCombat.crewCombatFightUI == null)
            return false;

        if (crewCombat.crewCombatFightUI.IsPlayingRoundAnimations())
            return false;

        if (crewCombat.IsFleeFight())
            return false;

        return true;
    }

    /// <summary>
    /// Plus is allowed only when the round is at most 1, outside flee fights and round animations,
    /// when the caravan reports an outrider can be added, and when the player lacks the attribute
    /// tested below.
    /// </summary>
    bool IsButtonPlusEnabled()
    {
        if (crewCombat.crewCombatFightUI == null)
            return false;

        if (crewCombat.IsFleeFight())
            return false;

        if (crewCombat.crewCombatFightUI.IsPlayingRoundAnimations())
            return false;

        if (crewCombat.GetRound() > 1)
            return false;

        if (!Game.game.caravan.IsButtonOutriderPlusEnabled(true))
            return false;

        if (crewCombat.HasPlayerAttribute("recPCa6Grzm6clxrR"))
            return false; // Permanent Disadvantage - Ambush

        return true;
    }

    /// <summary>
    /// These are the same gates as plus, except that the caravan check is for removing outriders
    /// and IsAmbush blocks it instead of the player attribute.
    /// </summary>
    bool IsButtonMinusEnabled()
    {
        if (crewCombat.crewCombatFightUI == null)
            return false;

        if (crewCombat.IsFleeFight())
            return false;

        if (crewCombat.crewCombatFightUI.IsPlayingRoundAnimations())
            return false;

        if (crewCombat.GetRound() > 1)
            return false;

        if (!Game.game.caravan.IsButtonOutriderMinusEnabled())
            return false;

        if (crewCombat.IsAmbush())
            return false;

        return true;
    }

    /// <summary>
    /// Hiding the holder also stops Update entirely, so effect windows that close while the widget
    /// is hidden are never seen.
    /// </summary>
    public void Show( bool show)
    {
        this.show = show;
        holder.SetActive(show);
    }

    /// <summary>
    /// The circles always receive the updateEnabled flag. Boxes, outrider button visibility,
    /// borders, the dead marker, arm button visibility and position easing run only while the flag
    /// is set, and the group-dependent part runs only once a group is linked.
    /// </summary>
    public void Update()
    {
        if (!show)
            return;

        UpdateVibration();

        UpdateDeathAnim();
        UpdateDamageAnim();
        UpdateHealAnim();
        UpdateTakenAnim();

        buttonArm.Enable(IsButtonArmEnabled());
        buttonPlus.Enable(IsButtonPlusEnabled());
        buttonMinus.Enable(IsButtonMinusEnabled());

        healthyCircle.Update(updateEnabled);
        woundedCircle.Update(updateEnabled);

        if (!updateEnabled)
            return;

        healthyBox.Update();
        woundedBox.Update();
        strengthBox.Update();

        // The outrider plus and minus buttons are visible only during a fight in round 1 while no
        // round animation plays.
        if (slot == CrewSlotCategory.Outrider)
        {
            bool playing = crewCombat.crewCombatFightUI.IsPlayingRoundAnimations();
            buttonPlus.Visible(crewCombat.IsFight() && crewCombat.GetRound() == 1 && !playing);
            buttonMinus.Visible(crewCombat.IsFight() && crewCombat.GetRound() == 1 && !playing);
        }

        if (crewCombatGroup == null)
            return;

        // round1 marks fighter or outrider groups in round 1, where an empty group is not shown as
        // dead. Example: a non-mount group with max life 2, healthy, with units present and combat
        // not ended, shows border2HP, or borderPurple if it is impervious. Elite borders depend
        // only on elite and impervious.
        bool mount = (crewCombatGroup.prop == Prop.Mount);
        bool round1 = (crewCombat.GetRound() == 1 && (crewCombatGroup.prop == Prop.Fighter || crewCombatGroup.prop == Prop.Outrider));
        bool noCount = (crewCombatGroup.GetUnitCount() == 0 && round1);
        bool isDoubleLife = CrewCombat.GetMaxLife(crewCombatGroup.prop, crewCombatGroup.gchar, crewCombatGroup.elite) >= 2;
        bool doublelife = isDoubleLife && crewCombatGroup.IsHealthy() && !crewCombat.IsEnd() && !mount && !noCount;

        border2HP.SetActive(doublelife && !crewCombatGroup.IsImpervious());
        borderPurple.SetActive(doublelife && crewCombatGroup.IsImpervious());
        borderElite.SetActive(crewCombatGroup.elite && !crewCombatGroup.IsImpervious());
        borderElitePurple.SetActive(crewCombatGroup.elite && crewCombatGroup.IsImpervious());

        dead.SetActive(crewCombatGroup.IsDeadAll() && !crewCombat.IsEnd() && !round1 && !mount);
        // The arm button is visible in a fight for unarmed groups that still have living units,
        // and never for mounts.
        buttonArm.Visible(crewCombat.IsFight() && !crewCombatGroup.armed && !crewCombatGroup.IsDeadAll() && !mount);

        // Inside the initial window the holder eases toward zero, and after the window ends it is
        // set to zero on each update. Before the delayed start neither branch runs, so the lifted
        // position holds.
        if (Time.time > initAnimStartTime && Time.time < initAnimEndTime)
        {
            InitialAnimationUpdate();
            return;
        }

        if (Time.time >= initAnimEndTime)
            SetDefaultPosition();
    }

    void InitialAnimationUpdate()
    {
        // The eased result is stored back in position, so each call continues from the last eased
        // point.
        position = Game.SmoothVector(position, Vector3.zero, initAnimStep, float.PositiveInfinity);
        SetPosition(position);
    }

    void SetDefaultPosition()
    {
        SetPosition(Vector3.zero);
    }

    /// <summary>
    /// This clears the border only until the next enabled Update, which sets it again from the
    /// group state.
    /// </summary>
    public void DisableBorder2HP()
    {
        border2HP.SetActive(false);
    }

    public void DisableBorderPurple()
    {
        borderPurple.SetActive(false);
    }
}
