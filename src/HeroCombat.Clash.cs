/*
 * Runs one skill use in combat and stages the "clash" close-up that follows it, including the
 * orthographic camera's zoom, shake and easing. UseSkill resets per-character results, routes the
 * skill through movement, chained Pre/Post and recursive follow-up branches (several of which
 * re-enter UseSkill), applies hits, logs misses and spends POW. When it reaches SkillEnd outside
 * simulation it stores clashInfo and starts ClashCharacters, now or after a delay. ClashCharacters
 * lays out the attacker and targets, sets holdClashAnim and schedules ClashCameraNextPhase to
 * choose between a next skill phase and ending the clash. UpdateCamera applies the shared ccamera
 * state each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class HeroCombat : MonoBehaviour
{
	void CombatDebug(string msg, bool error = false)
	{
		// Builds one line holding the current round, status, step character, selected skill,
		// target count and both phase counters, so a log entry shows where the combat state
		// machine stood.
		string str = msg + " Round " + roundcount.ToString() + ", status " + status.ToString() + ", stepChar: " + (stepChar != null ? stepChar.character.GetName() : "NULL")
			+ ", downed: " + (stepChar != null ? stepChar.IsDowned().ToString() : "?") + ", selectSkill: " + (selectSkill != null ? selectSkill.GetName() : "NULL")
			+ ", selectedSkillTargets: " + selectedSkillTargets.Count.ToString() + ", movePhase: " + movePhase.ToString() + ", chainPhase: " + chainPhase.ToString();

		// Errors go through LogError so they stand apart from the ordinary verbose trace.
		if (error)
			UnityEngine.Debug.LogError(str);
		else
			UnityEngine.Debug.Log(str);
	}

	// CAMERA SYSTEM ///////////////////////////////////////////

	void UpdateCamera()
	{
		// A pending instant request snaps position, zoom and rotation to their targets in one call
		// and clears itself, so only that one call skips smoothing.
		if (ccamera.instantPosition)
		{
			ccamera.instantPosition = false;
			ccamera.curPosition = ccamera.targetPosition;
			Camera.main.orthographicSize = ccamera.zoom;
			Camera.main.transform.rotation = Quaternion.Euler(0f, 0f, ccamera.rotation);
		}
		else
		{
			// Without an instant request, position, zoom and rotation each ease toward their
			// targets, position and zoom at smoothPosition and rotation at smoothRotation.
			ccamera.curPosition = Game.SmoothVector(ccamera.curPosition, ccamera.targetPosition, ccamera.smoothPosition, float.PositiveInfinity);
			Camera.main.orthographicSize = Game.SmoothScalar(Camera.main.orthographicSize, ccamera.zoom, ccamera.smoothPosition, float.PositiveInfinity);

			float rot = Game.SmoothScalar(Camera.main.transform.rotation.eulerAngles.z, ccamera.rotation, ccamera.smoothRotation, float.PositiveInfinity);
			Camera.main.transform.rotation = Quaternion.Euler(0f, 0f, rot);
		}

		// Shake decays at CombatSpeed / ClashCameraShakeDuration per second, so a shake of 1 with
		// duration 0.5 and speed 1 reaches zero after 0.5 s; a higher combat speed shortens it.
		ccamera.shake -= Time.deltaTime / (VisualTweak.ClashCameraShakeDuration / CombatSpeed);
		if (ccamera.shake <= 0f)
		{
			// Clamping at zero and clearing the offset leaves no leftover jitter once the shake
			// has run out.
			ccamera.shake = 0f;
			ccamera.shakePosition = new Vector3(0f, 0f, 0f);
		}
		else if (!Game.IsPaused()) {
			// In slow motion a new jitter is rolled only with probability GetSlowMotionRate, so
			// the shake changes less often and looks slowed down too.
			if (!Game.IsSlowMotion() || Game.GetFloatRandom(0f, 1f) < Game.GetSlowMotionRate())
				ccamera.shakePosition = GetRandomShake();
		}

		// The shake is added on top of the eased position each call and never stored in
		// curPosition, so smoothing is not disturbed by it.
		Camera.main.transform.position = ccamera.curPosition + ccamera.shakePosition;
	}

	Vector3 GetRandomShake()
	{
		// Each axis is uniform between -shake/2 and +shake/2; with shake 0.4 the offset is between
		// -0.2 and 0.2 on x and y, and z stays 0.
		return new Vector3(-0.5f * ccamera.shake + UnityEngine.Random.Range(0f, ccamera.shake), -0.5f * ccamera.shake + UnityEngine.Random.Range(0f, ccamera.shake), 0f);
	}

	void SetCameraShake(float shake)
	{
		ccamera.shake = shake;
	}

	void CameraZoomClash(List<CombatPosition> targets)
	{
		// When a clash animation is already held, the camera gets a brief zoom-in pulse and is not
		// re-framed.
		if (holdClashAnim) {
			AddCameraSmallImpact(0.95f);
			return;
		}
		// first set the appropiate zoom
		float zoom = 1f;
		float voffs = 0f;
		// One target gives the closest zoom, two a middle zoom, and zero or three or more targets
		// the widest framing.
		switch (targets.Count)
		{
			case 1:
				zoom = VisualTweak.ClashCameraMaxZoom;
				voffs = VisualTweak.ClashCameraMaxVOffs;
				break;
			case 2:
				zoom = VisualTweak.ClashCameraMidZoom;
				voffs = VisualTweak.ClashCameraMidVOffs;
				break;
			default:
				zoom = VisualTweak.ClashCameraMinZoom;
				voffs = VisualTweak.ClashCameraMinVOffs;
				break;
		}
		// The camera snaps to the chosen zoom at once and then eases toward zoom minus
		// ClashCameraAddZoom, with a 2.5 degree tilt, so the frame keeps moving after the cut.
		float zoomFactor = zoom - VisualTweak.ClashCameraAddZoom;
		SetCameraInstantZoom(zoom);
		SetCameraPosition(new Vector3(0f, voffs, 0f), zoomFactor, 2.5f, 0.1f, 0.1f, false);
	}

	void SetCameraInstantZoom(float zoomFactor)
	{
		// Setting instantPosition before UpdateCamera also snaps the position and rotation to
		// their current targets, not only the zoom.
		ccamera.instantPosition = true;
		ccamera.zoom = zoomBase * zoomFactor;
		UpdateCamera();
	}

	/// <summary>
	/// Every stored zoom is multiplied by zoomBase, so zoomFactor 1 is the base framing.
	/// </summary>
	void SetCameraPosition(Vector3 pos, float zoomFactor = 1f, float rotation = 0f, float smoothPosition = 0.04f, float smoothRotation = 0.04f, bool instantPosition = false)
	{
		// Any running shake offset is cleared here, so a new framing starts still even though the
		// shake amount keeps decaying.
		ccamera.shakePosition = new Vector3(0f, 0f, 0f);
		ccamera.targetPosition = pos;
		ccamera.zoom = zoomBase * zoomFactor;
		ccamera.rotation = rotation;
		ccamera.instantPosition = instantPosition;
		ccamera.smoothPosition = smoothPosition;
		ccamera.smoothRotation = smoothRotation;
		// With instantPosition false the change takes effect gradually through later UpdateCamera
		// calls.
		if (instantPosition)
			UpdateCamera();
	}

	void AddCameraSmallImpact(float intensity)
	{
		// The zoom is scaled for one snapped frame and then restored, so the camera eases back;
		// zoom 5 with intensity 0.95 shows 4.75 and then returns to 5.
		float oldzoom = ccamera.zoom;
		ccamera.instantPosition = true;
		ccamera.zoom = ccamera.zoom * intensity;
		UpdateCamera();
		ccamera.zoom = oldzoom;
	}

	void InitCamera(bool instantPosition)
	{
		// Resets to the centred, unrotated base framing with the default easing and no shake.
		SetCameraPosition(new Vector3(0f, 0f, 0f), 1f, 0f, 0.04f, 0.04f, instantPosition);
		SetCameraShake(0f);
	}


	/// <summary>
	/// Splits targets by board position parity, keeping their order inside each group; with
	/// positions 1, 2, 3, 4 a push (0) gives 2, 4, 1, 3 and a pull (1) gives 1, 3, 2, 4. Any other
	/// pushOrPull value returns an empty list.
	/// </summary>
	List<CombatPosition> RearrangeTargetListForPushPullSkills(List<CombatPosition> targets, int pushOrPull)
	{
		List<CombatPosition> even = new List<CombatPosition>();
		List<CombatPosition> odd = new List<CombatPosition>();
		List<CombatPosition> newTargets = new List<CombatPosition>();

		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i].position % 2 == 0) even.Add(targets[i]);
			else odd.Add(targets[i]);
		}

		if (pushOrPull == 0) // Push top first
		{
			for (int i = 0; i < even.Count; i++) newTargets.Add(even[i]);
			for (int i = 0; i < odd.Count; i++) newTargets.Add(odd[i]);
		}
		else if (pushOrPull == 1) // pull bottom first
		{
			for (int i = 0; i < odd.Count; i++) newTargets.Add(odd[i]);
			for (int i = 0; i < even.Count; i++) newTargets.Add(even[i]);
		}

		return newTargets;
	}

	/// <summary>
	/// The list is created on first use, and the new action is returned so the caller can add the
	/// CharacterPostAction entries it needs.
	/// </summary>
	AfterClashAction AddAfterClashAction(string action)
	{
		AfterClashAction ac = new AfterClashAction(action);

		if (afterClashActionList == null) afterClashActionList = new List<AfterClashAction>();
		afterClashActionList.Add(ac);

		return ac;
	}

	void UseSkill(CombatCharacter attacker, Skill skill, List<CombatPosition> targets, bool initialCall = false)
	{
		// Cleared on every call, ClashCameraNextPhase later reads it.
		lastSkillDidDamage = false;

		// If the skill has any random variation available, replace it immediately
		if (skill.randomSkills != null && skill.randomSkills.Count > 0)
		{
			// A variation is picked uniformly among only the available ones; if none is available
			// the original skill is kept and a warning is logged.
			List<Skill> randomAvailableSkills = new List<Skill>();

			foreach (Skill rskill in skill.randomSkills)
			{
				if (rskill.IsAvailable()) randomAvailableSkills.Add(rskill);
			}

			if (randomAvailableSkills.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, randomAvailableSkills.Count);
				Skill randomskill = randomAvailableSkills[index];

				CombatVerboseLog("Random variation " + index.ToString() + " selected for skill " + skill.GetName() + ": " + randomskill.GetName(), true);
				skill = randomskill;
			}
			else Debug.LogWarning("No available random skill variation for skill " + skill.GetName() + "!");
		}

		if (!simulate)
		{
			CombatVerboseLog("execute " + skill.GetName() + " (movePhase " + movePhase.ToString() + ", chainPhase " + chainPhase.ToString() + ") on " + targets.Count.ToString() + " field(s)", true);
			combatUI.InvalidateUI();
		}

		// The boost is applied only on the outer call, so re-entries for stored or recursive
		// phases do not add it again.
		if (initialCall && !simulate)
			UseBoost(attacker, skill);

		// Values are saved only at the first move and chain phase, so later chained calls in the
		// same action keep the values from before the action began.
		if (movePhase == 1 && chainPhase == 1)
			SaveAllCharacterValuesBeforeSkill();// now use BeforeSkillValues in Resolve for Evade/Block

		// A movement skill needs exactly one destination; on any other count, auto-fight is
		// switched to player control and the call returns with the status left unchanged.
		if (skill.group == SkillGroup.Movement && targets.Count != 1)
		{
			CombatDebug("Cannot move to " + targets.Count.ToString() + " targets", true);
			autofight.fight = FightMode.BothPlayer;
			return;
		}

		status = CombatStatus.SkillUsage;
		float extraDelay = 0f;
		// Damage, healing and critical flags are cleared on every character so ExecuteSkill and
		// the clash read only this skill's results.
		foreach (CombatCharacter cchar in characters)
		{
			cchar.skillResult.damage = 0;
			cchar.skillResult.healing = 0;
			cchar.skillResult.critical = false;
		}

		if (skill.group == SkillGroup.Movement)
		{
			// Character will move to the target position

			// Only handled differently if this character is supposed to make an animation first
			if (skill.anim != AnimType.None)
			{
				AfterClashAction ac = AddAfterClashAction("postmove");
				CharacterPostAction cpa = new CharacterPostAction(attacker);
				// With no target given, the first random legal move target is used. The move is
				// queued as a post-clash action and the clash animation is held.
				cpa.moveTo = (targets.Count == 0 ? GetRandomMoveTarget(attacker, skill)[0] : targets[0]);
				cpa.holdClashAnim = true;
				ac.charlist.Add(cpa);

				SetAnimPhase(attacker, skill.anim, skill.extraDelay);
				// Leaving the status at AfterClashStart instead of SkillEnd makes the status check
				// after the branches return before any clash is set up.
				status = CombatStatus.AfterClashStart;
			}
			else
			{
				CombatPosition targetposition = targets[0];

				// A character displaced while evading is recorded before the move happens.
				if (IsEvading && GetCharacterAtPosition(targetposition) != null)
					charactersMovedDuringEvade.Add(GetCharacterAtPosition(targetposition));

				if (targetposition.swap)
					MoveSwap(attacker, targetposition);
				else
					MoveSkill(targetposition);
			}
		}
		else if (skill.extraType == SkillExtraType.Pre && chainPhase == 1)
		{
			// In the first chain phase a Pre skill only records where the attacker will move, and
			// the choice made first is kept.
			if (extraMovePos == null)
				extraMovePos = (targets.Count == 0 ? GetRandomMoveTarget(attacker, skill)[0] : targets[0]);

			// The chain phase is advanced and the selection cleared so the next pick chooses the
			// attack's targets; the status stays SkillUsage, so this call ends without a clash.
			chainPhase++;
			selectedSkillTargets.Clear();

			if (game.settings.pubSettings.combatAutoTarget)
			{
				UpdateAvailablePositionsForSkill(skill);
				SelectFirstAvailableTarget();
			}

			// AFTER THIS, GO BACK to the attacker selection
		}
		else if (skill.extraType == SkillExtraType.Post && chainPhase == 1)
		{
			string targetnames = "";
			foreach (CombatPosition pos in targets)
				targetnames += " " + GetPositionName(pos, false);

			// The first phase of a Post skill is stored with its targets, and the next pick
			// chooses the destination.
			preSkill = new SkillStorage(attacker, skill, targets);

			chainPhase++;
			selectedSkillTargets.Clear();

			if (game.settings.pubSettings.combatAutoTarget)
			{
				UpdateAvailablePositionsForSkill(skill);
				SelectFirstAvailableTarget();
			}
			// AFTER THIS, GO BACK to the attacker selection
		}
		else if (IsPlayerTurn() && skill.group == SkillGroup.Recursive && skill.phase2 != null && skill.phase2.group == SkillGroup.FollowUp && preSkill == null && attacker.recursiveSkill == null)
		{
			// On the player's turn, a recursive skill whose phase2 is a follow-up is stored, and
			// phase2 becomes the selected skill so the player picks the follow-up targets next.
			preSkill = new SkillStorage(attacker, skill, targets);

			selectedSkillTargets.Clear();
			selectSkill = skill.phase2;
		}
		else 
		{
			if (skill.extraType == SkillExtraType.Post && chainPhase == 2)
			{
				// In the second chain phase the attacker's move to the destination is queued for
				// after the clash, and any character standing there is queued to move to the
				// attacker's current spot, so the two trade places.
				AfterClashAction ac = AddAfterClashAction("postmove");
				CharacterPostAction cpa = new CharacterPostAction(attacker);

				if (extraMovePos == null)
					extraMovePos = (targets.Count == 0 ? GetRandomMoveTarget(attacker, skill)[0] : targets[0]);

				cpa.moveTo = extraMovePos;
				if (skill.extraAction == SkillExtraAction.MoveToBack || skill.extraAction == SkillExtraAction.MoveToEmpty) //Shockwave, Lizardman Thrust
					cpa.holdClashAnim = true;
				
				ac.charlist.Add(cpa);
				
				CombatCharacter oldPosCharacter = GetCharacterAtPosition(extraMovePos);
				if (oldPosCharacter != null)
				{
					CharacterPostAction oldcpa = new CharacterPostAction(oldPosCharacter);
					oldcpa.moveTo = GetCharacterPosition(attacker);
					ac.charlist.Add(oldcpa);
				}

				selectedSkillTargets.Clear();
				// The stored first phase is then run by re-entering with chainPhase 3, and this
				// call returns at once; preSkill is cleared after that re-entry.
				chainPhase++;
				UseSkill(preSkill.attacker, preSkill.skill, preSkill.targets);
				if (simulate) autofight.AIrandomTarget = preSkill.targets[0]; // remember this for retries
				preSkill = null;
				return;
			}
			else if (!simulate && !IsPlayerTurn() && skill.extraType == SkillExtraType.Post && chainPhase == 3)
			{
				// For a non-simulated enemy turn in chain phase 3 the same post-clash move and
				// trade is queued here, from this call's own targets.
				AfterClashAction ac = AddAfterClashAction("postmove");
				CharacterPostAction cpa = new CharacterPostAction(attacker);
				
				if (extraMovePos == null)
					extraMovePos = (targets.Count == 0 ? GetRandomMoveTarget(attacker, skill)[0] : targets[0]);

				cpa.moveTo = extraMovePos;
				if (skill.extraAction == SkillExtraAction.MoveToBack || skill.extraAction == SkillExtraAction.MoveToEmpty) //Shockwave, Lizardman Thrust
					cpa.holdClashAnim = true;
				
				ac.charlist.Add(cpa);
				
				CombatCharacter oldPosCharacter = GetCharacterAtPosition(extraMovePos);
				if (oldPosCharacter != null)
				{
					CharacterPostAction oldcpa = new CharacterPostAction(oldPosCharacter);
					oldcpa.moveTo = GetCharacterPosition(attacker);
					ac.charlist.Add(oldcpa);
				}
			}
	
			// extraMovePos comes from the first chain phase; an occupied destination is marked as
			// a swap, which changes the shared extraMovePos object itself.
			if (skill.extraType == SkillExtraType.Pre)
			{
				// Move the attacker to his chosen position
				CombatPosition newPosition = extraMovePos;
				if (GetCharacterAtPosition(extraMovePos) != null)
					newPosition.swap = true;
				
				if (newPosition.swap)
					MoveSwap(attacker, newPosition);
				else
					MoveCharacter(stepChar, newPosition, true);
				
				// The skill's extraDelay then puts the clash into WaitForClash at the end of this
				// method.
				extraDelay = skill.extraDelay;

				// Mark also targets as enemy to himself for skills that require it if the attacker doesn't go back anymore
				if (skill.type == SkillType.Self)
				{
					// For a Self skill the target list is replaced by the destination, so the
					// skill hits the spot the attacker has just moved to.
					if (targets[0] != extraMovePos)
					{
						targets.Clear();
						targets.Add(extraMovePos);
					}
					
					if (simulate) autofight.AIrandomTarget = extraMovePos; // remember this for retries
				}
				else
				{
					CombatPosition attackerpoz = GetCharacterPosition(attacker);

					if (targets.Count == 0)
					{
						UnityEngine.Debug.LogWarning("enemy Pre SkillExtraType without target for " + skill.GetName() + "\n"
								+ " skill.IsFriendly=" + skill.IsFriendly().ToString() + " attackerpoz=" + attackerpoz.GetSide() + " " + GetPositionName(attackerpoz, false) + " playerside" + attackerpoz.player.ToString());

						// A Pre skill aimed at others with no targets falls back to random legal
						// targets taken from all positions.
						targets = GetRandomTarget(skill, allPos, skill.IsFriendly(), GetCharacterPosition(attacker));
					}
				}
			}

			if (IsPlayerTurn() && preSkill != null && skill.group == SkillGroup.FollowUp)
			{
				// The first time a player follow-up is confirmed, a RecursiveSkill pairing the
				// stored skill with this follow-up is created, and the stored first skill runs;
				// this follow-up is not executed in this call.
				if (attacker.recursiveSkill == null)
				{
					attacker.recursiveSkill = new RecursiveSkill(this, preSkill.skill, skill, attacker.accuracy, preSkill.targets, targets);
					attacker.recursiveSkill.mincount = 1;
					UseSkill(preSkill.attacker, preSkill.skill, preSkill.targets);
					preSkill = null;
					return; // quit now
				}
				else
				{
					// delete the preSkill and keep the recursiveSkill
					preSkill = null;
				}
					
			}

			// Misses are counted from each position's accuracy roll, and evasions from the
			// defendSuccess of whoever stands there.
			int missedTargetCount = 0;
			int evadedTargetCount = 0;
			foreach (CombatPosition pos in targets)
			{
				CombatCharacter checkchar = GetCharacterAtPosition(pos);
				if (!pos.accuracySuccess)
					missedTargetCount++;
				if (checkchar != null && checkchar.defendSuccess)
					evadedTargetCount++;
			}
			// True only when at least one target was rolled and all of them missed; 2 of 2 missed
			// gives true, 1 of 2 gives false, and an empty list gives false.
			bool allTargetsMissed = missedTargetCount > 0 && (missedTargetCount == targets.Count);

			// if pushPull skill then arrange target list (I know this is not the right place for this, should be moved to pre clash...)
			if (simulate == false && skill.IsPushPull())
			{	// IsPush() IsPull()
				
				// Push and pull targets are reordered by parity before being applied, but only
				// outside simulation.
				if (skill.IsPush())
					targets = RearrangeTargetListForPushPullSkills(targets, 0);
				else if (skill.IsPull())
					targets = RearrangeTargetListForPushPullSkills(targets, 1);
			}

			// Apply skill to targets
			foreach (CombatPosition targetpos in targets)
			{
				// Only positions whose accuracy roll succeeded get the skill; misses do nothing
				// during simulation and otherwise only play a cheer and write a log line.
				if (targetpos.accuracySuccess)
					ExecuteSkill(attacker, skill, targetpos);
				else if (!simulate) {
					// WE MISSED :(((((((((
					CombatCharacter targetCharacter = GetCharacterAtPosition(targetpos);
					if (targetCharacter != null) targetCharacter.character.PlaySfx(SfxCategory.Cheer);

					if (targetpos.accuracyRandom == MAX_LAYERS_PER_ANIM)
						Achievement.Unlock(Achievement.FindByUID("recKoZRtKv50rCVLP")); // total miss

					string missText;
					// SingleMiss is used when every target missed. Otherwise a MultipleMiss line
					// is written per missed position, naming the character or, if the position is
					// empty, the position itself.
					if (allTargetsMissed)
					{
						missText = TextTemplate.GetText(TextTemplateType.CombatLog, "SingleMiss");
						String.Replace(ref missText, "%attacker%", LogCharName(attacker));
						String.Replace(ref missText, "%skill%", SkillFormat(skill));
						String.Replace(ref missText, "%random%", targetpos.accuracyRandom);
						String.Replace(ref missText, "%test%", targetpos.accuracySum);
						
					}
					else 
					{
						if (targetCharacter != null)
						{
							missText = TextTemplate.GetText(TextTemplateType.CombatLog, "MultipleMiss");
							String.Replace(ref missText, "%attacker%", LogCharName(attacker));
							String.Replace(ref missText, "%skill%", SkillFormat(skill));
							String.Replace(ref missText, "%random%", targetpos.accuracyRandom);
							String.Replace(ref missText, "%test%", targetpos.accuracySum);
							String.Replace(ref missText, "%target%", LogCharName(targetCharacter));
						}
						else
						{
							missText = TextTemplate.GetText(TextTemplateType.CombatLog, "MultipleMiss");
							String.Replace(ref missText, "%attacker%", LogCharName(attacker));
							String.Replace(ref missText, "%skill%", SkillFormat(skill));
							String.Replace(ref missText, "%random%", targetpos.accuracyRandom);
							String.Replace(ref missText, "%test%", targetpos.accuracySum);
							String.Replace(ref missText, "%target%", GetPositionName(targetpos, false));
						}
					}

					CombatLog(missText, true);
				}
			}

			// Spend POW?
			bool spendPower = true;
			// A recursive skill whose count has dropped to zero or below costs no POW for this
			// use.
			if (attacker.recursiveSkill != null && attacker.recursiveSkill.count <= 0)
				spendPower = false;

			if (spendPower)
			{
				int powCost = skill.GetPowerCost(attacker);
				int curPow = attacker.GetPower(true);

				// With too little POW, the Blood Magic perk drains all POW and takes the rest from
				// vitality; cost 5 with 3 POW leaves 0 POW and removes 2 vitality. Without the
				// perk nothing is spent.
				if (curPow >= powCost)
					attacker.AddPower(-powCost);
				else if (attacker.gchar.perks.HasPerk(Perk.FindByUID("recspplJUxwKkuVaL"))) { // Blood Magic
					attacker.AddPower(-curPow);
					powCost -= curPow;
					ModifyVitality(attacker, -powCost);
				}
				else
					Debug.LogWarning("Not enough POW while character without Blood Magic perk");
			}

			// Recursive?
			// Enemy AI: recursive skill directly required for the phase 2
			// Player: Followup skill after clash END (better recursive mechanics, customizable!)
			if (!IsPlayerTurn() && skill.group == SkillGroup.Recursive && skill.phase2 != null && skill.phase2.group == SkillGroup.FollowUp && preSkill == null && attacker.recursiveSkill == null)
			{
				// An enemy's recursive skill builds its phase-2 RecursiveSkill right away instead
				// of waiting for a player choice.
				Skill move = (skill.group == SkillGroup.Movement ? Skill.GetMove() : skill);

				// this recursive skill will be executed right away after!
				if (skill.phase2.type == SkillType.Self)
				{
					// A Self phase 2 targets the attacker's own position.
					List<CombatPosition> positions = new List<CombatPosition>();
					positions.Add(GetCharacterPosition(attacker));
					attacker.recursiveSkill = new RecursiveSkill(this, move, skill.phase2, attacker.accuracy, targets, positions);
				}
				else if (skill.phase2.IsFriendly()) // for buff, might be only required for AI enemy phase 2 (recursive healer)
				{
					// A friendly phase 2 picks a random target on the attacker's own side, falling
					// back to the attacker when none is found.
					List<CombatPosition> randomTarget = GetRandomTarget(skill.phase2, enemyPos, skill.phase2.IsFriendly(), GetCharacterPosition(attacker));
					if (randomTarget.Count == 0)
					{
						UnityEngine.Debug.LogWarning("enemy recursive IsFriendly() randomTarget == NULL for " + skill.GetName());
						randomTarget.Add(GetCharacterPosition(attacker));
					}
					attacker.recursiveSkill = new RecursiveSkill(this, move, skill.phase2, attacker.accuracy, targets, randomTarget);
				}
			}

			// A recursive skill that still has no RecursiveSkill gets one here, and the else-if
			// chain decides its phase and targets.
			if (skill.group == SkillGroup.Recursive && attacker.recursiveSkill == null)
			{
				if (skill.phase2 == null)
				{
					// With no phase2 the skill repeats itself on the same targets, at least once.
					attacker.recursiveSkill = new RecursiveSkill(this, skill, skill, attacker.accuracy, targets, targets);
					attacker.recursiveSkill.mincount = 1;
				}
				else if (skill.phase2.group == SkillGroup.Recursive)
				{
					if (attacker.recursiveSkill == null) attacker.recursiveSkill = new RecursiveSkill(this, skill, skill.phase2, attacker.accuracy, targets, targets);
					attacker.recursiveSkill.mincount = 1;
				}
				else if (skill.phase2.group == SkillGroup.FollowUpSameTarget || skill.phase2.group == SkillGroup.None)
				{
					List<CombatPosition> newTargets = new List<CombatPosition>();
					// When phase 2 uses a different target kind, new random targets are drawn from
					// the current ones; otherwise the same list is reused.
					if (skill.target != skill.phase2.target)
						newTargets = GetRandomTarget(skill.phase2, targets, skill.phase2.IsFriendly(), GetCharacterPosition(attacker));
					else
						newTargets = targets;
					
					if (attacker.recursiveSkill == null) attacker.recursiveSkill = new RecursiveSkill(this, skill, skill.phase2, attacker.accuracy, targets, newTargets);
				}

				// Any miss or evasion is recorded on the recursive skill whatever its phase.
				if (attacker.recursiveSkill != null)
					attacker.recursiveSkill.missed = (missedTargetCount > 0 || evadedTargetCount > 0);
			}
			else if (attacker.recursiveSkill != null) {
				// follow up for ANY skill coming from a recursive action
				attacker.recursiveSkill.missed = (missedTargetCount > 0 || evadedTargetCount > 0);
			}

			status = CombatStatus.SkillEnd;
			CombatVerboseLog("SkillEnd reached for " + skill.GetName() + " (extraMovePos " + (extraMovePos != null ? GetPositionName(extraMovePos, false) : " null")  + " movePhase " + movePhase.ToString() + ", chainPhase " + chainPhase.ToString() + ") on " + targets.Count.ToString() + " field(s)", true);
		}

		// The Pre, Post and player recursive first phases, and animated moves, end the call here
		// without a clash or a change to lastSkillUsed.
		if (status != CombatStatus.SkillEnd)
			return;

		// CHECKING FOR CLASH !!!!!!!!
		// if the player skill has 0 target, no clash
		// if the skill is a movement skill, no clash
		// if the skill is a self skill, no clash
		if (simulate)
			status = CombatStatus.BeforeTurnEnd;
		else if (attacker == null || targets.Count == 0 || skill.group == SkillGroup.Movement || IsFastBothAI())
			status = CombatStatus.BeforeTurnEnd;
		else
		{
			// A pending stored skill is what the clash shows; extraDelay sets the time at which a
			// WaitForClash clash may begin.
			if (preSkill != null) {
				clashInfo = new SkillStorage(preSkill.attacker, preSkill.skill, preSkill.targets, Time.time + extraDelay);
			}
			else
			{
				// Summon skills clash with no targets, so only the attacker is shown.
				if (skill.group == SkillGroup.Summon || skill.group == SkillGroup.SummonSingle)
					targets.Clear();
				clashInfo = new SkillStorage(attacker, skill, targets, Time.time + extraDelay);
			}

			// With no delay the clash begins straight away in this call.
			if (extraDelay > 0f) status = CombatStatus.WaitForClash;
			else
			{
				status = CombatStatus.ClashStart;
				ClashCharacters();
			}
		}

		attacker.lastSkillUsed = skill;


		// Using a movement skill ends an active control skill and gives the step back to its
		// attacker.
		if (skill.group == SkillGroup.Movement && controlSkill.active)
		{
			// terminate controlSkill
			StopControlSkill();
		}
	}

	public bool IsClashStatus(bool entireprogress = true)
	{
		// ClashStart, ClashSkillWait, ClashAnimWait, ClashEnd
		// CustomClashWaitXX
		if (entireprogress)
		{
			// works for all clash and also 
			if (holdClashAnim || status == CombatStatus.ClashStart || status == CombatStatus.ClashEndAnim || status == CombatStatus.ClashEnd)
				return true;
		}
		else
		{
			// works for only clash... also
			if (holdClashAnim || status == CombatStatus.ClashStart)
				return true;
		}

		return false;
	}

	void StopControlSkill()
	{
		// Deactivating first and then resetting and clearing the selection leaves a clean state
		// before the step goes back to the controlling attacker.
		controlSkill.active = false;
		ResetSkill(false);
		ClearAllSelectPos();
		SetStepChar(controlSkill.attacker, true);
	}
	public bool IsFastBothAI()
	{
		// Fast means both sides are AI with a delay under 0.99, and in that mode UseSkill skips
		// clashes.
		return (autofight.fight == FightMode.BothAI && autofight.delay < 0.99f);
	}

	bool ClashCharacters()
	{
		CombatVerboseLog("Clash Begin", true);

		// Correction values below 1 are squared, so 0.8 becomes 0.64; values above 1 are used as
		// they are, and both are capped at ClashMaxAspectCorrection.
		float aspect_correction = (Game.GetAspectCorrection() < 1f ? Mathf.Pow(Game.GetAspectCorrection(), 2f) : Game.GetAspectCorrection());
		if (aspect_correction > VisualTweak.ClashMaxAspectCorrection)
			aspect_correction = VisualTweak.ClashMaxAspectCorrection;

		CombatCharacter attacker = clashInfo.attacker;
		Skill skill = clashInfo.skill;
		List<CombatPosition> targets = clashInfo.targets;
		SetAnimPhase(attacker, skill.anim); 
		CharacterAddSkillDecales(attacker, skill);

		// Clash roles are cleared on everyone so only this clash's attacker and targets are
		// flagged.
		foreach (CombatCharacter combatChar in characters)
		{
			combatChar.clash.target = false;
			combatChar.clash.attacker = false;
		}

		attacker.clash.attacker = true;

		// Check if all targets evaded, including the drawAlways skills (pull/push)

		bool oneHit = false;
		bool oneMiss = false;
		List<CombatCharacter> clashTargets = new List<CombatCharacter>();

		bool firstMiss_printed = false;
		foreach (CombatPosition pos in targets)
		{
			CombatCharacter targetChar = GetCharacterAtPosition(pos);

			if (!pos.accuracySuccess)
			{
				// A miss decal is shown on every occupied missed position, but only once in all
				// for empty ones; an empty position's decal appears on the attacker.
				if (targetChar == null && firstMiss_printed) continue;
				firstMiss_printed = true;
				AddTextDecale(targetChar != null ? targetChar : attacker, DecaleType.Miss);
			}

			if (targetChar != null)
			{
				// oneHit and oneMiss decide below which sound pools play.
				if (pos.accuracySuccess && !targetChar.evadeSuccess) oneHit = true;
				else if ((pos.accuracySuccess && targetChar.evadeSuccess) || !pos.accuracySuccess) oneMiss = true;

				targetChar.clash.target = true;
				targetChar.hitSuccess = pos.accuracySuccess && !targetChar.evadeSuccess;

				if (!pos.accuracySuccess)
					SetAnimPhase(targetChar, AnimType.Defend);

				if (skill.projectile == SkillProjectile.Arrow) 
					AddProjectileDecale(targetChar, skill);
				
				// The attacker, summon targets and duplicates are kept out of the list of
				// characters placed on the clash stage.
				if (targetChar != attacker && skill.group != SkillGroup.Summon && skill.group != SkillGroup.SummonSingle && !clashTargets.Contains(targetChar))
					clashTargets.Add(targetChar);
			}
		}

		// blow them up if not a target
		if (!simulate)
		{
			// Characters outside the clash lose their animation decals.
			foreach (CombatCharacter combatChar in characters)
			{
				if (!combatChar.clash.target && !combatChar.clash.attacker)
					CharacterKillAnimDecales(combatChar);
			}
		}

		bool evadedPerformed = skill.GetSfxPoolByCategory(SfxCategory.MissEvade) != null;
		// The skill sound plays when anything hit or when no miss pool exists; the miss sound
		// plays when something missed and a pool exists, so both can play.
		if (oneHit || !evadedPerformed) skill.PlaySfx(SfxCategory.Skill);
		if (oneMiss && evadedPerformed) skill.PlaySfx(SfxCategory.MissEvade);

		skill.PlaySfx(SfxCategory.Yell);

		// +1 for a player attacker and -1 for an enemy; the attacker starts at
		// -attackerRangeRelativeXFactor, so a factor of 3 puts a player attacker at x -3.
		float attackerSide = (attacker.player ? 1 : -1);

		bool rangedAttack = (skill.type == SkillType.ERangedAny || skill.type == SkillType.ERangedLOS);

		float attackerFrontRelativeXFactor = aspect_correction * (attacker.pullSkill ? VisualTweak.ClashAttackPullStart : VisualTweak.ClashMeleeAttackStart);
		float attackerFrontRelativeXFactor_move = aspect_correction * (attacker.pullSkill ? VisualTweak.ClashAttackPullMove : VisualTweak.ClashMeleeAttackMove);
		float attackerRangeRelativeXFactor = attackerSide * (rangedAttack ? aspect_correction * VisualTweak.ClashRangedAttackStart : attackerFrontRelativeXFactor);
		float clashOffsAttackerY = VisualTweak.ClashBaseY;
		float clashTXStep = aspect_correction * -VisualTweak.ClashXGap;
		float clashTYStep = VisualTweak.ClashYGap;
 
		Vector3 attackerStartPosition = new Vector3(-attackerRangeRelativeXFactor, clashOffsAttackerY, 0f) + attacker.character.GetClashOffset(attacker.GetAnimType(), attackerSide);
		Vector3 attackerEndPosition = attackerStartPosition;
		
		// Friendly skills leave the attacker standing still; hostile ones move it toward the
		// targets by the ranged or melee amount.
		if (skill.IsFriendly())
			attackerEndPosition += Vector3.zero;
		else
			attackerEndPosition += new Vector3((rangedAttack ? aspect_correction * VisualTweak.ClashRangedAttackMove * attackerSide : attackerFrontRelativeXFactor_move * attackerSide), 0f, 0f);

		// containerPosition must be set before CharacterStartClash, which records the end position
		// and timing.
		attacker.containerPosition = attackerStartPosition; // needed for rotation
		CharacterStartClash(attacker, attackerEndPosition);
 
		// sort the left side first, then the right side
		clashTargets.Sort(delegate(CombatCharacter a, CombatCharacter b) {
			int aClashIndex = BoardIndexToClashIndex(a.position, a.player);
			int bClashIndex = BoardIndexToClashIndex(b.position, b.player);
			int result = aClashIndex.CompareTo(bClashIndex);
			if (result == 0)
				if (b.player && !a.player)
					result = 1;
				else if (!b.player && a.player)
					result = -1;

			return result;
		});

		bool hitCritical = false;
		float clashTXOffset = 0f;
		float clashTYOffset = 0f;
		int csi = 0;
		bool farView = false;
		bool centerVert = false;

		// Three targets sharing one position parity stand in one column, so no far view is used
		// for them.
		if (clashTargets.Count == 3 &&
				clashTargets[0].position % 2 == clashTargets[1].position % 2 &&
				clashTargets[1].position % 2 == clashTargets[2].position % 2)
			centerVert = true;

		foreach (CombatCharacter cchar in clashTargets)
		{
			csi++;
			// With more than two targets and no single column, the second half is jumped to x
			// offset 15 once; with 4 targets the third and fourth get it.
			if (!farView && !centerVert && targets.Count > 2 && (csi - 1) >= (targets.Count / 2))
			{
				clashTXOffset = 15f;
				clashTYOffset = 0f;
				farView = true;
			}

			// Targets recoil in the direction given by their own side, while their start X is set
			// by the attacker's side.
			float targetSide = (cchar.player ? -1 : 1);

			// Blood Decale for Crit and Damage
			if (cchar.skillResult.critical) hitCritical = true;
			if (cchar.skillResult.damage > 0) AddBloodDecale(cchar, skill, cchar.skillResult.critical);

			float targetFrontRelativeXFactor = aspect_correction * VisualTweak.ClashMeleeHitStart;
			float targetFrontRelativeXFactor_move = aspect_correction * VisualTweak.ClashMeleeHitMove;
			// Pushed and pulled targets use their own start and move distances instead of the
			// melee hit values.
			if (cchar.pushed)
				targetFrontRelativeXFactor = aspect_correction * VisualTweak.ClashTargetPushStart;
			else if (cchar.pulled)
				targetFrontRelativeXFactor = aspect_correction * VisualTweak.ClashTargetPullStart;

			float targetFrontRelativeXFactorDefend = aspect_correction * (cchar.pulled ? VisualTweak.ClashTargetPullStart : VisualTweak.ClashMeleeDefendStart);
			
			if (cchar.pushed)
				targetFrontRelativeXFactor_move = aspect_correction * VisualTweak.ClashTargetPushMove;
			else if (cchar.pulled)
				targetFrontRelativeXFactor_move = aspect_correction * VisualTweak.ClashTargetPullMove;

			float clashOffsDefenderX = 0;

			// Get Target X Position
			if (rangedAttack)
				clashOffsDefenderX = aspect_correction * attackerSide * (cchar.hitSuccess ? VisualTweak.ClashRangedHitStart : VisualTweak.ClashRangedDefendStart);
			else 
				clashOffsDefenderX = attackerSide * (cchar.hitSuccess ? targetFrontRelativeXFactor : targetFrontRelativeXFactorDefend);
			
			// Displace to each side
			Vector3 defenderStartPosition = new Vector3(clashOffsDefenderX + clashTXOffset, clashOffsAttackerY + clashTYOffset, 0f) + cchar.character.GetClashOffset(cchar.GetAnimType(), attackerSide);
			
			Vector3 defenderEndPosition = defenderStartPosition;
			
			if (skill.IsFriendly())
				defenderEndPosition += Vector3.zero;
			else
			{
				float randFaktor = 1f;
				// With several targets the recoil is varied: the first three get 0.8 to 1.2 times
				// the distance, and later ones 0.5 to 1.
				if (clashTargets.Count > 1)
					randFaktor = (csi <= 3 ? Game.GetFloatRandom(0.8f, 1.2f) : Game.GetFloatRandom(0.5f, 1f));

				if (rangedAttack)
					defenderEndPosition += new Vector3(aspect_correction * targetSide * (cchar.hitSuccess ? VisualTweak.ClashRangedHitMove : VisualTweak.ClashRangedDefendMove) * randFaktor, 0f, 0f);
				else
					defenderEndPosition += new Vector3(targetSide * (cchar.hitSuccess ? targetFrontRelativeXFactor_move : aspect_correction * VisualTweak.ClashMeleeDefendMove) * randFaktor, 0f, 0f);
			}

			// While a clash animation is held, the defender's container and target positions are
			// kept as they are.
			if (!holdClashAnim) cchar.containerPosition = defenderStartPosition; // needed for rotation
			CharacterStartClash(cchar, defenderEndPosition);

			// Each further target steps along X, signed by the attacker's side, and along Y.
			clashTXOffset += clashTXStep * attackerSide; // both sides
			clashTYOffset += clashTYStep; // both sides
		}

		CameraZoomClash(targets);

		// A critical hit adds shake and a blood overlay on top of the clash framing.
		if (hitCritical)
		{
			SetCameraShake(VisualTweak.ClashCameraShakePower);
			AddBloodShot();
		}

		combatBoard.StartClash();
		UpdateCharacters();

		SetBlurBackground(true);

		// holdClashAnim stays set until later steps handle the clash end; ClashCameraNextPhase
		// runs after clashDuration divided by CombatSpeed.
		holdClashAnim = true;
		Invoke("ClashCameraNextPhase", HeroCombat.clashDuration / HeroCombat.CombatSpeed);
		return true;
	}

	/// <summary>
	/// Unknown positions return -1 and so sort before all others; for example player position 1
	/// maps to 5 and enemy position 1 maps to 2.
	/// </summary>
	int BoardIndexToClashIndex(int pos, bool isPlayer) {
		// left triangle has 0-0   0-0
		//   thus 2 1 0 3 4 5
		// right triangle has      0-0-0
		//   thus 5 4 3 0 1 2
		if (isPlayer) {
			if (pos == 1) return 5;
			if (pos == 3) return 4;
			if (pos == 5) return 3;
			if (pos == 2) return 2;
			if (pos == 4) return 1;
			if (pos == 6) return 0;
		} else {
			if (pos == 1) return 2;
			if (pos == 3) return 1;
			if (pos == 5) return 0;
			if (pos == 2) return 5;
			if (pos == 4) return 4;
			if (pos == 6) return 3;
		}
		return -1;
	}

	void CharacterStartClash(CombatCharacter cchar, Vector3 clashTargetPosition)
	{
		// character position is used as a base while the run anim can be moved, when the attack anim starts the character is moved to the run anim position. the not started or ended state don't let a displacement
		cchar.clash.startTime = Time.time;
		// The clash lasts clashDuration divided by CombatSpeed; a duration of 1.2 at speed 2 ends
		// 0.6 s after start.
		cchar.clash.endTime = cchar.clash.startTime + HeroCombat.clashDuration / CombatSpeed;
		// A held clash animation keeps its existing target position, and only the timing and
		// opacity restart.
		if (!holdClashAnim) cchar.clash.position = clashTargetPosition;
		cchar.clash.opacity = 1f;
	}

	void CharacterEndClash(CombatCharacter cchar)
	{
		// A pending end position is applied once, without an animated move, and then cleared so a
		// later call does nothing.
		if (cchar.clash.endPosition != null)
		{
			MoveCharacter(cchar, cchar.clash.endPosition, false);
			cchar.clash.endPosition = null;
		}
	}

	bool IsHoldClashAnim(CombatCharacter cchar)
	{
		// True when any queued post-clash action holds this character's clash animation; with no
		// list, nothing is held.
		if (afterClashActionList == null)
			return false;
		foreach (AfterClashAction action in afterClashActionList)
			foreach (CharacterPostAction cpa in action.charlist)
				if (cpa.cchar == cchar && cpa.holdClashAnim)
					return true;
		return false;
	}

	void ClashCameraNextPhase()
	{
		// Only recursive skills with a second phase can continue; every other skill ends the
		// clash.
		if (selectSkill.group == SkillGroup.Recursive && selectSkill.phase2 != null)
		{
			// The two skills with these UIDs end the clash when the last skill did no damage.
			if (!lastSkillDidDamage && (selectSkill.airtableUID == "recxIBwSoKyQYQmvj" || selectSkill.airtableUID == "recEajCgUK6tgcc7c"))
			{ // Dinkimfarb's Emergency Clonification && Dinkimfarb’s Feigned Drop
				PrepareEndClash();
				return;
			}
			// this kind of recursive skill cannot be continued, the player must click on END TURN
			bool cancelNextPhase = true;
			// Continuing needs at least one selected target that is not marked to be downed or
			// killed; an empty selection also ends the clash.
			foreach (CombatPosition target in selectedSkillTargets)
			{
				if (GetCharacterAtPosition(target).IsMarkedToDown() || GetCharacterAtPosition(target).IsMarkedToKill()) continue;
				cancelNextPhase = false;
				break;
			}

			if (cancelNextPhase)
			{
				PrepareEndClash();
				return;
			}

			PrepareNextSkillPhase();
		}
		else {
			PrepareEndClash();
		}
		// and if SkillGroup.Recursive but has no phase2, then END TURN automatically (no post animation neither)
	}
}
