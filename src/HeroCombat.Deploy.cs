/*
 * Places characters on the combat board and builds their per-battle state, then answers the
 * queries and runs the leader actions used during a battle. DeployCharacter copies a character's
 * stats into a new CombatCharacter and applies any preset overrides from an initial
 * CombatCharacter. It then builds the display objects and shadow and adds the character to
 * characters and, unless it is an obstacle or an initial placement, to the initiative list
 * iniCharacters; SummonSimulatedCharacter does only the stat part, for simulation. InitPositions
 * and the list helpers set up the twelve board positions and the shared lists that the other
 * methods read. The CanUse* and Is*Available checks gate, and the matching Use* methods spend,
 * caravan Resourcefulness for Boost, Aid, Empower, Inspire and Prepare, while the cover and
 * diminish helpers keep link-driven effects in step with the board.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class HeroCombat : MonoBehaviour
{
    /// <summary>
    /// Builds a CombatCharacter for character at cpos and returns whether more deployments are
    /// allowed. When initialChar is null and the character's side differs from cpos.player, nothing
    /// is built and true is returned with remainDeployCharacter unchanged. Otherwise the counter
    /// drops by one and the result is remainDeployCharacter &gt; 0: after InitDeployment(12), the
    /// first deploy leaves 11 and returns true, and the twelfth leaves 0 and returns false.
    /// </summary>
    private bool DeployCharacter(Character character, CombatPosition cpos, bool initialPlace = false, CombatCharacter initialChar = null, bool summonedCharacter = false)
    {
        // Skipped in simulation, where the combat UI is not refreshed.
        if (!this.simulate)
        {
            this.combatUI.InvalidateUI();
        }
        bool inCaravan = false;
        // A character counts as the player's if IsPlayer says so or if it is one of the caravan's
        // characters; the loop stops at the first match by reference.
        foreach (GameCharacter gameCharacter in this.game.caravan.GetCharacters(true, true))
        {
            if (gameCharacter.character == character)
            {
                inCaravan = true;
                break;
            }
        }
        bool isPlayer = character.IsPlayer() || inCaravan;
        // Without a preset, a character may only go to a position on its own side. A mismatch is
        // skipped silently but still reports that deployment can continue.
        if (initialChar == null && isPlayer != cpos.player)
        {
            return true;
        }
        character.LoadAnim();
        CombatCharacter combatCharacter = new CombatCharacter();
        // Makes sure a GameCharacter exists, since every stat below is read through gchar.
        if (character.GetGameCharacter() == null)
        {
            character.SetGameCharacter(new GameCharacter(character, null));
        }
        combatCharacter.gchar = character.GetGameCharacter();
        combatCharacter.heroCombat = this;
        this.CombatVerboseLog(character.GetName() + " deploys to " + this.GetPositionName(cpos, false), true, "");
        combatCharacter.containerGO = new GameObject();
        combatCharacter.containerGO.name = character.GetAssetRef();
        // The container holds a copy of the character's object. It also holds a copy of the idle
        // object when animation is enabled both globally and for this character and an idle object
        // exists; otherwise idleGO stays null.
        combatCharacter.characterGO = UnityEngine.Object.Instantiate<GameObject>(character.gameObject);
        combatCharacter.characterGO.transform.SetParent(combatCharacter.containerGO.transform);
        combatCharacter.idleGO = ((!Game.IsAnimationEnabledCoC() || !character.animationEnabled || character.GetIdleGO() == null) ? null : UnityEngine.Object.Instantiate<GameObject>(character.GetIdleGO()));
        combatCharacter.SaveAnimationLayerOrder();
        // ccharUID is static, so all HeroCombat instances share it, and both deploy methods in
        // this file advance it.
        combatCharacter.uid = HeroCombat.ccharUID++;
        // The idle copy is parented under the container only when HasAnimation reports one.
        if (combatCharacter.HasAnimation())
        {
            combatCharacter.idleGO.transform.SetParent(combatCharacter.containerGO.transform);
        }
        combatCharacter.character = character;
        combatCharacter.player = isPlayer;
        combatCharacter.position = cpos.position;
        cpos.field.cposO.UpdateHealthAndPowerBarByValue();
        // Prowess starts at the character's starting value; a preset below can replace it for
        // non-player characters only.
        if (combatCharacter.gchar != null && combatCharacter.gchar.character != null)
        {
            combatCharacter.prowess = combatCharacter.gchar.character.startingProwess;
        }
        // Each stat is read from gchar with the true flag; the preset block below may overwrite
        // any of them.
        combatCharacter.initiative = combatCharacter.gchar.GetProperty(ImpactProperty.INI, true);
        combatCharacter.actions = combatCharacter.gchar.GetProperty(ImpactProperty.ACT, true);
        combatCharacter.vitality = combatCharacter.gchar.GetVitality(true);
        combatCharacter.armor = combatCharacter.gchar.GetProperty(ImpactProperty.ARM, true);
        combatCharacter.evade = combatCharacter.gchar.GetProperty(ImpactProperty.EVD, true);
        combatCharacter.block = combatCharacter.gchar.GetProperty(ImpactProperty.BLC, true);
        combatCharacter.power = combatCharacter.gchar.GetMaxPower(true);
        // On easy mode, non-player characters lose 10 accuracy: an enemy with ACC 70 gets 60,
        // while a player character keeps 70.
        combatCharacter.accuracy = combatCharacter.gchar.GetProperty(ImpactProperty.ACC, true) + ((!Game.IsEasyMode() || combatCharacter.player) ? 0 : -10);
        combatCharacter.fireresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESFire, true);
        combatCharacter.electricresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESElectric, true);
        combatCharacter.mindresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESMind, true);
        combatCharacter.coldresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESCold, true);
        combatCharacter.magicresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESMagic, true);
        combatCharacter.impedresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESImped, true);
        combatCharacter.bleedresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESBleed, true);
        combatCharacter.poisonresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESPoison, true);
        // A defend type is copied only when the character has one; otherwise
        // combatCharacter.defend keeps its default.
        if (character.GetDefendType() != DefendType.None)
        {
            combatCharacter.defend = character.GetDefendType();
        }
        // A preset takes the side from cpos.player, overriding the caravan check, and writes that
        // side into gchar. Its numeric fields use -1, its name an empty string and its defend
        // DefendType.None to mean keep the value computed above.
        if (initialChar != null)
        {
            combatCharacter.player = cpos.player;
            combatCharacter.gchar.player = combatCharacter.player;
            if (initialChar.ccUnit != null)
            {
                combatCharacter.ccUnit = initialChar.ccUnit;
            }
            if (initialChar.name.Length > 0)
            {
                combatCharacter.name = initialChar.name;
            }
            if (initialChar.initiative != -1)
            {
                combatCharacter.initiative = initialChar.initiative;
            }
            if (initialChar.actions != -1)
            {
                combatCharacter.actions = initialChar.actions;
            }
            // Prowess presets are ignored for player-side characters.
            if (initialChar.prowess != -1 && !combatCharacter.player)
            {
                combatCharacter.prowess = initialChar.prowess;
            }
            if (initialChar.vitality != -1)
            {
                combatCharacter.vitality = initialChar.vitality;
                // A preset vitality above the character's base also raises the game character's
                // maximum: a base of 20 with a preset of 30 updates the maximum to 30.
                if (combatCharacter.vitality > combatCharacter.character.vitality)
                {
                    combatCharacter.gchar.UpdateMaxVitality(combatCharacter.vitality);
                }
            }
            if (initialChar.armor != -1)
            {
                combatCharacter.armor = initialChar.armor;
            }
            if (initialChar.evade != -1)
            {
                combatCharacter.evade = initialChar.evade;
            }
            if (initialChar.block != -1)
            {
                combatCharacter.block = initialChar.block;
            }
            if (initialChar.power != -1)
            {
                combatCharacter.power = initialChar.power;
            }
            if (initialChar.accuracy != -1)
            {
                // The easy-mode accuracy cut also applies to a preset, so a preset of 50 becomes
                // 40 for an enemy on easy mode.
                combatCharacter.accuracy = initialChar.accuracy + ((!Game.IsEasyMode() || combatCharacter.player) ? 0 : -10);
            }
            if (initialChar.fireresist != -1)
            {
                combatCharacter.fireresist = initialChar.fireresist;
            }
            if (initialChar.electricresist != -1)
            {
                combatCharacter.electricresist = initialChar.electricresist;
            }
            if (initialChar.mindresist != -1)
            {
                combatCharacter.mindresist = initialChar.mindresist;
            }
            if (initialChar.coldresist != -1)
            {
                combatCharacter.coldresist = initialChar.coldresist;
            }
            if (initialChar.magicresist != -1)
            {
                combatCharacter.magicresist = initialChar.magicresist;
            }
            if (initialChar.impedresist != -1)
            {
                combatCharacter.impedresist = initialChar.impedresist;
            }
            if (initialChar.bleedresist != -1)
            {
                combatCharacter.bleedresist = initialChar.bleedresist;
            }
            if (initialChar.poisonresist != -1)
            {
                combatCharacter.poisonresist = initialChar.poisonresist;
            }
            if (initialChar.defend != DefendType.None)
            {
                combatCharacter.defend = initialChar.defend;
            }
            // A preset can only switch defendLocked on here, never clear it.
            if (initialChar.defendLocked)
            {
                combatCharacter.defendLocked = true;
            }
        }
        // During a crew combat, a character without a unit gets one: player-side characters look
        // theirs up by character on the player crew side, while enemies only log that the unit is
        // missing and keep none.
        if (this.game.crewCombat.IsRunning() && combatCharacter.ccUnit == null)
        {
            if (combatCharacter.player)
            {
                combatCharacter.ccUnit = this.game.crewCombat.GetUnit(CrewSide.Player, combatCharacter.character);
            }
            else
            {
                Debug.Log("cchar.ccUnit missing for " + combatCharacter.GetName());
            }
        }
        this.characters.Add(combatCharacter);
        this.CharacterSetPassiveAnim(combatCharacter, true);
        // The position is computed after the character joins characters and gets its passive pose,
        // and the container starts at that same target position.
        combatCharacter.targetPosition = this.GetCharacterTransformPosition(combatCharacter);
        combatCharacter.containerPosition = combatCharacter.targetPosition;
        // Characters that cast a shadow get a sprite child at alpha 0.53 on CombatLayer.
        // Single-position characters use a different shadow sprite from all other layouts.
        if (combatCharacter.character.castShadow != CastShadow.None)
        {
            GameObject gameObject = new GameObject();
            gameObject.name = "ShadowGo";
            gameObject.transform.SetParent(combatCharacter.containerGO.transform);
            gameObject.AddComponent<SpriteRenderer>();
            gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "CombatLayer";
            gameObject.GetComponent<SpriteRenderer>().color = new Color(gameObject.GetComponent<SpriteRenderer>().color.r, gameObject.GetComponent<SpriteRenderer>().color.g, gameObject.GetComponent<SpriteRenderer>().color.b, 0.53f);
            combatCharacter.shadowGO = gameObject;
            gameObject.GetComponent<SpriteRenderer>().sprite = ((combatCharacter.character.layout != CharacterLayout.SinglePos) ? Resources.Load<Sprite>("Combat/combatshadow-2") : Resources.Load<Sprite>("Combat/combatshadow-1"));
            // Dividing x by the character's scale offsets that scale on the shadow's width, and z
            // is set to 0. For example, a scale of 2 and a starting x of 1 give 0.5.
            gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * (1f / combatCharacter.character.scale), gameObject.transform.localScale.y, 0f);
            // Single-position shadows widen by 1.25, and Wide shadows by a further 1.6: starting
            // from x 1 at scale 1, that gives 1.25 and then 2.0. Names matching either of two
            // substrings get an extra 1.15 in width and 1.3 in height.
            if (combatCharacter.character.layout == CharacterLayout.SinglePos)
            {
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * 1.25f, gameObject.transform.localScale.y, 0f);
                if (combatCharacter.character.castShadow == CastShadow.Wide)
                {
                    gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * 1.6f, gameObject.transform.localScale.y, 0f);
                }
                if (combatCharacter.character.GetName().Contains("Ifrean") || combatCharacter.character.GetName().Contains("Jhakra"))
                {
                    gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * 1.15f, gameObject.transform.localScale.y * 1.3f, 0f);
                }
            }
            if (combatCharacter.character.layout == CharacterLayout.DoublePos)
            {
                // Double-position layouts replace the scale outright with 1.8 by 1.6, each divided
                // by the animation scale, which discards the earlier width adjustments.
                gameObject.transform.localScale = new Vector3(1.8f * (1f / combatCharacter.character.local.GetAnimScale()), 1.6f * (1f / combatCharacter.character.local.GetAnimScale()), 0f);
                if (combatCharacter.character.castShadow == CastShadow.None)
                {
                    gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * 0.75f, gameObject.transform.localScale.y, 0f);
                }
            }
            // With an animated idle object, that object is reset to the container's origin at unit
            // scale and the shadow sits 0.07 units below it.
            if (combatCharacter.HasAnimation())
            {
                combatCharacter.idleGO.transform.localPosition = Vector3.zero;
                combatCharacter.idleGO.transform.localScale = Vector3.one;
                gameObject.transform.localPosition = new Vector3(combatCharacter.idleGO.transform.localPosition.x, combatCharacter.idleGO.transform.localPosition.y - 0.07f, combatCharacter.idleGO.transform.localPosition.z);
            }
        }
        this.UpdateCharacters();
        // Initial placements are recorded in initialPlacements and do not enter the initiative
        // order; obstacles never enter it.
        if (initialPlace)
        {
            this.initialPlacements.Add(new PlacedCharacter(character, cpos));
        }
        else if (!combatCharacter.IsObstacle())
        {
            // A summon joins the current round. Its random initiative component is zeroed, so
            // inirandom equals its initiative, and it is inserted ahead of the first entry that is
            // slower or equal, skipping the character whose step is running.
            if (summonedCharacter)
            {
                combatCharacter.initiative_RandomComponent_AtTurn = 0;
                combatCharacter.inirandom = combatCharacter.GetInitiative(true) + combatCharacter.initiative_RandomComponent_AtTurn;
                int insertIndex = this.iniCharacters.Count;
                for (int i = 0; i < this.iniCharacters.Count; i++)
                {
                    // Finds the first slot whose rolled initiative is at or below the summoned
                    // character's, skipping the character whose step is running, so the summon
                    // acts before anyone slower. If no slot matches, insertIndex stays at the end
                    // of the list.
                    if (this.iniCharacters[i].inirandom <= combatCharacter.inirandom && this.iniCharacters[i] != this.stepChar)
                    {
                        insertIndex = i;
                        break;
                    }
                }
                // Index 0 is never displaced, so a summon faster than everyone goes to index 1.
                // Example: with inirandom values [15 (stepChar), 12, 8], a summon of 10 skips
                // index 0, fails against 12, matches 8 and is inserted at 2; a summon of 20 whose
                // first entry is not stepChar matches index 0 and is moved to 1.
                if (insertIndex < 1)
                {
                    insertIndex = 1;
                }
                bool actionUsed = false;
                this.iniCharacters.Insert(insertIndex, combatCharacter);
                // A one-action summon gets a single active icon at its slot.
                if (combatCharacter.GetMaxActions() == 1)
                {
                    this.combatUI.CreateNewIinitiativeIcon(combatCharacter, insertIndex, true, true, true, false);
                }
                else
                {
                    // The front initiative button's characterCurrentAction shows how far the
                    // current turn has run. From its second action on, the summon's first icon is
                    // active and one of its actions counts as already used, with actions floored
                    // at 0.
                    bool pastFirstAction = this.combatUI.iniButtons[0].characterCurrentAction >= 2;
                    this.combatUI.CreateNewIinitiativeIcon(combatCharacter, insertIndex, pastFirstAction, true, pastFirstAction, false);
                    if (this.combatUI.iniButtons[0].characterCurrentAction >= 2)
                    {
                        combatCharacter.actions--;
                        if (combatCharacter.actions < 0)
                        {
                            combatCharacter.actions = 0;
                        }
                        combatCharacter.usedActions++;
                        actionUsed = true;
                    }
                    else
                    {
                        // Otherwise, each further action (j from 2 up to the maximum) appends
                        // another entry for the summon at the end of the list, with its own icon.
                        // Example: three actions give two appended entries, for j = 2 and j = 3,
                        // and the j = 3 icon is marked active because it is the last.
                        for (int j = 2; j < combatCharacter.GetMaxActions() + 1; j++)
                        {
                            bool active = combatCharacter.GetMaxActions() == j || this.combatUI.iniButtons[0].characterCurrentAction >= j + 1;
                            this.iniCharacters.Add(combatCharacter);
                            this.combatUI.CreateNewIinitiativeIcon(combatCharacter, -1, active, true, active, false);
                            if (this.combatUI.iniButtons[0].characterCurrentAction >= j + 1)
                            {
                                combatCharacter.actions--;
                                if (combatCharacter.actions < 0)
                                {
                                    combatCharacter.actions = 0;
                                }
                                combatCharacter.usedActions++;
                                actionUsed = true;
                                break;
                            }
                        }
                    }
                }
                // When an action was consumed, every initiative button of this summon advances its
                // action counter so the icons match usedActions.
                if (actionUsed)
                {
                    for (int k = 0; k < this.combatUI.iniButtons.Count; k++)
                    {
                        if (this.combatUI.iniButtons[k].cchar == combatCharacter)
                        {
                            this.combatUI.iniButtons[k].characterCurrentAction++;
                        }
                    }
                }
            }
            else
            {
                // Regular deployments go to the end of the initiative list with an inactive icon.
                this.iniCharacters.Add(combatCharacter);
                this.combatUI.CreateNewIinitiativeIcon(combatCharacter, -1, false, false, false, false);
            }
        }
        this.remainDeployCharacter--;
        return this.remainDeployCharacter > 0;
    }

    /// <summary>
    /// Copies the character's current defend type onto each living combat instance of it; dead
    /// instances keep theirs.
    /// </summary>
    public void UpdateDefendMode(Character character)
    {
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.IsAlive() && character == combatCharacter.character)
            {
                combatCharacter.defend = character.GetDefendType();
            }
        }
    }

    /// <summary>
    /// Simulation variant that builds the same stats and preset overrides without objects, shadow,
    /// UI, crew unit, prowess or the easy-mode accuracy cut. It appends non-obstacles to
    /// iniCharacters unsorted and refuses player characters with two warnings and false.
    /// remainDeployCharacter is left unchanged.
    /// </summary>
    private bool SummonSimulatedCharacter(Character character, CombatPosition cpos, bool initialPlace = false, CombatCharacter initialChar = null)
    {
        bool isPlayer = character.IsPlayer();
        bool result;
        if (isPlayer)
        {
            Debug.LogWarning((character == null) ? "character null" : character.GetName());
            Debug.LogWarning((!cpos.avail) ? "pos unavailable" : "pos available");
            result = false;
        }
        else
        {
            CombatCharacter combatCharacter = new CombatCharacter();
            // gchar is used exactly as returned; unlike DeployCharacter, no GameCharacter is
            // created here.
            combatCharacter.gchar = character.GetGameCharacter();
            combatCharacter.heroCombat = this;
            this.CombatVerboseLog(character.GetName() + " deploys to " + this.GetPositionName(cpos, false), true, "");
            combatCharacter.uid = HeroCombat.ccharUID++;
            combatCharacter.character = character;
            combatCharacter.player = isPlayer;
            combatCharacter.position = cpos.position;
            combatCharacter.initiative = combatCharacter.gchar.GetProperty(ImpactProperty.INI, true);
            combatCharacter.actions = combatCharacter.gchar.GetProperty(ImpactProperty.ACT, true);
            combatCharacter.vitality = combatCharacter.gchar.GetVitality(true);
            combatCharacter.armor = combatCharacter.gchar.GetProperty(ImpactProperty.ARM, true);
            combatCharacter.evade = combatCharacter.gchar.GetProperty(ImpactProperty.EVD, true);
            combatCharacter.block = combatCharacter.gchar.GetProperty(ImpactProperty.BLC, true);
            combatCharacter.power = combatCharacter.gchar.GetMaxPower(true);
            combatCharacter.accuracy = combatCharacter.gchar.GetProperty(ImpactProperty.ACC, true);
            combatCharacter.fireresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESFire, true);
            combatCharacter.electricresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESElectric, true);
            combatCharacter.mindresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESMind, true);
            combatCharacter.coldresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESCold, true);
            combatCharacter.magicresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESMagic, true);
            combatCharacter.impedresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESImped, true);
            combatCharacter.bleedresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESBleed, true);
            combatCharacter.poisonresist = combatCharacter.gchar.GetProperty(ImpactProperty.RESPoison, true);
            if (character.GetDefendType() != DefendType.None)
            {
                combatCharacter.defend = character.GetDefendType();
            }
            // The same preset rules apply as in DeployCharacter (-1, an empty name or None keeps
            // the computed value), minus the prowess and accuracy handling.
            if (initialChar != null)
            {
                combatCharacter.player = cpos.player;
                combatCharacter.gchar.player = combatCharacter.player;
                if (initialChar.name.Length > 0)
                {
                    combatCharacter.name = initialChar.name;
                }
                if (initialChar.initiative != -1)
                {
                    combatCharacter.initiative = initialChar.initiative;
                }
                if (initialChar.actions != -1)
                {
                    combatCharacter.actions = initialChar.actions;
                }
                if (initialChar.vitality != -1)
                {
                    combatCharacter.vitality = initialChar.vitality;
                    if (combatCharacter.vitality > combatCharacter.character.vitality)
                    {
                        combatCharacter.gchar.UpdateMaxVitality(combatCharacter.vitality);
                    }
                }
                if (initialChar.armor != -1)
                {
                    combatCharacter.armor = initialChar.armor;
                }
                if (initialChar.evade != -1)
                {
                    combatCharacter.evade = initialChar.evade;
                }
                if (initialChar.block != -1)
                {
                    combatCharacter.block = initialChar.block;
                }
                if (initialChar.power != -1)
                {
                    combatCharacter.power = initialChar.power;
                }
                if (initialChar.accuracy != -1)
                {
                    combatCharacter.accuracy = initialChar.accuracy;
                }
                if (initialChar.fireresist != -1)
                {
                    combatCharacter.fireresist = initialChar.fireresist;
                }
                if (initialChar.electricresist != -1)
                {
                    combatCharacter.electricresist = initialChar.electricresist;
                }
                if (initialChar.mindresist != -1)
                {
                    combatCharacter.mindresist = initialChar.mindresist;
                }
                if (initialChar.coldresist != -1)
                {
                    combatCharacter.coldresist = initialChar.coldresist;
                }
                if (initialChar.magicresist != -1)
                {
                    combatCharacter.magicresist = initialChar.magicresist;
                }
                if (initialChar.impedresist != -1)
                {
                    combatCharacter.impedresist = initialChar.impedresist;
                }
                if (initialChar.bleedresist != -1)
                {
                    combatCharacter.bleedresist = initialChar.bleedresist;
                }
                if (initialChar.poisonresist != -1)
                {
                    combatCharacter.poisonresist = initialChar.poisonresist;
                }
                if (initialChar.defend != DefendType.None)
                {
                    combatCharacter.defend = initialChar.defend;
                }
                if (initialChar.defendLocked)
                {
                    combatCharacter.defendLocked = true;
                }
            }
            this.characters.Add(combatCharacter);
            if (!combatCharacter.IsObstacle())
            {
                this.iniCharacters.Add(combatCharacter);
            }
            result = true;
        }
        return result;
    }

    /// <summary>
    /// True when the two asset refs match up to their first hyphen, ignoring case. "Wolf-b" and
    /// "wolf" reduce to "Wolf" and "wolf" and match, while "Wolf" and "Wolfen" do not; refs without
    /// a hyphen are compared whole.
    /// </summary>
    private static bool CharactersHaveSameArchetype(Character char1, Character char2)
    {
        string assetRef = char1.GetAssetRef();
        if (assetRef.Contains("-"))
        {
            assetRef = assetRef.Substring(0, assetRef.IndexOf("-"));
        }
        string assetRef2 = char2.GetAssetRef();
        if (assetRef2.Contains("-"))
        {
            assetRef2 = assetRef2.Substring(0, assetRef2.IndexOf("-"));
        }
        return string.Compare(assetRef, assetRef2, StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Starts player deployment: it resets autofailTime and sets how many characters may still be
    /// deployed (by default 12, the number of positions InitPositions builds). It then keeps the
    /// prior status in savedStatus, switches to PlayerDeployment and calls DeploySelectCharacter
    /// with null.
    /// </summary>
    private void InitDeployment(int maxCharToDeploy = 12, bool deploySkill = false)
    {
        this.autofailTime = 0f;
        this.CombatVerboseLog("InitDeployment()", true, "");
        this.remainDeployCharacter = maxCharToDeploy;
        this.skillDeployment = deploySkill;
        this.savedStatus = this.status;
        this.status = CombatStatus.PlayerDeployment;
        this.DeploySelectCharacter(null);
    }

    /// <summary>
    /// Removes a character's display objects; it does nothing in simulation, where DeployCharacter
    /// is not the builder. With delayed set, the work goes to the DestroyCharacterDelayed
    /// coroutine.
    /// </summary>
    private void DestroyCharacter(CombatCharacter cchar, bool delayed = false)
    {
        if (this.simulate)
        {
            return;
        }
        if (delayed)
        {
            base.StartCoroutine(this.DestroyCharacterDelayed(cchar));
        }
        else
        {
            // idleGO is destroyed on its own because it is parented to the container only when
            // animation is present; destroying the container also removes its children, including
            // the shadow.
            if (cchar.idleGO != null)
            {
                UnityEngine.Object.Destroy(cchar.idleGO);
            }
            if (cchar.containerGO != null)
            {
                UnityEngine.Object.Destroy(cchar.containerGO);
            }
        }
    }

    /// <summary>
    /// Replaces every shared list with a new empty one, so any code still holding an old list keeps
    /// its old contents. ClearLists needs these lists to exist, so this must have run before it.
    /// </summary>
    private void ResetLists()
    {
        this.playerPos = new List<CombatPosition>();
        this.enemyPos = new List<CombatPosition>();
        this.allPos = new List<CombatPosition>();
        this.characters = new List<CombatCharacter>();
        this.iniCharacters = new List<CombatCharacter>();
        this.selectedSkillTargets = new List<CombatPosition>();
    }

    /// <summary>
    /// Kills each position, then empties the same list instances, so references held elsewhere also
    /// see them empty.
    /// </summary>
    private void ClearLists()
    {
        foreach (CombatPosition combatPosition in this.allPos)
        {
            combatPosition.Kill();
        }
        this.playerPos.Clear();
        this.enemyPos.Clear();
        this.allPos.Clear();
        this.characters.Clear();
        this.iniCharacters.Clear();
        this.selectedSkillTargets.Clear();
    }

    /// <summary>
    /// Rebuilds the twelve positions from the board fields. Fields 0 to 5 become player positions
    /// numbered 1 to 6, and fields 6 to 11 become enemy positions numbered 1 to 6 (field 8 becomes
    /// enemy position 3). Each field's cposO is pointed back at its new position.
    /// </summary>
    private void InitPositions()
    {
        this.ClearLists();
        this.combatUI.DeActivateIniIcons();
        for (int i = 0; i < 6; i++)
        {
            CombatPosition playerPosition = new CombatPosition(this.combatBoard.boardFields[i], i + 1, true);
            this.playerPos.Add(playerPosition);
            this.allPos.Add(playerPosition);
            this.combatBoard.boardFields[i].cposO.myCpos = playerPosition;
        }
        for (int j = 6; j < 12; j++)
        {
            CombatPosition enemyPosition = new CombatPosition(this.combatBoard.boardFields[j], j - 5, false);
            this.enemyPos.Add(enemyPosition);
            this.allPos.Add(enemyPosition);
            this.combatBoard.boardFields[j].cposO.myCpos = enemyPosition;
        }
    }

    /// <summary>
    /// Returns the scene object of a position, or null for a null position.
    /// </summary>
    private GameObject FindPositionObject(CombatPosition cpos)
    {
        if (cpos == null)
        {
            return null;
        }
        return cpos.field.fieldGO;
    }

    /// <summary>
    /// Counts every character whose IsAlive is true, regardless of side.
    /// </summary>
    private int CountAliveCharacters()
    {
        int count = 0;
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.IsAlive())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Builds a new list on each call, so callers can change it without touching characters.
    /// </summary>
    public List<CombatCharacter> GetEnemyCharacters()
    {
        List<CombatCharacter> list = new List<CombatCharacter>();
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.IsAlive() && !combatCharacter.player)
            {
                list.Add(combatCharacter);
            }
        }
        return list;
    }

    public List<CombatCharacter> GetPlayerCharacters()
    {
        List<CombatCharacter> list = new List<CombatCharacter>();
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.IsAlive() && combatCharacter.player)
            {
                list.Add(combatCharacter);
            }
        }
        return list;
    }

    public int CountPlayerCharacters()
    {
        int count = 0;
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.player && combatCharacter.IsAlive())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts one side's living characters that are not downed; a side with only downed characters
    /// returns 0.
    /// </summary>
    private int CountAliveNotDownedCharacters(bool player)
    {
        int count = 0;
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.player == player && combatCharacter.IsAlive() && !combatCharacter.IsDowned())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// stepChar is the character whose step is running. uiStepChar follows it only when
    /// uiCharUpdate is true, which lets the logic move on while the UI keeps the previous
    /// character.
    /// </summary>
    private void SetStepChar(CombatCharacter cchar = null, bool uiCharUpdate = true)
    {
        if (!this.simulate)
        {
            this.combatUI.InvalidateUI();
        }
        this.stepChar = cchar;
        if (uiCharUpdate)
        {
            this.uiStepChar = cchar;
        }
    }

    /// <summary>
    /// The same pattern applies to the selected character, except that here the UI is invalidated
    /// after the change.
    /// </summary>
    private void SetSelectChar(CombatCharacter cchar = null, bool uiCharUpdate = true)
    {
        this.selectChar = cchar;
        if (uiCharUpdate)
        {
            this.uiSelectChar = cchar;
        }
        if (!this.simulate)
        {
            this.combatUI.InvalidateUI();
        }
    }

    /// <summary>
    /// Returns 0 if Aid can be used on at least one character. Outside a player character's
    /// TurnStart it returns 2. Otherwise the refusal codes of all characters are OR-ed, starting
    /// from RF_NONE, so the caller sees every reason that applied; an empty character list yields
    /// RF_NONE.
    /// </summary>
    public int IsAidAvailable()
    {
        if (!this.IsPlayerCharacter(this.stepChar) || this.status != CombatStatus.TurnStart)
        {
            return 2;
        }
        int result = RF_NONE;
        foreach (CombatCharacter cchar in this.characters)
        {
            if (this.CanUseAid(cchar) == 0)
            {
                return 0;
            }
            result |= this.CanUseAid(cchar);
        }
        return result;
    }

    /// <summary>
    /// Same scheme as IsAidAvailable, for Empower.
    /// </summary>
    public int IsEmpowervailable()
    {
        if (!this.IsPlayerCharacter(this.stepChar) || this.status != CombatStatus.TurnStart)
        {
            return 2;
        }
        int result = RF_NONE;
        foreach (CombatCharacter cchar in this.characters)
        {
            if (this.CanUseEmpower(cchar) == 0)
            {
                return 0;
            }
            result |= this.CanUseEmpower(cchar);
        }
        return result;
    }

    /// <summary>
    /// Same scheme as IsAidAvailable, for Inspire.
    /// </summary>
    public int IsInspirevailable()
    {
        if (!this.IsPlayerCharacter(this.stepChar) || this.status != CombatStatus.TurnStart)
        {
            return 2;
        }
        int result = RF_NONE;
        foreach (CombatCharacter cchar in this.characters)
        {
            if (this.CanUseInspire(cchar) == 0)
            {
                return 0;
            }
            result |= this.CanUseInspire(cchar);
        }
        return result;
    }

    /// <summary>
    /// Same scheme as IsAidAvailable, for Prepare.
    /// </summary>
    public int IsPrepareAvailable()
    {
        if (!this.IsPlayerCharacter(this.stepChar) || this.status != CombatStatus.TurnStart)
        {
            return 2;
        }
        int result = RF_NONE;
        foreach (CombatCharacter cchar in this.characters)
        {
            if (this.CanUsePrepare(cchar) == 0)
            {
                return 0;
            }
            result |= this.CanUsePrepare(cchar);
        }
        return result;
    }

    /// <summary>
    /// Returns 0 when the stepping player character can boost a skill; otherwise it returns the
    /// first failing check in this order: 1 for no step character, 2 for an enemy step, 4 for evade
    /// selection or no boosts left, 8 when the leader lacks the perk, RF_COST when Resourcefulness
    /// is too low, and RF_BOOSTMAX when no skill qualifies.
    /// </summary>
    public int IsEnabledBoost()
    {
        if (this.stepChar == null)
        {
            return 1;
        }
        if (!this.stepChar.player)
        {
            return 2;
        }
        if (this.status == CombatStatus.EvadeSelection)
        {
            return 4;
        }
        if (this.maxBoostUsage == 0)
        {
            return 4;
        }
        if (!this.game.leader.HasPerk(Perk.FindByUID("recypZxeOeq6DCD3v"), 1))
        {
            return 8;
        }
        if (this.game.caravan.GetProperty(Prop.Resourcefulness, true) < CombatTweak.BoostResourceFulnessCost)
        {
            return RF_COST;
        }
        // A skill qualifies when the character has a next level for it that is a different skill,
        // the skill is available now, and it is not a move.
        bool canBoost = false;
        foreach (Skill skill in Skill.GetPool(false))
        {
            Skill skillNextLevel = this.stepChar.gchar.GetSkillNextLevel(skill);
            if (skillNextLevel != null && this.IsSkillAvailable(this.stepChar, skill, false) && !skill.IsMove() && skillNextLevel != skill)
            {
                canBoost = true;
            }
        }
        if (!canBoost)
        {
            return RF_BOOSTMAX;
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 when Aid may target cchar, otherwise a reason code. The temporary ban is checked
    /// before anything else, even a null target, and UseInspire lifts it. Aid only targets living,
    /// downed player characters, and only while uses remain, the leader has the perk and the
    /// caravan can pay.
    /// </summary>
    private int CanUseAid(CombatCharacter cchar)
    {
        if (this.banAidTemporarly)
        {
            return 8;
        }
        if (cchar == null)
        {
            return 1;
        }
        if (!cchar.IsAlive())
        {
            return RF_DEAD;
        }
        if (!cchar.player)
        {
            return 2;
        }
        if (this.maxAidUsage == 0)
        {
            return 4;
        }
        if (!this.game.leader.HasPerk(Perk.FindByUID("recHMo0COX7qsFqYW"), 1))
        {
            return 8;
        }
        if (this.game.caravan.GetProperty(Prop.Resourcefulness, true) < CombatTweak.AidResourceFulnessCost)
        {
            return RF_COST;
        }
        if (!cchar.IsDowned())
        {
            return RF_TARGET;
        }
        return 0;
    }

    /// <summary>
    /// Same gate as Aid, without the ban; the target must be below its maximum power.
    /// </summary>
    private int CanUseEmpower(CombatCharacter cchar)
    {
        if (cchar == null)
        {
            return 1;
        }
        if (!cchar.IsAlive())
        {
            return RF_DEAD;
        }
        if (!cchar.player)
        {
            return 2;
        }
        if (this.maxEmpowerUsage == 0)
        {
            return 4;
        }
        if (!this.game.leader.HasPerk(Perk.FindByUID("recrRxSdVQXk4KXyj"), 1))
        {
            return 8;
        }
        if (this.game.caravan.GetProperty(Prop.Resourcefulness, true) < CombatTweak.EmpowerResourceFulnessCost)
        {
            return RF_COST;
        }
        if (cchar.GetPower(true) == cchar.GetMaxPower())
        {
            return RF_TARGET;
        }
        return 0;
    }

    /// <summary>
    /// Same gate as Aid, without the ban; a target that already has any Inspire-linked effect is
    /// refused with RF_TARGET.
    /// </summary>
    private int CanUseInspire(CombatCharacter cchar)
    {
        if (cchar == null)
        {
            return 1;
        }
        if (!cchar.IsAlive())
        {
            return RF_DEAD;
        }
        if (!cchar.player)
        {
            return 2;
        }
        if (this.maxInspireUsage == 0)
        {
            return 4;
        }
        if (!this.game.leader.HasPerk(Perk.FindByUID("recfDIDLVumfV7XU1"), 1))
        {
            return 8;
        }
        if (this.game.caravan.GetProperty(Prop.Resourcefulness, true) < CombatTweak.InspireResourceFulnessCost)
        {
            return RF_COST;
        }
        foreach (EffectProp effectProp in EffectProp.GetPool(false))
        {
            if (effectProp.linkTo == EffectLink.Inspire && cchar.HasEffect(effectProp))
            {
                return RF_TARGET;
            }
        }
        return 0;
    }

    /// <summary>
    /// Prepare needs the target in the initiative list (otherwise it returns 4, checked before the
    /// alive test), not already prepared, and not the character whose step is running.
    /// </summary>
    private int CanUsePrepare(CombatCharacter cchar)
    {
        if (cchar == null)
        {
            return 1;
        }
        if (!this.iniCharacters.Contains(cchar))
        {
            return 4;
        }
        if (!cchar.IsAlive())
        {
            return RF_DEAD;
        }
        if (!cchar.player)
        {
            return 2;
        }
        if (this.maxPrepareUsage == 0)
        {
            return 4;
        }
        if (!this.game.leader.HasPerk(Perk.FindByUID("recitURstYuWpGZrT"), 1))
        {
            return 8;
        }
        if (this.game.caravan.GetProperty(Prop.Resourcefulness, true) < CombatTweak.PrepareResourceFulnessCost)
        {
            return RF_COST;
        }
        if (cchar.prepare || cchar == this.stepChar)
        {
            return RF_TARGET;
        }
        return 0;
    }

    /// <summary>
    /// Fills the UseResourcefulness template's placeholders with the action name, the target's log
    /// name and the cost, then writes the result to the combat log.
    /// </summary>
    private void ResourcefulnessCombatLog(string resourcefulness, CombatCharacter cchar, int cost)
    {
        string text = TextTemplate.GetText(TextTemplateType.CombatLog, "UseResourcefulness", true);
        String.Replace(ref text, "%resourcefulness%", this.ResurcefulnessFormat(resourcefulness));
        String.Replace(ref text, "%target%", this.LogCharName(cchar));
        String.Replace(ref text, "%RF%", cost);
        this.CombatLog(text, true, "");
    }

    /// <summary>
    /// Spends one boost when the current skill is boosted. It returns without charging if boosting
    /// is off, IsEnabledBoost refuses, the skill's extra type clashes with the chain phase (Pre in
    /// phase 1, Post in phase 2), the skill is a move, or it has no next level. Unlike the other
    /// actions, it writes no log line.
    /// </summary>
    private void UseBoost(CombatCharacter cchar, Skill skill)
    {
        if (!this.IsBoostSkill())
        {
            return;
        }
        if (this.IsEnabledBoost() != 0)
        {
            return;
        }
        if (this.chainPhase == 1 && skill.extraType == SkillExtraType.Pre)
        {
            return;
        }
        if (this.chainPhase == 2 && skill.extraType == SkillExtraType.Post)
        {
            return;
        }
        if (skill.IsMove())
        {
            return;
        }
        if (cchar.gchar.GetSkillNextLevel(skill) == null)
        {
            return;
        }
        this.game.caravan.AddProperty(Prop.Resourcefulness, -CombatTweak.BoostResourceFulnessCost, false);
        this.maxBoostUsage--;
    }

    /// <summary>
    /// Charges for Aid, wakes the character, uses up one Aid and logs it. It runs no eligibility
    /// check itself; CanUseAid holds those rules.
    /// </summary>
    private void UseAid(CombatCharacter cchar)
    {
        this.game.caravan.AddProperty(Prop.Resourcefulness, -CombatTweak.AidResourceFulnessCost, false);
        this.WakeCharacter(cchar, true);
        this.maxAidUsage--;
        this.ResourcefulnessCombatLog("Aid", cchar, CombatTweak.AidResourceFulnessCost);
        cchar.RegisterEffectDecale(EffectDecale.Aid);
    }

    /// <summary>
    /// Adds exactly one power and shows it as a digit decal.
    /// </summary>
    private void UseEmpower(CombatCharacter cchar)
    {
        int powerGain = 1;
        this.game.caravan.AddProperty(Prop.Resourcefulness, -CombatTweak.EmpowerResourceFulnessCost, false);
        cchar.AddPower(powerGain);
        this.maxEmpowerUsage--;
        this.ResourcefulnessCombatLog("Empower", cchar, CombatTweak.EmpowerResourceFulnessCost);
        this.AddTextDecale(cchar, DecaleType.Digit, powerGain, DigitColor.PowerPlus, 0f, false);
    }

    /// <summary>
    /// Applies every Inspire-linked effect in the pool, with the perk as the source, then reruns
    /// CharacterExecuteStatEffects on the target.
    /// </summary>
    private void UseInspire(CombatCharacter cchar)
    {
        Perk perk = Perk.FindByUID("recfDIDLVumfV7XU1");
        this.game.caravan.AddProperty(Prop.Resourcefulness, -CombatTweak.InspireResourceFulnessCost, false);
        foreach (EffectProp effectProp in EffectProp.GetPool(false))
        {
            if (effectProp.linkTo == EffectLink.Inspire)
            {
                this.AddEffect(cchar, null, perk, effectProp, false, null);
            }
        }
        this.maxInspireUsage--;
        this.ResourcefulnessCombatLog("Inspire", cchar, CombatTweak.InspireResourceFulnessCost);
        cchar.RegisterEffectDecale(EffectDecale.Prepare);
        this.CharacterExecuteStatEffects(cchar, true, false);
        // During the leader-actions tutorial in the second tutorial combat, using Inspire
        // re-enables player skills and turn skipping and fades the tutorial out.
        if (this.tutorialCombat2 && this.game.caravan.IsTutorialActive("LeaderCombatActions"))
        {
            Tutorial.status.disableAllPlayerSkill = false;
            Tutorial.status.disableSkipTurn = false;
            this.combatUI.InvalidateUI();
            this.game.caravan.tutorialUI.FadeKill();
        }
        // Lifts the temporary Aid ban that CanUseAid checks first.
        this.banAidTemporarly = false;
    }

    /// <summary>
    /// Marks the target as prepared. If it is still waiting for its turn, its place in the
    /// initiative order is rebuilt and the buttons animate to their new positions.
    /// </summary>
    private void UsePrepare(CombatCharacter cchar)
    {
        this.game.caravan.AddProperty(Prop.Resourcefulness, -CombatTweak.PrepareResourceFulnessCost, false);
        cchar.prepare = true;
        if (cchar.waitForTurn)
        {
            this.RebuildIniOrderForCharacter(cchar);
            this.combatUI.UpdateInitiativeWithAnimation(false, this.lockturn, true);
            this.combatUI.MoveIniButtonsToTheirPositions(false, this.lockturn, false, false, -1);
        }
        this.maxPrepareUsage--;
        this.ResourcefulnessCombatLog("Prepare", cchar, CombatTweak.PrepareResourceFulnessCost);
        cchar.RegisterEffectDecale(EffectDecale.Prepare);
    }

    /// <summary>
    /// Refreshes link-driven effects on every obstacle and living character, then refreshes reflex
    /// effects.
    /// </summary>
    private void UpdateCoverEffects()
    {
        foreach (CombatCharacter combatCharacter in this.characters)
        {
            if (combatCharacter.IsObstacle() || combatCharacter.IsAlive())
            {
                this.UpdateCoverEffects(combatCharacter);
            }
        }
        this.UpdateReflexEffects();
    }

    /// <summary>
    /// Brings one character's Cover, Defended and Guarded effects in line with its current
    /// situation. Cover effects are added or removed directly. Defended and Guarded effects are
    /// added when they apply, with stat effects rerun after each Defended one, and stale ones are
    /// removed afterwards; when neither applies, stat effects are rerun once.
    /// </summary>
    private void UpdateCoverEffects(CombatCharacter cchar)
    {
        bool isCover = this.IsCoverCharacter(cchar, false);
        foreach (EffectProp effectProp in EffectProp.GetPool(false))
        {
            if (effectProp.linkTo == EffectLink.Cover)
            {
                if (isCover)
                {
                    this.AddEffect(cchar, null, null, effectProp, false, null);
                }
                else
                {
                    this.RemoveEffect(cchar, effectProp);
                }
            }
        }
        bool isGuarded;
        bool isDefended = this.IsDefendedCharacter(cchar, out isGuarded);
        if (isDefended || isGuarded)
        {
            foreach (EffectProp effectProp in EffectProp.GetPool(false))
            {
                if (isDefended && effectProp.linkTo == EffectLink.Defended)
                {
                    this.AddEffect(cchar, null, null, effectProp, false, null);
                    this.CharacterExecuteStatEffects(cchar, true, false);
                }
                if (isGuarded && effectProp.linkTo == EffectLink.Guarded)
                {
                    this.AddEffect(cchar, null, null, effectProp, false, null);
                }
            }
        }
        else
        {
            this.CharacterExecuteStatEffects(cchar, true, false);
        }
        // Walks from the end so that, if RemoveEffect shrinks activeEffects, the entries still to
        // visit keep their indices.
        for (int i = cchar.activeEffects.Count - 1; i >= 0; i--)
        {
            ActiveEffect activeEffect = cchar.activeEffects[i];
            if ((!isDefended && activeEffect.effect.linkTo == EffectLink.Defended) || (!isGuarded && activeEffect.effect.linkTo == EffectLink.Guarded))
            {
                this.RemoveEffect(cchar, activeEffect.effect);
            }
        }
    }

    /// <summary>
    /// Removes all evade diminish effects (evade true) or all block ones, matching links from Dim1
    /// to Dim8 by enum order.
    /// </summary>
    private void RemoveDiminishEffects(CombatCharacter cchar, bool evade)
    {
        if (cchar == null)
        {
            return;
        }
        foreach (EffectProp effectProp in EffectProp.GetPool(false))
        {
            if (evade && effectProp.linkTo >= EffectLink.EvadeDim1 && effectProp.linkTo <= EffectLink.EvadeDim8)
            {
                this.RemoveEffect(cchar, effectProp);
            }
            else if (!evade && effectProp.linkTo >= EffectLink.BlockDim1 && effectProp.linkTo <= EffectLink.BlockDim8)
            {
                this.RemoveEffect(cchar, effectProp);
            }
        }
    }

    /// <summary>
    /// Moves the character one step up the evade or block diminish ladder; characters with the
    /// checked perk are exempt. The current level is read before the old effects are removed, then
    /// every pool effect linked to the next level is added.
    /// </summary>
    private void AddDiminishEffect(CombatCharacter cchar, bool evade)
    {
        if (cchar == null)
        {
            return;
        }
        if (cchar.gchar.perks.HasPerk(Perk.FindByUID("recaNM0EK4bXOnaYc")))
        {
            return;
        }
        EffectLink diminishLevel = this.GetDiminishLevel(cchar, evade);
        EffectLink nextDiminishLevel = this.GetNextDiminishLevel(diminishLevel, evade);
        this.RemoveDiminishEffects(cchar, evade);
        foreach (EffectProp effectProp in EffectProp.GetPool(false))
        {
            if (effectProp.linkTo == nextDiminishLevel)
            {
                this.AddEffect(cchar, null, null, effectProp, false, null);
            }
        }
    }

    /// <summary>
    /// The ladder runs None, Dim2, Dim4, Dim6, Dim8 and then stays at Dim8; for example, BlockDim4
    /// leads to BlockDim6. Odd levels leave the switch, and other links return None from the
    /// default case.
    /// </summary>
    private EffectLink GetNextDiminishLevel(EffectLink link, bool evade)
    {
        if (evade)
        {
            switch (link)
            {
                case EffectLink.None:
                    return EffectLink.EvadeDim2;
                case EffectLink.EvadeDim2:
                    return EffectLink.EvadeDim4;
                case EffectLink.EvadeDim4:
                    return EffectLink.EvadeDim6;
                case EffectLink.EvadeDim6:
                    return EffectLink.EvadeDim8;
                case EffectLink.EvadeDim8:
                    return EffectLink.EvadeDim8;
                case EffectLink.EvadeDim3:
                case EffectLink.EvadeDim5:
                case EffectLink.EvadeDim7:
                    break;
                default:
                    return EffectLink.None;
            }
        }
        else
        {
            switch (link)
            {
                case EffectLink.None:
                    return EffectLink.BlockDim2;
                case EffectLink.BlockDim2:
                    return EffectLink.BlockDim4;
                case EffectLink.BlockDim4:
                    return EffectLink.BlockDim6;
                case EffectLink.BlockDim6:
                    return EffectLink.BlockDim8;
                case EffectLink.BlockDim8:
                    return EffectLink.BlockDim8;
                case EffectLink.BlockDim3:
                case EffectLink.BlockDim5:
                case EffectLink.BlockDim7:
                    break;
                default:
                    return EffectLink.None;
            }
        }
        // Reached only by the odd levels Dim3, Dim5 and Dim7.
        return EffectLink.None;
    }
}
