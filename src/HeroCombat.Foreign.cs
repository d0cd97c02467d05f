// Left out of the build: the called versions of six hero-combat coroutines, moved here unchanged.
// They call an API that exists nowhere in this game; the callers now start the first commit's own
// routine classes of HeroCombat.Routines.cs, which differ: those wait for ClashStart (or 0.2 s, or two
// frames) instead of a fixed delay, a frame or nothing, drain no power from the allies, give no
// destiny point (the leech also drains the target) and add heal decals, not revive procs.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class HeroCombat : MonoBehaviour {
  private IEnumerator StartAttackReactionLate(
    CombatCharacter targetChar,
    AnimType animType,
    SfxCategory sfx,
    DecaleType decale) {
    // Delayed so the reaction and decal follow the attack animation.
    yield return new WaitForSeconds(0.25f);
    targetChar.StartReaction(animType, sfx);
    this.ShowDecaleForPos(targetChar, decale);
    yield return null;
  }

  private IEnumerator StartKillAudioVisualDelayed(CombatCharacter cchar) {
    yield return new WaitForSeconds(0.3f);
    cchar.OnKilled();
    yield return null;
  }

  private IEnumerator ShowTextDecalesDelayed() {
    yield return new WaitForSeconds(0.5f);
    foreach (ScreenCharacter screenCharacter in this.screenCharacterList) {
      if (screenCharacter.cchar != null && screenCharacter.cchar.isAlly &&
          !screenCharacter.cchar.IsMarkedToKill()) {
        // Each living ally not marked to kill loses 2 power and shows a floating text with its
        // name and the arena nickname.
        screenCharacter.cchar.DecreasePower(2);
        CombatTextEffect.pInstance.AddToDisplay(
          screenCharacter.charPos.presence, screenCharacter.cchar.character.GetName() + "\n" +
                                            Language.stConst.ReadKey("COMBAT_ARENA_NICKNAME"), -3, -6,
          true);
      }
    }
  }

	private IEnumerator ArcaneLeechDelayed(CombatCharacter attacker, CombatCharacter targetChar, int leechPow)
	{
		// Waits one frame so the power gain is applied after the current resolution step has
		// finished, not in the middle of it.
		yield return null;
		// A destiny point is always added before the power, whatever leech amount is passed.
		AddDestinyPoint();
		AddPower(attacker, leechPow, Skill.FindSpecialByIndex(Game.SpecialSkillIndex.ArcaneLeech));
	}

	private IEnumerator SiphonDelayed(CombatCharacter attacker, int siphonpow)
	{
		// Same one-frame delay as the leech, so the siphoned power also lands after the current
		// step.
		yield return null;
		AddDestinyPoint();
		AddPower(attacker, siphonpow, Skill.FindSpecialByIndex(Game.SpecialSkillIndex.Siphon));
	}

	private IEnumerator AddReviveDecals()
	{
		// compute revive with the end-clash animation loop
		// (to not use unnecessary frame and then have a 1 frame desynch)
		foreach (CombatCharacter cchar in characters)
		{
			if (cchar.HasTriggeredRevive())
			{
				// Only allies on the same side as the fallen character are checked for a revive
				// skill.
				List<CombatCharacter> friends = cchar.player ? charactersplayers : charactersenemies;
				foreach (CombatCharacter friend in friends)
				{
					if (friend == cchar)
						continue;

					if (friend.IsDead() || !friend.hasReviveSkill)
						continue;

					// The proc is recorded on the reviver's stats, and a separate ActiveEffect
					// instance is built for the floating text.
					friend.stats.procRevive.Add(new ActiveEffect(null, EffectManager.GetEffectByAirTableID("recQOFRiUMzkNLVwN"), 1, 0));
					ActiveEffect item = new ActiveEffect(null, EffectManager.GetEffectByAirTableID("recQOFRiUMzkNLVwN"), 1, 0);
					AddTextDecale(friend, DecaleType.Effect, item, DecaleColor.SAME);
					AddPoseidonAnim(friend);

					// only one revive is allowed with each skill activation
					break;
				}
			}
		}

		yield break;
	}
}
