/*
 * Supplies the combat screen's icon helpers and small UI animations. PortraitButtons binds the
 * action buttons under one portrait once in Setup, and then on each Update decides which buttons
 * and boost states are visible from the shown character, its side and the hero combat state. The
 * GetSpriteIndex overloads map a color name plus a resist, anti-defense or sprite kind to an index
 * in the icon_combat sprite sheet. GetResistIcon, GetAntiDefenseIcon and GetSprite wrap that index
 * into a rich-text sprite tag, or return an empty string when no index is found. The coroutines
 * interpolate position, scale or image alpha each frame and tolerate their target being destroyed
 * partway through.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class CombatUI : MonoBehaviour
{
    /// <summary>
    /// Holds references to one portrait's action buttons. Setup must run before Update, because
    /// Update dereferences the fields that Setup fills.
    /// </summary>
    private class PortraitButtons
    {
        private UnityEngine.UI.Button buttonBoost;
        private UnityEngine.UI.Button buttonInfo;
        private UnityEngine.UI.Button buttonForfeit;
        private UnityEngine.UI.Button buttonSkip;
        private UnityEngine.UI.Button buttonBlock;
        private UnityEngine.UI.Button buttonEvade;

        private GameObject boostOn;
        private GameObject boostOff;
        private GameObject boostDisabled;

        /// <summary>
        /// Time.time until which the forfeit button stays visible after Skip is clicked; a value of
        /// 0 hides it at the next Update.
        /// </summary>
        private float forfeitHideTime;

        /// <summary>
        /// Children are looked up by fixed names under parent. A renamed child makes Find return
        /// null, and the GetComponent call on it then throws. Block and Evade both route to the
        /// same defenseClick.
        /// </summary>
        public void Setup(Transform parent, System.Action boostClick, System.Action forfeitClick, System.Action toggleClick, System.Action defenseClick)
        {
            buttonBoost = parent.Find("ButtonBoost").GetComponent<Button>();
            buttonForfeit = parent.Find("ButtonForfeit").GetComponent<Button>();
            buttonSkip = parent.Find("ButtonSkip").GetComponent<Button>();
            buttonInfo = parent.Find("ButtonInfo").GetComponent<Button>();
            buttonBlock = parent.Find("ButtonBlock").GetComponent<Button>();
            buttonEvade = parent.Find("ButtonEvade").GetComponent<Button>();

            boostOn = parent.Find("ButtonBoost/On").gameObject;
            boostOff = parent.Find("ButtonBoost/Off").gameObject;
            boostDisabled = parent.Find("ButtonBoost/Disabled").gameObject;

            buttonBoost.onClick.AddListener(() => boostClick());
            buttonForfeit.onClick.AddListener(() => { forfeitHideTime = 0; forfeitClick?.Invoke(); }); //don't trigger old hide timer
            // Skip invokes no callback; it only reveals Forfeit for 2.5 seconds. For example, a
            // click at Time.time 10 keeps Forfeit visible until 12.5, because Update compares
            // forfeitHideTime > Time.time on every call.
            buttonSkip.onClick.AddListener(() => {
                buttonForfeit.gameObject.SetActive(true);
                forfeitHideTime = Time.time + 2.5f;
            });
            buttonInfo.onClick.AddListener(() => toggleClick());
            buttonEvade.onClick.AddListener(() => defenseClick());
            buttonBlock.onClick.AddListener(() => defenseClick());
        }

        /// <summary>
        /// Recomputes every visibility flag from scratch on each call, so it overrides anything the
        /// click handlers set directly. A null character hides every button and all three boost
        /// states.
        /// </summary>
        public void Update(CombatUI combatUI, CombatCharacter cchar, bool isPlayerSide)
        {
            if (cchar == null)
            {
                buttonBoost.gameObject.SetActive(false);
                buttonForfeit.gameObject.SetActive(false);
                buttonSkip.gameObject.SetActive(false);
                buttonInfo.gameObject.SetActive(false);
                buttonBlock.gameObject.SetActive(false);
                buttonEvade.gameObject.SetActive(false);

                boostOn.SetActive(false);
                boostOff.SetActive(false);
                boostDisabled.SetActive(false);
                return;
            }

            if (cchar.player)
            {
                buttonBoost.gameObject.SetActive(false);

                // Skip and the timed Forfeit appear only for the character whose step it currently
                // is.
                if (cchar == combatUI.heroCombat.stepChar)
                {
                    buttonForfeit.gameObject.SetActive(forfeitHideTime > Time.time);
                    buttonSkip.gameObject.SetActive(true);
                }
                else
                {
                    buttonForfeit.gameObject.SetActive(false);
                    buttonSkip.gameObject.SetActive(false);
                }

                // A nonzero value means the boost is unavailable. On the non-player side a further
                // bit is OR'd in, so the value is always nonzero there. For example,
                // IsEnabledBoost returning 0 with isPlayerSide false gives 2, which shows only
                // boostDisabled.
                int boostdisable = combatUI.heroCombat.IsEnabledBoost();
                if (!isPlayerSide)
                    boostdisable |= 0b0010;

                // The boost button shows only on the player side. In a tutorial combat it shows
                // only while the tutorial has not disabled the combat leader.
                buttonBoost.gameObject.SetActive(isPlayerSide && (!combatUI.heroCombat.anyTutorialCombat || !Tutorial.status.disableCombatLeader));
                // Exactly one of Off, On and Disabled is active. Disabled wins when any bit is
                // set; otherwise IsBoostSkill chooses between On and Off.
                boostOff.SetActive(boostdisable == 0 && !combatUI.heroCombat.IsBoostSkill());
                boostOn.SetActive(boostdisable == 0 && combatUI.heroCombat.IsBoostSkill());
                boostDisabled.SetActive(boostdisable != 0);
            }
            else 
            {
                buttonBoost.gameObject.SetActive(false);

                // Characters on the other side get Skip and Forfeit only in a test build where
                // both sides are player-driven, and only on their own step.
                if (Game.IsTest() && combatUI.heroCombat.autofight.fight == FightMode.BothPlayer && cchar == combatUI.heroCombat.stepChar)
                {
                    buttonForfeit.gameObject.SetActive(forfeitHideTime > Time.time);
                    buttonSkip.gameObject.SetActive(true);
                }
                else
                {
                    buttonForfeit.gameObject.SetActive(false);
                    buttonSkip.gameObject.SetActive(false);
                }

                boostOn.SetActive(false);
                boostOff.SetActive(false);
                boostDisabled.SetActive(false);
            }

            buttonInfo.gameObject.SetActive(true);
            // Evade and Block are shown according to the character's defend type, but they are
            // clickable only on the player side.
            buttonEvade.gameObject.SetActive(cchar.defend == DefendType.Evade);
            buttonBlock.gameObject.SetActive(cchar.defend == DefendType.Block);

            buttonEvade.interactable = isPlayerSide;
            buttonBlock.interactable = isPlayerSide;
        }
    }

    /// <summary>
    /// The color selects a block of 30 indices (gray 0, red 1, black 2), and the resist type's
    /// CombatSprite value is the offset within that block. For example, red Fire gives 30 +
    /// (int)CombatSprite.Fire. Unknown colors and unlisted resist types return -1.
    /// </summary>
    public static int GetSpriteIndex(EffectResistType resisttype, string color)
    {
        int idx = 0;
        if (color == "gray")        idx = 0;
        else if (color == "red")    idx = 1;
        else if (color == "black")  idx = 2;
        else return -1;

        CombatSprite cs = CombatSprite.Unknown;
        switch (resisttype)
        {
            case EffectResistType.Bleed:
                cs = CombatSprite.Bleed;
                break;
            case EffectResistType.Cold:
                cs = CombatSprite.Cold;
                break;
            case EffectResistType.Electric:
                cs = CombatSprite.Electric;
                break;
            case EffectResistType.Fire:
                cs = CombatSprite.Fire;
                break;
            case EffectResistType.Impediment:
                cs = CombatSprite.Impediment;
                break;
            case EffectResistType.Magic:
                cs = CombatSprite.Magic;
                break;
            case EffectResistType.Mind:
                cs = CombatSprite.Mind;
                break;
            case EffectResistType.Poison:
                cs = CombatSprite.Poison;
                break;
            default:
                return -1;
        }

        return idx * 30 + (int)cs;
    }

    /// <summary>
    /// Uses the same block layout as the resist overload, for the seven listed anti-defense kinds;
    /// anything else, including None, gives -1.
    /// </summary>
    public static int GetSpriteIndex(SkillAntiDefense antiDefense, string color)
    {
        int idx = 0;
        if (color == "gray") idx = 0;
        else if (color == "red") idx = 1;
        else if (color == "black") idx = 2;
        else return -1;

        CombatSprite cs = CombatSprite.Unknown;
        switch (antiDefense)
        {
            case SkillAntiDefense.Accurate:
                cs = CombatSprite.Accurate;
                break;
            case SkillAntiDefense.ArmorPiercing:
                cs = CombatSprite.ArmorPiercing;
                break;
            case SkillAntiDefense.Incorporeal:
                cs = CombatSprite.Incorporeal;
                break;
            case SkillAntiDefense.Overpowering:
                cs = CombatSprite.Overpowering;
                break;
            case SkillAntiDefense.Overwhelming:
                cs = CombatSprite.Overwhelming;
                break;
            case SkillAntiDefense.Penetrating:
                cs = CombatSprite.Penetrating;
                break;
            case SkillAntiDefense.Precise:
                cs = CombatSprite.Precise;
                break;
            default:
                return -1;
        }

        return idx * 30 + (int)cs;
    }

    /// <summary>
    /// Also accepts "custom" as a fourth block starting at 90, and uses any CombatSprite except
    /// Unknown directly as the offset.
    /// </summary>
    public static int GetSpriteIndex(CombatSprite cs, string color)
    {
        int idx = 0;
        if (color == "gray") idx = 0;
        else if (color == "red") idx = 1;
        else if (color == "black") idx = 2;
        else if (color == "custom") idx = 3;
        else return -1;

        if (cs == CombatSprite.Unknown)
            return -1;

        return idx * 30 + (int)cs;
    }

    /// <summary>
    /// Produces a rich-text sprite tag for the icon_combat sheet. It returns an empty string for
    /// None or for any pair GetSpriteIndex rejects, so callers can concatenate the result
    /// unconditionally.
    /// </summary>
    public static string GetResistIcon(EffectResistType resisttype, string color)
    {
        if (resisttype == EffectResistType.None)
            return "";

        int idx = GetSpriteIndex(resisttype, color);
        if (idx == -1)
            return "";

        return "<sprite=\"icon_combat\" index="+idx+">";
    }

    /// <summary>
    /// Returns the standalone sprite from resistIcons rather than a text tag; None and unlisted
    /// types yield null.
    /// </summary>
    public static Sprite GetResistIcon(EffectResistType resist)
    {
        switch(resist)
        {
            case EffectResistType.Impediment:
                return resistIcons.imped;
            case EffectResistType.Bleed:
                return resistIcons.bleed;
            case EffectResistType.Poison:
                return resistIcons.poison;
            case EffectResistType.Magic:
                return resistIcons.magic;
            case EffectResistType.Fire:
                return resistIcons.fire;
            case EffectResistType.Cold:
                return resistIcons.cold;
            case EffectResistType.Electric:
                return resistIcons.electric;
            case EffectResistType.Mind:
                return resistIcons.mind;
        }

        return null;
    }

    /// <summary>
    /// Unlisted categories yield null.
    /// </summary>
    public static Sprite GetEffectCategoryIcon(EffectCategory category)
    {
        switch (category)
        {
            case EffectCategory.Buff:
                return effectCategoryIcons.buff;
            case EffectCategory.Debuff:
                return effectCategoryIcons.debuff;
            case EffectCategory.DOT:
                return effectCategoryIcons.dot;
            case EffectCategory.HOT:
                return effectCategoryIcons.dot;
            case EffectCategory.Imped:
                return effectCategoryIcons.imped;
        }

        return null;
    }

    /// <summary>
    /// Mirrors the string GetResistIcon for anti-defense values, returning "" for None or an
    /// unmapped value.
    /// </summary>
    public static string GetAntiDefenseIcon(SkillAntiDefense antiDefense, string color)
    {
        if (antiDefense == SkillAntiDefense.None)
            return "";

        int idx = GetSpriteIndex(antiDefense, color);
        if (idx == -1)
            return "";

        return "<sprite=\"icon_combat\" index=" + idx + ">";
    }

    /// <summary>
    /// With no forcecolor, only Buff, DOT and Impediment (custom) and Debuff (red) get a default
    /// color. Every other sprite keeps the empty color, which GetSpriteIndex rejects, so the result
    /// is "". A non-empty forcecolor replaces these defaults.
    /// </summary>
    public static string GetSprite(CombatSprite cs, string forcecolor = "")
    {
        string color = forcecolor;

        if(color.Length == 0)
        {
            switch(cs)
            {
                case CombatSprite.Buff:
                    color = "custom";
                    break;
                case CombatSprite.Debuff:
                    color = "red";
                    break;
                case CombatSprite.DOT:
                    color = "custom";
                    break;
                case CombatSprite.Impediment:
                    color = "custom";
                    break;
            }
        }

        int idx = GetSpriteIndex(cs, color);
        if (idx != -1)
            return "<sprite=\"icon_combat\" index=" + idx + ">";

        return "";
    }

    /// <summary>
    /// The flag makes overlapping calls end at once. Only the first of several requests within the
    /// 1.5 second wait leads to UpdateInitiative, which runs after the wait.
    /// </summary>
    public IEnumerator UpdateInitiativeOnTime()
    {
        if (!temporaryDisplayHappens)
        {
            temporaryDisplayHappens = true;
            yield return new WaitForSeconds(1.5f);
            temporaryDisplayHappens = false;
            UpdateInitiative();
        }
    }

    /// <summary>
    /// Gear is locked during an ambush crew combat or after its first round. It is also locked for
    /// characters that heroCombat marks as temporary, even outside crew combat.
    /// </summary>
    public bool IsGearLocked(Character character)
    {
        if (game.crewCombat.IsRunning())
        {
            if (game.crewCombat.IsAmbush())
                return true;

            if(game.crewCombat.GetRound() > 1)
                return true;
        }

        if (heroCombat.IsTemporary(character))
            return true;

        return false;
    }

    /// <summary>
    /// Fills defaults for fields declared in other parts of the class; currentFormationIdx starts
    /// at -1 rather than at a valid index.
    /// </summary>
    public CombatUI()
    {
        colorTable = new List<Color>();
        colorTable.Add(new Color(138f / 255f, 38f / 255f, 38f / 255f, 1f));    //Red
        colorTable.Add(new Color(0f / 255f, 0f / 255f, 0f / 255f, 1f));    //Black
        colorTable.Add(new Color(66f / 255f, 110f / 255f, 48f / 255f, 1f));    //Green
        colorTable.Add(new Color(138f / 255f, 38f / 255f, 38f / 255f, 1f));

        initiativeIconBound = 140f;
        initiative_BIG_IconBound = 150f;
        initiative_IconScale = 1f;
        initiative_BIG_IconScale = 1.3f;

        firstIniIconPosition = new Vector3(0f, 0f, 0f);

        standardIconActionTime = 0.3f;

        centerVelocity = Vector3.zero;

        currentFormationIdx = -1;
    }

    /// <summary>
    /// Moves the element's local position from where it starts to aimPos over duration seconds,
    /// then snaps exactly to aimPos so frame timing cannot leave it short. The per-step null checks
    /// stop it from touching an element destroyed while the coroutine waits. A duration of 0 or
    /// less skips the loop and snaps immediately.
    /// </summary>
    public IEnumerator MoveUIelementOverTime(GameObject UiElement, Vector3 aimPos, float duration)
    {
        if (UiElement != null)
        {
            Vector3 startingPos = UiElement.transform.localPosition;
            float t = 0.0f;
            while (t < duration)
            {
                if (UiElement != null)
                    UiElement.transform.localPosition = Vector3.Lerp(startingPos, aimPos, t / duration);
                yield return null;
                t += Time.deltaTime;
            }
            if (UiElement != null)
                UiElement.transform.localPosition = aimPos;
        }
        yield break;
    }

    /// <summary>
    /// Reads only the x component of the current scale as the start and writes a uniform scale, so
    /// an unevenly scaled object becomes uniform from the first frame.
    /// </summary>
    public IEnumerator ModifyAimSizeOverTime(GameObject go, float aimSize, float time)
    {
        if (go != null)
        {
            float initSize = go.transform.localScale.x;
            float y = 0.0f;
            while (y < time)
            {
                float thetime = Mathf.Lerp(initSize, aimSize, (y / time));
                if (go != null) go.transform.localScale = new Vector3(thetime, thetime, thetime);
                yield return null;
                y += Time.deltaTime;
            }
            if (go != null) go.transform.localScale = new Vector3(aimSize, aimSize, aimSize);
        }
        yield break;
    }

    /// <summary>
    /// Fades only the Image alpha, keeping its current RGB on each frame, and finishes by setting
    /// alpha exactly to aimValue.
    /// </summary>
    public IEnumerator ModifyBarVisualOverTime(GameObject go, float aimValue, float time, bool destroyAfter = false, bool startAnother = false)
    {
        if (go != null)
        {
            Color initCol = go.GetComponent<Image>().color;
            float y = 0.0f;
            while (y < time)
            {
                float thetime = Mathf.Lerp(initCol.a, aimValue, (y / time));
                if (go != null) go.GetComponent<Image>().color = new Color(go.GetComponent<Image>().color.r, go.GetComponent<Image>().color.g, go.GetComponent<Image>().color.b, thetime);
                yield return null;
                y += Time.deltaTime;
            }
            if (go != null)
                go.GetComponent<Image>().color = new Color(go.GetComponent<Image>().color.r, go.GetComponent<Image>().color.g, go.GetComponent<Image>().color.b, aimValue);
            if (startAnother)
            {
                if (go != null)
                {
                    // Chains a fade to alpha 0 lasting 1 - time seconds. With time 0.3 the second
                    // fade takes 0.7 seconds; with time 1 or more its loop is skipped and alpha is
                    // set to 0 at once.
                    StartCoroutine(this.ModifyBarVisualOverTime(go, 0.0f, 1f - time, false, false));
                }
            }
            if (destroyAfter)
            {
                //wait for changeVisual to emerge
                yield return new WaitForSeconds(0.3f);
                // Destroys the parent of go rather than go itself, so the whole containing element
                // disappears.
                if (go != null)
                    Destroy(go.transform.parent.gameObject);
            }
        }        
        yield break;
    }
}
