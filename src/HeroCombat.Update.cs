/*
 * Runs the hero combat scene. Start makes a hidden twin of this component flagged simulate, sets
 * default state and loads the combat scene additively; when that load finishes, OnSceneLoaded
 * builds the UI, board and units, picks the music and begins combat. After that, Update reads
 * input each frame and moves a status state machine from skill start through clash, after-clash,
 * counter attacks and overwatch to turn end, where health bars are settled and the next turn
 * begins. Timed steps use MonoBehaviour.Invoke by method name, so several steps wait while
 * base.IsInvoking() is true. The tutorial helpers open tutorial screens, set Tutorial.status flags
 * and chain to each other through completion or pin callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class HeroCombat : MonoBehaviour {
	/// <summary>
	/// Refreshes the passive animation and replays scheduled effect decals for every obstacle and
	/// every living character; dead non-obstacles are skipped.
	/// </summary>
	private void UpdateAllCharacterPassiveAnim()
	{
		foreach (CombatCharacter combatCharacter in this.characters)
		{
			if (combatCharacter.IsObstacle() || combatCharacter.IsAlive())
			{
				this.CharacterSetPassiveAnim(combatCharacter, true);
				this.PlayScheduledEffectDecales(combatCharacter);
			}
		}
	}

	// Start is called before the first frame update
	private void Start()
	{
		// Only the visible instance creates a simulation twin. The twin's simulate flag is set
		// right after AddComponent, before the twin's own Start runs, so the twin does not create
		// another twin.
		if (!this.simulate)
		{
			this.simCombat = this.game.gameObject.AddComponent(typeof(HeroCombat)) as HeroCombat;
			this.simCombat.game = this.game;
			this.simCombat.simulate = true;
			this.simCombat.ResetLists();
		}
		this.ClearCombatLog();
		if (!this.simulate)
		{
			this.LoadResources();
		}
		this.status = CombatStatus.Initialize;
		this.controlSkill.active = false;
		this.invulnerability = false;
		this.lockturn = false;
		this.testAttack = TestAttack.Force;
		this.verboseLog = false;
		this.needNextRound = false;
		// Test builds default to manual fighting of both sides, so every turn waits for input.
		// Other builds let the AI fight the enemy side.
		this.autofight.fight = ((!Game.IsTest()) ? FightMode.AI : FightMode.BothPlayer);
		this.autofight.nextUpdate = Game.GetTime();
		this.autofight.delay = new FloatRange(3f, 0f, 3f, 0f, 0.25f);
		this.autofight.AIdelayForSelectSkill = 0.5f;
		if (!this.simulate)
		{
			// The simulation twin keeps its own deploy limits; only the visible instance resets
			// deployMin and falls back to 6 when deployMax is unset (zero).
			this.deployMin = 0;
			if (this.deployMax == 0)
			{
				this.deployMax = 6;
			}
		}
		this.roundLimit = -1;
		this.InitAutoFight();
		this.initialPlacements = new List<PlacedCharacter>();
		if (!this.simulate)
		{
			// The load is asynchronous, and setup continues in OnSceneLoaded. OnEnable has already
			// subscribed that handler, because it runs before Start.
			SceneManager.LoadSceneAsync(HeroCombat.heroScene, LoadSceneMode.Additive);
		}
	}

	// Update is called once per frame
	private void Update()
	{
		// The simulation twin and a hidden combat do no per-frame work at all.
		if (this.simulate || !this.show)
		{
			return;
		}
		// While another UI is on top, the whole frame is skipped, including status progression.
		if (!this.combatUI.IsTop())
		{
			return;
		}
		if (Game.IsTest() && Game.GetKeyDownSafe(KeyType.CombatPauseTest, true))
		{
			if (Game.IsPaused())
			{
				Game.Pause(false);
			}
			else
			{
				Game.Pause(true);
			}
		}
		if (Game.IsPaused())
		{
			return;
		}
		this.combatBoard.UpdateFields();
		this.SetActivePosition();
		this.SetReservedPosition();
		this.combatUI.UpdatePositionCircles();
		// Collects the positions to highlight as area targets. It stays empty when the
		// combatAreaTarget setting is off, and UpdateAreaTargets is still called with that empty
		// list.
		List<CombatPosition> list = new List<CombatPosition>();
		if (this.game.settings.pubSettings.combatAreaTarget)
		{
			// During deployment only the first selected position counts.
			if (this.status == CombatStatus.PlayerDeployment)
			{
				foreach (CombatPosition combatPosition in this.allPos)
				{
					if (combatPosition.select || combatPosition.selectEmpty)
					{
						list.Add(combatPosition);
						break;
					}
				}
			}
			else if (this.selectSkill == null)
			{
				// With no skill chosen, only the first selected position that holds a character
				// counts.
				foreach (CombatPosition pos in this.allPos)
				{
					if (pos.select || pos.selectEmpty)
					{
						if (this.GetCharacterAtPosition(pos) != null)
						{
							list.Add(pos);
							break;
						}
					}
				}
			}
			else if (this.IsAnyRFActive() || (this.selectedSkillTargets != null && this.selectedSkillTargets.Count > 0))
			{
				// The outer condition checks IsAnyRFActive first, so selectedSkillTargets[0] is
				// read only when the list has entries. The first target's side decides whether
				// player or enemy positions are gathered.
				if (this.IsAnyRFActive() || this.selectedSkillTargets[0].player)
				{
					foreach (CombatPosition pos in this.playerPos)
					{
						if (pos.select || pos.selectEmpty)
						{
							list.Add(pos);
						}
					}
				}
				else
				{
					foreach (CombatPosition pos in this.enemyPos)
					{
						if (pos.select || pos.selectEmpty)
						{
							list.Add(pos);
						}
					}
				}
			}
			// For skills that can also target the caster, the caster's own position is dropped
			// from a multi-position highlight. The i-- keeps the index on the element that shifted
			// down: in [A, self, B], removing self at 1 leaves B to be checked next at 1.
			if (this.selectSkill != null && this.selectSkill.alsoselftarget && list.Count > 1)
			{
				for (int i = 0; i < list.Count; i++)
				{
					if (this.GetCharacterAtPosition(list[i]) == this.stepChar)
					{
						list.RemoveAt(i);
						i--;
					}
				}
			}
		}
		this.combatBoard.UpdateAreaTargets(this, this.selectSkill, list);
		// During PrepareBeginCombat only the board and highlights update; no input or status work
		// runs.
		if (this.status == CombatStatus.PrepareBeginCombat)
		{
			return;
		}
		// NextRound is deferred through this flag and runs at most once, and not after combat has
		// ended.
		if (this.needNextRound && this.status != CombatStatus.CombatEnd)
		{
			this.needNextRound = false;
			this.NextRound();
		}
		bool acceptInput = Game.IsTest() || this.IsPlayerControlCharacter(this.stepChar) || this.status == CombatStatus.PlayerDeployment;
		if (this.IsSimulateProcessing() && !this.controlSkill.active)
		{
			acceptInput = false;
		}
		if (acceptInput && this.IsNeedPlayerInput() && this.stepChar != null && !this.IsEvading)
		{
			// These cancel branches are exclusive, so one press does one thing: minimize the
			// maximized UI first, then skip the turn (test builds, turn start, nothing selected),
			// then reset RF selection, then drop the chosen skill and reopen the skill popup.
			if (!this.combatUI.IsMinimized() && this.IsCancelKey(false))
			{
				this.combatUI.Minimize();
			}
			else if (Game.IsTest() && this.status == CombatStatus.TurnStart && this.selectSkill == null && !this.IsAnyRFActive() && this.IsCancelKey(true))
			{
				this.SkipTurn();
			}
			else if (this.IsAnyRFActive() && this.IsCancelKey(false))
			{
				this.combatUI.RFAndSkillReset();
			}
			else if (this.selectSkill != null && (this.status == CombatStatus.TurnStart || this.status == CombatStatus.SkillUsage) && this.IsCancelKey(false))
			{
				this.lastClickedPositionFriendly = null;
				this.lastClickedPositionHostile = null;
				this.ResetSkill(true);
				this.CreateSkillPopupStepChar();
			}
			if (this.status == CombatStatus.TurnStart || this.status == CombatStatus.TurnEnd || this.status == CombatStatus.SkillUsage)
			{
				// The switch-target key cycles RF targets, skill targets (also while a control
				// skill is active, even with no skill chosen), or plain characters when nothing is
				// selected.
				if (this.GetKeyDown(KeyType.CombatSwitchTarget))
				{
					if (this.IsAnyRFActive())
					{
						this.SelectNextTargetRF();
					}
					else if (this.selectSkill != null || this.controlSkill.active)
					{
						this.SelectNextTarget();
					}
					else
					{
						this.SelectNextTargetNoSkill();
					}
				}
			}
			// The use-skill key confirms lastSelectedTarget through the same ClickOnPosition call
			// a mouse click uses. At TurnEnd this works only while a control skill is active.
			if ((this.status == CombatStatus.TurnStart || this.status == CombatStatus.SkillUsage) && this.selectedSkillTargets.Count > 0 && this.GetKeyDown(KeyType.CombatUseSkill))
			{
				if (this.lastSelectedTarget != null)
				{
					this.ClickOnPosition(this.lastSelectedTarget, true, false, true, true);
				}
			}
			else if (this.status == CombatStatus.TurnEnd && this.GetKeyDown(KeyType.CombatUseSkill) && this.controlSkill.active)
			{
				if (this.lastSelectedTarget != null)
				{
					this.ClickOnPosition(this.lastSelectedTarget, true, false, true, true);
				}
			}
			else if (this.IsAnyRFActive() && this.GetKeyDown(KeyType.CombatUseSkill) && this.lastSelectedRFChar != null)
			{
				this.UseRF(this.lastSelectedRFChar);
			}
		}
		// This check ignores acceptInput and the cancel branches above.
		if (this.IsCancelKey(false))
		{
			this.game.caravan.OpenMainMenuUI(false, true);
		}
		if (acceptInput && this.GetKeyDown(KeyType.CombatUseSkill) && this.IsNeedPlayerInput() && this.selectSkill != null && (this.status == CombatStatus.TurnStart || this.status == CombatStatus.SkillUsage))
		{
			this.SkillActionButton();
		}
		if (acceptInput && this.status == CombatStatus.PlayerDeployment)
		{
			// A test-only cancel during deployment steps back one stage: from position selection
			// to character selection, or, in a skill-triggered deployment, from character
			// selection back to the status saved before it.
			if (Game.IsTest() && this.IsNeedPlayerInput() && this.IsCancelKey(true))
			{
				if (this.deploymentStatus == DeploymentStatus.SelectPosition)
				{
					this.DeploySelectCharacter(null);
				}
				else if (this.skillDeployment && this.deploymentStatus == DeploymentStatus.SelectCharacter)
				{
					this.status = this.savedStatus;
				}
			}
		}
		this.UpdateAutofail();
		if (Game.IsTest())
		{
			// Each key press multiplies or divides the scale by UIscaleSpeed. The clamp below then
			// keeps Game.UIScale within 0.25 to 4 on every test frame.
			if (Game.GetKeyDownSafe(KeyType.CombatScaleUpTest, true))
			{
				Game.UIScale *= this.UIscaleSpeed;
				this.game.settings.SetUIScale(Game.UIScale);
			}
			else if (Game.GetKeyDownSafe(KeyType.CombatScaleDownTest, true))
			{
				Game.UIScale /= this.UIscaleSpeed;
				this.game.settings.SetUIScale(Game.UIScale);
			}
			Game.UIScale = Mathf.Clamp(Game.UIScale, 0.25f, 4f);
		}
		this.UpdateAutoFight();
		this.DecaleGarbageCollector();
		// In WaitForClash, characters are updated in the WaitForClash block further down instead,
		// after the clash start time is checked.
		if (this.status != CombatStatus.WaitForClash)
		{
			this.UpdateCharacters();
		}
		if (this.stepChar != null && !this.stepChar.IsDead())
		{
			this.UpdateAvailablePositionsForSkill(this.selectSkill, null);
		}
		// SkillStart goes ahead only when nothing is pending from Invoke.
		if (this.status == CombatStatus.SkillStart && !base.IsInvoking())
		{
			this.combatUI.DestroySkillPopup();
			this.combatUI.MinimizeIfMaximized();
			// A skill that needs pre-movement first moves the caster onto an empty extraMovePos
			// that an overwatch covers, marks that overwatch to execute, and sets overWatchPause.
			// The pause keeps the skill from starting here; BeforeTurnEnd later either restarts it
			// or ends the turn.
			if (this.selectSkill.NeedsPreMovement() && this.extraMovePos != null && this.GetCharacterAtPosition(this.extraMovePos) == null && this.extraMovePos.overwatch.cchar != null)
			{
				this.MoveCharacter(this.stepChar, this.extraMovePos, true);
				if (this.extraMovePos.overwatch.cchar != null)
				{
					this.extraMovePos.overwatch.execute = true;
				}
				this.overWatchPause = true;
				this.TriggerOverWatch();
			}
			if (!this.overWatchPause)
			{
				this.status = CombatStatus.SkillDelay;
				// AI casters wait AiTweak.UseSkillDelay. A prepare animation replaces that with
				// prepareDuration divided by CombatSpeed, so a 1 s preparation at speed 2 waits
				// 0.5 s. InvokeUseSkill is called by name, so renaming that method stops skills
				// from firing.
				float delay = 0f;
				if (this.IsAIControlCharacter(this.stepChar))
				{
					delay = AiTweak.UseSkillDelay;
				}
				if (this.selectSkill.prepareAnim != AnimType.Idle)
				{
					this.SetAnimPhase(this.stepChar, this.selectSkill.prepareAnim, 0f, false, false);
					delay = this.selectSkill.prepareDuration / HeroCombat.CombatSpeed;
				}
				base.Invoke("InvokeUseSkill", delay);
			}
		}
		if (this.status == CombatStatus.WaitForClash)
		{
			// The clash starts on the first frame where Time.time reaches clashInfo.beginTime.
			if (Time.time >= this.clashInfo.beginTime)
			{
				this.status = CombatStatus.ClashStart;
				this.ClashCharacters();
			}
			this.UpdateCharacters();
		}
		// These are sequential ifs, not else-ifs, so one frame can go from ClashEnd to
		// AfterClashStart to AfterClash, schedule AfterClashEnd for 0.5 s later and run
		// UpdateAfterClash. With no after-clash actions the flow goes straight to BeforeTurnEnd.
		if (this.status == CombatStatus.ClashEnd)
		{
			if (this.afterClashActionList != null)
			{
				this.status = CombatStatus.AfterClashStart;
			}
			else
			{
				this.status = CombatStatus.BeforeTurnEnd;
			}
		}
		if (this.status == CombatStatus.AfterClashStart)
		{
			this.status = CombatStatus.AfterClash;
			base.Invoke("AfterClashEnd", 0.5f);
		}
		if (this.status == CombatStatus.AfterClash)
		{
			this.UpdateAfterClash();
		}
		if (this.status == CombatStatus.AfterClashEnd)
		{
			this.status = CombatStatus.BeforeTurnEnd;
		}
		// BeforeTurnEnd resolves in a fixed order: pending counter attacks first, then a recursive
		// skill of the acting character, then any executing overwatch. After that, a skill paused
		// for overwatch either restarts (uninterruptable skills) or the turn ends. If none of
		// these apply, the turn ends.
		if (this.status == CombatStatus.BeforeTurnEnd)
		{
			if (this.CounterAttacksPending())
			{
				this.ExecuteCounterAttacks();
			}
			else
			{
				this.ResumeCounterAttack();
				if (this.DoRecursiveSkill(this.stepChar))
				{
					this.status = CombatStatus.Recursive;
				}
				else
				{
					this.combatUI.DestroySkillName();
					CombatPosition executingOverwatch = this.GetExecutingOverwatch();
					if (executingOverwatch != null)
					{
						this.UseOverwatch(executingOverwatch);
					}
					else if (this.overWatchPause)
					{
						this.overWatchPause = false;
						if (this.selectSkill.uniterruptable)
						{
							this.StartSkill();
						}
						else
						{
							this.status = CombatStatus.TurnEnd;
						}
					}
					else
					{
						this.status = CombatStatus.TurnEnd;
					}
				}
			}
		}
		if (this.status == CombatStatus.TurnEnd)
		{
			// For each character whose vitality changed last turn, the bar is first set to the
			// value before the change (current minus change), then animated to the current rate.
			// For example, a character at 30 that lost 10 has vitChangedLastTurn -10, so the bar
			// shows 40 and then slides down. Resetting the change to 0 stops the animation from
			// repeating on the next TurnEnd.
			foreach (CombatPosition pos in this.allPos)
			{
				CombatCharacter characterAtPosition = this.GetCharacterAtPosition(pos);
				if (characterAtPosition != null)
				{
					if (this.GetCharacterAtPosition(pos).vitChangedLastTurn < 0)
					{
						pos.field.cposO.SetHealthBarToValue(this.GetCharacterAtPosition(pos).GetVitality(true) - (float)this.GetCharacterAtPosition(pos).vitChangedLastTurn);
						pos.field.cposO.StartBarDelayedUpdate(pos.field.cposO.actual_healthBar_Mask.transform, pos.field.cposO.actual_HealthBar_Mask_Full_Position.x * characterAtPosition.GetVitalityRate());
					}
					else if (this.GetCharacterAtPosition(pos).vitChangedLastTurn > 0)
					{
						pos.field.cposO.SetHealthBarToValue(this.GetCharacterAtPosition(pos).GetVitality(true) - (float)this.GetCharacterAtPosition(pos).vitChangedLastTurn);
						pos.field.cposO.StartBarDelayedUpdate(pos.field.cposO.actual_healthBar_Mask.transform, pos.field.cposO.actual_HealthBar_Mask_Full_Position.x * characterAtPosition.GetVitalityRate());
					}
					else
					{
						pos.field.cposO.UpdateHealthAndPowerBarByValue();
						pos.field.cposO.barUpdateHappening = false;
					}
					characterAtPosition.vitChangedLastTurn = 0;
				}
			}
			// AI characters pick their defend type at turn end unless it is locked.
			if (this.stepChar != null && this.IsAIControlCharacter(this.stepChar) && !this.stepChar.defendLocked)
			{
				this.stepChar.defend = this.stepChar.GetOptimalDefendType();
			}
			// While a control skill is active, the turn does not advance. The controlled target
			// becomes the acting character and, for a player attacker, gets Move selected when it
			// is enabled; otherwise control stops. The selectSkill != move guard keeps later
			// TurnEnd frames from redoing this once Move is chosen.
			if (this.controlSkill.active)
			{
				Skill move = Skill.GetMove();
				if (this.selectSkill != move)
				{
					this.RemoveOverwatchForCharacter(this.controlSkill.target, true);
					this.SetStepChar(this.controlSkill.target, false);
					this.ClearAllSelectPos();
					this.ResetSkill(false);
					if (this.IsPlayerControlCharacter(this.controlSkill.attacker))
					{
						if (this.IsSkillEnabled(this.controlSkill.target, move))
						{
							this.SelectSkill(move);
						}
						else if (!this.IsPlayerControlCharacter(this.controlSkill.target))
						{
							this.StopControlSkill();
						}
						else
						{
							this.StopControlSkill();
						}
					}
				}
			}
			else
			{
				// Initiative order is rebuilt before every turn except the first, when turnCount
				// is 0.
				if (this.turnCount > 0)
				{
					this.RebuildIniOrder();
				}
				this.NextTurn();
			}
		}
		// A mouse click reaches the board only when input is accepted or the acting character is
		// skill-controlled, setup is past Initialize, nothing is pending from Invoke, and the
		// pointer is not over UI.
		if (acceptInput || this.IsSkillControlCharacter(this.stepChar))
		{
			if (this.status != CombatStatus.Initialize)
			{
				if (this.IsNeedPlayerInput() || this.IsSkillControlCharacter(this.stepChar))
				{
					if (!base.IsInvoking())
					{
						if (!this.combatUI.IsMouseHoverUI())
						{
							if (this.combatUI.MouseHoverPosition != null && Input.GetMouseButtonDown(0))
							{
								this.ClickOnPosition(this.combatUI.MouseHoverPosition, true, false, true, true);
							}
						}
					}
				}
			}
		}
		this.UpdateCamera();
		this.UpdateBloodShot();
	}

	/// <summary>
	/// Clears the counters for stuck rounds and rounds without damage that the auto-fight tracks;
	/// Start calls this on every new combat.
	/// </summary>
	private void InitAutoFight()
	{
		this.autofight.playerStuckedRounds = 0;
		this.autofight.enemyStuckedRounds = 0;
		this.autofight.vitalityStuckedRounds = 0;
		this.autofight.AIneedTargetSelect = false;
		this.autofight.roundsWithoutDamage = 0;
	}

	private void DestroySounds()
	{
		if (this.sfxPoolList != null)
		{
			foreach (SfxPool sfxPool in this.sfxPoolList)
			{
				sfxPool.Destroy();
			}
		}
		Character.DestroyAllSounds();
		Skill.DestroyAllSounds();
	}

	/// <summary>
	/// Finds a pool by linear search: the first with the same category whose folder equals the
	/// asset enum's name. Returns null when there are no pools or no match.
	/// </summary>
	private SfxPool GetSfxPool(SfxCategory category, SfxAsset asset)
	{
		if (this.sfxPoolList == null)
		{
			return null;
		}
		foreach (SfxPool sfxPool in this.sfxPoolList)
		{
			if (sfxPool.category == category && sfxPool.folder == asset.ToString())
			{
				return sfxPool;
			}
		}
		return null;
	}

	/// <summary>
	/// PlaySfx checks this flag, so sounds are dropped while the window is out of focus.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		this.appIsInFocus = focus;
	}

	public void PlaySfx(SfxAsset asset, float delay = 0f, float volume = 1f)
	{
		// Confirm sounds are suppressed while no player input is expected; a missing pool is
		// silently ignored.
		if (asset == SfxAsset.Confirm && !this.IsNeedPlayerInput())
		{
			return;
		}
		if (!this.appIsInFocus)
		{
			return;
		}
		SfxPool sfxPool = this.GetSfxPool(SfxCategory.General, asset);
		if (sfxPool == null)
		{
			return;
		}
		sfxPool.PlaySfx(AudioGroup.Sound, delay, false, volume);
	}

	private void OnEnable()
	{
		// Only the visible instance listens for scene events.
		if (this.simulate)
		{
			return;
		}
		SceneManager.sceneLoaded += this.OnSceneLoaded;
		SceneManager.sceneUnloaded += this.OnSceneUnloaded;
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Other scenes loading additively are ignored. Unsubscribing right after the match stops a
		// later load of the combat scene from running this setup again.
		if (this.simulate || scene.name != HeroCombat.heroScene)
		{
			return;
		}
		this.game.CombatSceneLoaded();
		SceneManager.sceneLoaded -= this.OnSceneLoaded;
		SceneManager.SetActiveScene(SceneManager.GetSceneByName(HeroCombat.heroScene));
		if (this.game.map != null)
		{
			this.game.map.Show(false);
			this.game.map.ShowNightEffect(false);
		}
		// CombatUI is created and linked before BuildScene and NewCombat run.
		this.combatUI = (base.gameObject.AddComponent(typeof(CombatUI)) as CombatUI);
		this.combatUI.game = this.game;
		this.combatUI.heroCombat = this;
		this.BuildScene();
		this.InitCamera(true);
		this.ResetLists();
		this.NewCombat();
		this.Show(true);
		// Test or cheat builds load a dev board unless a crew combat is running. Units then come
		// from the crew combat or, failing that, from the enemy and player templates.
		if (Game.IsTest() || Game.game.IsVagrusCheat())
		{
			if (!this.game.crewCombat.IsRunning())
			{
				this.LoadDevBoard();
			}
		}
		if (this.game.crewCombat.IsRunning())
		{
			this.SetupUnitsFromCC();
		}
		else if (this.enemyTemplate)
		{
			this.LoadCombatTemplate(this.enemyTemplate, this.playerTemplate);
		}
		// The tutorial flags depend only on being in the prologue tutorial and on the enemy
		// template's ID.
		this.tutorialCombat1 = (Game.IsPrologueTutorial() && this.enemyTemplate && this.enemyTemplate.GetID()== $"recTMOqjPnvhuA77s");
		this.tutorialCombat2 = (Game.IsPrologueTutorial() && this.enemyTemplate && (this.enemyTemplate.GetID() == $"recrbljfJ36Rj3ybn" || this.enemyTemplate.GetID() == $"recIpRwQRsKTS57RB"));
		this.anyTutorialCombat = (this.tutorialCombat1 || this.tutorialCombat2);
		if (this.tutorialCombat1)
		{
			this.ShowTutorialCombatBasics();
		}
		else if (this.tutorialCombat2)
		{
			this.ShowTutorialCombatDeployment();
			// The second tutorial combat also grants the leader a base perk.
			this.game.leader.perks.AddBase(Perk.FindByUID("recfDIDLVumfV7XU1"), 1, false, false);
		}
		this.game.sound.MusicSetFastFade(true);
		int id = 0;
		if (this.tutorialCombat1)
		{
			id = CombatTweak.FirstTutorialCombatMusic;
		}
		else if (this.tutorialCombat2)
		{
			id = CombatTweak.SecondTutorialCombatMusic;
		}
		else
		{
			// A music id of 0 means none. The player template's pick wins over the enemy's, and if
			// both are 0 one is drawn from AvailableRandomMusicIndices. Id 3 loads
			// "Big/Music/Combat/3/loop3".
			int playerMusic = this.playerTemplate ? this.playerTemplate.GetRandomMusicIndex() : 0;
			int enemyMusic = this.enemyTemplate ? this.enemyTemplate.GetRandomMusicIndex() : 0;
			id = ((playerMusic != 0) ? playerMusic : enemyMusic);
			if (id == 0)
			{
				int index = Game.GetRandom(0, CombatTweak.AvailableRandomMusicIndices.Count);
				id = CombatTweak.AvailableRandomMusicIndices[index];
			}
		}
		this.game.sound.PlayMusic(Resources.Load("Big/Music/Combat/" + id.ToString() + "/loop" + id.ToString()) as AudioClip, true, 1f, false);
		this.BeginCombat(true);
	}

	private void OnSceneUnloaded(Scene scene)
	{
		// When the combat scene unloads, the handler unsubscribes, restores the map's night effect
		// and hands control back to the game.
		if (this.simulate || scene.name != HeroCombat.heroScene)
		{
			return;
		}
		SceneManager.sceneUnloaded -= this.OnSceneUnloaded;
		this.game.map.ShowNightEffect(true);
		this.game.ExitHeroCombat();
	}

	/// <summary>
	/// Like every tutorial helper here, it returns without changes when tutorial.IsRegistered() is
	/// true. Closing this one opens the initiative tutorial, which in turn resumes the AI. Until
	/// then the AI stays paused and the combat leader is disabled.
	/// </summary>
	private void ShowTutorialCombatBasics()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatBasics");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, delegate() {
			this.ShowTutorialCombatInitiative();
		}, null);
		Tutorial.status.disableCombatLeader = true;
		this.pauseAI = true;
		this.combatUI.InvalidateUI();
	}

	/// <summary>
	/// Pins 1 and 3 point the cursor at two characters' deploy objects, and pins 2 and 4 at player
	/// positions 5 and 2; other pin values do nothing.
	/// </summary>
	private void TutorialCombatDeploymentPin(int pin)
	{
		if (pin == 1)
		{
			this.game.caravan.ShowTutorialCursor(this.combatUI.FindDeployObject(Character.FindByUID("recwzF7ddPAMPsFhh")), 0f, 0f, false);
		}
		else if (pin == 2)
		{
			this.game.caravan.ShowTutorialCursor(this.FindPositionObject(this.GetCombatPosition(5, true)), 0f, 0f, true);
		}
		else if (pin == 3)
		{
			this.game.caravan.ShowTutorialCursor(this.combatUI.FindDeployObject(Character.FindByUID("recjJ0jIPl4e6aI81")), 0f, 0f, false);
		}
		else if (pin == 4)
		{
			this.game.caravan.ShowTutorialCursor(this.FindPositionObject(this.GetCombatPosition(2, true)), 0f, 0f, true);
		}
	}

	private void ShowTutorialCombatDeployment()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatDeployment");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, delegate(int pin)
		{
			this.TutorialCombatDeploymentPin(pin);
		});
		Tutorial.status.disableCombatLeader = true;
		this.combatUI.InvalidateUI();
	}

	/// <summary>
	/// Locks UI toggling, turn skipping and all player skills. Later tutorials lift these:
	/// CombatMove re-enables skills, and CombatTargets, CombatBlockEvade and CombatCLCS re-enable
	/// skipping.
	/// </summary>
	private void ShowTutorialCombatInitiative()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatInitiative");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, delegate() {
			this.ContinueCombat();
		}, null);
		Tutorial.status.disableToggleUI = true;
		Tutorial.status.disableSkipTurn = true;
		Tutorial.status.disableAllPlayerSkill = true;
		this.combatUI.InvalidateUI();
	}

	private void ShowTutorialCombatBuffs()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatBuffs");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, null);
		Tutorial.status.disableSkipTurn = true;
		this.combatUI.InvalidateUI();
	}

	/// <summary>
	/// Pauses the AI until the tutorial closes, then resumes it through ContinueCombat.
	/// </summary>
	private void ShowTutorialDowned()
	{
		Tutorial tutorial = Tutorial.FindByName("CompanionDowned");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, delegate() {
			this.ContinueCombat();
		}, null);
		this.pauseAI = true;
		this.combatUI.InvalidateUI();
	}

	/// <summary>
	/// Pin 1 points at one skill button and pin 2 at the position of one character; other pins do
	/// nothing.
	/// </summary>
	private void TutorialCombatTargetingPin(int pin)
	{
		if (pin == 1)
		{
			this.game.caravan.ShowTutorialCursor(this.combatUI.FindSkillObject(Skill.FindByUID("recss4Qb1iN7atHjB")), 0f, 0f, false);
			return;
		}
		if (pin == 2)
		{
			this.game.caravan.ShowTutorialCursor(this.FindPositionObject(this.GetCombatPosition(this.FindCombatCharacter(Character.FindByUID("recfSBrZsFHDEJdnL")))), 0f, 0f, true);
		}
	}

	private void ShowTutorialCombatTargeting()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatTargeting");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, delegate(int pin)
		{
			this.TutorialCombatTargetingPin(pin);
		});
	}

	private void TutorialCombatMeleePin(int pin)
	{
		if (pin == 1)
		{
			this.game.caravan.ShowTutorialCursor(this.combatUI.FindSkillObject(Skill.FindByUID("recs7gVnLUYzAlLeO")), 0f, 0f, false);
			return;
		}
		// The loop does not break, so the last enemy found in the front row is pointed at; with
		// none, target stays null.
		if (pin == 2)
		{
			CombatCharacter target = null;
			foreach (CombatCharacter combatCharacter in this.characters)
			{
				if (!combatCharacter.player && this.IsFrontRow(this.GetCombatPosition(combatCharacter)))
				{
					target = combatCharacter;
				}
			}
			this.game.caravan.ShowTutorialCursor(this.FindPositionObject(this.GetCombatPosition(target)), 0f, 0f, true);
		}
	}

	private void ShowTutorialCombatMelee()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatMelee");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, delegate(int pin)
		{
			this.TutorialCombatMeleePin(pin);
		});
	}

	private void ShowTutorialCombatMeleeRules()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatMeleeRules");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, delegate() {
			this.ShowTutorialCombatMove();
		}, null);
	}

	private void TutorialCombatMovePin(int pin)
	{
		if (pin == 1)
		{
			this.game.caravan.ShowTutorialCursor(this.combatUI.FindSkillObject(Skill.GetMove()), 0f, 0f, false);
			return;
		}
		if (pin == 2)
		{
			this.game.caravan.ShowTutorialCursor(this.FindPositionObject(this.GetCombatPosition(3, true)), 0f, 0f, true);
		}
	}

	private void ShowTutorialCombatMove()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatMove");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, delegate(int pin)
		{
			this.TutorialCombatMovePin(pin);
		});
		Tutorial.status.disableAllPlayerSkill = false;
		this.combatUI.InvalidateUI();
	}

	private void ShowTutorialCombatTargets()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatTargets");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, null);
		Tutorial.status.disableSkipTurn = false;
		this.combatUI.InvalidateUI();
	}

	private void ShowTutorialCombatBlockEvade()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatBlockEvade");
		if (tutorial.IsRegistered())
		{
			return;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, null);
		Tutorial.status.disableSkipTurn = false;
		this.combatUI.InvalidateUI();
	}

	/// <summary>
	/// Returns true only when the tutorial is actually opened.
	/// </summary>
	private bool ShowTutorialCombatCLCS()
	{
		Tutorial tutorial = Tutorial.FindByName("CombatCLCS");
		if (tutorial.IsRegistered())
		{
			return false;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, null);
		Tutorial.status.disableToggleUI = false;
		Tutorial.status.disableSkipTurn = false;
		this.combatUI.InvalidateUI();
		return true;
	}

	/// <summary>
	/// Pin 2 tries three characters in order and points at the first one present in combat.
	/// </summary>
	private void TutorialLeaderCombatActionsPin(int pin)
	{
		if (pin == 1)
		{
			this.game.caravan.ShowTutorialCursor(this.combatUI.uiLeader.inspireBtn.button.gameObject, 0f, 0f, false);
			return;
		}
		if (pin == 2)
		{
			CombatCharacter combatCharacter = this.FindCombatCharacter(Character.FindByUID("recwzF7ddPAMPsFhh"));
			if (combatCharacter == null)
			{
				combatCharacter = this.FindCombatCharacter(Character.FindByUID("recfr31baUhnniQFa"));
			}
			if (combatCharacter == null)
			{
				combatCharacter = this.FindCombatCharacter(Character.FindByUID("recjJ0jIPl4e6aI81"));
			}
			this.game.caravan.ShowTutorialCursor(this.FindPositionObject(this.GetCombatPosition(combatCharacter)), 0f, 0f, true);
		}
	}

	/// <summary>
	/// Hands control to the leader. Player skills and turn skipping are locked and banAidTemporarly
	/// is set; it returns false when the tutorial is not opened.
	/// </summary>
	private bool ShowTutorialLeaderCombatActions()
	{
		Tutorial tutorial = Tutorial.FindByName("LeaderCombatActions");
		if (tutorial.IsRegistered())
		{
			return false;
		}
		this.game.caravan.OpenTutorialUI(tutorial, null, delegate(int pin)
		{
			this.TutorialLeaderCombatActionsPin(pin);
		});
		Tutorial.status.disableCombatLeader = false;
		Tutorial.status.disableAllPlayerSkill = true;
		Tutorial.status.disableSkipTurn = true;
		this.banAidTemporarly = true;
		this.combatUI.InvalidateUI();
		return true;
	}

	/// <summary>
	/// The AI resumes 1.5 s after a tutorial closes, through the ContinueAI method called by name.
	/// </summary>
	private void ContinueCombat()
	{
		base.Invoke("ContinueAI", 1.5f);
	}

	private void ContinueAI()
	{
		this.pauseAI = false;
		this.ClearAllSelectPos();
	}

	/// <summary>
	/// Kill runs after the end screen's fade-in, hold and fade-out durations added together; 0.5 +
	/// 2 + 0.5 gives 3 s.
	/// </summary>
	private void ExitWithMusicFade()
	{
		this.status = CombatStatus.Exiting;
		this.game.combatResult = this.combatResult;
		this.game.sound.StopMusic();
		this.onExiting = true;
		this.combatUI.ShowEndCombatScreen();
		float delay = VisualTweak.EndScreenFadeInDuration + VisualTweak.EndScreenHoldDuration + VisualTweak.EndScreenFadeOutDuration;
		base.Invoke("Kill", delay);
	}

	/// <summary>
	/// Makes up to 100 attempts. Each attempt draws one randomPower and deploys every fighting
	/// caravan character that passes Game.Test with it into a random slot on its own side, if the
	/// slot is available. An attempt is kept only when both sides have at least one non-obstacle.
	/// If all 100 attempts fail, the board ends up cleared.
	/// </summary>
	private void RandomDeploy()
	{
		this.DestroyCombat();
		this.DestroyInitialPlacements();
		int attempt = 0;
		while (attempt < 100)
		{
			int randomPower = Game.GetRandom(0, 50);
			foreach (GameCharacter gameCharacter in this.game.caravan.GetAllCharacters())
			{
				if (!gameCharacter.character.obstacle && !gameCharacter.character.IsHirelingNoFight() && Game.Test(randomPower))
				{
					CombatPosition combatPosition = this.GetCombatPosition(Game.GetRandom(1, 7), gameCharacter.player);
					if (this.IsDeployPositionAvailable(combatPosition, gameCharacter.character, true))
					{
						this.DeployCharacter(gameCharacter.character, combatPosition, true, null, false);
						combatPosition.field.cposO.Update_HealthBar_TYPE_For_Current_Character();
					}
				}
			}
			int playerCount = 0;
			int enemyCount = 0;
			foreach (CombatCharacter combatCharacter in this.characters)
			{
				if (!combatCharacter.IsObstacle())
				{
					if (combatCharacter.player)
					{
						playerCount++;
					}
					else
					{
						enemyCount++;
					}
				}
			}
			if (playerCount > 0 && enemyCount > 0)
			{
				break;
			}
			this.DestroyCombat();
			this.DestroyInitialPlacements();
			attempt++;
		}
	}

	/// <summary>
	/// Fills enemy slots 1 to 6 with characters drawn from the non-player caravan characters;
	/// UnityEngine.Random.Range with ints excludes the upper bound. The same character can be drawn
	/// for several slots, and IsDeployPositionAvailable decides whether each one is placed.
	/// </summary>
	internal void RandomDeployEnemies()
	{
		this.DestroyCombat();
		this.DestroyInitialPlacements();
		GameCharacter[] nonPlayerChars = (from c in this.game.caravan.GetAllCharacters()
		where !c.player
		select c).ToArray<GameCharacter>();
		for (int i = 1; i < 7; i++)
		{
			CombatPosition combatPosition = this.GetCombatPosition(i, false);
			GameCharacter gameCharacter = nonPlayerChars[UnityEngine.Random.Range(0, nonPlayerChars.Length)];
			if (this.IsDeployPositionAvailable(combatPosition, gameCharacter.character, true))
			{
				this.DeployCharacter(gameCharacter.character, combatPosition, true, null, false);
			}
		}
	}
}
