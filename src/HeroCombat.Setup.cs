/*
 * Sets up, starts and ends a HeroCombat fight. LoadCombatTemplate, SetupUnitsFromCC, LoadDevBoard
 * and RestartCombat each clear the board, deploy CombatCharacters built by GetInitialCharacter
 * from mod strings, and then reopen deployment. PrepareBeginCombat loads sounds if needed and then
 * calls BeginCombat, which redeploys the player side and resets the round counters. NextRound and
 * CheckEndOfCombat drive round progress and choose a result, and FinishCombat tears the board down
 * and removes from the caravan the characters that setup added. The methods share the characters
 * list, initialPlacements, temporaryPlayers and temporaryEnemies, deployMin and deployMax, status
 * and roundcount.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using UnityEngine;
using System.Linq;
using TMPro;

public partial class HeroCombat : MonoBehaviour {

  // Event handlers

	void CharacterNextTurn(CombatCharacter cchar) {
		// At the start of a turn, the log line is written only outside simulation and evasion. The
		// first matching state wins, checked in the order stunned, withdrawn, downed, obstacle.
		// Only a character in none of those states gets the coloured NextTurn line with its
		// pronoun filled in.
		if (!this.simulate && !IsEvading) {
			string nextTurnText;
			if (cchar.IsStunned()) {
				nextTurnText = TextTemplate.GetText(TextTemplateType.CombatLog, "NextTurnStunned");
		        String.Replace(ref nextTurnText, "%character%", LogCharName(cchar));
		        CombatLog(nextTurnText, true);
			} else if (cchar.IsWithDrawn()) { 
				nextTurnText = cchar.GetName() + " is Withdrawn";
		        CombatLog(nextTurnText, true);
			} else if (cchar.IsDowned()) {
				nextTurnText = TextTemplate.GetText(TextTemplateType.CombatLog, "NextTurnDowned");
		        String.Replace(ref nextTurnText, "%character%", LogCharName(cchar));
		        CombatLog(nextTurnText, true);
			} else if (cchar.IsObstacle()) {
		        CombatLog(LogCharName(cchar) + " is obstacle", true);
			} else {
				nextTurnText = TextTemplate.GetText(TextTemplateType.CombatLog, "NextTurn");
		        String.Replace(ref nextTurnText, "%character%", LogNextTurnCharName(cchar));
				String.Replace(ref nextTurnText, "%pronoun%", cchar.GetPronoun());
		        CombatLog(nextTurnText, true, "#960");
			}
		}
		
		// Targets and text decals are cleared before the turn-start stat effects run, so the
		// digits that ShowDigitTextDecales shows come only from this character's effects.
		selectedSkillTargets.Clear();
		textDecales.Clear();
		CharacterExecuteStatEffects(cchar, false, false);
		ShowDigitTextDecales();

		// Marking comes before KillOrDownMarkedCharacters, so a character whose turn-start effects
		// emptied its vitality is resolved before it can act.
		RemoveOverwatchForCharacter(cchar);
		MarkCharacterIfOutOfVitality(cchar);
		KillOrDownMarkedCharacters();

		// Tutorial hints are chosen by character UID and round count. Round 1 shows the
		// introductory hint for each listed character, later rounds show follow-up hints, and an
		// enemy's turn fades any hint that is still active.
		if (!this.simulate) {
            if (this.tutorialCombat1) {
                    if (this.roundcount == 1) {
                        if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh") {
                            ShowTutorialCombatMeleeRules();
                        } else if (cchar.character.GetUID() == "recjJ0jIPl4e6aI81") {
                            ShowTutorialCombatTargeting();
                        } else if (!cchar.player && this.game.caravan.IsTutorialActive("CombatTargeting")) {
                            this.game.caravan.tutorialUI.FadeKill();
                        }
                    } else if (this.roundcount >= 2) {
                        if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh") {
                            ShowTutorialCombatMelee();
                        } else if (cchar.player && Tutorial.FindByName("CombatMelee").IsRegistered()) {
                            ShowTutorialCombatCLCS();
                        } else if (!cchar.player && this.game.caravan.IsTutorialActive("CombatMelee")) {
                            this.game.caravan.tutorialUI.FadeKill();
                        }
                    }
            } else if (this.tutorialCombat2) {
                    if (this.roundcount == 1) {
                        if (cchar.character.GetUID() == "recjJ0jIPl4e6aI81") {
                            ShowTutorialCombatBuffs();
                        } else if (cchar.character.GetUID() == "recfr31baUhnniQFa") {
                            ShowTutorialCombatTargets();
                        } else if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh") {
                            ShowTutorialCombatBlockEvade();
                        } else if (!cchar.player && this.game.caravan.IsTutorialActive("CombatTargets")) {
                            this.game.caravan.tutorialUI.FadeKill();
                        }
                    } else if (this.roundcount >= 2) {
                        // From round two of the second tutorial, skipping a turn is allowed again.
                        Tutorial.status.disableSkipTurn = false;
                        if (cchar.player)
                            ShowTutorialLeaderCombatActions();
                        else if (!cchar.player && this.game.caravan.IsTutorialActive("CombatTargets"))
                            this.game.caravan.tutorialUI.FadeKill();
                    }
               }
        }
	}
	
	// Other

	void DestroyInitialPlacements() {
		initialPlacements.Clear();
	}

	/// <summary>
	/// The skill popup closes and each character goes through KillCharacter with Destroy before the
	/// list is emptied. Clearing has to come last because the loop iterates characters.
	/// initialPlacements are kept; ClearBoard clears both.
	/// </summary>
	void DestroyCombat() {
		CombatVerboseLog("DestroyCombat()");
		if (this.combatUI != null) this.combatUI.DestroySkillPopup();
        foreach (CombatCharacter cchar in characters) KillCharacter(cchar, CharKillType.Destroy);
		ClearAllSelectPos();
		SetStepChar(null);
		SetSelectChar(null);
		ResetSkill(false);
		characters.Clear();
	}

	void NewCombat() {
		CombatVerboseLog("NewCombat()");
		// Every setup path in this file calls InitDeployment with the same argument, followed by
		// combatUI.InitDeployment.
		InitPositions();
		InitDeployment(12);
		this.combatUI.InitDeployment();
	}

	void ClearBoard() {
		CombatVerboseLog("ClearBoard()");
		DestroyCombat();
		DestroyInitialPlacements();
	}

	/// <summary>
	/// Dead characters that are not obstacles are left out. characters and positions are parallel
	/// lists, so index i pairs an asset ref with its full position.
	/// </summary>
	void SaveBoard() {
		CombatVerboseLog("SaveBoard()");
		BoardJSON boardJSON = new BoardJSON();
		foreach (CombatCharacter cchar in characters) {
			if (cchar.IsObstacle() || cchar.IsAlive()) {
				boardJSON.characters.Add(cchar.character.GetAssetRef());
				boardJSON.positions.Add(cchar.GetFullPosition());
			}
		}
		string json = JsonUtility.ToJson(boardJSON);
		File.WriteAllText("board.json", json);
	}

	/// <summary>
	/// Returns false and leaves the board untouched when the file is absent. Otherwise the board is
	/// cleared and deployment reopened before loading.
	/// </summary>
	bool LoadDevBoard() {
		if (!File.Exists("board.json")) return false;
		DestroyCombat();
		DestroyInitialPlacements();
		InitDeployment(12);
		this.combatUI.InitDeployment();
		CombatVerboseLog("LoadDevBoard()");
		BoardJSON boardJSON = JsonUtility.FromJson<BoardJSON>(File.ReadAllText("board.json"));
		// Each saved entry is matched by asset ref against all caravan characters, and the first
		// match is deployed. Entries with no match are skipped. Saved positions are 1-based, so
		// position 1 maps to allPos[0].
		for (int i = 0; i < boardJSON.characters.Count; i++) {
			string charAssetRef = boardJSON.characters[i];
			int position = boardJSON.positions[i];
			foreach (GameCharacter gchar in game.caravan.GetAllCharacters()) {
				if (gchar.character.GetAssetRef() == charAssetRef) {
					CombatPosition cpos = allPos[position-1];
					DeployCharacter(gchar.character, cpos, true, null);
					break;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Starts every stat at -1, which is the value kept by any stat that no token sets, with defend
	/// None and unlocked. mods is a comma-separated list of name=value tokens, with names matched
	/// case-insensitively. For example "vit=12, defend=Evade" gives vitality 12 and defend Evade,
	/// locked. On any error it returns null with err set; err is "" only on success.
	/// </summary>
	public static CombatCharacter GetInitialCharacter(Character character, string mods, out string err) {
		CombatCharacter cchar = new CombatCharacter();
		cchar.character = character;
		cchar.vitality = -1;
		cchar.armor = -1;
		cchar.evade = -1;
		cchar.block = -1;
		cchar.initiative = -1;
		cchar.actions = -1;
		cchar.accuracy = -1;
		cchar.power = -1;
        cchar.prowess = -1;
		cchar.fireresist = -1;
		cchar.electricresist = -1;
		cchar.mindresist = -1;
		cchar.coldresist = -1;
		cchar.magicresist = -1;
		cchar.impedresist = -1;
		cchar.bleedresist = -1;
		cchar.poisonresist = -1;
		cchar.defend = DefendType.None;
		cchar.defendLocked = false;
		// Empty tokens, such as the one after a trailing comma, are skipped. "a=b=c" splits into
		// three parts and "vit" into one, and both fail the check below.
		string[] tokens = mods.Split(',');
		foreach (var token in tokens) {
			string tokenT = token.Trim();
			if (tokenT.Length == 0) continue;
			var assign = tokenT.Split('=');
			if (assign.Length != 2) {
				err = "Missing or duplicated '='"; return null;
			}
			string assignName = assign[0].Trim().ToLower();
			string value = assign[1].Trim();
			string valueL = value.ToLower();
			switch (assignName) {
                case "maxvit":
				    break; // It doesn't have any effect.
				case "pos":
				    // GetPositionByName gives 0 for an unknown name. Callers read position 0 as
				    // "no fixed position", so 0 is rejected here rather than stored.
				    int pos = GetPositionByName(value);
						if (pos == 0) { err ="Unknown position: '" + value + "'"; return null; }
						cchar.position = pos;
						break;
				case "name":
						cchar.name = value;
						break;
				case "vit":
						// int.TryParse writes straight into the field and leaves 0 on failure.
						// That partial object is never returned, because the method returns null.
						if (!int.TryParse(value, out cchar.vitality)) {
							err = "Cannot parse VIT: '" + value + "'"; return null;
						}
						break;
				case "arm":
						if (!int.TryParse(value, out cchar.armor)) {
							err = "Cannot parse ARM: '" + value + "'"; return null;
						}
						break;
				case "evd":
						if (!int.TryParse(value, out cchar.evade)) {
							err = "Cannot parse EVD: '" + value + "'"; return null;
						}
						break;
				case "blc": 
						if (!int.TryParse(value, out cchar.block)) {
							err = "Cannot parse BLC: '" + value + "'"; return null;
						}
						break;
				case "ini":
						if (!int.TryParse(value, out cchar.initiative)) {
							err = "Cannot parse INI: '" + value + "'"; return null;
						}
						break;
                case "prowess":
                        if (!int.TryParse(value, out cchar.prowess)) {
							err = "Cannot parse prowess: '" + value + "'"; return null;
						}
                        break;
				case "act":
						if (!int.TryParse(value, out cchar.actions)) {
							err = "Cannot parse ACT: '" + value + "'"; return null;
						}
						break;
				case "acc":
						if (!int.TryParse(value, out cchar.accuracy)) {
							err = "Cannot parse ACC: '" + value + "'"; return null;
						}
						break;
				case "pow":
						if (!int.TryParse(value, out cchar.power)) {
							err = "Cannot parse POW: '" + value + "'"; return null;
						}
						break;
				case "fireresist":
						if (!int.TryParse(value, out cchar.fireresist)) {
							err = "Cannot parse fireresist: '" + value + "'"; return null;
						}
						break;
				case "electricresist":
						if (!int.TryParse(value, out cchar.electricresist)) {
							err = "Cannot parse electricresist: '" + value + "'"; return null;
						}
						break;
				case "mindresist":
						if (!int.TryParse(value, out cchar.mindresist)) {
							err = "Cannot parse mindresist: '" + value + "'"; return null;
						}
						break;
				case "coldresist":
						if (!int.TryParse(value, out cchar.coldresist)) {
							err = "Cannot parse coldresist: '" + value + "'"; return null;
						}
						break;
				case "magicresist":
						if (!int.TryParse(value, out cchar.magicresist)) {
							err = "Cannot parse magicresist: '" + value + "'"; return null;
						}
						break;
				case "impedresist":
						if (!int.TryParse(value, out cchar.impedresist)) {
							err = "Cannot parse impedresist: '" + value + "'"; return null;
						}
						break;
				case "bleedresist":
						if (!int.TryParse(value, out cchar.bleedresist)) {
							err = "Cannot parse bleedresist: '" + value + "'"; return null;
						}
						break;
				case "poisonresist":
						if (!int.TryParse(value, out cchar.poisonresist)) {
							err = "Cannot parse poisonresist: '" + value + "'"; return null;
						}
						break;
				case "defend":
						// The value is compared in lower case, so "Block" and "BLOCK" both match.
						// Any accepted value also sets defendLocked.
						if (valueL == "block") cchar.defend = DefendType.Block;
						else if (valueL == "evade") cchar.defend = DefendType.Evade;
						else { err = "Cannot parse defend: '" + value + "'"; return null; }
						cchar.defendLocked = true;
						break;
				default:
						// An unknown name stops parsing at that token, and whatever earlier tokens
						// set is discarded with the object.
						err = "Property not found: '" + assignName + "'";
						return null;
			}
		}
		err = "";
		return cchar;
	}

	/// <summary>
	/// Makes up to 1024 random tries on the given side. In the first 512 tries, a melee preference
	/// draws r from GetRandom(0, 3) and uses index 2*r, and a ranged preference uses 2*r+1; for r=2
	/// that is 4 or 5. Any other preference, and the last 512 tries, use the plain GetRandom(0, 6)
	/// index, so a full preferred row falls back to the other row. Returns null if no try finds an
	/// available position.
	/// </summary>
	CombatPosition GetRandomAvailPosition(Character character, bool player) {
		int max = 1024;
		for (int i=0; i<max; i++) {
			int pos = Game.GetRandom(0, 6);
			if (i<max/2) {
				switch(character.rowPreference) {
					case CharacterRowPreference.Melee: pos = 2 * Game.GetRandom(0, 3); break;
					case CharacterRowPreference.Ranged: pos = 1 + 2 * Game.GetRandom(0, 3); break;
				}
			}
			CombatPosition cpos = player ? playerPos[pos] : enemyPos[pos];
			if (IsDeployPositionAvailable(cpos, character)) {
				return cpos;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Crew-combat setup. It fixes a round limit of 6, takes deployMax from crewCombat and builds
	/// only the enemy side from its units. Characters the caravan does not already hold are added
	/// and recorded in temporaryEnemies, so FinishCombat can remove them afterwards.
	/// </summary>
	void SetupUnitsFromCC() {
        SetRoundLimit(6);
		List<CombatCharacter> enemyChars = new List<CombatCharacter>();
		List<CharacterUnit> enemyCharUnits = this.game.crewCombat.GetCharacterUnits(CrewSide.Enemy);
		this.game.crewCombat.GetCharacterUnits(CrewSide.Player);
		deployMax = this.game.crewCombat.GetCompCombatDeployMax();
		DestroyCombat();
		DestroyInitialPlacements();
		string err;
		string mods;
		foreach(var ccUnit in enemyCharUnits) {
			Character character = ccUnit.character;
			if (!this.game.caravan.HasEnemyCharacter(character)) {
				this.temporaryEnemies.Add(character);
                this.game.caravan.AddEnemyCharacter(character);
			}
			// Leader mods take priority over elite mods, and normal mods apply to every other
			// unit.
			if (ccUnit.unit.IsLeader()) {
                mods = this.game.crewCombat.template.modsLeader;
            } else if (ccUnit.unit.IsElite()) {
                mods = this.game.crewCombat.template.modsElite;
            } else {
                mods = this.game.crewCombat.template.modsNormal;
            }
			// A unit whose mods fail to parse gets null and is left out of the fight.
			CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, mods, out err);
			if (cchar != null) {
				cchar.ccUnit = ccUnit.unit;
				enemyChars.Add(cchar);
			}
		}
		// Sorts by descending layout, then ascending rowPreference. This order decides which
		// characters pick random positions first, before the board fills.
		enemyChars.Sort( (CombatCharacter a, CombatCharacter b) => {
			int comp = b.character.layout.CompareTo(a.character.layout);
			if (comp == 0) {
				comp = a.character.rowPreference.CompareTo(b.character.rowPreference);
			}
			return comp;
		});
		// Fixed positions are deployed in a first pass, so that random placement in the second
		// pass cannot take them.
		foreach(CombatCharacter cchar in enemyChars) {
			if (cchar.position != 0) {
				CombatPosition cpos = GetCombatPosition(cchar.position, false);
				if (cpos != null) {
					DeployCharacter(cchar.character, cpos, true, cchar);
				}
			}
		}
		foreach(CombatCharacter cchar in enemyChars) {
			if (cchar.position == 0) {
				CombatPosition cpos = GetRandomAvailPosition(cchar.character, false);
				if (cpos != null) {
					DeployCharacter(cchar.character, cpos, true, cchar);
				}
			}
		}
		// Runs over the whole characters list once both deploy passes are done.
		foreach(CombatCharacter cchar in characters) cchar.InitializeCrewCombatUnit();
		InitDeployment(12);
		this.combatUI.InitDeployment();
	}

	bool LoadCombatTemplate(CombatTemplate enemyTpl, CombatTemplate playerTpl = null) {
		bool isTemplateLoaded = false;
		// deployMin comes from the player template if there is one, otherwise from the enemy
		// template, otherwise 0.
		this.deployMin = playerTpl ? playerTpl.deployMin : (enemyTpl ? enemyTpl.deployMin : 0);
		// Start has already set the default of 6, so the template's maximum applies unless a lower
		// one was set by the caller (an event's deploy range).
		int tplDeployMax = playerTpl ? playerTpl.deployMax : (enemyTpl ? enemyTpl.deployMax : 0);
		// The template maximum only replaces the current one when it is nonzero and lower, or when
		// the current one is 0. For example, a current 4 with a template 6 stays 4, and a current
		// 0 with a template 5 becomes 5. If both are 0, the line below makes it 6.
		if (tplDeployMax != 0 && (this.deployMax == 0 || tplDeployMax < this.deployMax)) {
			this.deployMax = tplDeployMax;
		}
		if (this.deployMax == 0) this.deployMax = 6;
		// Instantiate works on copies of the template assets, so any changes during the fight do
		// not touch the assets themselves.
		this.enemyCombatTemplate = enemyTpl ? Instantiate(enemyTpl) : null;
		this.playerCombatTemplate = playerTpl ? Instantiate(playerTpl) : null;
		DestroyCombat();
		DestroyInitialPlacements();
		CombatVerboseLog("LoadCombatTemplate()");
		isTemplateLoaded = this.enemyCombatTemplate != null || this.playerCombatTemplate != null;
		if (this.enemyCombatTemplate != null) {
			string err;
			// temporaryEnemies is reset only when an enemy template is given.
			this.temporaryEnemies.Clear();
			// First pass: deploys the characters that have a fixed position. If that slot is
			// already taken, the character is not deployed at all and there is no fallback to a
			// random slot.
			foreach(CharacterTemplate charTemplate in this.enemyCombatTemplate.characters) {
				Character character = charTemplate.SelectRandom();
				if (character) {
					if (!this.game.caravan.HasEnemyCharacter(character)) {
						this.temporaryEnemies.Add(character);
                        this.game.caravan.AddEnemyCharacter(character);
					}
					CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, charTemplate.mods, out err);
					if (cchar != null && cchar.position != 0) {
						CombatPosition cpos = GetCombatPosition(cchar.position, false);
						if (IsDeployPositionAvailable(cpos, character)) {
							DeployCharacter(character, cpos, true, cchar);
						}
					}
				}
			}
			// Second pass: collects the characters without a fixed position, sorts them like
			// SetupUnitsFromCC does, and places them at random.
			List<CombatCharacter> enemyChars = new List<CombatCharacter>();
			foreach(CharacterTemplate charTemplate in this.enemyCombatTemplate.characters) {
				Character character = charTemplate.SelectRandom();
				if (character) {
					if (!this.game.caravan.HasEnemyCharacter(character)) {
						this.temporaryEnemies.Add(character);
                        this.game.caravan.AddEnemyCharacter(character);
					}
					CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, charTemplate.mods, out err);
					if (cchar != null && cchar.position == 0) {
						enemyChars.Add(cchar);
					}
				}
			}
			enemyChars.Sort( (CombatCharacter a, CombatCharacter b) => {
				int comp = b.character.layout.CompareTo(a.character.layout);
				if (comp == 0) {
					comp = a.character.rowPreference.CompareTo(b.character.rowPreference);
				}
				return comp;
			});
			foreach(CombatCharacter cchar in enemyChars) {
				CombatPosition cpos = GetRandomAvailPosition(cchar.character, false);
				if (cpos != null) {
					DeployCharacter(cchar.character, cpos, true, cchar);
				}
			}
		}
		// The player side mirrors the enemy side, except that membership is checked with
		// HasCharacter(character, false) and added characters go to temporaryPlayers.
		if (this.playerCombatTemplate != null) {
			string err;
			this.temporaryPlayers.Clear();
			foreach(CharacterTemplate charTemplate in this.playerCombatTemplate.characters) {
				Character character = charTemplate.SelectRandom();
				if (character) {
					if (!this.game.caravan.HasCharacter(character, false)) {
						this.temporaryPlayers.Add(character);
						this.game.caravan.AddPlayerCharacter(character);
					}
					CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, charTemplate.mods, out err);
					if (cchar != null && cchar.position != 0) {
						CombatPosition cpos = GetCombatPosition(cchar.position, true);
						if (IsDeployPositionAvailable(cpos, character)) {
							DeployCharacter(character, cpos, true, cchar);
						}
					}
				}
			}
			List<CombatCharacter> playerChars = new List<CombatCharacter>();
			foreach(CharacterTemplate charTemplate in this.playerCombatTemplate.characters) {
				Character character = charTemplate.SelectRandom();
				if (character) {
					if (!this.game.caravan.HasCharacter(character, false)) {
						this.temporaryPlayers.Add(character);
						this.game.caravan.AddPlayerCharacter(character);
					}
					CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, charTemplate.mods, out err);
					if (cchar != null && cchar.position == 0) {
						playerChars.Add(cchar);
					}
				}
			}
			playerChars.Sort((CombatCharacter a, CombatCharacter b) => {
				int comp = b.character.layout.CompareTo(a.character.layout);
				if (comp == 0) {
					comp = a.character.rowPreference.CompareTo(b.character.rowPreference);
				}
				return comp;
			});
			foreach(CombatCharacter cchar in playerChars) {
				CombatPosition cpos = GetRandomAvailPosition(cchar.character, true);
				if (cpos != null) {
					DeployCharacter(cchar.character, cpos, true, cchar);
				}
			}
		}
		InitDeployment(12);
		this.combatUI.InitDeployment();
		// True when either template was given, even if no character ended up deployed.
		return isTemplateLoaded;
	}
	
	public bool IsLoading() {
		// True while the fight is being prepared, ending or exiting.
		if (status == CombatStatus.PrepareBeginCombat || status == CombatStatus.CombatEnd || status == CombatStatus.Exiting) return true;
		return false;
	}
	
	/// <summary>
	/// Returns true once a timer has been armed, or when no caravan character is deployable.
	/// </summary>
	private bool CheckAutofail() {
		if (autofailTime > 0) return true;
		int leaveCount = 0;
		foreach(GameCharacter gchar in this.game.caravan.characters) {
			if (gchar.IsDeployable()) leaveCount++;
		}
		if (leaveCount == 0) return true;
		return false;
	}
	
	/// <summary>
	/// Runs only during player deployment and arms the timer once, at Time.time plus AutofailDelay.
	/// Because CheckAutofail stays true while the timer is armed, this method never disarms it. For
	/// example, a timer armed at 10 with a delay of 3 loses on the first update after 13.
	/// </summary>
	private void UpdateAutofail() {
		if (status != CombatStatus.PlayerDeployment) return;
		if (CheckAutofail()) {
			if (autofailTime == 0) autofailTime = Time.time + CombatTweak.AutofailDelay;
		}
		if (autofailTime > 0 && Time.time > autofailTime) LoseCombat();
	}

	/// <summary>
	/// The player count must lie between deployMin and deployMax, and each side needs at least one
	/// character that is alive and not downed. With a minimum of 2 and a maximum of 4, a count of 1
	/// or 5 is refused and 3 is allowed. The second tutorial also requires two specific characters
	/// to be deployed.
	/// </summary>
	public bool IsBeginCombatEnabled() {
		if (status == CombatStatus.PrepareBeginCombat) return false;
		int playerCount = CountAliveNotDownedCharacters(true);
		int enemyCount = CountAliveNotDownedCharacters(false);
		if (playerCount > this.deployMax) return false;
        if (playerCount < this.deployMin) return false;
        if (playerCount == 0) return false;
        if (enemyCount == 0) return false;
		if (tutorialCombat2) {
			if (!IsCharacterDeployed(Character.FindByUID("recjJ0jIPl4e6aI81"))) return false;
			if (!IsCharacterDeployed(Character.FindByUID("recwzF7ddPAMPsFhh"))) return false;
		}
		return true;
	}

	public void PrepareBeginCombat() {
        this.status = CombatStatus.PrepareBeginCombat;
        game.ShowCombatLoadingScreen();
        // With sounds to load, a coroutine loads them and then calls LoadSoundsFinished. Otherwise
        // it is called directly. Either way, BeginCombat runs with initial false.
        if (Game.IsNeedLoadSounds()) StartCoroutine(InitAudioSources(LoadSoundsFinished));
        else LoadSoundsFinished();
    }

    void LoadSoundsFinished() {
        game.DestroyCombatLoadingScreen();
        BeginCombat();
    }

	void BeginCombat(bool initial = false) {
		ClearCombatLog();
		CombatVerboseLog("BeginCombat()");

        InitAutoFight();
        // True when living player characters exist and playerTemplate has deployment disabled.
        bool hasDeployment = CountAliveNotDownedCharacters(true) != 0 && this.playerTemplate && this.playerTemplate.deployDisabled;
        if (anyTutorialCombat)
            Tutorial.status.disableAllPlayerSkill = false;
        // On the initial path, the deployment screen reopens unless hasDeployment is true outside
        // the first tutorial. In that case the fight goes straight to PrepareBeginCombat, which
        // re-enters here with initial false.
        if (initial) {
            if (!hasDeployment || tutorialCombat1) {
                game.DestroyCombatLoadingScreen();
                InitDeployment(12);
                combatUI.InitDeployment();
            } else {
                PrepareBeginCombat();
            }
            return;
		}
        // Player characters are rebuilt from their templates before the counters reset. With
        // roundcount at 0, the first NextRound makes it round 1.
        RedeployPlayerCharacters();
		status = CombatStatus.CombatStart;
		roundcount = 0;
		needNextRound = true;
		lockturn = false;
        combatUI.skillPopupDelay = 0;

        if (this.game.crewCombat.IsRunning()) this.game.crewCombat.UpdateCrewCombatGroups();
        foreach(CombatCharacter cchar in characters) {
            CharacterBeginCombat(cchar);
        }
	}

    /// <summary>
    /// Perk effects apply only to living characters. The companion flag is set only in a running
    /// crew combat, and only for characters that have a unit.
    /// </summary>
    void CharacterBeginCombat(CombatCharacter cchar) {
        if (cchar.IsAlive()) {
            AddPerkEffects(cchar);
            if (this.game.crewCombat.IsRunning()) {
                if (cchar.ccUnit != null) cchar.ccUnit.SetCompanionFight();
            }
        }
    }

    /// <summary>
    /// Returns the first player-side CombatCharacter, in characters order, whose Character is the
    /// given one, or null if there is none.
    /// </summary>
    public CombatCharacter IsCompanionCharacterOnBattleField(Character character) {
        var companions = new List<CombatCharacter>();
        for (int i = 0; i < characters.Count; i++)
            if (characters[i].player) companions.Add(characters[i]);
        int j = 0;
        while (j < companions.Count &&  character != companions[j].character) j++;
        if (j < companions.Count()) return companions[j];
        return null;
    }

    /// <summary>
    /// Collects every occupied position's player character and records its Character and position
    /// in two parallel lists. Each one is then destroyed and removed, so it can be redeployed in
    /// the same spot.
    /// </summary>
    public void RedeployPlayerCharacters() {
        List<CombatCharacter> placedPlayerChars = new List<CombatCharacter>();
        for (int i = 0; i < allPos.Count; i++) 
            if (GetCharacterAtPosition(allPos[i]) != null && GetCharacterAtPosition(allPos[i]).player) 
                placedPlayerChars.Add(GetCharacterAtPosition(allPos[i]));

        List<Character> placedCharacters = new List<Character>();
        List<CombatPosition> placedCharacterPos = new List<CombatPosition>();
        for (int i = 0; i < placedPlayerChars.Count; i++) {
            placedCharacters.Add(placedPlayerChars[i].character);
            placedCharacterPos.Add(GetCharacterPosition(placedPlayerChars[i]));
            GameObject delInitIdle = null;
            if (placedPlayerChars[i].idleGO != null) delInitIdle = placedPlayerChars[i].idleGO;
            GameObject delInitCont = null;
            if (placedPlayerChars[i].containerGO != null) delInitCont = placedPlayerChars[i].containerGO;

            // The idle and container objects are captured before KillCharacter and destroyed
            // explicitly.
            if (delInitIdle != null) Destroy(delInitIdle);
            if (delInitCont != null) Destroy(delInitCont);
            KillCharacter(placedPlayerChars[i], CharKillType.Destroy, true);
            characters.Remove(placedPlayerChars[i]);
        }

        // Template entries are matched by Character to a recorded placement. Each match is
        // redeployed with the template's mods at the recorded position, not the template's
        // position, and removed from both lists. Entries the player did not place are skipped.
        if (this.playerCombatTemplate != null) {
            foreach (CharacterTemplate charTemplate in this.playerCombatTemplate.characters) {
                Character character = charTemplate.character;
                if (character) {
                    string err;
                    CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, charTemplate.mods, out err);
                    if (cchar != null && cchar.position != 0) {
                        int index = placedCharacters.IndexOf(cchar.character);
                        if (index < 0) continue;
                        placedCharacters.RemoveAt(index);
                        CombatPosition cpos = placedCharacterPos[index];
                        placedCharacterPos.RemoveAt(index);
                        if (IsDeployPositionAvailable(cpos, character)) {
                            DeployCharacter(character, cpos, true, cchar);
                        }
                    }
                }
            }
            List<CombatCharacter> playerChars = new List<CombatCharacter>();
            foreach (CharacterTemplate charTemplate in this.playerCombatTemplate.characters) {
                Character character = charTemplate.character;
                if (character) {
                    string err;
                    CombatCharacter cchar = HeroCombat.GetInitialCharacter(character, charTemplate.mods, out err);
                    if (cchar != null && cchar.position == 0) {
                        playerChars.Add(cchar);
                    }
                }
            }
            playerChars.Sort((CombatCharacter a, CombatCharacter b) => {
                int comp = b.character.layout.CompareTo(a.character.layout);
                if (comp == 0) {
                    comp = a.character.rowPreference.CompareTo(b.character.rowPreference);
                }
                return comp;
            });
            // Unlike the fixed-position pass, this pass checks only that the recorded position is
            // not null before deploying.
            foreach (CombatCharacter cchar in playerChars) {
                int index = placedCharacters.IndexOf(cchar.character);
                if (index < 0) continue;
                placedCharacters.RemoveAt(index);
                CombatPosition cpos = placedCharacterPos[index];
                placedCharacterPos.RemoveAt(index);
                if (cpos != null) {
                    DeployCharacter(cchar.character, cpos, true, cchar);
                }
            }
        }
        // Characters with no template entry are redeployed without mods at their recorded slots.
        // For example, if A and B were placed and the template lists only A, A returns with its
        // mods and B returns plain.
        if (placedCharacters.Count > 0) {
            for (int i = 0; i < placedCharacters.Count; i++) {
                DeployCharacter(placedCharacters[i], placedCharacterPos[i], false, null);
            }
        }
        combatUI.ActivateIniIcons();
    }

    /// <summary>
    /// Swaps one on-field companion for a fresh deployment, without template mods, at the same
    /// position. Does nothing when the character is not on the field.
    /// </summary>
    public void RedeployCharacter(Character character) {
        CombatCharacter _char = IsCompanionCharacterOnBattleField(character);
        if (_char != null) {
            CombatPosition pos = GetCharacterPosition(_char);
            GameObject delInitIdle = null;
            if (_char.idleGO != null) delInitIdle = _char.idleGO;
            GameObject delInitCont = null;
            if (_char.containerGO != null) delInitCont =_char.containerGO;
            KillCharacter(_char, CharKillType.Destroy, true);
            characters.Remove(_char);
            if (delInitIdle != null) Destroy(delInitIdle);
            if (delInitCont != null) Destroy(delInitCont);
            DeployCharacter(character, pos, false, null);
        }
    }

	/// <summary>
	/// Redeploys the initial placements without mods, then BeginCombat(initial: true) decides
	/// between the deployment screen and starting directly.
	/// </summary>
	void RestartCombat() {
		CombatVerboseLog("RestartCombat()");
		NewCombat();
		foreach(var pch in this.initialPlacements) {
			DeployCharacter(pch.character, pch.cpos, false, null);
		}
		BeginCombat(initial: true);
	}
	
	bool CharacterIsInitial(Character character) {
		foreach(var pch in this.initialPlacements) {
			// Matches by UID, so a different Character object with the same UID also counts.
			if (pch.character.GetUID() == character.GetUID()) return true;
		}
		return false;
	}

	/// <summary>
	/// Each ending logs its text, sets combatResult and ends through FinishCombat.
	/// </summary>
	void LoseCombat() {
		string retreatText = TextTemplate.GetText(TextTemplateType.CombatLog, "Fail");
		CombatLog(retreatText);
		PlaySfx(SfxAsset.CombatDefeat);
		this.combatResult = CombatResult.Fail;
		FinishCombat();
	}

	void WinCombat() {
		string winText = TextTemplate.GetText(TextTemplateType.CombatLog, "Win");
		CombatLog(winText);
		PlaySfx(SfxAsset.CombatVictory);
		this.combatResult = CombatResult.Success;
		FinishCombat();
	}

	void StuckCombat() {
		// Unlike the other endings, this one writes to the debug output rather than the combat
		// log, and the result is Unknown.
		string msg = "Combat stuck. Player: " + autofight.playerStuckedRounds + ", Enemy: " + autofight.enemyStuckedRounds + ", Vitality: " + autofight.vitalityStuckedRounds + " rounds";
        CombatDebug(msg, false);
		this.combatResult = CombatResult.Unknown;
		FinishCombat();
	}

	void CombatResultUndecided() {
		string undecidedText = TextTemplate.GetText(TextTemplateType.CombatLog, "Undecided");
		CombatLog(undecidedText);
		this.combatResult = CombatResult.Undecided;
		FinishCombat();
	}

	bool CheckEndOfCombat() {
		// With EndCombatWhenAllDowned on, downed players do not count as alive. Otherwise
		// CountPlayerCharacters supplies the player total.
		int numAlivePl = CombatTweak.EndCombatWhenAllDowned ? CountAliveNotDownedCharacters(true) : CountPlayerCharacters();
		int numAliveEn = CountAliveNotDownedCharacters(false);
		int numAlive = numAlivePl + numAliveEn;
		// The checks run in order: no players left means a loss, then no enemies left means a win,
		// then nobody left means a loss. Next comes the stuck check, which applies only when both
		// sides are AI. Last, a round count above the limit ends undecided; with a limit of 6,
		// round 7 triggers it.
		if (numAlive > 0 && numAlivePl == 0) {
			LoseCombat();
			return true;
		} else if (numAlive > 0 && numAliveEn == 0) {
			WinCombat();
			return true;
		} else if (numAlive == 0) { // Defeat if theres no more combatants
			LoseCombat();
			return true;
		} else if (autofight.fight == FightMode.BothAI && ((autofight.playerStuckedRounds > 0 && autofight.enemyStuckedRounds > 0) || autofight.vitalityStuckedRounds > 20)) {
			StuckCombat();
			return true;
		} else {
			if (roundLimit > 0) {
				if (this.roundcount > roundLimit) {
					CombatResultUndecided();
					return true;
				}
			}
		}
		return false;
	}

	public void ReloadStats(bool resetEnemies = true) {
        // In a running crew combat, stats are reloaded only when enemies are also reset.
        if (this.game.crewCombat.IsRunning() && !resetEnemies) return;
		foreach(var gchar in this.game.caravan.GetCharacters(false, false)) gchar.ReloadStats(false);
		if (resetEnemies) {
			foreach(var cchar in characters) {
				if (!cchar.player) this.game.caravan.ReloadStat(cchar.gchar);
			}
		}
	}

	void FinishCombat(bool resetEnemies = true) {
        // Downed player characters are set to vitality 1 and written back to their game character
        // before being destroyed.
        foreach (var cchar in characters) {
            if (cchar.gchar.IsPlayer() && cchar.IsDowned()) {
                cchar.vitality = 1;
                cchar.gchar.UpdateVitality(cchar);
            }
            cchar.UpdateCrewCombatUnit();
            KillCharacter(cchar, CharKillType.Destroy);
        }

		// Removes the characters that setup added to the caravan only for this fight.
		foreach(var c in this.temporaryPlayers) {
			this.game.caravan.RemoveCharacter(c);
		}
		foreach(var c in this.temporaryEnemies) {
			this.game.caravan.RemoveCharacter(c);
		}
		CombatVerboseLog("FinishCombat()");
		status = CombatStatus.CombatEnd;
		SetStepChar(null);
		SetSelectChar(null);
        ReloadStats(resetEnemies); 
        if (this.combatUI != null) this.combatUI.DestroySkillPopup();
        ExitWithMusicFade();
	}

	void NextRound() {
		CombatVerboseLog("NextRound()");
        foreach (var cchar in characters) CombatVerboseLog(cchar.GetName() + " on field " + GetPositionName(GetCharacterPosition(cchar)));
        // Sums the damage of the finished round. A total of zero or less extends the no-damage
        // streak used by CheckEndOfCombat, and any damage resets it. Per-round counters and damage
        // totals are cleared at the same time.
        int sumDmg = 0;
        foreach (var cc in characters) sumDmg += cc.turnTotalDamage;
        foreach (var cc in characters) cc.countersUsed = 0;
        foreach (var cc in characters) cc.turnTotalDamage = 0;
		if (sumDmg <= 0) autofight.vitalityStuckedRounds++;
		else autofight.vitalityStuckedRounds = 0;
		status = CombatStatus.RoundStart;
		roundcount++;
		turnCount = 0;
		// The round limit is checked only outside simulation. Exceeding it ends the fight before
		// InitRound runs.
		if (!this.simulate) {
			if (roundLimit > 0) {
				if(roundcount > roundLimit) {
					CombatResultUndecided();
					return;
				}
			}
		}
		if (this.game.settings.pubSettings.combatRoundAnnouncement) {
			RoundAnnouncement.Play(roundcount, roundLimit);
		}
		CombatLog("", false);
        string roundText = TextTemplate.GetText(TextTemplateType.CombatLog, "NextRound");
        String.Replace(ref roundText, "%round%", roundcount);
		// TextMeshPro rich-text tags style the round header line in the log.
		CombatLog("<color=#630><size=120%><b><smallcaps>" + roundText + "</smallcaps></b>--------------------</size></color>", false);
		SetStepChar(null);
		SetSelectChar(null);
		InitRound();
		// Status passes through RoundStart while the round is set up and ends at BeforeTurnEnd
		// after InitRound.
		status = CombatStatus.BeforeTurnEnd;
	}
}
