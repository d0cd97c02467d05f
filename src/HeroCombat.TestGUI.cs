/*
 * Test-only debug GUI and helper coroutines for the HeroCombat component. OnGUI draws a vertical
 * column of buttons, each placed by GUIButton through ref layout coordinates. Each button drives
 * the shared combat state directly (status, selectChar, stepChar, iniCharacters, autofight)
 * through the component's other methods. GUI.enabled is reassigned before each group so a button
 * is clickable only in the matching CombatStatus. The coroutines below build the sound pools a
 * frame at a time and swap or remove character sprites by polling status until the clash phases
 * arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class HeroCombat : MonoBehaviour
{
    // ═══════════════════════════════════════════════════════════════
    // CONSTANTS
    // ═══════════════════════════════════════════════════════════════
    public static float CombatSpeed = 1.5f;
    static string heroScene = "HeroCombat";
    static int ccharUID = 1000;
    public static float clashDuration = 1.8f;
    public static float clashReturnDuration = 0.4f;
    static float zoomBase = 25f;
    public static bool HighlightUsableSkillsOnTarget = true;
    /// <summary>
    /// Starts in SimPhase.None; EndSimulate moves it to Finished and reads success, selectedSkill,
    /// selectedTarget and swapWithTarget from it.
    /// </summary>
    private SimResult simResult = new SimResult(SimPhase.None);
    private BloodShot bloodShot = new BloodShot();
    private float UIscaleSpeed = 1.2f;

    // ═══════════════════════════════════════════════════════════════
    // STATE
    // ═══════════════════════════════════════════════════════════════
    public List<CombatCharacter> characters = new List<CombatCharacter>(); // Indexed by number
    private List<Character> temporaryPlayers = new List<Character>();
    private List<Character> temporaryEnemies = new List<Character>();
    Vector2 scrollPosition = Vector2.zero;
    private List<CombatCharacter> charactersMovedDuringEvade = new List<CombatCharacter>();
    private List<TextDecale> textDecales = new List<TextDecale>();
    private List<CombatCharacter> revivedDuringClash = new List<CombatCharacter>();
    private bool appIsInFocus = true;
    private List<CombatPosition> fakeSkillTargets = new List<CombatPosition>();
    private List<CounterAttack> counterAttacks = new List<CounterAttack>();
    /// <summary>
    /// Groups an attacker, the skill it uses and its target positions; LastSkillUsed is set to null
    /// by the constructor.
    /// </summary>
    private class CounterAttackSkillInterrupt
    {
        public CombatCharacter Attacker;
        public Skill Skill;
        public List<CombatPosition> Targets;
        public Skill LastSkillUsed;

        public CounterAttackSkillInterrupt(CombatCharacter character, Skill skill, List<CombatPosition> targets)
        {
            Attacker = character;
            Skill = skill;
            Targets = targets;
            LastSkillUsed = null;
        }
    }

    // ═══════════════════════════════════════════════════════════════
    // UI (OnGUI)
    // ═══════════════════════════════════════════════════════════════

    void OnGUI()
    {
        // Unity may call OnGUI several times per frame for layout and repaint events, so every
        // call passes this guard and the checks below again.
        if (!Game.IsTest()) return;

        // Nothing is drawn while the combat is hidden or while a simulation is running.
        if (!show || simulate)
            return;
        // Deployment is updated before the input check, so it still runs when IsInputEnabled
        // returns false.
        if (showTestUI && status == CombatStatus.PlayerDeployment)
            UpdateDeployment();

        // GUI
        int fontSize = (int)(12 * Game.UIScale);
        float guiX = 0;
        float guiY = 0 * Game.UIScale;
        float guiW = 90f * Game.UIScale;
        float guiH = 20f * Game.UIScale;

        // With input disabled no button is drawn at all, not even disabled ones.
        if (!IsInputEnabled()) return;
        // Test buttons use 1.25 times the width, 112.5 at a scale of 1, and they advance guiX/guiY
        // before the buttons below.
        if (Game.IsTest())
            ShowTestButtons(ref guiX, ref guiY, guiW * 1.25f, guiH, fontSize);

        if (!showTestUI) return;
        // GUIButton takes the position by ref and advances it, so buttons appear on screen in the
        // order of these calls.
        if (GUIButton("EXIT", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[EXIT]");
            LoseCombat();
        }
        if (status == CombatStatus.PlayerDeployment)
        {
            // Deployment
            if (Game.IsTest() && GUIButton("CLEAR", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[CLEAR]");
                ClearBoard();
            }
            if (GUIButton("BEGIN", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[BEGIN]");
                // OnGUI has already returned unless Game.IsTest() is true, so this ternary picks
                // FightMode.BothAI here.
                autofight.fight = Game.IsTest() ? FightMode.BothAI : FightMode.BothPlayer;
                BeginCombat(false);
            }
            if (Game.IsTest() && GUIButton("RANDOM", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[RANDOM]");
                autofight.fight = Game.IsTest() ? FightMode.BothAI : FightMode.BothPlayer;
                RandomDeploy();
            }
            // selectChar is checked before GUIButton, so REMOVE is not drawn at all without a
            // selection.
            if (Game.IsTest() && selectChar != null && GUIButton("REMOVE", ref guiX, ref guiY, guiW, guiH, fontSize))
                KillCharacter(selectChar, CharKillType.Destroy);
        }
        else
        {
            // Main Menu
            GUI.enabled = (IsNeedPlayerInput() && (status == CombatStatus.TurnStart || status == CombatStatus.CombatEnd)) || (status == CombatStatus.CombatEnd && autofight.fight != FightMode.BothAI);
            if (GUIButton("RESTART", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[RESTART]");
                DestroyCombat();
                RestartCombat();
            }
            // Player Interactions
            GUI.enabled = IsPlayerControlCharacter(stepChar) && selectSkill == null && selectChar != null;
            if (Game.IsTest() && GUIButton("KILL", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[KILL " + selectChar.GetName() + "]");
                // The comparison is taken before the kill, so the decision to end the turn uses
                // the acting character as it was when the button was clicked.
                bool skipped = stepChar == selectChar;
                KillCharacter(selectChar, CharKillType.Instant);
                // When the acting character itself was killed, jumping to BeforeTurnEnd ends its
                // turn.
                if (skipped)
                    status = CombatStatus.BeforeTurnEnd;
            }
            if (Game.IsTest() && GUIButton("ALMOST KILL", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[ALMOST KILL " + selectChar.GetName() + "]");
                // Leaves the character at one point of vitality, so the next hit can finish it.
                selectChar.vitality = 1;
            }
            if (Game.IsTest() && GUIButton("DOWN", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[DOWN " + selectChar.GetName() + "]");
                DownCharacter(selectChar, true);
                if (stepChar == selectChar)
                    status = CombatStatus.BeforeTurnEnd;
            }
            if (Game.IsTest() && GUIButton("STUN", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[STUN " + selectChar.GetName() + "]");
                StunCharacter(selectChar);
                if (stepChar == selectChar)
                    status = CombatStatus.BeforeTurnEnd;
            }
            if (Game.IsTest() && GUIButton("IMMOB", ref guiX, ref guiY, guiW, guiH, fontSize))
            {
                CombatVerboseLog("[IMMOB " + selectChar.GetName() + "]");
                ImmobilizeCharacter(selectChar);
            }
            GUI.enabled = IsPlayerControlCharacter(stepChar) && selectSkill == null && selectChar != null && selectChar.IsActive();
            // GUIButton is evaluated before the other checks, so STEP is still drawn when the
            // character is already first or the turn is locked, and a click then does nothing.
            if (Game.IsTest() && GUIButton("STEP", ref guiX, ref guiY, guiW, guiH, fontSize) && selectChar != iniCharacters[0] && !lockturn)
            {
                CombatVerboseLog("[STEP " + selectChar.GetName() + "]");
                // Put at first position
                int index = -1;
                for (int i = 0; i < iniCharacters.Count; i++)
                    if (iniCharacters[i] == selectChar)
                    {
                        index = i;
                        break;
                    }
                if (index > -1)
                {
                    iniCharacters.RemoveAt(index);
                    // The button is looked up by the same index as the character, which relies on
                    // iniButtons being kept in the same order as iniCharacters.
                    UIInitiativeButton it = combatUI.iniButtons[index];
                    combatUI.iniButtons.Remove(it);
                    Destroy(it.buttonHolder);
                }
                // The character is inserted at the front whether or not it was found, and a new
                // icon is created for slot 0.
                iniCharacters.Insert(0, selectChar);
                combatUI.CreateNewIinitiativeIcon(selectChar, 0, false, false, false, true);
                // The icon that used to be first, now at index 1, is reset to normal scale.
                combatUI.iniButtons[1].buttonHolder.transform.localScale = new Vector3(1, 1, 1);
                // Gives the character an initiative roll 5 above the one it displaced; if
                // iniCharacters[1].inirandom is 12, selectChar gets 17.
                selectChar.inirandom = iniCharacters[1].inirandom + 5;
                // The stepping character spends an action and the displaced one gets one back,
                // keeping the counts balanced between the two.
                selectChar.actions--;
                selectChar.usedActions++;
                iniCharacters[1].actions++;
                iniCharacters[1].usedActions--;
                combatUI.MoveIniButtonsToTheirPositions(false, lockturn, true, false);
                // Hands the turn to the reordered first character and then refreshes the idle
                // animations.
                GetNextCharacter(selectChar);
                UpdateAllCharacterPassiveAnim();
            }
            GUI.enabled = true;
        }

        // Resets the enabled state left over from either branch before the common buttons.
        GUI.enabled = true;
        // Test Buttons
        // Combat
        if (Game.IsTest() && GUIButton("ADD", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[ADD]");
            // Adds one deployment slot and then rebuilds the deployment UI to match.
            InitDeployment(1, true);
            combatUI.InitDeployment();
        }
        GUI.enabled = (IsNeedPlayerInput() && status == CombatStatus.TurnStart) || (status == CombatStatus.CombatEnd && autofight.fight != FightMode.BothAI);
        if (GUIButton("NEW", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[NEW]");
            // NEW always switches to player-controlled fighting, then tears down the combat and
            // its initial placements before creating a new one.
            autofight.fight = FightMode.BothPlayer;
            DestroyCombat();
            DestroyInitialPlacements();
            NewCombat();
        }
        GUI.enabled = (IsNeedPlayerInput() && (status == CombatStatus.TurnStart || status == CombatStatus.PlayerDeployment)) || (status == CombatStatus.CombatEnd && autofight.fight != FightMode.BothAI);
        if (Game.IsTest() && GUIButton("LOAD", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[LOAD]");
            LoadDevBoard();
        }
        // SAVE, LOAD TPL, WIN and LOSE are only clickable at turn start or during deployment while
        // player input is needed.
        GUI.enabled = IsNeedPlayerInput() && (status == CombatStatus.TurnStart || status == CombatStatus.PlayerDeployment);
        if (Game.IsTest() && GUIButton("SAVE", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[SAVE]");
            SaveBoard();
        }
        GUI.enabled = IsNeedPlayerInput() && (status == CombatStatus.TurnStart || status == CombatStatus.PlayerDeployment);
        if (Game.IsTest() && GUIButton("LOAD TPL", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[LOAD TPL " + CombatTweak.LoadTemplate + "]");
            // Split() with no arguments splits on whitespace; "teamA teamB" gives name1 "teamA"
            // and name2 "teamB", and any name not given is passed as an empty string.
            string[] names = CombatTweak.LoadTemplate.Split();
            string name1 = names.Length > 0 ? names[0] : "";
            string name2 = names.Length > 1 ? names[1] : "";
            CombatTemplate team1 = CombatTemplate.FindByName(name1);
            CombatTemplate team2 = CombatTemplate.FindByName(name2);
            LoadCombatTemplate(team1, team2);
        }
        GUI.enabled = IsNeedPlayerInput() && (status == CombatStatus.TurnStart || status == CombatStatus.PlayerDeployment);
        if (Game.IsTest() && GUIButton("WIN", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[WIN]");
            // Every non-player character is destroyed before WinCombat is called.
            foreach (CombatCharacter character in characters)
                if (!character.player) KillCharacter(character, CharKillType.Destroy);
            WinCombat();
        }
        GUI.enabled = IsNeedPlayerInput() && (status == CombatStatus.TurnStart || status == CombatStatus.PlayerDeployment);
        if (Game.IsTest() && GUIButton("LOSE", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[LOSE]");
            // Every player character is destroyed before LoseCombat is called.
            foreach (CombatCharacter character in characters)
                if (character.player) KillCharacter(character, CharKillType.Destroy);
            LoseCombat();
        }
        GUI.enabled = true;
        // SIMULATE needs an active acting character; the simulation coroutine calls EndSimulate
        // when it finishes.
        if (Game.IsTest() && stepChar != null && stepChar.IsActive() && GUIButton("SIMULATE", ref guiX, ref guiY, guiW, guiH, fontSize))
        {
            CombatVerboseLog("[SIMULATE " + stepChar.GetName() + "]");
            StartCoroutine(SimulateCombat(stepChar, EndSimulate, verbose: true));
        }
    }

    /// <summary>
    /// Callback for SimulateCombat that marks the result finished and logs the chosen skill, target
    /// and swap flag, or that no step is possible.
    /// </summary>
    void EndSimulate()
    {
        simResult.phase = SimPhase.Finished;
        if (simResult.success)
            CombatVerboseLog("[EndSimulate] " + simResult.selectedSkill.GetName() + " on " + GetPositionName(simResult.selectedTarget) + " swap:" + simResult.swapWithTarget);
        else
            CombatVerboseLog("[EndSimulate]: cannot step");
    }

    // ═══════════════════════════════════════════════════════════════
    // HELPERS
    // ═══════════════════════════════════════════════════════════════
    private IEnumerator InitAudioSources(Action callback)
    {
        sfxPoolList = new List<SfxPool>();
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Confirm));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Blood));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Critical));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Move));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.SkipTurn));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Target));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.ToggleUI));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Defeated));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CombatDefeat));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CombatVictory));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.TargetHover));
        foreach (CombatCharacter cchar in characters)
        {
            // Yielding the started coroutine waits for it to finish, so characters load
            // sequentially.
            yield return StartCoroutine(cchar.character.LoadSounds());
        }
        callback();
        yield break;
    }

    /// <summary>
    /// Waits combatUI.skillPopupDelay seconds before opening the skill popup of the acting
    /// character.
    /// </summary>
    IEnumerator CreateSkillPopupStepCharDelayed()
    {
        yield return new WaitForSeconds(combatUI.skillPopupDelay);
        CreateSkillPopupStepChar();
    }

    // ANIMATIONS

    IEnumerator fightersIdleAnim(SpriteRenderer renderer, CombatCharacter cchar, string animId)
    {
        while (status != CombatStatus.ClashStart)
            yield return null;
        // A destroyed Unity object tests as false, so a renderer removed while waiting is skipped.
        if (renderer)
        {
            string aid = cchar.character.GetAssetID();
            renderer.sprite = Game.LoadSprite("Characters/" + aid + "/", aid + "-" + animId);
        }
        yield break;
    }

    /// <summary>
    /// Runs across one clash in two waits. At ClashStart it removes the idle object, hides the
    /// character sprite and deletes blood decales. At ClashEndAnim it destroys the whole container.
    /// </summary>
    IEnumerator fightersIdleAnimRepeat(GameObject idleGO, SpriteRenderer renderer, CombatCharacter cchar, string animId)
    {
        // Stops when the end of clash happens
        while (status != CombatStatus.ClashStart)
            yield return null;
        if (cchar.idleGO != null)
            Destroy(cchar.idleGO);
        if ((cchar.characterGO != null) && (cchar.characterGO.GetComponent<SpriteRenderer>() != null))
            cchar.characterGO.GetComponent<SpriteRenderer>().color = new Color(cchar.characterGO.GetComponent<SpriteRenderer>().color.r, cchar.characterGO.GetComponent<SpriteRenderer>().color.g, cchar.characterGO.GetComponent<SpriteRenderer>().color.b, 0);
        // Destroy is deferred until the end of the frame, so removing children here does not
        // disturb the ongoing iteration.
        foreach (Transform child in cchar.containerGO.transform)
            if (child.GetComponent<Decale>() != null && child.GetComponent<Decale>().bloodDecale)
                Destroy(child.gameObject);
        while (status != CombatStatus.ClashEndAnim)
            yield return null;
        // containerGO is null-checked here, while the decale loop above dereferences it without a
        // check.
        if (cchar.containerGO != null)
            Destroy(cchar.containerGO);
        yield break;
    }
}
