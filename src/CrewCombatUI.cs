/*
 * Builds and drives the crew combat window. Awake loads the prefab, starts loading the sound
 * pools, creates the window hidden, and gives it a sorting order and a tooltip component.
 * Initialize runs once the crew combat state exists: it wires the open and fight panels and both
 * flags to that state and links them back into it. Each frame, Update runs Refresh, which handles
 * escape and always ticks the combat logic. It repaints the panels, flags and attack/defend
 * markers only when the caravan asks for it or an animation window is active. Kill gives back the
 * sorting order step taken in Awake, frees the sounds and destroys the window and this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class CrewCombatUI : MonoBehaviour
{
    /// <summary>
    /// Shared game reference; it has to be set before Awake, since LoadResources already writes to
    /// game.crewCombat.
    /// </summary>
    public static Game game;
    public CrewCombat crewCombat;
    private GameObject prefab;
    public GameObject instance;
    public Canvas canvas;
    /// <summary>
    /// Default length in seconds of an animation phase, used by StartAnimations when it receives
    /// zero.
    /// </summary>
    public static float AnimationLength = 2.0f;
    public static bool ShowEmptyCharacterSlots = false;

    private GameObject holder;

    public CrewCombatOpenUI crewCombatOpenUI;
    public CrewCombatFightUI crewCombatFightUI;
    public CrewCombatFlag crewCombatPlayerFlag;
    public CrewCombatFlag crewCombatEnemyFlag;
    private GameObject leftAttack;
    private GameObject leftDefend;
    private GameObject rightAttack;
    private GameObject rightDefend;
    private Image playerFlag;

    /// <summary>
    /// Time.time until which IsAnimationPhase reports true; refreshAfterAnim is a later time for
    /// one extra full refresh, and 0 there means none is pending.
    /// </summary>
    private float animationEndTime;
    private float refreshAfterAnim;
    public Tooltip tooltip;

    private List<SfxPool> sfxPoolList;

    public bool IsMouseOver()
    {
        return (game.IsMouseOverUI(instance, null));
    }

    void Awake()
    {
        LoadResources();
        instance = Instantiate(prefab);
        // Alpha 0 keeps the window invisible until Update calls ShowCanvas ten frames later.
        instance.GetComponent<CanvasGroup>().alpha = 0f;
        canvas = instance.GetComponent<Canvas>();
        // Takes one step of the shared UI order; Kill gives it back with BaseUI.DecreaseOrder(1),
        // and IsTop compares against it.
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);
        tooltip = gameObject.AddComponent<Tooltip>();
        startFrame = Time.frameCount;
    }

    /// <summary>
    /// Creates one pool per combat sound and yields a frame after each, so loading is spread over
    /// frames; the callback runs only after the last pool exists.
    /// </summary>
    private IEnumerator LoadSounds(Action callback)
    {
        sfxPoolList = new List<SfxPool>();
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Blood));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CombatDefeat));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CombatVictory));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CrewCombatFight));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CrewCombatStart));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.CrewCombatDeath));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.Defeated));
        yield return null;
        sfxPoolList.Add(new SfxPool(SfxRoot.Combat, SfxCategory.General, SfxAsset.RoundStart));
        yield return null;
        callback();
    }

    private void DestroySounds()
    {
        if (sfxPoolList != null)
        {
            foreach (SfxPool sfxPool in sfxPoolList)
                sfxPool.Destroy();
        }
    }

    /// <summary>
    /// Linear search matching the category and a folder name equal to the asset's enum name;
    /// returns null while the list has not been created, so sounds requested before loading starts
    /// are skipped silently.
    /// </summary>
    private SfxPool GetSfxPool(SfxCategory category, SfxAsset asset)
    {
        if (sfxPoolList == null)
            return null;

        foreach (SfxPool sfxPool in sfxPoolList)
        {
            if (sfxPool.category == category && sfxPool.folder == asset.ToString())
                return sfxPool;
        }
        return null;
    }
    public void PlaySfx(SfxAsset asset, float delay = 0f)
    {
        // LoadSounds creates only General pools, so every combat sound is looked up under that
        // category.
        SfxPool sfxPool = GetSfxPool(SfxCategory.General, asset);
        if (sfxPool == null)
            return;

        sfxPool.PlaySfx(AudioGroup.Sound, delay);
    }

    private void LoadSoundsFinished()
    {
        game.crewCombat.soundsLoaded = true;
    }

    public void SetVisible(bool show)
    {
        instance.SetActive( show );
    }

    /// <summary>
    /// Must run before the first Update, because Refresh and UpdateAlways use the panels and flags
    /// that FindComponents creates here.
    /// </summary>
    public void Initialize()
    {
        crewCombat = game.crewCombat;

        FindComponents();
        game.caravan.InvalidateUI();

        // The combat state is initialized before the flags, the action clearing and the first
        // Refresh, so they all read its current values.
        this.crewCombat.Initialize();
        crewCombatPlayerFlag.Initialize();
        crewCombatEnemyFlag.Initialize();

        crewCombat.RemoveAllActions();
        playerFlag.sprite = game.caravan.GetFlag();
        Refresh();

        if (Game.IsAnyTutorial())
            game.caravan.ShowTutorialCrewCombatActive();
    }

    private void LoadResources()
    {
        prefab = Resources.Load("CrewCombat/Prefab/CrewCombatUI") as GameObject;
        // Cleared first so the combat state knows sounds are pending; when no sound loading is
        // needed, the flag is set at once.
        game.crewCombat.soundsLoaded = false;
        if (Game.IsNeedLoadSounds())
            StartCoroutine(LoadSounds(LoadSoundsFinished));
        else
            LoadSoundsFinished();
    }

    private void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;
        crewCombatOpenUI = new CrewCombatOpenUI(this, holder.transform.Find("Open").gameObject);
        crewCombatFightUI = new CrewCombatFightUI(this, holder.transform.Find("Fight").gameObject, tooltip, canvas);
        crewCombat.crewCombatUI = this;
        crewCombat.crewCombatOpenUI = crewCombatOpenUI;
        crewCombat.crewCombatFightUI = crewCombatFightUI;

        // The left flag is always the player's and the right flag the enemy's; the attacker mark
        // given to one is the opposite of the other's.
        bool playerIsAttacker = crewCombat.IsPlayerAttacker();
        crewCombatPlayerFlag = new CrewCombatFlag(this, tooltip, holder.transform.Find("Flags/LeftFlag").gameObject, true, playerIsAttacker);
        crewCombatEnemyFlag = new CrewCombatFlag(this, tooltip, holder.transform.Find("Flags/RightFlag").gameObject, false, !playerIsAttacker);
        playerFlag = holder.transform.Find("Flags/LeftFlag/PlayerFlag").GetComponent<Image>();
        leftAttack = holder.transform.Find("LeftAttack").gameObject;
        leftDefend = holder.transform.Find("LeftDefend").gameObject;
        rightAttack = holder.transform.Find("RightAttack").gameObject;
        rightDefend = holder.transform.Find("RightDefend").gameObject;
        // Markers start hidden; Refresh shows each one according to the current attacker and
        // defender roles.
        leftAttack.SetActive(false);
        leftDefend.SetActive(false);
        rightAttack.SetActive(false);
        rightDefend.SetActive(false);

        //the A and D images were failing tests since they passed the mouse
        leftAttack.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        // Pixels with alpha below 0.5 no longer take raycasts, so only the opaque part of each
        // marker reacts to the pointer.
        leftDefend.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        rightAttack.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        rightDefend.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

    }

    public void ShowCanvas()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1;
    }

    private int startFrame = 0;
    private void Update()
    {
        // show window after a delay
        if (Time.frameCount == startFrame + 10) 
            ShowCanvas();
        Refresh();
    }

    public bool IsTop()
    {
        if (game.IsActiveHeroCombat())
            return false;

        // The window counts as top only when no hero combat is active, its order is one below the
        // current BaseUI.order, and neither the console nor the bug report is open.
        return canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open;
    }

    public bool IsAnimationPhase()
    {
        if (crewCombatFightUI.IsPlayingRoundAnimations())
            return true;

        return Time.time < animationEndTime;
    }

    public void StartAnimations(float _duration = 0f)
    {
        // Zero selects AnimationLength. With the default at Time.time 10, animations run until 12
        // and an extra full refresh is due after 14.
        float duration = _duration == 0f ? AnimationLength : _duration;
        animationEndTime = Time.time + duration;

        refreshAfterAnim = animationEndTime + duration; //refresh again after the animation completes, this makes sure that everything is shown normally
    }

    public void Refresh()
    {        
        if (IsTop() && Game.IsEscapeSafe(true, true))
        {
            Console.KeyLog("crewcombat.ESC");
            // In test runs, escape fails the combat and skips the rest of this frame's refresh;
            // otherwise the main menu opens and the refresh continues.
            if( Game.IsTest())
            {
                crewCombat.Fail();
                return;
            }
            game.caravan.OpenMainMenuUI(false, true);
        }

        // The tooltip page is active only while this window is on top.
        Tooltip.ActivatePage("crewcombat", IsTop());
        UpdateAlways();

        // A full refresh happens on a caravan request, during animations, or once the pending
        // post-animation time has passed.
        if (game.caravan.IsNeedRefresh()
            || IsAnimationPhase() //always update when we are in animation phase
            || (refreshAfterAnim > 0 && Time.time > refreshAfterAnim) 
        )
        {
            // Clearing the time once it has passed makes the post-animation refresh happen only
            // once.
            if (Time.time > refreshAfterAnim)
                refreshAfterAnim = 0;

           crewCombatOpenUI.Update();
           crewCombatFightUI.Update();
            crewCombatPlayerFlag.Update();
            crewCombatEnemyFlag.Update();

            // Each marker mirrors one role query on the combat state.
            leftAttack.SetActive(crewCombat.IsPlayerAttacker());
            leftDefend.SetActive(crewCombat.IsPlayerDefender());
            rightAttack.SetActive(crewCombat.IsEnemyAttacker());
            rightDefend.SetActive(crewCombat.IsEnemyDefender());
        }
    }

    private void UpdateAlways()
    {
        // Runs every frame whatever the refresh condition, so combat logic and scheduled status
        // changes keep advancing between repaints.
        crewCombat.Update();
        crewCombat.ExecuteScheduledStatus();

        crewCombatOpenUI.UpdateAlways();
        crewCombatFightUI.UpdateAlways();
    }

    public void Kill(bool withCallback = true)
    {
        // Teardown order: the tooltip and its page, the UI order step taken in Awake, the sound
        // pools, the window and this component; then the caravan UI and path are invalidated.
        if (tooltip != null) Destroy(tooltip);
        Tooltip.ActivatePage("crewcombat", false);

        BaseUI.DecreaseOrder(1);
        DestroySounds();
        Destroy(instance);
        Destroy(this); //remove the component
        game.caravan.InvalidateUI();

        game.caravan.InvalidatePath();
    }
}
