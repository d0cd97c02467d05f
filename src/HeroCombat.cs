/*
 * Runs a turn-based combat scene in Unity; this part of the partial class covers setup and
 * teardown, input gating, formation loading, background and decal visuals, and character sprite
 * animation. LoadResources must run before any decal method, because it fills decaleObjects with
 * one empty DecaleObject per DecaleType, and every Add…Decale call reads from that list through
 * GetDecaleObjects or GetDecaleObject. Effect decals are placed at a character's blood, head or
 * projectile pivot, which CalculatePivotPosition converts from normalized sprite coordinates into
 * local units. While simulate is set, text decals and animation changes are skipped, so a
 * simulated combat produces none of these visuals. Input helpers all check the same gates: global
 * input disabled, a pending Invoke, and IsInputEnabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class HeroCombat : MonoBehaviour {
    public CombatUI combatUI;

    const int MAX_LAYERS_PER_ANIM = 100;

    /// <summary>
    /// Each nonzero value is a distinct power of two, so these can be combined with bitwise OR and
    /// tested with AND; RF_AVAIL is zero, meaning no flag is set.
    /// </summary>
    public const int
        RF_AVAIL = 0,
        RF_NULL = 1,
        RF_ENEMY = 2,
        RF_ROUND = 4,
        RF_PERK = 8,
        RF_COST = 16,
        RF_TARGET = 32,
        RF_BOOSTMAX = 64,
        RF_DEAD = 128,
        RF_NONE = 32768;

    public CombatResult combatResult;
    public HeroCombat simCombat;
    /// <summary>
    /// When true, SetAnimPhase, CharacterSetPassiveAnim and AddTextDecale return at once, so no
    /// sprites or floating text are created.
    /// </summary>
    public bool simulate;
    bool isPlayerSimulate;

    public bool showTestUI;
    public bool tutorialCombat1;
    public bool tutorialCombat2;
    public bool anyTutorialCombat;

    bool pauseAI;

    public CombatTemplate enemyTemplate;
    public CombatTemplate playerTemplate;

    public CombatBack combatBack;
    CombatBack activeCombatBack;

    GameObject normalBackground;
    GameObject blurBackground;
    /// <summary>
    /// Resets simulation, exit state, templates, background and the autofail timer so each new
    /// combat component starts from a known state, whatever the Inspector held.
    /// </summary>
    void Awake() {
        simulate = false;
        onExiting = false;
        enemyTemplate = null;
        playerTemplate = null;
        combatBack = null;

        autofailTime = 0;
    }

    public Game game;
    public CombatBoard combatBoard;

    List<DecaleObject> decaleObjects; // decales

    /// <summary>
    /// Perspective projection by division by depth: for p=10, x=2, y=4, z=5 it returns (4, 8, 0). z
    /// must be nonzero, or the float division yields infinity or NaN.
    /// </summary>
    Vector3 BoardProjections(float p, float x, float y, float z) {
        float tX = p * x / z;
        float tY = p * y / z;
        return new Vector3(tX, tY, 0);
    }

    bool onExiting;
    /// <summary>
    /// Sets the global phase to UnloadingCombat first, then stops sound and music, closes the UI,
    /// destroys the simulation component and this component, and unloads the combat scene
    /// asynchronously.
    /// </summary>
    public void Kill() {
        Console.Debug("[ENDCOMBAT]");
        Game.phase = GamePhase.UnloadingCombat;
        game.caravan.CloseTutorialUI();
        DestroySounds();
        game.sound.StopMusic();

        if (combatUI != null) combatUI.Kill();
        Destroy(simCombat);
        Destroy(this);
        SceneManager.UnloadSceneAsync(heroScene);
    }

    bool invulnerability;

    public bool lockturn;

    TestAttack testAttack;

    bool verboseLog;
    bool show;
    bool needNextRound;
    string combatVerboseLogFile;
    string combatLogFile;

    /// <summary>
    /// Counts every entry flagged as player, whatever its other state; zero when no player
    /// characters are present.
    /// </summary>
    public int NumberOfPlayerCharactersOnField() {
        int count = 0;
        for (int i = 0; i < characters.Count; i++) {
            if (characters[i].player) count++;
        }
        return count;
    }

    SkillStorage clashInfo;
    SkillStorage preSkill;
    List<AfterClashAction> afterClashActionList;

    public AutoFight autofight;

    public bool IsTemporary(Character character) {
        return temporaryPlayers.Contains(character);
    }

    bool holdClashAnim;

    CombatCamera ccamera;
    List<CombatPosition> playerPos;
    List<CombatPosition> enemyPos;
    public List<CombatPosition> allPos;
    public List<CombatCharacter> iniCharacters;
    int maxBoostUsage;
    int maxAidUsage;
    int maxEmpowerUsage;
    int maxInspireUsage;
    int maxPrepareUsage;
    public Character deploySelectChar;
    List<PlacedCharacter> initialPlacements;
    List<EffectGroup> characterEffectGroups;
    List<EffectGroup> positionEffectGroups;
    List<CombatLogRow> combatLogRows;
    List<CombatLogRow> combatLogStack;
    bool combatLogStackMode;
    public CombatCharacter stepChar;
    public CombatCharacter selectChar;
    public CombatCharacter uiStepChar;
    public CombatCharacter uiSelectChar;
    public Skill selectSkill;
    Skill curLevelSelectSkill;
    bool skillBoost;
    bool lastSkillDidDamage;
    CombatPosition firstMovePos;
    CombatPosition extraMovePos;
    public CombatStatus status;
    CombatStatus savedStatus;
    DeploymentStatus deploymentStatus;
    List<CombatPosition> selectedSkillTargets;
    CombatPosition lastSelectedTarget;
    CombatPosition lastClickedPositionFriendly;
    CombatPosition lastClickedPositionHostile;
    public CombatCharacter lastSelectedRFChar;
    public static bool UseAreaTargeting;
    List<CombatCharacter> evadeCharacters;
    List<CombatPosition> evadeTargetPositions;
    CombatCharacter activeEvadeCharacter;
    int remainDeployCharacter;
    bool skillDeployment;
    int roundcount;
    int turnCount;
    int roundLimit;
    int movePhase;
    /// <summary>
    /// Values 1 and 2 are read by IsPrePostMoveActive and ExtraPreMoveTarget to tell the pre-move
    /// step of a chained skill from the post-move step.
    /// </summary>
    public int chainPhase;
    public ControlSkill controlSkill;
    List<SfxPool> sfxPoolList;
    float autofailTime;
    public int deployMin;
    public int deployMax;
    CombatTemplate enemyCombatTemplate;
    CombatTemplate playerCombatTemplate;
    bool overWatchPause;
    bool lastClickOnTop;
    CounterAttackSkillInterrupt attackAfterCounter;
    bool counterAttackInProgress;

    public bool IsAnyTargetSelected {
        get { return selectedSkillTargets.Count > 0; }
    }

    public CombatPosition LastClickedPositionFriendly {
        get { return lastClickedPositionFriendly; }
    }

    public CombatPosition LastClickedPositionHostile {
        get { return lastClickedPositionHostile; }
    }

    /// <summary>
    /// True in chain phase 1 when the selected skill has a Pre extra type, or in chain phase 2 when
    /// it has a Post extra type; false in every other phase.
    /// </summary>
    public bool IsPrePostMoveActive {
        get {
            if (selectSkill != null && chainPhase == 1 && selectSkill.extraType == SkillExtraType.Pre) return true;
            if (chainPhase == 2) return selectSkill.extraType == SkillExtraType.Post;
            return false;
        }
    }

    public bool IsEvading { get; private set; }

    /// <summary>
    /// Gives the stored extra move position only during phase 2 of a Pre skill that actually has an
    /// extra action; otherwise null.
    /// </summary>
    public CombatPosition ExtraPreMoveTarget {
        get {
            if (selectSkill != null && chainPhase == 2 && selectSkill.extraType == SkillExtraType.Pre &&
                selectSkill.extraAction != SkillExtraAction.None) return extraMovePos;
            return null;
        }
    }

    public void Show(bool on) {
        show = on;
    }

    /// <summary>
    /// Returns false whenever input is globally disabled, an Invoke is pending on this component,
    /// or combat input is off. With safe=false it reads Unity's raw Input; otherwise it goes
    /// through Game's safe key check.
    /// </summary>
    public bool GetKeyDown(string key, bool safe = true) {
        if (Game.IsInputDisabled()) return false;
        if (IsInvoking() || !IsInputEnabled()) return false;
        if (!safe) return Input.GetKeyDown(key);
        return Game.GetKeyDownSafe(key, true);
    }

    public bool GetKeyDown(KeyCode key, bool safe = true) {
        if (Game.IsInputDisabled()) return false;
        if (IsInvoking() || !IsInputEnabled()) return false;
        if (!safe) return Input.GetKeyDown(key);
        return Game.GetKeyDownSafe(key, true);
    }

    public bool GetKeyDown(KeyType type) {
        if (Game.IsInputDisabled()) return false;
        if (IsInvoking() || !IsInputEnabled()) return false;
        return Game.GetKeyDownSafe(type, true);
    }

    /// <summary>
    /// With isTest false it checks the regular escape/cancel input; with isTest true it checks the
    /// CombatCancelTest key instead. Both are blocked by the same three gates as GetKeyDown.
    /// </summary>
    public bool IsCancelKey(bool isTest = false) {
        if (Game.IsInputDisabled()) return false;
        if (IsInvoking() || !IsInputEnabled()) return false;
        if (!isTest) return Game.IsEscapeSafe(true, true);
        return Game.GetKeyDownSafe(KeyType.CombatCancelTest, true);
    }

    /// <summary>
    /// Blocked only by a pending Invoke, not by the input-disabled checks, so buttons still draw
    /// and respond while keyboard input is gated.
    /// </summary>
    public bool GUIButton(string text, ref float x, ref float y, float width, float height, int fontSize) {
        if (IsInvoking()) return false;
        return Game.GUIButton(text, ref x, ref y, width, height, fontSize, "bottom");
    }

    public bool GUIButtonNoSkin(string text, ref float x, ref float y, float width, float height, int fontSize) {
        if (IsInvoking()) return false;
        return Game.GUIButtonNoSkin(text, ref x, ref y, width, height, fontSize, "bottom");
    }

    public void SetRoundLimit(int roundLimit) {
        this.roundLimit = roundLimit;
    }

    /// <summary>
    /// The loop stops at the first player-side entry whose gchar matches; finishing with i &lt;
    /// Count means a match was found, and i == Count means none.
    /// </summary>
    public bool IsCompanionGameCharacterOnBattlefield(GameCharacter gchar) {
        int i;
        for (i = 0; i < characters.Count; i++) {
            if (characters[i].player && characters[i].gchar == gchar) break;
        }
        return i < characters.Count;
    }

    /// <summary>
    /// Rebuilds the six player-side slots from a saved formation in two passes. An empty formation
    /// leaves the current setup untouched.
    /// </summary>
    public void LoadFormation(SavedCombatFormation formation) {
        if (formation.IsEmpty()) return;

        //1. Clear Current Setup
        for (int i = 0; i < 6; i++) {
            CombatPosition cpos = GetCombatPosition(i + 1, true);
            CombatCharacter cchar = GetCharacterAtPosition(cpos);
            if (cchar != null && IsCharacterRemovable(cchar.character)) {
                KillCharacter(cchar, CharKillType.Destroy);
            }
        }

        //2. Setup new Formation
        int numDeployed = 0;
        for (int i = 0; i < 6; i++) {
            string characterID = formation.CharacterIDs[i];
            CombatPosition cpos = GetCombatPosition(i + 1, true);
            CombatCharacter cchar = GetCharacterAtPosition(cpos);
            // Each saved ID is skipped when empty, when its slot is still occupied, when the ID
            // matches no character, when the character is not deployable, when it is already
            // deployed elsewhere, or when the caravan does not list it.
            if (string.IsNullOrEmpty(characterID)) continue;
            if (cchar != null) continue;
            Character character = Character.FindByUID(characterID);
            if (character == null) continue;
            if (character.GetGameCharacter() == null || !character.GetGameCharacter().IsDeployable()) continue;
            if (IsCharacterDeployed(character)) continue;
            if (!game.caravan.GetCharacters(true, true).Contains(character.GetGameCharacter())) continue;
            DeployCharacter(character, cpos);
            numDeployed++;
            // numDeployed counts only characters placed here. With deployMax 3, the loop stops
            // after the third new placement, even if later slots have saved IDs.
            if (numDeployed >= deployMax) break;
        }
    }

    /// <summary>
    /// Returns null when no CombatBack is given or when the chosen sprite is missing. The blur flag
    /// picks spriteBlur or sprite, and the object is scaled 2.5 times on every axis.
    /// </summary>
    GameObject LoadBackground(CombatBack cback, bool blur) {
        if (!cback) return null;

        float scale = 2.5f;
        GameObject go = new GameObject(blur ? "Background" : "BackgroundBlurred");
        go.transform.localScale = new Vector3(scale, scale, scale);
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = blur ? cback.spriteBlur : cback.sprite;
        if (!sr.sprite) return null;
        sr.sortingLayerName = "CombatBackLayer";
        return go;
    }

    /// <summary>
    /// Uses the template's background if one is set, otherwise looks one up by the CombatTweak test
    /// name. It builds both the sharp and the blurred version up front so SetBlurBackground can
    /// switch between them without reloading.
    /// </summary>
    void BuildScene() {
        activeCombatBack = combatBack ? combatBack : CombatBack.FindByName(CombatTweak.TestBackground);
        normalBackground = LoadBackground(activeCombatBack, false);
        blurBackground = LoadBackground(activeCombatBack, true);
        SetBlurBackground(false);

        // A GameObject named CombatBoard must exist in the loaded scene; the static
        // CombatBoard.combatUI is assigned before BuildFields runs.
        GameObject board = GameObject.Find("CombatBoard");
        combatBoard = board.GetComponent<CombatBoard>();
        CombatBoard.combatUI = combatUI;

        combatBoard.BuildFields();
    }

    /// <summary>
    /// Shows exactly one of the two backgrounds; each is null-checked because LoadBackground can
    /// return null.
    /// </summary>
    void SetBlurBackground(bool enable) {
        if (normalBackground) normalBackground.SetActive(!enable);
        if (blurBackground) blurBackground.SetActive(enable);
    }

    /// <summary>
    /// Every DecaleType except None gets its own DecaleObject, so lookups by type find one entry
    /// per type. The BloodShot screen-overlay prefab is loaded from Resources here.
    /// </summary>
    void LoadResources() {
        decaleObjects = new List<DecaleObject>();
        //create blank decale object for each type
        foreach (DecaleType type in Enum.GetValues(typeof (DecaleType)))
            if (type != DecaleType.None) decaleObjects.Add(new DecaleObject(type));

        bloodShot.prefab = Resources.Load("Combat/ScreenEffect/Prefab/BloodShot") as GameObject;
    }

    void DestroyBloodShot() {
        if (bloodShot.go) Destroy(bloodShot.go);
    }

    /// <summary>
    /// Any previous overlay is destroyed first, so at most one blood overlay exists at a time. The
    /// prefab must have children named Blood and Vain.
    /// </summary>
    void AddBloodShot() {
        DestroyBloodShot();
        bloodShot.go = Instantiate(bloodShot.prefab);
        bloodShot.blood = bloodShot.go.transform.Find("Blood").gameObject;
        bloodShot.vain = bloodShot.go.transform.Find("Vain").gameObject;
        bloodShot.progress = 0;
    }

    /// <summary>
    /// Progress rises by 1.2 per second, so the overlay lasts about 0.83 s before it is destroyed.
    /// Blood fades as (1-p)^0.6 and Vain as (1-p)^2: at p=0.5 the Blood alpha is about 0.66 and the
    /// Vain alpha 0.25, so Vain fades much sooner.
    /// </summary>
    void UpdateBloodShot() {
        if (!bloodShot.go) return;
        float percent = 1.0f - bloodShot.progress;

        float alpha = Mathf.Pow(percent, 0.6f);
        bloodShot.blood.GetComponent<CanvasRenderer>().SetAlpha(alpha);
        alpha = Mathf.Pow(percent, 2.0f);
        bloodShot.vain.GetComponent<CanvasRenderer>().SetAlpha(alpha);
        bloodShot.progress += 1.2f * Time.deltaTime;
        if (bloodShot.progress > 1) DestroyBloodShot();
    }

    /// <summary>
    /// Returns the index-th prefab of the first DecaleObject of that type. It returns null when the
    /// index is past the end, so digit lookups for glyphs that do not exist are caught by the
    /// caller.
    /// </summary>
    GameObject GetDecaleObject(DecaleType type, int index) {
        foreach (DecaleObject dobj in decaleObjects)
            if (dobj.type == type && index < dobj.objects.Count) return dobj.objects[index];
        return null;
    }

    /// <summary>
    /// Builds a new list each call, joining the prefabs of every DecaleObject with that type; empty
    /// when none match.
    /// </summary>
    public List<GameObject> GetDecaleObjects(DecaleType type) {
        List<GameObject> gobjs = new List<GameObject>();
        foreach (DecaleObject dobj in decaleObjects)
            if (dobj.type == type) foreach (GameObject go in dobj.objects) gobjs.Add(go);
        return gobjs;
    }

    /// <summary>
    /// Replaces the prefabs of every DecaleObject of that type with the single given object; a null
    /// object leaves them unchanged.
    /// </summary>
    public void OverrideDecaleTypes(DecaleType type, GameObject go) {
        if (go != null) {
            foreach (DecaleObject decaleObject in decaleObjects) {
                if (decaleObject.type == type) {
                    decaleObject.objects.Clear();
                    decaleObject.objects.Add(go);
                }
            }
        }
    }

    /// <summary>
    /// Uses hit decals on a hit. On a miss it uses miss decals, falling back to hit decals when the
    /// skill defines none. On a hit, each decal's destroy event is tied to the pivot's x offset,
    /// and player-side decals are flipped.
    /// </summary>
    void AddProjectileDecale(CombatCharacter cchar, Skill skill) {
        Vector2 offset = CalculatePivotPosition(cchar, cchar.character.GetProjectilePosition(cchar.GetAnimType()));

        List<DecaleEffect> decaleEffects = new List<DecaleEffect>();
        if (cchar.hitSuccess) {
            foreach (DecaleEffect decalEffect in skill.hitDecaleEffects) decaleEffects.Add(decalEffect);
        } else {
            if (skill.missDecaleEffects.Count > 0) {
                foreach (DecaleEffect decalEffect in skill.missDecaleEffects) decaleEffects.Add(decalEffect);
            } else {
                foreach (DecaleEffect decalEffect in skill.hitDecaleEffects) decaleEffects.Add(decalEffect);
            }
        }

        foreach (DecaleEffect decalEffect in decaleEffects) {
            if (decalEffect.go) {
                Decale decal = AddCharacterDecale(cchar, decalEffect.go);
                decal.position += offset;
                if (cchar.hitSuccess) {
                    decal.SetDestroyEvent(DecaleDestroyEvent.LessThanX, offset.x);
                }

                if (cchar.player) decal.SetFlip(true);
            }
        }
    }

    /// <summary>
    /// Arrow projectiles get no decals here. Each effect's pos is a fraction of the sprite's bounds
    /// measured from the bottom-left corner: with bounds centre (0,1) and extents (0.5,1), pos
    /// (0.5,0.5) gives offset (0,1).
    /// </summary>
    void CharacterAddSkillDecales(CombatCharacter cchar, Skill skill) {
        if (skill.projectile == SkillProjectile.Arrow) return;
        Bounds characterBound = cchar.characterGO.GetComponent<SpriteRenderer>().sprite.bounds;
        Vector2 characterBase = characterBound.center - characterBound.extents;
        foreach (DecaleEffect decalEffect in skill.hitDecaleEffects) {
            if (decalEffect.go == null) continue;
            Vector2 offset = new Vector3(characterBase.x + characterBound.size.x * decalEffect.pos.x,
                characterBase.y + characterBound.size.y * decalEffect.pos.y);
            Decale decal = AddCharacterDecale(cchar, decalEffect.go);
            decal.SetSkillDecale(true);
            decal.position += offset;
            // If both order flags are set, behindOrder wins because it is applied second. A zero
            // in any tuning field keeps the prefab's own value.
            if (decalEffect.frontOrder) decal.order = DecaleOrder.FrontOfCharacter;
            if (decalEffect.behindOrder) decal.order = DecaleOrder.BehindCharacter;
            if (decalEffect.opacity != 0) decal.opacity = decalEffect.opacity;
            if (decalEffect.opacityspd != 0) decal.opacityspd = decalEffect.opacityspd;
            if (decalEffect.vibratespd != 0) decal.vibratespd = decalEffect.vibratespd;
            if (decalEffect.vibrateamp != 0) decal.vibrateamp = decalEffect.vibrateamp;
            if (decalEffect.rotation != 0) decal.rotation = decalEffect.rotation;
            if (decalEffect.rotatespd != 0) decal.rotatespd = decalEffect.rotatespd;
            if (decalEffect.scale != 0) decal.scale = decalEffect.scale;
            if (decalEffect.scalespd != 0) decal.scalespd = decalEffect.scalespd;
            decal.SetDuration(decalEffect.delay, decalEffect.duration);
            if (decalEffect.hold > 0) decal.SetAllHoldTime(decalEffect.hold);
            // sizeMatch overrides any scale set above with the character's own scale; here it is
            // enemy-side decals that are flipped.
            if (decalEffect.sizeMatch) decal.scale = GetCharacterScale(cchar);
            if (!cchar.player) decal.SetFlip(true);
        }
    }

    /// <summary>
    /// Decals on a position are parented to the field's GameObject, given an original scale of 1,
    /// and kept in that position's decale pool.
    /// </summary>
    public Decale AddPositionDecale(CombatPosition cpos, GameObject prefab) {
        Decale decal = Instantiate(prefab).GetComponent<Decale>();
        decal.SetParent(cpos.field.fieldGO);
        decal.SetOrigScale(1);
        decal.AddToPool(cpos.decales);
        return decal;
    }

    /// <summary>
    /// Parenting is skipped when the character has no container, but the decal still joins the
    /// character's decale pool. transformParent is passed on to SetParent.
    /// </summary>
    Decale AddCharacterDecale(CombatCharacter cchar, GameObject prefab, bool transformParent = true) {
        Decale decal = Instantiate(prefab).GetComponent<Decale>();
        if (cchar.containerGO != null) decal.SetParent(cchar.containerGO, transformParent);
        decal.AddToPool(cchar.decales);
        return decal;
    }

    /// <summary>
    /// Maps a normalized pivot inside the sprite bounds to local coordinates, as in
    /// CharacterAddSkillDecales; returns the zero vector when the container or the SpriteRenderer
    /// is missing.
    /// </summary>
    Vector2 CalculatePivotPosition(CombatCharacter cchar, Vector2 pivot) {
        if (cchar.containerGO == null || cchar.characterGO.GetComponent<SpriteRenderer>() == null)
            return new Vector2(0.0f, 0.0f);
        Bounds characterBound = cchar.characterGO.GetComponent<SpriteRenderer>().sprite.bounds;
        Vector2 characterBase = characterBound.center - characterBound.extents;
        return new Vector3(characterBase.x + characterBound.size.x * pivot.x,
            characterBase.y + characterBound.size.y * pivot.y);
    }

    /// <summary>
    /// Chooses the big-blood and normal-blood decal types from the character's damage visual type;
    /// any value not listed keeps the red-blood pair.
    /// </summary>
    void AddBloodDecale(CombatCharacter cchar, Skill skill, bool critical) {
        float delay = 0;

        DecaleType bigBlood = DecaleType.BigBlood;
        DecaleType blood = DecaleType.Blood;
        switch (cchar.character.damageVisualType) {
            case BloodType.RedBlood:
                bigBlood = DecaleType.BigBlood;
                blood = DecaleType.Blood;
                break;
            case BloodType.YellowBlood:
                bigBlood = DecaleType.YellowBigBlood;
                blood = DecaleType.YellowBlood;
                break;
            case BloodType.GreenBlood:
                bigBlood = DecaleType.GreenBigBlood;
                blood = DecaleType.GreenBlood;
                break;
            case BloodType.OrangeBlood:
                bigBlood = DecaleType.OrangeBigBlood;
                blood = DecaleType.OrangeBlood;
                break;
            case BloodType.BlueBlood:
                bigBlood = DecaleType.BlueBigBlood;
                blood = DecaleType.BlueBlood;
                break;
            case BloodType.Dust:
                bigBlood = DecaleType.DustBigBlood;
                blood = DecaleType.DustBlood;
                break;
            case BloodType.CrystalFragments:
                bigBlood = DecaleType.CrystalBigBlood;
                blood = DecaleType.CrystalBlood;
                break;
            case BloodType.Sparks:
                bigBlood = DecaleType.SparksBigBlood;
                blood = DecaleType.SparksBlood;
                break;
            case BloodType.Gas:
                bigBlood = DecaleType.GasBigBlood;
                blood = DecaleType.GasBlood;
                break;
            case BloodType.BlackOoze:
                bigBlood = DecaleType.BlackOozeBigBlood;
                blood = DecaleType.BlackOozeBlood;
                break;
            case BloodType.NoBlood:
                bigBlood = DecaleType.NoBigBlood;
                blood = DecaleType.NoBlood;
                break;
            case BloodType.BoneFragments:
                bigBlood = DecaleType.BoneFragmentsBigBlood;
                blood = DecaleType.BoneFragmentsBlood;
                break;
            case BloodType.Spectral:
                bigBlood = DecaleType.SpectralBigBlood;
                blood = DecaleType.SpectralBlood;
                break;
        }

        Vector2 pivotPos;
        // Ranged skills place blood at the projectile pivot, and all other skills at the blood
        // pivot.
        if (skill.type == SkillType.ERangedAny || skill.type == SkillType.ERangedLOS) {
            pivotPos = CalculatePivotPosition(cchar, cchar.character.GetProjectilePosition(cchar.GetAnimType()));
        } else {
            pivotPos = CalculatePivotPosition(cchar, cchar.character.GetBloodPosition(cchar.GetAnimType()));
        }

        // NoBlood characters get no blood decals. On a critical hit all big-blood decals start
        // together at delay 0, then each normal-blood decal is staggered by 0.12 s: with two
        // normal decals they start at 0.12 and 0.24, and without a critical at 0 and 0.12.
        if (blood != DecaleType.NoBlood) {
            if (critical) {
                foreach (GameObject go in GetDecaleObjects(bigBlood)) {
                    Decale decal = AddCharacterDecale(cchar, go);
                    decal.position = pivotPos;
                    decal.delay += delay;
                }

                delay += 0.12f;
            }

            foreach (GameObject go in GetDecaleObjects(blood)) {
                Decale decal = AddCharacterDecale(cchar, go);
                decal.position = pivotPos;
                decal.delay += delay;
                delay += 0.12f;
            }
        }
    }

    /// <summary>
    /// Uses the blood pivot without multiplying by character scale, and adds it to the prefab's own
    /// position instead of replacing it.
    /// </summary>
    void AddKillDecale(CombatCharacter cchar) {
        Vector2 pivotPos = CalculatePivotPosition(cchar, cchar.character.GetBloodPosition(cchar.GetAnimType()));

        foreach (GameObject go in GetDecaleObjects(DecaleType.DeadSkull)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    /// <summary>
    /// The head pivot is multiplied by the character's scale before it is added to each prefab's
    /// position; the heal, aid and prepare variants below do the same.
    /// </summary>
    void AddBuffDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetHeadPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.BuffEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    void AddDebuffDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetHeadPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.DebuffEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    void AddHealDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetHeadPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.HealEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    /// <summary>
    /// The damage-over-time and immobilize variants use the blood pivot instead of the head pivot,
    /// also scaled by the character's scale.
    /// </summary>
    void AddDotDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetBloodPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.DotEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    void AddImmobDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetBloodPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.ImmobEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    void AddAidDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetHeadPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.AidEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    void AddPrepareDecale(CombatCharacter cchar) {
        Vector2 pivotPos = (CalculatePivotPosition(cchar, cchar.character.GetHeadPosition(cchar.GetAnimType())) *
                            cchar.character.scale);

        foreach (GameObject go in GetDecaleObjects(DecaleType.PrepareEffect)) {
            Decale decal = AddCharacterDecale(cchar, go);
            decal.position += pivotPos;
        }
    }

    /// <summary>
    /// Floating text starts 8 units up for obstacles and 19 otherwise, including when cchar is
    /// null, shifted sideways by digitOffset.
    /// </summary>
    void AddTextDecale(CombatCharacter cchar, DecaleType decaleType, int num = 0, DigitColor digitColor = DigitColor.None, float digitOffset = 0F, bool showSign = false) {
        if (simulate) return;
        Vector2 offset = Vector2.zero;
        if (cchar != null && cchar.IsObstacle()) offset = new Vector2(0 + digitOffset, 8);
        else offset = new Vector2(0 + digitOffset, 19);
        if (decaleType == DecaleType.Digit) {
            // Splits the absolute value into decimal digits, most significant first: -305 gives 3,
            // 0, 5. The do-while makes 0 produce a single 0 glyph.
            int value = Mathf.Abs(num);
            List<int> digits = new List<int>();
            do {
                int digit = value % 10;
                value /= 10;
                digits.Insert(0, digit);
            } while (value > 0);

            // Digit-table index 10 is used for negative numbers and 11 otherwise; the sign glyph
            // is placed first, and each glyph advances 1.5 units to the right.
            if (showSign) {
                AddDigitDecale(cchar, offset, num < 0 ? 10 : 11, digitColor);
                offset += new Vector2(1.5f, 0.0f);
            }

            foreach (int digit in digits) {
                AddDigitDecale(cchar, offset, digit, digitColor);
                offset += new Vector2(1.5f, 0.0f);
            }
        } else {
            // Non-digit text decals are shifted 5 units left and are not parented with a
            // transform.
            offset = offset - new Vector2(5.0f, 0.0f);
            foreach (GameObject go in GetDecaleObjects(decaleType)) {
                Decale decal = AddCharacterDecale(cchar, go, false);
                decal.position = decal.position + offset;
                decal.SetTextType();
            }
        }
    }

    /// <summary>
    /// The digit value doubles as the index into the Digit decal list. If that glyph is missing, an
    /// error is logged and nothing is drawn.
    /// </summary>
    void AddDigitDecale(CombatCharacter cchar, Vector2 position, int digit, DigitColor digitColor) {
        GameObject go = GetDecaleObject(DecaleType.Digit, digit);
        if (!go) {
            Debug.LogError("digit decale missing");
            return;
        }

        Color color = Color.white;
        // Healing is green, damage red, and both power colours yellow; any other colour stays
        // white.
        switch (digitColor) {
            case DigitColor.Healing:
                color = new Color(0.15f, 0.9f, 0.15f);
                break;
            case DigitColor.Damage:
                color = new Color(0.9f, 0.15f, 0.15f);
                break;
            case DigitColor.PowerPlus:
            case DigitColor.PowerMinus:
                color = new Color(0.9f, 0.75f, 0.15f);
                break;
        }

        Decale decal = AddCharacterDecale(cchar, go, false);
        decal.position = decal.position + position;
        decal.SetTextType();
        decal.SetColor(color);
    }

    /// <summary>
    /// Pulls scheduled effect decals until the schedule returns None, reading at most 16 entries
    /// (the value of RF_COST). If any effect was shown, the UI skill popup is delayed by 2.
    /// </summary>
    void PlayScheduledEffectDecales(CombatCharacter cchar) {
        bool aDecalEffectPlayed = false;
        bool scheduleEmpty = false;

        for (int i = 0; i < HeroCombat.RF_COST && !scheduleEmpty; i++) {
            switch (cchar.GetNextScheduledDecale()) {
                case EffectDecale.None:
                    scheduleEmpty = true;
                    break;
                case EffectDecale.Buff:
                    AddBuffDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
                case EffectDecale.Debuff:
                    AddDebuffDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
                case EffectDecale.HOT:
                    AddHealDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
                case EffectDecale.DOT:
                    AddDotDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
                case EffectDecale.Immob:
                    AddImmobDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
                case EffectDecale.Aid:
                    AddAidDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
                case EffectDecale.Prepare:
                    AddPrepareDecale(cchar);
                    aDecalEffectPlayed = true;
                    break;
            }
        }

        if (aDecalEffectPlayed) combatUI.skillPopupDelay = 2;
    }

    /// <summary>
    /// Does nothing during simulation. Asking for the current non-Idle animation again is ignored
    /// unless updateIdleAnim is set, while Idle is always applied again.
    /// </summary>
    void SetAnimPhase(CombatCharacter cchar, AnimType type, float duration = 0, bool updateIdleAnim = false,
        bool waitTillClash = false) {
        if (simulate) return;
        if (type == cchar.anim.type && type != AnimType.Idle && !updateIdleAnim) return;
        // Defend and Hit never replace the pose of a downed or transformed character, and Defend
        // never replaces an overwatch pose.
        if (type == AnimType.Defend || type == AnimType.Hit) {
            if (cchar.IsDowned()) return; // Do not change anim if char is downed
            if (IsTransformedCharacter(cchar)) return;
        }

        if (type == AnimType.Defend && IsOverwatchCharacter(cchar)) return;

        CharacterKillAnimDecales(cchar);

        cchar.anim.type = type;
        // An expiry of 0 means the pose never times out; otherwise UpdateAnim reverts it once
        // Game.GetTime passes the expiry.
        cchar.anim.expires = (duration > 0) ? Game.GetTime() + duration : 0;

        string anim = type.ToString().ToLower();

        Animator idleAnimator = null;
        SpriteRenderer spriteRenderer = null;

        if (cchar.HasAnimation() && type == AnimType.Idle) {
            if (cchar.idleGO == null) {
                Debug.LogWarning("idleGO==null for " + cchar.character.GetUID());
            } else if (cchar.idleGO.transform.GetComponent<Animator>() == null) {
                Debug.LogWarning("idleGO.Animator==null for " + cchar.character.GetUID());
            } else {
                idleAnimator = cchar.idleGO.transform.GetComponent<Animator>();
            }

            // The Selected flag is true only for the current step character. The clip whose name
            // contains idleanim is restarted, and the speed is randomised between 0.85 and 1.15 so
            // idle loops of different characters do not play in step.
            if (updateIdleAnim && idleAnimator) {
                string idleAnimName = "";
                bool selected = (cchar == stepChar);

                idleAnimator.SetBool("Selected", selected);
                foreach (var animClip in idleAnimator.GetCurrentAnimatorClipInfo(0)) {
                    if (animClip.clip.name.ToLower().Contains("idleanim")) {
                        idleAnimName = animClip.clip.name;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(idleAnimName))
                    idleAnimator.Play(idleAnimName, 0);
                idleAnimator.speed = Game.GetFloatRandom(0.85f, 1.15f);
            }
        }

        if (cchar.characterGO == null) {
            Debug.LogWarning("characterGO==null for " + cchar.character.GetUID());
        } else if (cchar.characterGO.GetComponent<SpriteRenderer>() == null) {
            Debug.LogWarning("characterGO.SpriteRenderer==null for " + cchar.character.GetUID());
        } else {
            spriteRenderer = cchar.characterGO.GetComponent<SpriteRenderer>();
        }

        // Sprites are loaded from Characters/<asset>/ with the name <asset>-<animation in
        // lowercase>.
        if (spriteRenderer) {
            string asset = cchar.character.GetAssetID();
            spriteRenderer.sprite = Game.LoadSprite("Characters/" + asset + "/", asset + "-" + anim);
        }
    }

    /// <summary>
    /// Waits one frame, then reloads the sprite only if the character is still in Defend or Hit, so
    /// a pose that changed in the meantime is not overwritten.
    /// </summary>
    IEnumerator LoadSpriteDelayed(SpriteRenderer renderer, CombatCharacter cchar, string animId) {
        yield return 0;

        if (renderer != null) {
            if (cchar.anim.type == AnimType.Defend || cchar.anim.type == AnimType.Hit) {
                renderer.sprite = Game.LoadSprite("Characters/" + animId + "/", animId + "-" + cchar.anim.type.ToString().ToLower());

            }
        }
    }

    /// <summary>
    /// Does nothing for poses with no expiry or not yet expired; afterwards it falls back to the
    /// passive pose.
    /// </summary>
    void UpdateAnim(CombatCharacter cchar) {
        if (cchar.anim.expires == 0) return;
        if (Game.GetTime() < cchar.anim.expires) return;
        CharacterSetPassiveAnim(cchar);
    }

    /// <summary>
    /// Priority is downed, then overwatch, then transformed, then idle. A transformed character
    /// takes the animation of its first Transformed effect that has a skill, or its last used
    /// skill's animation when there is none.
    /// </summary>
    void CharacterSetPassiveAnim(CombatCharacter cchar, bool updateIdleAnim = false) {
        if (simulate) return;
        if (cchar.IsDowned()) {
            SetAnimPhase(cchar, AnimType.Downed);
            return;
        }
        if (IsOverwatchCharacter(cchar)) {
            SetAnimPhase(cchar, cchar.lastSkillUsed.anim);
            return;
        }
        if (IsTransformedCharacter(cchar)) {
            foreach (ActiveEffect aEffect in cchar.activeEffects) {
                if (aEffect.effect.subcategory == EffectSubCategory.Transformed && aEffect.skill != null) {
                    SetAnimPhase(cchar, aEffect.skill.anim);
                    return;
                }
            }
            SetAnimPhase(cchar, cchar.lastSkillUsed.anim);
            return;
        }

        SetAnimPhase(cchar, AnimType.Idle, 0, updateIdleAnim);
    }

    bool banAidTemporarly;
}
