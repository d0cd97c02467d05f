/*
 * Interprets one typed debug-console row and carries it out against the running game, appending
 * readable result lines to the list the caller passes in. TestCommand splits the row into a
 * command word and a parameter string with GetCmdParam. It then prepares two views of the
 * parameter, one split on whitespace and one split on commas, and dispatches on the command word
 * in a single switch. Most cases look their target up by display name, then by uid, and change or
 * report state reached through the game field or static lookups. Each case also sets found and the
 * closelog flag, which the caller shares by reference. After the switch the caravan UI is
 * invalidated and found is returned, so the caller decides how to report an unknown row and
 * whether to close the log.
 */
using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;
using System;
using Steamworks;

public partial class Console : MonoBehaviour
{
	/// <summary>
	/// Runs one console row and returns whether the command was recognised. closelog set to true
	/// asks the caller to close the log. forceclose is set only by "close". Results are appended to
	/// output.
	/// </summary>
	private bool TestCommand(string row, List<string> output, ref bool closelog, ref bool forceclose)
	{
		// Each row is handed to Debug with a console prefix before any parsing. This happens
		// whatever the outcome, so unrecognised rows are passed along too.
		Debug("[CONSOLE] " + row);
		string cmd, param;
		// GetCmdParam fills cmd and param. The switch below compares cmd with the case labels by
		// exact, case-sensitive string equality, so a command is matched only when it is spelled
		// exactly like its label.
		GetCmdParam(row, out cmd, out param);
		// Split() with no arguments splits on any whitespace and keeps empty entries, so two
		// spaces in a row produce an empty word. For "a  b", param2 is "" and param3 is "b".
		string[] paramEntries = param.Split();
		// Comma form used by multi-argument commands. Entries are not trimmed, so "node, Fire"
		// gives collection2 " Fire" with a leading space, which name lookups and enum parsing then
		// see.
		string[] paramCollection = param.Split(',');
		// Missing positions fall back to "" so every case can read param1..param3 and
		// collection1..collection4 without bounds checks.
		string param1 = paramEntries.Length > 0 ? paramEntries[0] : "";
		string param2 = paramEntries.Length > 1 ? paramEntries[1] : "";
		string param3 = paramEntries.Length > 2 ? paramEntries[2] : "";
		string collection1 = paramCollection.Length > 0 ? paramCollection[0] : "";
		string collection2 = paramCollection.Length > 1 ? paramCollection[1] : "";
		string collection3 = paramCollection.Length > 2 ? paramCollection[2] : "";
		string collection4 = paramCollection.Length > 3 ? paramCollection[3] : "";
		// text and num are scratch variables shared by many cases. C# definite assignment forces
		// each case to assign them before reading them, through TryParse's out argument or an
		// explicit reset such as num = 0.
		string text;
		bool found = false;
		int num;

		// Each case sets found when it recognises its argument. A case that breaks with found
		// still false reports the row as unrecognised.
		switch (cmd)
		{
			// ###########################################################

			case "applyimpact": {
				// Name lookup is tried first and the uid lookup runs only when it yields nothing.
				// The negated test uses the type's bool conversion, so an unknown impact leaves
				// found false.
				Impact impact = Impact.FindByName(param);
				if (!impact) impact = Impact.FindByUID(param);
				if (impact)
				{
					found = true;
					closelog = false;

					// For each base modifier, the affected caravan property is printed before and
					// after ApplyOnBaseProperty, so the log shows the change that single effect
					// made. Effects are applied in list order, so a later effect on the same
					// property starts from the value the earlier one left.
					foreach (Effect effect in impact.baseModifiers)
					{
						output.Add("Effect: " + effect.Format(Colorize.None));
						output.Add(game.caravan.FindProperty(effect.property.prop).FormatFull());

						effect.ApplyOnBaseProperty();

						output.Add(game.caravan.FindProperty(effect.property.prop).FormatFull());
						output.Add("");
					}
				}
				break;
			}

			case "applystatus": {
				found = true;
				closelog = false;

				// Goes through every property in PropList.Status. Each one is turned into a status
				// with Int32.MaxValue as the level argument, and properties with no matching
				// status are skipped without output. The row is recognised even if nothing is
				// applied.
				foreach (Prop prop in PropList.Status)
				{
					Status status = Status.FindByProperty(prop, Int32.MaxValue);
					if (status)
					{
						output.Add("----------------------------------");
						output.Add(prop.ToString() + ": " + status.GetName() + " (" + status.level + ")\n");

						// Begin-camp modifiers are applied one by one, with the same
						// before-and-after printing used by applyimpact.
						foreach (Effect effect in status.beginCampModifiers)
						{
							output.Add("Effect: " + effect.Format(Colorize.None));
							output.Add(game.caravan.FindProperty(effect.property.prop).FormatFull());

							effect.ApplyOnBaseProperty();

							output.Add(game.caravan.FindProperty(effect.property.prop).FormatFull());
							output.Add("");
						}
					}
				}

				break;
			}
			
			// ###########################################################

			case "missingsounds": {
				found = true;
				closelog = false;
				
				// An empty missingFolders collection prints one placeholder line, so the command
				// never returns an empty result.
				if (SfxPool.missingFolders.Count == 0) output.Add("no missing folder");
				foreach (string location in SfxPool.missingFolders) output.Add(location);
				
				break;
			}

			// ###########################################################

			case "show":
				found = true;
				closelog = false;

				// Each sub-option flips the active state of Map.mapHolder or of one of its
				// children, then prints the new state. Children are found with transform.Find,
				// using a hierarchy path relative to mapHolder, so the paths here must match the
				// names in that hierarchy.
				switch (param)
				{
					case "mapholder":
						Map.mapHolder.SetActive(!Map.mapHolder.activeSelf);
						output.Add("mapholder " + Map.mapHolder.activeSelf);
						break;
					case "maplines":
						Map.mapHolder.transform.Find("Regions/MapLines").gameObject.SetActive(!Map.mapHolder.transform.Find("Regions/MapLines").gameObject.activeSelf);
						output.Add("maplines " + Map.mapHolder.transform.Find("Regions/MapLines").gameObject.activeSelf);
						break;
					case "regions":
						Map.mapHolder.transform.Find("Regions").gameObject.SetActive(!Map.mapHolder.transform.Find("Regions").gameObject.activeSelf);
						output.Add("regions " + Map.mapHolder.transform.Find("Regions").gameObject.activeSelf);
						break;
					case "tiles":
						Map.mapHolder.transform.Find("Tiles").gameObject.SetActive(!Map.mapHolder.transform.Find("Tiles").gameObject.activeSelf);
						output.Add("tiles " + Map.mapHolder.transform.Find("Tiles").gameObject.activeSelf);
						break;
					case "effect":
						Map.mapHolder.transform.Find("Effect").gameObject.SetActive(!Map.mapHolder.transform.Find("Effect").gameObject.activeSelf);
						output.Add("effect " + Map.mapHolder.transform.Find("Effect").gameObject.activeSelf);
						break;

					default:
						// An unknown sub-option resets found, so the row is reported unrecognised
						// even though closelog was already cleared above.
						found = false;
						break;
				}
				break;

			// ###########################################################

			case "syncinfo":
				found = true;
				closelog = false;
				// Prints the frame-rate cap and the vSync count without changing them. framerate
				// and vsync print this same line after changing one of the two values.
				output.Add("targetFrameRate=" + Application.targetFrameRate + " vSync=" + QualitySettings.vSyncCount);
				break;

			case "framerate":
				// When parsing fails, TryParse leaves num at 0, so a bad argument sets
				// targetFrameRate to 0 instead of leaving it unchanged.
				int.TryParse(param, out num);
				Application.targetFrameRate = num;
				found = true;
				closelog = false;
				output.Add("targetFrameRate=" + Application.targetFrameRate + " vSync=" + QualitySettings.vSyncCount);
				break;

			case "vsync":
				// When parsing fails, num is 0 and vSyncCount is set to 0.
				int.TryParse(param, out num);
				// Unity ignores targetFrameRate while vSyncCount is non-zero. Printing both values
				// side by side shows which setting is actually in force.
				QualitySettings.vSyncCount = num;
				found = true;
				closelog = false;
				output.Add("targetFrameRate=" + Application.targetFrameRate + " vSync=" + QualitySettings.vSyncCount);
				break;

			// ###########################################################

			case "closeallui":
				// Closes the caravan UI and the chart, journal, codex and leader map panels, in
				// that order. closelog is set to true so the caller closes the log afterwards.
				game.caravan.CloseAllUI();
				game.map.ShowMapChart(false);
				game.map.ShowMapJournal(false);
				game.map.ShowMapCodex(false);
				game.map.ShowMapLeader(false);
				found = true;
				closelog = true;
				break;

			// ###########################################################

			case "crash":
				found = true;
				closelog = false;
				// Clears the once-only flag first so the test error is reported again even if an
				// earlier error was already posted.
				crashAlreadyPosted = false;
				UnityEngine.Debug.LogError("Test error");
				break;

			case "warning":
				found = true;
				closelog = false;
				// Same as for "crash": reset first so the test warning is reported again.
				warningAlreadyPosted = false;
				UnityEngine.Debug.LogWarning("Test warning");
				break;

			// ###########################################################

			case "gameover":
				found = true;
				closelog = true;
				// open is cleared before GameOver runs, so the console is already marked closed
				// while game-over handling executes. closelog also asks the caller to close the
				// log.
				open = false;
				game.GameOver(true);
				break;

			case "wingame":
				found = true;
				closelog = true;
				// Same order as gameover: the console is marked closed first, then WinGame is
				// called.
				open = false;
				game.WinGame(true);
				break;

			// ###########################################################

			case "achievement":
				if (Game.steamInitialized)
				{
					// When Steam is up, the signed-in account id and name are printed first, as
					// context for the unlock result that follows.
					var status = "id=" + Steamworks.SteamClient.SteamId + " name=" + Steamworks.SteamClient.Name;
					output.Add(status);
				}
				// With neither platform up, achievements cannot be unlocked, so this returns
				// before any lookup.
				if (!Game.steamInitialized && !Game.gogInitialized)
				{
					output.Add("platforms not initialized");
					found = true;
					closelog = false;
					break;
				}

				// This point is reached only when at least one platform is initialised. An unknown
				// name leaves found false. A known achievement counts as recognised whatever
				// Unlock returns, and the result only chooses between the success and fail
				// messages.
				Achievement cheevo = Achievement.FindByName(param);
				if (!cheevo) cheevo = Achievement.FindByUID(param);
				if (cheevo)
				{
					found = true;
					closelog = false;
					if (Achievement.Unlock(cheevo))
					{
						output.Add("unlock success: " + cheevo.GetName());

					}
					else
					{
						output.Add("unlock fail: " + cheevo.GetName());
					}
				}

				break;

			case "clearachievement":
				if (Game.steamInitialized)
				{
					var status = "id=" + Steamworks.SteamClient.SteamId + " name=" + Steamworks.SteamClient.Name;
					output.Add(status);
				}			
				// Unlike "achievement" this does not break, so clearing still runs with no
				// platform initialised.
				if (!Game.steamInitialized && !Game.gogInitialized)
				{
					output.Add("platforms not initialized");
					found = true;
					closelog = false;
				}

				// The "all" test compares the whole param, so "all" followed by further text is
				// looked up as an achievement name instead.
				if (param == "all")
				{
					found = true;
					closelog = false;

					// Clears every achievement in the pool, passing false as the second argument.
					// The single-achievement path below uses the one-argument call.
					foreach (Achievement testCheevo in Achievement.GetPool()) Achievement.Clear(testCheevo, false);

					output.Add("all achievements cleared");
					break;
				}
				else
				{
					// A single achievement is found by name, then by uid. Once found, the row is
					// recognised whether Clear succeeds or not, and only the message differs.
					Achievement resetCheevo = Achievement.FindByName(param);
					if (!resetCheevo) resetCheevo = Achievement.FindByUID(param);
					if (resetCheevo)
					{
						found = true;
						closelog = false;
						if (Achievement.Clear(resetCheevo))
						{
							output.Add("clear success: " + resetCheevo.GetName());
						}
						else
						{
							output.Add("clear fail: " + resetCheevo.GetName());
						}
					}
				}

				break;

			// ###########################################################

			case "endtutorial":
				found = true;
				closelog = true;
				open = false;
				game.TutorialEnd();
				break;

			// ###########################################################

			case "save":
				// An empty name leaves found false, so "save" without an argument is reported
				// unrecognised. With a name, found is whatever Save returns for it.
				if (param.Length > 0)
				{
					found = game.saveGame.Save(param);
					closelog = false;
				}
				break;

			case "saveinfo":
				if (param.Length > 0)
				{
					// The stored data for the named save is fetched with GetSaveData and passed,
					// together with the name, to AnalyzeSaveData. Its result becomes found.
					found = game.saveGame.AnalyzeSaveData(game.saveGame.GetSaveData(param), param);
					closelog = false;
				}
				break;

			case "load":
				// Unlike save, load passes param on even when it is empty, so Load alone decides
				// what an empty name means. found follows its result.
				found = game.saveGame.Load(param);
				closelog = false;
				break;

			// ###########################################################

			case "eventfilter": {
				// Only the first comma entry is used as the event name. The message returned by
				// AddDebugFilter is printed as it is.
				GameEvent gameEvent = GameEvent.FindByName(collection1);
				if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
				if (gameEvent)
				{
					string msg = GameEvent.AddDebugFilter(gameEvent);
					output.Add(msg);
					found = true;
					closelog = false;
				}
				break;
			}

			case "eventfilterclear":
				// Clears the filter without any lookup, so this row is always recognised.
				GameEvent.ClearDebugFilter();
				output.Add("event filter cleared");
				found = true;
				closelog = false;
				break;

			case "event": {
				// With an event name, the name must resolve; otherwise found stays false and
				// nothing is triggered. closelog is not changed when an event starts, so the value
				// the caller passed in decides whether the log closes.
				if (collection1.Length > 0)
				{
					GameEvent gameEvent = GameEvent.FindByName(collection1);
					if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
					// The second comma entry is passed to TriggerNewEvent. It is 0 when missing or
					// not a number.
					int.TryParse(collection2, out num);
					if (gameEvent)
					{
						// The move path is saved before the event is triggered, as in the random
						// branch below.
						game.caravan.SaveMovePath();
						GameEvent.TriggerNewEvent(gameEvent, game.caravan.curNode, game.caravan.EventCallBack, num);
						found = true;
					}
				}
				else
				{
					// Picks a random event for the current node with a chance of 100 and no
					// frequency list. If nothing qualifies, the row still counts as recognised so
					// "No event picked" is shown.
					GameEvent randomEvent = GameEvent.PickEvent(game.caravan.curNode, EventOccurrence.Unknown, CityEventType.None, EventCategory.Normal, 100, null, false, false);
					if (randomEvent)
					{
						game.caravan.SaveMovePath();
						GameEvent.TriggerNewEvent(randomEvent, game.caravan.curNode, game.caravan.EventCallBack, 0);
						found = true;
					}
					else
					{
						found = true;
						closelog = false;
						output.Add("No event picked");
					}
				}

				break;
			}

			// ###########################################################

			case "geteventcount": {
				// The event is looked up from the first comma entry, and the count is taken from
				// GetTriggerCount. An unknown event leaves the row unrecognised.
				GameEvent gameEvent = GameEvent.FindByName(collection1);
				if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
				if (gameEvent)
				{
					found = true;
					closelog = false;
					output.Add(GameEvent.GetTriggerCount(gameEvent).ToString());
				}

				break;
			}

			case "getstepcount": {
				// Steps can only be found by uid. There is no name lookup, so a step name is not
				// recognised.
				EventStep step = EventStep.FindByUID(param);
				if (step)
				{
					found = true;
					closelog = false;
					output.Add(GameEvent.GetStepTriggerCount(step).ToString());
				}

				break;
			}

			case "getchoicecount": {
				EventStep step = EventStep.FindByUID(collection1);
				// The step uid is taken from the first comma entry and the choice index
				// from the second comma entry. A call therefore looks like "uid,2".
				int.TryParse(collection2, out num);
				if (step)
				{
					found = true;
					closelog = false;
					// Prints how many times the given choice of the step was taken, according to
					// GetChoiceTriggerCount. A bad index becomes 0, so the first position is
					// queried.
					output.Add(GameEvent.GetChoiceTriggerCount(step, num).ToString());
				}

				break;
			}

			// ###########################################################

			case "node": {
				// The teleport result sets both found and closelog. A successful teleport closes
				// the log; a refused one leaves the row unrecognised and the log open.
				Node node = Node.FindByName(param);
				if (!node) node = Node.FindByUID(param);
				if (node)
				{
					found = game.caravan.TeleportToNode(node);
					closelog = found;
				}

				break;
			}

			case "getnodecondition":
				// "all" lists only nodes for which HasCondition is true. It calls GetConditions
				// without a stamp and formats entries with stamp 0, while the single-node form
				// passes its shifted stamp to both calls.
				if (param == "all")
				{
					found = true;
					closelog = false;

					foreach (Node node in Node.GetPool())
					{
						if (node.HasCondition())
						{
							string t = node.GetName() + " conditions:\n";
							foreach (ConditionEntry condition in node.GetConditions()) t += FormatConditionEntry(condition, 0);
							output.Add(t);
						}
					}
				}
				else
				{
					Node node = Node.FindByName(collection1);
					if (!node) node = Node.FindByUID(collection1);
					// Optional day offset. For example, today's stamp 120 with ",5" inspects
					// conditions as of stamp 125. A missing or bad value means today.
					if (!Int32.TryParse(collection2, out int forward)) forward = 0;
					if (node)
					{
						found = true;
						closelog = false;
						// The offset is added to the current stamp before use. With a negative
						// offset, for example ",-3" on stamp 120, conditions are inspected as of
						// stamp 117.
						int daystamp = game.calendar.GetDayStamp() + forward;

						string t = node.GetName() + " conditions:\n";
						foreach (ConditionEntry condition in node.GetConditions(daystamp)) t += FormatConditionEntry(condition, daystamp);
						output.Add(t);
					}
				}

				break;

			// ###########################################################

			case "setnodecondition": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				// Defaults: the condition lasts 100 days and is kept 0 days after expiry. For
				// example, on stamp 250 with defaults, expire = 350 and remove = 350. With
				// ",30,10", expire = 280 and remove = 290.
				if (!Int32.TryParse(collection3, out int through)) through = 100;
				if (!Int32.TryParse(collection4, out int keep)) keep = 0;
				if (node)
				{
					// NumCondition is the not-parsed marker, so an unknown name leaves the node
					// unchanged but still prints its current conditions.
					NodeCondition condition = String.ParseEnum<NodeCondition>(collection2, NodeCondition.NumCondition);
					found = condition != NodeCondition.NumCondition;
					closelog = false;
					if (found)
					{
						int days = game.calendar.GetDayStamp();
						int expire = days + through;
						int remove = expire + keep;
						node.SetCondition(new ConditionEntry(condition, days, expire, remove));
					}

					// After the change, the node's full list is printed by calling GetConditions
					// without a stamp and formatting each entry with 0, the same listing
					// removenodecondition and addnodecondition print.
					string t = node.GetName() + " conditions:\n";
					foreach (ConditionEntry entry in node.GetConditions()) t += FormatConditionEntry(entry, 0);
					output.Add(t);
				}

				break;
			}

			// ###########################################################

			case "addnodecondition": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				// Same defaults as setnodecondition (100 days, keep 0), but the entry is added
				// with AddCondition instead of SetCondition.
				if (!Int32.TryParse(collection3, out int through)) through = 100;
				if (!Int32.TryParse(collection4, out int keep)) keep = 0;
				if (node)
				{
					NodeCondition condition = String.ParseEnum<NodeCondition>(collection2, NodeCondition.NumCondition);
					found = condition != NodeCondition.NumCondition;
					closelog = false;
					if (found)
					{
						int days = game.calendar.GetDayStamp();
						int expire = days + through;
						int remove = expire + keep;
						node.AddCondition(new ConditionEntry(condition, days, expire, remove));
					}

					string t = node.GetName() + " conditions:\n";
					foreach (ConditionEntry entry in node.GetConditions()) t += FormatConditionEntry(entry, 0);
					output.Add(t);
				}

				break;
			}

			// ###########################################################

			case "removecrew":
				found = true;
				closelog = false;
				// Every property in PropList.CrewTotal is set to 0, with false as the third
				// argument to SetProperty.
				foreach (Prop prop in PropList.CrewTotal) game.caravan.SetProperty(prop, 0, false);
				output.Add("all crew removed");
				// Cargo size is recalculated after crew counts change. "set" and "add" do the same
				// after a property change.
				game.caravan.cargo.UpdateSize(true);

				break;

			// ###########################################################

			case "removenodecondition": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				if (node)
				{
					NodeCondition condition = String.ParseEnum<NodeCondition>(collection2, NodeCondition.NumCondition);
					found = condition != NodeCondition.NumCondition;
					closelog = false;
					// Removal takes only the condition kind; no day stamps are involved. An
					// unknown name still prints the node's unchanged conditions.
					if (found) node.RemoveCondition(condition);

					string t = node.GetName() + " conditions:\n";
					foreach (ConditionEntry entry in node.GetConditions()) t += FormatConditionEntry(entry, 0);
					output.Add(t);
				}

				break;
			}

			// ###########################################################

			case "settlement": {
				Node target = Node.FindByName(param);
				if (!target) target = Node.FindByUID(param);
				if (target)
				{
					found = true;
					closelog = false;
					// A distance of 0 or less is reported as no route, so a target equal to the
					// current node also prints "no route found".
					int moveUsed = game.caravan.curNode.GetMovementDistanceFrom(target);
					// Both distance and days are measured from the current node to the target.
					// daysUsed is shown only when the movement distance is positive.
					int daysUsed = game.caravan.curNode.GetMovementDaysFrom(target);
					if (moveUsed > 0) output.Add(moveUsed + " MP, " + daysUsed + " days" + " from " + game.caravan.curNode.GetName() + " to " + target.GetName());
					else output.Add("no route found to " + target.GetName());
				}

				break;
			}

			// ###########################################################

			case "pathfinding": {
				Node target = Node.FindByName(param);
				if (!target) target = Node.FindByUID(param);
				if (target)
				{
					found = true;
					closelog = false;
					int moveUsed = 0;
					// The search is capped at 1000 movement points. The node count excludes the
					// starting node, so a direct neighbour shows 1 node.
					List<Node> moveList = Node.PathFinding(game.caravan.curNode, target, ref moveUsed, 1000, false);
					// For example, a route costing 12 MP through three further nodes returns a
					// list of four nodes, which prints as "12 MP, 3 nodes". The route is reported
					// as not found when moveUsed stays 0.
					if (moveUsed > 0) output.Add(moveUsed + " MP, " + (moveList.Count - 1) + " nodes" + " from " + game.caravan.curNode.GetName() + " to " + target.GetName());
					else output.Add("no route found to " + target.GetName());
				}

				break;
			}

			// ###########################################################

			case "flight":
				// Flips the static flight flag and sets closelog so the console closes once the
				// mode has changed.
				Game.flight = !Game.flight;
				found = true;
				closelog = true;
				output.Add("flight mode " + (Game.flight ? "on" : "off"));
				break;

			// ###########################################################

			case "clearlog":
				found = true;
				closelog = false;
				// Empties the visible console rows only. The debug rows are cleared separately by
				// cleardebug.
				consoleRows.Clear();
				break;

			case "cleardebug":
				found = true;
				closelog = false;
				debugRows.Clear();
				break;

			// ###########################################################

			case "hideversion":
				found = true;
				closelog = false;
				game.HideVersion();
				break;

			case "hidelegend":
				found = true;
				closelog = false;
				// found is set before the chart UI check, so the row counts as recognised even
				// when no chart UI exists and nothing is hidden.
				if (!game.caravan.chartUI) break;
				game.caravan.chartUI.HideLegend();
				break;

			// ###########################################################

			case "lockzoom":
				found = true;
				closelog = false;
				// Same as hidelegend: recognised even without a chart UI, in which case zoom is
				// not locked.
				if (!game.caravan.chartUI) break;
				game.caravan.chartUI.LockZoom();
				break;

			case "chartintro":
				// The camera script runs only while the chart menu is open; otherwise the row is
				// unrecognised. The whole param is passed as the script name without any check.
				if (game.caravan.IsOpenUI(MenuType.Chart))
				{
					game.caravan.chartUI.StartCameraScript(param);
					found = true;
					closelog = true;
				}
				else
				{
					found = false;
				}
				break;

			// ###########################################################

			case "region": {
				Region target = Region.FindByName(param);
				if (!target) target = Region.FindByUID(param);
				if (target)
				{
					// Works like node: the teleport result sets both found and closelog.
					found = game.caravan.TeleportToRegion(target);
					closelog = found;
				}

				break;
			}

			case "getnode": {
				found = true;
				closelog = false;
				Node node = Node.FindByName(param);
				if (!node) node = Node.FindByUID(param);
				// With no match, the current node is described, so "getnode" with no argument
				// reports where the caravan is.
				if (!node) node = game.caravan.curNode;

				string nodeText = "";
				string regionText = "";

				// Region names are joined with " / ", which is also placed after the last one. For
				// example, regions A and B give "A / B / ".
				foreach (Region reg in node.GetRegions()) regionText += reg.GetName() + " / ";

				nodeText += "name:" + node.GetName() + "\n";
				nodeText += "regions:" + regionText + "\n";
				nodeText += "chart: " + node.IsVisibleOnChart() + "\n";
				nodeText += "settlement: " + node.GetSettlementType().ToString() + "\n";
				nodeText += "settlementlevel: " + node.GetSettlementLevel() + "\n";
				nodeText += "POI: " + node.GetPOIType().ToString() + "\n";
				foreach (BeastType type in node.GetBeastTypes()) nodeText += "beast type: " + type.ToString() + "\n";
				nodeText += "contraband: " + node.GetContraband() + "\n";
				nodeText += "slavery: " + node.GetSlavery() + "\n";
				nodeText += "mansiolevel: " + node.GetMansioLevel() + "\n";
				nodeText += "restlevel: " + node.GetRestLevel() + "\n";
				// Reads node.nearSettlement and its node directly, so the described node must have
				// a nearest-settlement entry filled in for this line to print.
				nodeText += "nearSettlement: " + node.nearSettlement.node.GetName() + " (" + node.nearSettlement.movepoints + " MP, " + node.nearSettlement.nodes + " nodes)\n";
				nodeText += "unrest: " + node.GetUnrest() + "\n";
				output.Add(nodeText);

				break;
			}

			// ###########################################################

			case "setnodeunrest": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				if (node)
				{
					found = true;
					closelog = false;
					// A missing or non-numeric value sets unrest to 0. The printed value is read
					// back with GetUnrest, so the line shows what the node stored rather than what
					// was typed.
					Int32.TryParse(collection2, out num);
					node.SetUnrest(num);
					output.Add(node.GetName() + " unrest -> " + node.GetUnrest());
				}

				break;
			}

			case "setregionunrest": {
				Region r = Region.FindByName(collection1);
				if (!r) r = Region.FindByUID(collection1);
				if (r)
				{
					found = true;
					closelog = false;
					Int32.TryParse(collection2, out num);
					// Same as setnodeunrest, applied to a region looked up from the first comma
					// entry.
					r.SetUnrest(num);
					output.Add(r.GetName() + " unrest -> " + r.GetUnrest());
				}

				break;
			}

			// ###########################################################

			case "setnodecontraband": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				if (node)
				{
					found = true;
					closelog = false;
					Int32.TryParse(collection2, out num);
					// A missing or non-numeric amount is passed as 0. The result is read back with
					// GetContraband.
					node.OverrideContraband(num);
					output.Add(node.GetName() + " contraband -> " + node.GetContraband());
				}

				break;
			}

			// ###########################################################

			case "setsettlement": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				if (node)
				{
					found = true;
					closelog = false;
					// An unknown type name falls back to SettlementType.None. That value is still
					// passed to OverrideSettlementType, so a misspelled name overrides the type
					// with None instead of being rejected.
					SettlementType type = String.ParseEnum<SettlementType>(collection2, SettlementType.None);
					node.OverrideSettlementType(type);
					output.Add(node.GetName() + " type -> " + node.GetSettlementType().ToString());
				}

				break;
			}
			
			// ###########################################################

			case "setnodeslavery": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				if (node)
				{
					found = true;
					closelog = false;
					Int32.TryParse(collection2, out num);
					// As with contraband, a missing value overrides with 0, and the printed figure
					// is read back from the node.
					node.OverrideSlavery(num);
					output.Add(node.GetName() + " slavery -> " + node.GetSlavery());
				}

				break;
			}

			case "setnodemansiolevel": {
				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				if (node)
				{
					found = true;
					closelog = false;
					Int32.TryParse(collection2, out num);
					// Same pattern as slavery, using OverrideMansioLevel and GetMansioLevel.
					node.OverrideMansioLevel(num);
					output.Add(node.GetName() + " mansiolevel -> " + node.GetMansioLevel());
				}

				break;
			}

			// ###########################################################

			case "getnodehistory":
				found = true;
				closelog = false;

				text = "";
				num = 0;
				// Goes through Node.history in stored order. Each entry is printed as its day
				// count, converted from the stored stamp by GetDayCount, followed by the node
				// name.
				foreach (NodeHistory history in Node.history)
				{
					Node node2 = history.node;
					if (text.Length > 0) text += ", ";
					text = text + "day " + game.calendar.GetDayCount(history.daystamp) + ": " + node2.GetName();

					num++;
					// Stops after 51 entries, because the check runs after the increment and uses
					// >, then adds " ....." to show the list was cut.
					if (num > 50)
					{
						text += " .....";
						break;
					}
				}

				output.Add(text);
				break;

			case "getregionhistory":
				found = true;
				closelog = false;

				text = "";
				num = 0;
				foreach (RegionHistory history in Region.history)
				{
					// Region history stores only a uid, so each region is looked up again for its
					// name.
					Region region = Region.FindByUID(history.uid);

					if (text.Length > 0) text += ", ";
					// The day and the name are joined in the same format as getnodehistory, and
					// the same cut-off after 51 entries applies.
					text = text + "day " + game.calendar.GetDayCount(history.daystamp) + ": " + region.GetName();

					num++;
					if (num > 50)
					{
						text += " .....";
						break;
					}
				}

				output.Add(text);
				break;

			// ###########################################################

			case "path":
				text = "";
				// The caravan's move path is printed in order, joined with " -> ", and prefixed
				// with its node count. An empty path prints a count of 0 and no names.
				foreach (Node testnode in game.caravan.movePath)
				{
					if (text.Length > 0) text += " -> ";
					text += testnode.GetName();
				}
				found = true;
				closelog = false;
				output.Add("movepath (" + game.caravan.movePath.Count + ") nodes: " + text);
				break;

			case "getregion":
				found = true;
				closelog = false;
				text = "";
				// The current node's regions are printed in the order GetRegions returns them,
				// after the node name.
				foreach (Region reg in game.caravan.curNode.GetRegions())
				{
					if (text.Length > 0) text += " -> ";
					text += reg.GetName();
				}
				output.Add(game.caravan.curNode.GetName() + " (node) -> " + text);
				break;

			// ###########################################################

			case "codex":
				if (param == "all")
				{
					// Every codex entry is marked available and each MarkAsAvailable result is
					// ignored. The printed number is the total entry count, not the number that
					// changed.
					foreach (CodexEntry codex in AirTableItem<CodexEntry>.GetAll()) codex.MarkAsAvailable();
					found = true;
					closelog = false;
					output.Add(AirTableItem<CodexEntry>.Count + " codexes added");
					break;
				}
				else
				{
					CodexEntry codex = CodexEntry.FindByName(param);
					if (!codex) codex = AirTableItem<CodexEntry>.FindByUID(param);
					if (codex)
					{
						// For a single entry, found is the result of MarkAsAvailable, but the
						// "added" line is printed either way.
						found = codex.MarkAsAvailable();
						closelog = false;
						output.Add(codex.GetName() + " added");
					}
				}
				break;

			// ###########################################################

			case "news":
				Node source = Node.FindByName(collection1);
				if (!source) source = Node.FindByUID(collection1);
				// An unknown or empty source name falls back to the current node, so the news
				// source is never null here.
				if (!source) source = game.caravan.curNode;
				// Default freshness value is 1. The shown days come from News.FreshCategoryToDays
				// for that value.
				if (!Int32.TryParse(collection2, out num)) num = 1;

				if (source)
				{
					// Only POI nodes can be news sources. A non-POI source still counts as
					// recognised and prints why nothing was added.
					if (source.IsPOI())
					{
						game.caravan.newsHolder.Add(source, num, true);
						found = true;
						closelog = false;
						output.Add("news from " + source.GetName() + " added (value=" + num + ", days=" + News.FreshCategoryToDays(num) + ")");
					}
					else
					{
						found = true;
						closelog = false;
						output.Add("source is not POI: " + source.GetName());
					}
				}

				break;

			case "getnews":
				found = true;
				closelog = false;
				text = "";
				// Each news item is shown with its title, category value and age in days, joined
				// with commas. No news gives an empty line.
				foreach (News news in game.caravan.newsHolder.GetList())
				{
					if (text.Length > 0) text += ", ";
					text += "from " + news.GetTitle() + " (value=" + news.GetCategory() + " days=" + news.GetDaysOld() + ")";
				}
				output.Add(text);
				break;

			case "removenews":
				found = true;
				closelog = false;
				game.caravan.newsHolder.RemoveAll();
				output.Add("All news removed");
				break;

			// ###########################################################

			case "readcodex": {
				// Marks one entry as read, found by name and then by uid. An unknown entry leaves
				// the row unrecognised.
				CodexEntry codex = CodexEntry.FindByName(param);
				if (!codex) codex = AirTableItem<CodexEntry>.FindByUID(param);
				if (codex)
				{
					codex.MarkAsRead();
					found = true;
					closelog = false;
					output.Add(codex.GetName() + " read");
				}

				break;
			}

			case "getcodexes":
				found = true;
				closelog = false;

				text = "";
				// Lists the names returned by CodexEntry.GetAvailable. When nothing is available,
				// an empty line is added.
				foreach (CodexEntry cod in CodexEntry.GetAvailable())
				{
					if (text.Length > 0) text += ", ";
					text += cod.GetName();
				}
				output.Add(text);
				break;

			// ###########################################################

			case "journal":
				if (param == "all")
				{
					num = 0;
					// Only top-level (level 1) journals that are still unavailable are assigned.
					// Their children are updated through UpdateObjectiveRecursive.
					foreach (Journal jo in AirTableItem<Journal>.GetAll()) if (jo.GetLevel() == 1 && jo.IsUnavailable())
					{
						jo.UpdateObjectiveRecursive(JournalObjective.Assigned);
						num++;
					}
					found = true;
					closelog = false;
					output.Add(num + " journals added");
				}
				else
				{
					// In the single-journal form, the first comma entry names the journal and the
					// second holds the status word or the quality level.
					Journal journal = Journal.FindByName(collection1);
					if (!journal) journal = AirTableItem<Journal>.FindByUID(collection1);
					bool err = false;
					if (journal)
					{
						// Journals whose type is neither Objective nor Quality are left unchanged
						// but still reach the recognised path and print their debug tree.
						if (journal.type == JournalType.Objective)
						{
							// The status word is trimmed and lowercased, so " Complete" and "c"
							// both mean Completed.
							switch(collection2.Trim().ToLower())
							{
								case "unassigned":
								case "none":
								case "remove":
									journal.UpdateObjectiveRecursive(JournalObjective.None);
									break;
								case "assigned":
								case "assign":
								case "avail":
								case "available":
								case "a":
									journal.UpdateObjectiveRecursive(JournalObjective.Assigned);
									break;
								case "ready":
								case "r":
									journal.UpdateObjectiveRecursive(JournalObjective.Ready);
									break;
								case "completed":
								case "complete":
								case "comp":
								case "c":
									journal.UpdateObjectiveRecursive(JournalObjective.Completed);
									break;
								case "failed":
								case "fail":
								case "f":
									journal.UpdateObjectiveRecursive(JournalObjective.Failed);
									break;
								// With no status given, the journal advances one step through
								// Increment instead of jumping to a named status.
								case "":
									journal.Increment();
									break;
								default:
									err = true;
									output.Add("unknown objective type");
									break;
							}
						}
						else if (journal.type == JournalType.Quality)
						{
							// Quality journals take a numeric level. A missing or bad value means
							// level 1.
							if (!int.TryParse(collection2, out int level)) level = 1;
							journal.UpdateQuality(level);
						}

						found = true;
						closelog = false;
						// An unknown status word still counts as recognised, but the journal debug
						// lines are skipped so only the error message is shown.
						if (err) break;

						output.Add(journal.GetDebug());
						// Prints the whole tree from the level 1 root, leaving out children that
						// are still unavailable.
						Journal root = journal.GetLevel1Journal();
						string log = root.GetDebug();
						foreach (Journal child in root.GetAllChildren()) if (!child.IsUnavailable())
						{
							if (log.Length > 0) log += ", ";
							log += child.GetDebug();
						}
						output.Add(log);
					}
				}
				break;

			case "removejournal":
				if (param == "all")
				{
					// Journal.RemoveAll is called without checking a result, so "all" is always
					// recognised.
					Journal.RemoveAll();

					found = true;
					closelog = false;
					output.Add("all journals removed");
				}
				else
				{
					Journal journal = Journal.FindByName(collection1);
					if (!journal) journal = AirTableItem<Journal>.FindByUID(collection1);
					if (journal)
					{
						// The name in the message is read from the journal object after Remove,
						// using the reference found before the removal.
						journal.Remove();

						found = true;
						closelog = false;
						output.Add(journal.GetName() + " removed");
					}
				}
				break;

			case "removecodex":
				if (param == "all")
				{
					// CodexEntry.RemoveAll runs unconditionally, so "all" is always recognised.
					CodexEntry.RemoveAll();

					found = true;
					closelog = false;
					output.Add("all codexes removed");
				}
				else
				{
					CodexEntry codex = CodexEntry.FindByName(collection1);
					if (!codex) codex = AirTableItem<CodexEntry>.FindByUID(collection1);
					if (codex)
					{
						codex.Remove();

						found = true;
						closelog = false;
						output.Add(codex.GetName() + " removed");
					}
				}
				break;

			case "getjournal": {
				// Prints only this journal's own debug line. getjournaltree prints the whole tree
				// around it.
				Journal journal = Journal.FindByName(param);
				if (!journal) journal = AirTableItem<Journal>.FindByUID(param);
				if (journal)
				{
					found = true;
					closelog = false;
					output.Add(journal.GetDebug());
				}

				break;
			}

			case "getjournaltree": {
				Journal journal = Journal.FindByName(param);
				if (!journal) journal = AirTableItem<Journal>.FindByUID(param);
				if (journal)
				{
					found = true;
					closelog = false;
					// Climbs to the level 1 root first, so naming any journal in a tree prints the
					// same line. Children that are still unavailable are left out.
					Journal root = journal.GetLevel1Journal();
					string log = root.GetDebug();
					foreach (Journal child in root.GetAllChildren()) if (!child.IsUnavailable())
					{
						if (log.Length > 0) log += ", ";
						log += child.GetDebug();
					}
					output.Add(log);
				}

				break;
			}

			case "getjournals":
				found = true;
				closelog = false;

				text = "";

				// Each available journal is printed as its name and status, joined with commas.
				foreach (Journal jo in Journal.GetAvailable())
				{
					if (text.Length > 0) text += ", ";
					text += jo.GetName() + " => " + jo.GetStatus();
				}
				output.Add(text);
				break;

			case "getstatus": {
				Character character = Character.FindByName(param);
				if (!character) character = Character.FindByUID(param);
				
				// closelog is cleared before the lookup. An unknown character name still shows the
				// caravan's list and counts as recognised whenever that list exists.
				closelog = false;
				text = "";
				List<PropertyStatus> statusList = null;
				// With no matching character, the caravan's own status list is shown.
				GameCharacter gc = game.caravan.GetGameCharacter(character);
				if (gc != null) statusList = gc.propertyStatusList;
				else statusList = game.caravan.propertyStatusList;

				if (statusList != null)
				{
					found = true;
					
					foreach (var item in statusList)
					{
						text += (item.property.IsHidden() ? "(HIDDEN) " : "") + item.property.GetName() + " on (" + item.property.target.ToString() + ") expires: ";
						
						// An expiry of 0 or less means the status never expires. Otherwise it
						// shows the days left, e.g. expires 140 on stamp 130 shows "10 days".
						if (item.expires > 0)
							text += (item.expires - game.calendar.GetDayStamp()) + " days";
						else
							text += " never";
						
						text += "\n";
					}
					
					output.Add(text);
				}
				break;
			}
			
			// ###########################################################

			case "addstatus":
				if (param == "all")
				{
					// "all" adds every caravan-category status from the pool and ignores each
					// AddStatus result.
					foreach (Property pr in Property.GetStatusPool(PropertyTargetCategory.Caravan)) game.caravan.AddStatus(pr);
					found = true;
					closelog = false;
					output.Add("all status added");
				}
				else
				{
					// The form is "property,character". The character part is optional; when it
					// does not resolve to a caravan character, the status goes to the caravan.
					Property pr = Property.FindByName(collection1);
					if (!pr) pr = Property.FindByUID(collection1);

					Character ch = Character.FindByName(collection2);
					if (!ch) ch = Character.FindByUID(collection2);
					var gch = ch ? game.caravan.GetGameCharacter(ch) : null;

					closelog = false;

					// Only properties of type Status can be added. Other property types leave
					// found false.
					if (pr && pr.type == PropertyType.Status)
					{
						if (gch == null)
						{
							// Companion-targeted statuses are refused for the caravan, and
							// non-companion statuses are refused for a character.
							found = pr.target != PropertyTarget.Companion;
							if (found)
							{

							// found reflects only the target check. A status that AddStatus
							// refuses is still recognised but prints nothing.
							if (game.caravan.AddStatus(pr)) output.Add(pr.GetName() + " added to caravan");
							}
						}
						else
						{
							found = pr.target == PropertyTarget.Companion;
							if (found)
							{

							if (gch.AddStatus(pr)) output.Add(pr.GetName() + " added to " + gch.GetName());
							}
						}
					}
				}
				break;

			case "removestatus":
				if (param == "all")
				{
					// "all" removes every caravan-category status from the pool and ignores each
					// result, mirroring addstatus.
					foreach (Property pr in Property.GetStatusPool(PropertyTargetCategory.Caravan)) game.caravan.RemoveStatus(pr);
					found = true;
					closelog = false;
					output.Add("all status removed");
				}
				else
				{
					Property pr = Property.FindByName(collection1);
					if (!pr) pr = Property.FindByUID(collection1);

					Character ch = Character.FindByName(collection2);
					if (!ch) ch = Character.FindByUID(collection2);
					var gch = ch ? game.caravan.GetGameCharacter(ch) : null;

					closelog = false;

					if (pr)
					{
						// Unlike addstatus, removal does not check the property type or target, so
						// any found property counts as recognised.
						found = true;
						if (gch == null)
						{
							// A removal that RemoveStatus refuses is still recognised but prints
							// nothing.
							if (game.caravan.RemoveStatus(pr)) output.Add(pr.GetName() + " removed from caravan");
						}
						else
						{
							if (gch.RemoveStatus(pr)) output.Add(pr.GetName() + " removed from " + gch.GetName());
						}
					}
				}
				break;

			// ###########################################################

			case "date":
				// The whole param is handed to SetDate as text. When SetDate returns false, the
				// row is unrecognised.
				if (game.calendar.SetDate(param))
				{
					found = true;
					closelog = false;
					output.Add("new date is " + game.calendar.FormatDate("y.m.d"));
				}
				break;

			case "campdays": {
				// A second word "ui" turns off the camp report. Anything else keeps it on.
				bool report = param2 != "ui";
				// For example, "campdays 3 ui" camps three days without the report, "campdays 3"
				// camps three days with it, and "campdays" alone camps one day.
				if (int.TryParse(param1, out num))
				{
					found = true;
					closelog = false;
					game.camp.CampDays(num, report);
					output.Add("new date is " + game.calendar.FormatDate("y.m.d"));
				}
				else
				{
					found = true;
					closelog = false;
					// A missing or non-numeric day count camps for 1 day.
					game.camp.CampDays(1, report);
					output.Add("new date is " + game.calendar.FormatDate("y.m.d"));
				}
				break;
			}

			case "nextday":
				// A number adds that many days through AddDays; anything else advances a single
				// day through NextDay. Both paths print the resulting date.
				if (int.TryParse(param, out num))
				{
					found = true;
					closelog = false;
					game.calendar.AddDays(num);
					output.Add("new date is " + game.calendar.FormatDate("y.m.d"));
				}
				else
				{
					found = true;
					closelog = false;
					game.calendar.NextDay();
					output.Add("new date is " + game.calendar.FormatDate("y.m.d"));
				}
				break;

			case "day":
				// A non-numeric argument leaves the day unchanged and just prints the current
				// date.
				if (int.TryParse(param, out num)) game.calendar.SetDayCount(num);
				found = true;
				closelog = false;
				// GetDayCount without an argument gives the current day number, which is printed
				// next to the formatted date.
				output.Add("date " + game.calendar.FormatDate("y.m.d") + " (day " + game.calendar.GetDayCount() + ")");
				break;

			case "getday":
				found = true;
				closelog = false;
				output.Add(game.calendar.FormatDate("y.m.d"));
				break;

			// ###########################################################

			case "perk":
				if (param == "all")
				{
					// "all" adds every pool perk to the leader and to each caravan character
					// through AddBase, ignoring the results.
					foreach (Perk perk in Perk.GetPool())
					{
						// "all" gives every perk to the leader and to every caravan character.
						game.leader.perks.AddBase(perk);
						foreach (GameCharacter gc in game.caravan.characters) gc.perks.AddBase(perk);
					}
					found = true;
					closelog = false;
					output.Add("all perks added");
				}
				else
				{
					Perk perk = Perk.FindByName(param);
					if (!perk) perk = Perk.FindByUID(param);
					// A name that resolves to nothing still reaches AddBase, and its result
					// decides found. The name line is printed only for a found perk.
					found = game.leader.perks.AddBase(perk);
					if (found)
					{
						closelog = false;
						if (perk) output.Add(perk.GetName() + " " + game.leader.GetPerkLevel(perk));
					}
				}
				break;

			case "characterperk": {
				Character character = Character.FindByName(collection1);
				if (!character) character = Character.FindByUID(collection1);
				// found and closelog are set before any lookup, so this row is always recognised.
				// A missing character or perk is reported as text instead.
				found = true;
				closelog = false;
				var gc = game.caravan.GetGameCharacter(character);
				if (gc != null)
				{
					Perk perk = Perk.FindByName(collection2);
					if (!perk) perk = Perk.FindByUID(collection2);
					if (!perk) output.Add("Perk not found");
					// A third comma entry "force" is passed to AddBase as its force flag.
					bool force = collection3 == "force";
					if (perk)
					{
						if (!gc.perks.AddBase(perk, 1, force)) output.Add("Perk add failed");
						// Prints the summary level from CountLevelSummary, then the same call with
						// an extra true argument, labelled base.
						output.Add(gc.GetName() + " : " + perk.GetName() + " => " + gc.perks.CountLevelSummary(perk, true) + " base=" + gc.perks.CountLevelSummary(perk, true, true));
						break;
					}
					else
					{
						break;
					}
				}
				else output.Add("GameCharacter not found");
				break;
			}

			case "removeperk":
				if (param == "all")
				{
					// "all" removes every pool perk from the leader and from each caravan
					// character, ignoring the results.
					foreach (Perk perk in Perk.GetPool())
					{
						game.leader.perks.Remove(perk);
						foreach (GameCharacter gc in game.caravan.characters) gc.perks.Remove(perk);
					}
					found = true;
					closelog = false;
					output.Add("all perks removed");
				}
				else
				{
					Perk perk = Perk.FindByName(param);
					if (!perk) perk = Perk.FindByUID(param);
					// Single-perk removal affects only the leader. Remove's result decides found,
					// and the remaining level is printed afterwards.
					found = game.leader.perks.Remove(perk);
					if (found)
					{
						closelog = false;
						if (perk) output.Add(perk.GetName() + " " + game.leader.GetPerkLevel(perk));
					}
				}
				break;

			// ###########################################################

			case "goods": {
				int.TryParse(collection2, out num);
				// Quantity 0 or missing means 1. A negative quantity removes that many.
				if (num == 0) num= 1;
				// For example, "goods X,5" adds five, "goods X,-3" removes three, and "goods X"
				// adds one. "all" applies the same quantity to every goods in the pool.
				if (collection1 == "all")
				{
					int added = 0;
					foreach (Goods goods in Goods.GetPool())
					{
						if (num > 0)
						{
							// In the "all" form, a goods counts toward added only when Add reports
							// that the full quantity went in.
							if (game.caravan.cargo.Add(goods, num, false) == num) added++;
						}
						else
						{
							if (game.caravan.cargo.Remove(goods, -num, false) == num) added++;
						}
					}
					output.Add(added + " goods qty modified by " + num);
					found = true;
					closelog = false;
				}
				else
				{
					Goods goods = Goods.FindByName(collection1);
					if (!goods) goods = Goods.FindByUID(collection1);
					if (goods)
					{
						if (num > 0)
						{
							// If fewer units fit than requested, the same quantity is handed to
							// AddThrow.
							if (game.caravan.cargo.Add(goods, num, false) != num) game.caravan.cargo.AddThrow(goods, num);
						}
						else if (num < 0) // Remove
						{
							game.caravan.cargo.Remove(goods, -num, false);
						}

						found = true;
						closelog = false;
						// The printed quantity is read back from the cargo after the change.
						output.Add(goods.GetName() + " -> " + game.caravan.cargo.CountGoodsQty(goods));
					}
				}
				break;
			}

			case "getware": {
				// Optional day offset from today, as in getnodecondition.
				if (!int.TryParse(collection2, out int forward)) forward = 0;
				// For example, on stamp 200 the entry "all,3" queries stamp 203, and the printed
				// day is GetDayCount of that stamp.
				int day = game.calendar.GetDayStamp() + forward;
				int price = 0;
				int price2;
				int qty = 0;
				if (collection1 == "all")
				{
					found = true;
					closelog = false;
					foreach (Goods goods in Goods.GetPool())
					{
						// The else binds to the inner if, so random goods print nothing, and
						// non-random goods without a market print "no market".
						if (!goods.IsRandom()) if (game.caravan.curNode.GetWareAtDay(goods.GetID(), day, out price, out price2, out qty))
						{
							output.Add(goods.GetName() + " (Goods) on " + game.caravan.curNode.GetName() + " at day " + game.calendar.GetDayCount(day) + " actual price:" + price + " normalized price:" + price2 + " qty:" + qty);
						}
						else output.Add(goods.GetName() + " (no market) on " + game.caravan.curNode.GetName());
					}
					break;
				}
				else
				{
					// All four ware kinds are looked up by name and then by uid before any is
					// used, even though only the first match in the chain below is queried.
					Goods goods = Goods.FindByName(collection1);
					if (!goods) goods = Goods.FindByUID(collection1);
					Equipment equipment = Equipment.FindByName(collection1);
					if (!equipment) equipment = Equipment.FindByUID(collection1);
					Gear gear = Gear.FindByName(collection1);
					if (!gear) gear = Gear.FindByUID(collection1);
					Item item = Item.FindByName(collection1);
					if (!item) item = Item.FindByUID(collection1);
					bool get = false;
					string wareId = "";
					price2 = 0;
					// Lookup order is goods, equipment, item, gear. The first match wins when
					// names overlap.
					if (goods)
					{
						get = game.caravan.curNode.GetWareAtDay(goods.GetID(), day, out price, out price2, out qty);
						text = goods.GetName();
						wareId = goods.GetID();
						found = true;
						closelog = false;
					}
					else if (equipment)
					{
						get = game.caravan.curNode.GetWareAtDay(equipment.GetID(), day, out price, out price2, out qty);
						text = equipment.GetName();
						wareId = equipment.GetID();
						found = true;
						closelog = false;
					}
					else if (item)
					{
						get = game.caravan.curNode.GetWareAtDay(item.GetID(), day, out price, out price2, out qty);
						text = item.GetName();
						wareId = item.GetID();
						found = true;
						closelog = false;
					}
					else if (gear)
					{
						get = game.caravan.curNode.GetWareAtDay(gear.GetID(), day, out price, out price2, out qty);
						text = gear.GetName();
						wareId = gear.GetID();
						found = true;
						closelog = false;
					}
					// No ware of any kind matched, so the row is reported unrecognised.
					if (!found) break;
					// Recognised wares always print a line. A false GetWareAtDay result gives the
					// failure message instead of the prices.
					if (get)
					{
						output.Add(Game.GetWareName(wareId) + " on " + game.caravan.curNode.GetName() + " at day " + game.calendar.GetDayCount(day) + " actual price:" + price + " normalized price:" + price2 + " qty:" + qty);
						break;
					}
					else
					{
						output.Add(Game.GetWareName(wareId) + " fail to get price/qty on " + game.caravan.curNode.GetName());
						break;
					}
				}
			}

			// ###########################################################
			case "warereport":
				// Only market-enabled nodes become columns, and only non-random goods become rows.
				List<Node> nodelist = new List<Node>();
				foreach (Node node in Node.GetPool()) if (node.IsMarketEnabled() == true) { nodelist.Add(node); }
				List<Goods> warelistG = new List<Goods>();
				foreach (Goods goods in Goods.GetPool()) if (!goods.IsRandom()) { warelistG.Add(goods); }
				List<Equipment> warelistE = new List<Equipment>();
				foreach (Equipment equipment in Equipment.GetPool()) warelistE.Add(equipment);

				// Nodes and wares are sorted by name so the CSV layout stays the same from run to
				// run.
				nodelist.Sort((Node m, Node n) => { return string.Compare(m.GetName(), n.GetName()); });
				warelistG.Sort((Goods m, Goods n) => { return string.Compare(m.GetName(), n.GetName()); });
				warelistE.Sort((Equipment m, Equipment n) => { return string.Compare(m.GetName(), n.GetName()); });

				// Semicolon-separated CSV. The header starts with one empty cell, then each node
				// adds its name followed by buy, sell, qty and stack labels.
				string csvString = ";";
				// With nodes A and B, the header becomes an empty first cell, then
				// "A","buy","sell","qty","stack", then the same five for B, with cells separated
				// by semicolons.
				foreach (Node node in nodelist) csvString += ";\"" + node.GetName() + "\";\"buy\";\"sell\";\"qty\";\"stack\"";
				csvString += "\n";

				int reportDate = game.calendar.GetDayStamp();
				int price1 = 0;
				int priceNormalized = 0;
				int price3 = 0;
				found = true;
				closelog = false;

				foreach (Goods ware in warelistG)
				{
					// Each goods row starts with the name and a "Goods" cell. Each node then adds
					// five cells: empty, buy price, empty sell, quantity and per-slot stack size.
					csvString += "\"" + ware.GetName() + "\";\"Goods\"";
					foreach (Node node in nodelist)
					{
						// The out values follow the order getware prints them in: actual price,
						// normalized price, quantity. Only the first and the third are used here.
						node.GetWareAtDay(ware.GetID(), reportDate, out price1, out priceNormalized, out price3);
						int buy = price1;
						int qtyPerSlot = ware.qtyPerSlot;
						csvString += ";;" + buy + ";;" + price3 + ";" + qtyPerSlot;
					}
					csvString += "\n";
				};
				foreach (Equipment ware in warelistE)
				{
					csvString += "\"" + ware.GetName() + "\";\"Equipment\"";
					foreach (Node node in nodelist)
					{
						node.GetWareAtDay(ware.GetID(), reportDate, out price1, out priceNormalized, out price3);
						int buy = price1;
						// Equipment has no listed sell price, so it is computed from the buy price
						// through MarketTweak. Equipment is counted as 1 per slot.
						int sell = MarketTweak.GetSellPrice(buy, false, 1);
						int qtyPerSlot = 1;
						csvString += ";;" + buy + ";" + sell + ";" + price3 + ";" + qtyPerSlot;
					}
					csvString += "\n";
				}
				// Written relative to the process working directory. An existing file is
				// overwritten.
				System.IO.File.WriteAllText("warereport.csv", csvString);
				break;
			case "removegoods": {
				Goods goods = Goods.FindByName(param);
				if (!goods) goods = Goods.FindByUID(param);
				// Recognised only when at least one unit was removed.
				found = game.caravan.cargo.RemoveAll(goods) != 0;
				if (found)
				{
					closelog = false;
					// goods may come back empty from the lookup, so the name line is printed only
					// when the lookup succeeded.
					if (goods) output.Add(goods.GetName() + " -> " + game.caravan.cargo.CountGoodsQty(goods));
				}
				break;
			}

			case "waredebug":
				// Flips the Console-level waredebug flag and prints its new state. This method
				// does not read the flag anywhere else.
				waredebug = !waredebug;
				found = true;
				closelog = false;
				output.Add("waredebug " + (waredebug ? "on" : "off"));
				break;

			case "checkmarket":
				int marketerrors = Goods.CheckMarket();
				found = true;
				closelog = false;
				// A count of 0 means the check found no market source errors.
				if (marketerrors == 0) output.Add(" no market errors.");
				else output.Add(marketerrors + "+ market source errors found.");
				break;

			// ###########################################################

			case "emptycargo":
				found = true;
				// RemoveAll without an argument empties the whole cargo, while removegoods passes
				// a single goods.
				game.caravan.cargo.RemoveAll();
				closelog = false;
				output.Add("no goods");
				break;

			case "getcargo":
				found = true;
				closelog = false;
				text = "";
				// Non-empty slots are listed one by one, so the same goods held in two slots
				// appears twice.
				foreach (CargoSlot slot in game.caravan.cargo.GetSlots())
				{
					if (!Cargo.IsSlotEmpty(slot))
					{
						if (text.Length > 0) text += ", ";
						text += slot.qty + " " + slot.goods.GetName();
					}
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no goods");
				break;

			case "getgoods":
				// Counts the stash only when the argument is exactly "stash".
				bool stash = param == "stash";
				num = 0;
				// Unlike getcargo, this lists a total per goods through CountGoodsQty, including
				// every goods whose count is non-zero.
				foreach (Goods goods in Goods.GetPool())
				{
					int qty = game.caravan.cargo.CountGoodsQty(goods, stash);
					if (qty != 0)
					{
						output.Add(qty + " " + goods.GetName());
						num++;
					}
				}

				if (num == 0) output.Add("no goods");

				found = true;
				closelog = false;
				break;

			// ###########################################################

			case "passenger":
				if (param == "all")
				{
					num = 0;
					text = "";
					// Only passengers that report IsAvailable are tried. num counts those the
					// holder accepted, and their names are listed before the total.
					foreach (Passenger passenger in Passenger.GetPool()) if (passenger.IsAvailable())
					{
						// Each passenger is randomised before being added. The shown code does not
						// restore it if the add fails.
						passenger.Randomize();
						if (game.caravan.passengerHolder.Add(passenger))
						{
							text += passenger.GetName() + "\n";
							num++;
						}
					}
					found = true;
					closelog = false;
					text += num + " passengers added (from " + game.caravan.curNode.GetName() + ")";
					output.Add(text);
				}
				else
				{
					Passenger passenger = Passenger.FindByName(param);
					if (!passenger) passenger = Passenger.FindByUID(param);
					if (passenger)
					{
						found = true;
						closelog = false;
						if (passenger.IsAvailable())
						{
							passenger.Randomize();
							// The passenger is randomised before Add, and the result chooses
							// between the added and cannot-add messages. Both still count as
							// recognised.
							if (game.caravan.passengerHolder.Add(passenger)) output.Add(passenger.GetName() + " added (from " + game.caravan.curNode.GetName() + ")");
							else output.Add("cannot add " + passenger.GetName());
						}
						else output.Add(passenger.GetName() + " not available (from " + game.caravan.curNode.GetName() + ")");
					}
				}
				break;

			case "getpassenger": {
				Passenger passenger = Passenger.FindByName(param);
				if (!passenger) passenger = Passenger.FindByUID(param);
				if (passenger)
				{
					found = true;
					closelog = false;
					text = "";
					text += "name=" + passenger.GetName() + "\n";
					text += "passengers=" + passenger.GetPassengers() + "\n";
					text += "fighters=" + passenger.GetFighters() + "\n";
					// The parenthesis shows GetConsumption(false) and GetPassengers joined by "*",
					// for example "(2*3)".
					text += "consumption=" + passenger.GetConsumption() + " (" + passenger.GetConsumption(false) + "*" + passenger.GetPassengers() + ")\n";
					text += "expires=" + passenger.GetExpires() + "\n";
					text += "payment=" + passenger.GetPayment() + "\n";
					text += "tip=" + passenger.GetTip() + "\n";
					text += "distance=" + passenger.GetDistance() + "\n";
					// A missing source or destination node prints "null" instead of a name.
					text = text + "source=" + (passenger.GetSourceNode() ? passenger.GetSourceNode().GetName() : "null") + "\n";
					text = text + "destination=" + (passenger.GetDestNode() ? passenger.GetDestNode().GetName() : "null") + "\n";
					text += "pickDay=" + game.calendar.GetDayCount(passenger.GetPickDayStamp()) + "\n";
					text += "expireDay=" + game.calendar.GetDayCount(passenger.GetExpireDayStamp()) + "\n";
					text += "nextAvailDay=" + game.calendar.GetDayCount(passenger.GetNextAvailDayStamp()) + "\n";
					output.Add(text);
				}

				break;
			}

			case "removepassenger":
				if (param == "all")
				{
					// found comes from RemoveAll, so an empty holder may count as unrecognised,
					// yet the success line is still added.
					found = game.caravan.passengerHolder.RemoveAll();
					closelog = false;
					output.Add("all passengers removed");
				}
				else
				{
					Passenger passenger = Passenger.FindByName(param);
					if (!passenger) passenger = Passenger.FindByUID(param);
					found = game.caravan.passengerHolder.Remove(passenger);
					if (found)
					{
						closelog = false;
						// Single removal uses the holder's Remove result as found, so an unknown
						// name or a passenger not on board is unrecognised.
						if (passenger) output.Add(passenger.GetName() + " removed");
					}
				}
				break;

			case "getpassengers":
				found = true;
				closelog = false;
				text = "";
				// Passenger names are joined with commas. An empty holder prints "no passengers".
				foreach (Passenger passenger in game.caravan.passengerHolder.GetPassengers())
				{
					if (text.Length > 0) text += ", ";
					text += passenger.GetName();
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no passengers");
				break;

			// ###########################################################

			case "task":
				if (param == "all")
				{
					num = 0;
					// Adds every trade, mercenary and exploration task, in that order. num counts
					// only the ones the holder accepted.
					foreach (TradeTask task in TradeTask.GetPool()) if (game.caravan.taskHolder.Add(task)) num++;
					foreach (MercenaryTask task in MercenaryTask.GetPool()) if (game.caravan.taskHolder.Add(task)) num++;
					foreach (ExplorationTask task in ExplorationTask.GetPool()) if (game.caravan.taskHolder.Add(task)) num++;
					found = true;
					closelog = false;
					output.Add(num + " tasks added");
				}
				else
				{
					TradeTask tt = TradeTask.FindByName(param);
					if (!tt) tt = TradeTask.FindByUID(param);
					// A name may match a trade, mercenary and exploration task at once. Each match
					// is added, and found reflects the last one tried.
					if (tt) found = game.caravan.taskHolder.Add(tt);

					MercenaryTask mt = MercenaryTask.FindByName(param);
					if (!mt) mt = MercenaryTask.FindByUID(param);
					if (mt) found = game.caravan.taskHolder.Add(mt);

					ExplorationTask et = ExplorationTask.FindByName(param);
					if (!et)
					{
						et = ExplorationTask.FindByUID(param);
					}
					if (et) found = game.caravan.taskHolder.Add(et);

					// If none of the three lookups found a task, found is still false from its
					// start and the row is unrecognised.
					if (!found) break;
					closelog = false;
					if (tt) output.Add("TradeTask " + tt.GetName() + " added");
					if (mt) output.Add("MercenaryTask: " + mt.GetName() + " added");
					if (et) output.Add("ExplorationTask: " + et.GetName() + " added");
				}
				break;

			case "removetask":
				if (param == "all")
				{
					// found comes from the holder's RemoveAll, while the success line is added
					// whatever it returns.
					found = game.caravan.taskHolder.RemoveAll();
					closelog = false;
					output.Add("all tasks removed");
				}
				else
				{
					TradeTask tt = TradeTask.FindByName(param);
					if (!tt) tt = TradeTask.FindByUID(param);
					if (tt) found = game.caravan.taskHolder.Remove(tt);

					MercenaryTask mt = MercenaryTask.FindByName(param);
					if (!mt) mt = MercenaryTask.FindByUID(param);
					if (mt) found = game.caravan.taskHolder.Remove(mt);

					ExplorationTask et = ExplorationTask.FindByName(param);
					if (!et) et = ExplorationTask.FindByUID(param);
					if (et) found = game.caravan.taskHolder.Remove(et);

					if (!found) break;
					closelog = false;
					if (tt) output.Add("TradeTask " + tt.GetName() + " removed");
					if (mt) output.Add("MercenaryTask: " + mt.GetName() + " removed");
					if (et) output.Add("ExplorationTask: " + et.GetName() + " removed");
				}
				break;

			case "gettasks":
				found = true;
				closelog = false;
				text = "";
				// Tasks are listed one per line with their availability and their creation and
				// removal stamps, shown as raw stamps.
				foreach (TaskInstance task in game.caravan.taskHolder.GetTasks())
				{
					if (text.Length > 0) text += "\n";
					text += task.GetName() + " avail=" + task.IsAvailable() + " create=" + task.createdDaystamp + " remove=" + task.removeDaystamp;
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no tasks");
				break;

			// ###########################################################

			case "rumor":
				if (param == "all")
				{
					num = 0;
					// "all" adds every rumor in the pool and counts the ones the holder accepted.
					foreach (Rumor rumor in Rumor.GetPool())
					{
						if (game.caravan.rumorHolder.Add(rumor)) num++;
					}
					found = true;
					closelog = false;
					output.Add(num + " rumors added");
				}
				else
				{
					Rumor rumor = Rumor.FindByName(param);
					if (!rumor) rumor = Rumor.FindByUID(param);
					// The lookup result goes to Add even when it is empty, and Add's result
					// decides found.
					found = game.caravan.rumorHolder.Add(rumor);
					if (found)
					{
						closelog = false;
						if (rumor) output.Add(rumor.GetName() + " added");
					}
				}
				break;

			case "removerumor":
				if (param == "all")
				{
					// As with tasks, found follows RemoveAll while the message is added
					// regardless.
					found = game.caravan.rumorHolder.RemoveAll();
					closelog = false;
					output.Add("all rumors removed");
				}
				else
				{
					Rumor rumor = Rumor.FindByName(param);
					if (!rumor) rumor = Rumor.FindByUID(param);
					found = game.caravan.rumorHolder.Remove(rumor);
					if (found)
					{
						closelog = false;
						if (rumor) output.Add(rumor.GetName() + " removed");
					}
				}
				break;

			case "getrumors":
				found = true;
				closelog = false;
				text = "";
				// Rumor names are joined with commas; an empty holder prints "no rumors".
				foreach (Rumor rumor in game.caravan.rumorHolder.GetRumors())
				{
					if (text.Length > 0) text += ", ";
					text += rumor.GetName();
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no rumors");
				break;

			// ###########################################################

			case "faction":
				if (param == "all")
				{
					found = true;
					closelog = false;
					// Each available faction prints its reputation, tier, met flag and its faction
					// level at the caravan's current node.
					foreach (Faction f in Faction.GetAvailableFactions()) output.Add(f.GetName(false) + " => reputation " + f.GetReputation() + " tier " + f.GetTier() + " " + (f.IsMet() ? "met" : "") +
						" factionlevel @" + game.caravan.curNode.GetName() + ":" + game.caravan.curNode.GetFactionLevel(f));
				}
				else
				{
					Faction fa = Faction.FindByName(param);
					if (!fa) fa = Faction.FindByUID(param);
					// An unknown faction breaks before closelog is touched, leaving the row
					// unrecognised.
					if (!fa) break;
					output.Add(fa.GetName(false) + " => reputation " + fa.GetReputation() + " tier " + fa.GetTier() + " " + (fa.IsMet() ? "met" : "") +
						" factionlevel @" + game.caravan.curNode.GetName() + ":" + game.caravan.curNode.GetFactionLevel(fa));
					found = true;
					closelog = false;
				}
				break;

			case "adddebt": {
				// The form is "faction,amount". A negative amount is passed to AddDebt as it is,
				// and the debt is read back with GetDebt.
				int.TryParse(collection2, out num);

				// A zero or non-numeric amount is ignored and the row is unrecognised.
				if (num == 0) break;

				Faction fa = Faction.FindByName(collection1);
				if (!fa) fa = Faction.FindByUID(collection1);
				if (!fa) break;

				fa.AddDebt(num);
				output.Add(fa.GetName(false) + " => debt " + fa.GetDebt());
				found = true;
				closelog = false;
				break;
			}

			case "addreputation":
				int.TryParse(collection2, out num);

				// A zero or unparsed amount leaves the row unrecognised. With "all", found is set
				// only inside the loop, so having no available factions also leaves it
				// unrecognised.
				if (num == 0) break;

				if (collection1 == "all")
				{
					foreach (Faction f in Faction.GetAvailableFactions())
					{
						f.AddReputation(num);
						output.Add(f.GetName(false) + " => reputation " + f.GetReputation() + " tier " + f.GetTier() + " " + (f.IsMet() ? "met" : ""));
						found = true;
						closelog = false;
					}
				}
				else
				{
					Faction fa = Faction.FindByName(collection1);
					if (!fa) fa = Faction.FindByUID(collection1);
					if (!fa) break;
					// A single faction passes true as the second argument to AddReputation. "all"
					// uses the one-argument call.
					fa.AddReputation(num, true);
					output.Add(fa.GetName(false) + " => reputation " + fa.GetReputation() + " tier " + fa.GetTier() + " " + (fa.IsMet() ? "met" : ""));
					found = true;
					closelog = false;
				}
				break;

			case "setreputation":
				// Same layout as addreputation, but SetReputation replaces the value instead of
				// adding to it.
				int.TryParse(collection2, out num);

				// Because 0 is rejected, reputation cannot be set to 0 from here.
				if (num == 0) break;

				if (collection1 == "all")
				{
					foreach (Faction f in Faction.GetAvailableFactions())
					{
						f.SetReputation(num);
						output.Add(f.GetName(false) + " => reputation " + f.GetReputation() + " tier " + f.GetTier() + " " + (f.IsMet() ? "met" : ""));
						found = true;
						closelog = false;
					}
				}
				else
				{
					Faction fa = Faction.FindByName(collection1);
					if (!fa) fa = Faction.FindByUID(collection1);
					if (!fa) break;
					fa.SetReputation(num);
					output.Add(fa.GetName(false) + " => reputation " + fa.GetReputation() + " tier " + fa.GetTier() + " " + (fa.IsMet() ? "met" : ""));
					found = true;
					closelog = false;
				}
				break;

			// ###########################################################

			case "item":
				if (collection1 == "all")
				{
					num = 0;
					foreach (Item itm in Item.GetPool())
					{
						// "all" adds one of each pool item with false as the third argument and
						// counts the accepted adds.
						if (game.caravan.itemHolder.Add(itm, 1, false)) num++;
					}
					output.Add(num + " items added");
					found = true;
					closelog = false;
					break;
				}
				else
				{
					int.TryParse(collection2, out num);
					if (num == 0) num = 1;
					// The item is added by its raw text, then looked up again only to print the
					// new count.
					if (num > 0) found = game.caravan.itemHolder.Add(collection1, num);
					// A negative quantity skips Add, so found stays false and the row is
					// unrecognised. Items are taken away through removeitem.
					if (!found) break;
					closelog = false;
					Item item = Item.FindByName(collection1);
					if (!item) item = Item.FindByUID(collection1);
					if (item) output.Add(item.GetName() + " -> " + game.caravan.itemHolder.GetCount(item));
					break;
				}

			case "removeitem": {
				if (param == "all")
				{
					// RemoveAll's result is not read, so "all" is always recognised.
					game.caravan.itemHolder.RemoveAll(); found = true;
					closelog = false;
					output.Add("all items removed");
				}
				else
				{
					Item item = Item.FindByName(param);
					if (!item) item = Item.FindByUID(param);
					// Removes with 0 as the quantity argument. Found depends on what Remove
					// returns.
					found = game.caravan.itemHolder.Remove(item, 0, false, false);

					if (!found) break;
					closelog = false;
					if (item) output.Add(item.GetName() + " -> " + game.caravan.itemHolder.GetCount(item));
				}
				break;
			}

			case "getitems":
				found = true;
				closelog = false;
				text = "";
				// Each slot prints its quantity and item name, joined with commas. No slots prints
				// "no items".
				foreach (ItemSlot slot in game.caravan.itemHolder.GetSlots())
				{
					if (text.Length > 0) text += ", ";
					text = text + slot.qty + " " + slot.item.GetName();
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no items");
				break;

			// ###########################################################

			case "equipment":
				if (collection1 == "all")
				{
					num = 0;
					foreach (Equipment equ in Equipment.GetPool())
					{
						// Adds one of each pool equipment and counts the ones the holder accepted.
						if (game.caravan.equipmentHolder.Add(equ)) num++;
					}
					output.Add(num + " equipment added");
					found = true;
					closelog = false;
					break;
				}
				else
				{
					// Lookup uses the whole param, while the "all" check uses the first comma
					// entry.
					Equipment equ = Equipment.FindByName(param);
					if (!equ) equ = Equipment.FindByUID(param);
					// The holder's Add result decides found, even when the lookup found nothing.
					found = game.caravan.equipmentHolder.Add(equ);
					if (!found) break;
					closelog = false;
					if (equ) output.Add(equ.GetName() + " added");
					break;
				}

			case "removeequipment":
				if (collection1 == "all")
				{
					num = 0;
					foreach (Equipment equ in Equipment.GetPool())
					{
						// Tries to remove every pool equipment and counts the successful removals.
						if (game.caravan.equipmentHolder.Remove(equ)) num++;
					}
					output.Add(num + " equipment removed");
					found = true;
					closelog = false;
					break;
				}
				else
				{
					Equipment equ = Equipment.FindByName(param);
					if (!equ) equ = Equipment.FindByUID(param);
					found = game.caravan.equipmentHolder.Remove(equ);
					if (!found) break;
					closelog = false;
					if (equ) output.Add(equ.GetName() + " removed");
					break;
				}

			case "getequipment":
				found = true;
				closelog = false;
				text = "";
				// Lists equipment names held by the caravan. An empty holder prints "no
				// equipment".
				foreach (Equipment equ in game.caravan.equipmentHolder.GetEquipments())
				{
					if (text.Length > 0) text += ", ";
					text += equ.GetName();
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no equipment");
				break;

			case "gear":
				// Unlike equipment, gear tests the whole param against "all".
				if (param == "all")
				{
					num = 0;
					foreach (Gear gear in Gear.GetPool())
					{
						if (game.caravan.gearHolder.Add(gear)) num++;
					}
					output.Add(num + " gears added");
					found = true;
					closelog = false;
					break;
				}
				else
				{
					Gear gear = Gear.FindByName(param);
					if (!gear) gear = Gear.FindByUID(param);
					found = game.caravan.gearHolder.Add(gear);
					if (!found) break;
					closelog = false;
					if (gear) output.Add(gear.GetName() + " added");
					break;
				}

			case "removegear":
				if (param == "all")
				{
					num = 0;
					foreach (Gear gear in Gear.GetPool())
					{
						// Tries to remove every pool gear and counts the successful removals, as
						// removeequipment does.
						if (game.caravan.gearHolder.Remove(gear)) num++;
					}
					output.Add(num + " gears removed");
					found = true;
					closelog = false;
					break;
				}
				else
				{
					Gear gear = Gear.FindByName(param);
					if (!gear) gear = Gear.FindByUID(param);
					found = game.caravan.gearHolder.Remove(gear);
					if (!found) break;
					closelog = false;
					if (gear) output.Add(gear.GetName() + " removed");
					break;
				}

			case "getgears":
				found = true;
				closelog = false;
				text = "";
				// Lists gear names held by the gear holder. An empty holder prints "no gears".
				foreach (Gear gear in game.caravan.gearHolder.GetGears())
				{
					if (text.Length > 0) text += ", ";
					text += gear.GetName();
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no gears");
				break;

			case "getunigears":
				found = true;
				closelog = false;
				text = "";
				foreach (UniGear gear in game.caravan.gearHolder.GetUniGears())
				{
					if (text.Length > 0) text += "\n";
					// Each unique gear line shows its uid and the name of the character it is
					// mounted on, or "none".
					text += gear.GetName() + " uid: " + gear.uid + " mount: " + (gear.mountChar ? gear.mountChar.GetName() : "none");
				}
				if (text.Length > 0) output.Add(text);
				else output.Add("no gears");
				break;

			// ###########################################################

			case "ui":

				// The menu name must parse to a MenuType other than Unknown. The menu is then
				// opened and closelog cleared.
				MenuType menuType = String.ParseEnum<MenuType>(param, MenuType.Unknown);
				found = menuType != MenuType.Unknown;
				if (!found) break;
				game.caravan.OpenUI(menuType);
				closelog = false;
				break;

			// ###########################################################

			case "race":

				// An unparsed name leaves the race unchanged, but the row is still recognised and
				// the current race is printed, so "race" on its own reports it.
				RaceType raceType = String.ParseEnum<RaceType>(param, RaceType.Unknown);
				if (raceType != RaceType.Unknown) game.leader.SetRaceType(raceType);
				found = true;
				closelog = false;
				output.Add("Race -> " + game.leader.GetRaceType());
				break;

			// ###########################################################
			case "background":

				// Same pattern as race: set only when parsed, always recognised, and the current
				// value is printed.
				BackgroundType backgroundType = String.ParseEnum<BackgroundType>(param, BackgroundType.Unknown);
				if (backgroundType != BackgroundType.Unknown) game.leader.SetBackgroundType(backgroundType);
				found = true;
				closelog = false;
				output.Add("Background -> " + game.leader.GetBackgroundType());
				break;

			// ###########################################################

			case "calling":
				// Same pattern as race, for the calling type.
				CallingType callingType = String.ParseEnum<CallingType>(param, CallingType.Unknown);
				if (callingType != CallingType.Unknown) game.leader.SetCallingType(callingType);
				found = true;
				closelog = false;
				output.Add("Calling -> " + game.leader.GetCallingType());
				break;

			// ###########################################################

			case "ambition":
				// Same pattern as race, for the ambition type.
				AmbitionType ambitionType = String.ParseEnum<AmbitionType>(param, AmbitionType.Unknown);
				if (ambitionType != AmbitionType.Unknown) game.leader.SetAmbitionType(ambitionType);
				found = true;
				closelog = false;
				output.Add("Ambition -> " + game.leader.GetAmbitionType());
				break;

			// ###########################################################

			case "getperk": {
				Perk perk = Perk.FindByName(collection1);
				if (!perk) perk = Perk.FindByUID(collection1);
				Character character = Character.FindByName(collection2);
				if (!character) character = Character.FindByUID(collection2);
				GameCharacter gc = game.caravan.GetGameCharacter(character);
				// Only the perk has to resolve. The character is optional and adds a companion
				// section when it maps to a caravan character.
				found = perk != null;
				closelog = false;
				if (!found) break;
				// Prints each level as base plus signed effect level, for the leader, the
				// comitatus and, if a character was named, that companion.
				output.Add(perk.GetName() + " vagrus: " + game.leader.perks.GetLevel(perk) + " (" + game.leader.perks.GetBaseLevel(perk) + (String.Sign(game.leader.perks.GetEffectLevel(perk))) + ") comitatus: " + game.comitatus.perks.GetLevel(perk) + " (" + game.comitatus.perks.GetBaseLevel(perk) + (String.Sign(game.comitatus.perks.GetEffectLevel(perk))) + ")" + (gc == null ? "" : ("" + gc.GetName() + " companion: " + gc.perks.GetLevel(perk) + " (" + gc.perks.GetBaseLevel(perk)  + (String.Sign(gc.perks.GetEffectLevel(perk))) + ")")));
				break;
			}

			case "getallperks":
				found = true;
				closelog = false;

				text = "";
				foreach (Perk perk in Perk.GetPool())
				{
					// Uses GetPerkLevel with its defaults. getmaxperks passes true as the second
					// argument and getleaderperks passes true as the third, and all three list
					// only perks with a non-zero level.
					int perkLevel = game.leader.GetPerkLevel(perk);
					if (perkLevel != 0)
					{
						if (text.Length > 0) text += ", ";
						text = text + perk.GetName() + " " + perkLevel;
					}
				}
				output.Add(text);
				break;

			case "getmaxperks":
				found = true;
				closelog = false;

				text = "";
				foreach (Perk perk in Perk.GetPool())
				{
					int perkLevel = game.leader.GetPerkLevel(perk, true);
					if (perkLevel != 0)
					{
						if (text.Length > 0) text += ", ";
						text = text + perk.GetName() + " " + perkLevel;
					}
				}
				output.Add(text);
				break;

			case "getleaderperks":
				found = true;
				closelog = false;
				text = "";
				foreach (Perk perk in Perk.GetPool())
				{
					int perkLevel = game.leader.GetPerkLevel(perk, false, true);
					if (perkLevel != 0)
					{
						if (text.Length > 0) text += ", ";
						text = text + perk.GetName() + " " + perkLevel;
					}
				}
				output.Add(text);
				break;

			case "getcharacterperks": {
				Character character = Character.FindByName(collection1);
				if (!character) character = Character.FindByUID(collection1);
				// Levels are clamped unless the second comma entry is "full".
				bool clamped = collection2.Trim() != "full";
				var gc = game.caravan.GetGameCharacter(character);
				if (gc == null) break;
				found = true;
				closelog = false;
				text = "";

				foreach (Perk perk in Perk.GetPool())
				{
					// A perk is listed when any of its summary, base or effect levels is non-zero,
					// printed as "name => summary (base + effect)".
					int perkLevel = gc.perks.CountLevelSummary(perk, clamped);
					int perkBase = gc.perks.GetBaseLevel(perk);
					int perkEffect = gc.perks.GetEffectLevel(perk);
					if (perkLevel != 0 || perkBase != 0 || perkEffect != 0)
					{
						if (text.Length > 0) text += ", ";
						text = text + perk.GetName() + " => " + perkLevel + " (" + perkBase + " + " + perkEffect + ")";
					}
				}

				output.Add(gc.GetName() + " (clamped:" + clamped.ToString() + ") : " + text);
				break;
			}

			// ###########################################################
			case "clamp":
				found = true;
				closelog = false;
				// Calls Property.ClampAll and echoes the call name. The row is always recognised.
				Property.ClampAll();
				output.Add("Property.ClampAll()");
				break;

			// ###########################################################

			case "character":
				if (param == "all")
				{
					found = true;
					closelog = false;
					text = "";
					// The whole pool is scanned. Names of added characters are joined with commas
					// and followed by the count.
					List<Character> list = Character.GetPool();
					num = 0;
					foreach (Character character in list)
					{
						// "all" skips enemies, unavailable characters and collections, and counts
						// only those AddPlayerCharacter accepted.
						if (!character.enemy && character.available && !character.IsCollection() && game.caravan.AddPlayerCharacter(character) != null) 
						{
							num++;
							if (text.Length > 0) text += ", ";
							text += character.GetName();
						}
					}
					text += "\n" + num + " characters added to caravan";
					output.Add(text);
				}
				else
				{
					Character character = Character.FindByName(param);
					if (!character) character = Character.FindByUID(param);
					// AddPlayerCharacter returns a non-null result when the character was added,
					// and that decides found.
					found = game.caravan.AddPlayerCharacter(character) != null;
					if (!found) break;
					closelog = false;
					if (character) output.Add(character.GetName() + " added");
				}
				break;

			case "resetcharacter":
				if (param == "all")
				{
					found = true;
					closelog = false;
					text = "";
					// Reset uses GetPool with false, while character "all" calls GetPool without
					// an argument. Only characters whose reset succeeded are counted and named.
					List<Character> list = Character.GetPool(false);
					num = 0;
					foreach (Character character in list)
					{
						if (game.caravan.ResetCharacter(character))
						{
							num++;
							if (text.Length > 0) text += ", ";
							text += character.GetName();
						}
					}
					text += "\n" + num + " characters reset";
					output.Add(text);
				}
				else
				{
					Character character = Character.FindByName(param);
					if (!character) character = Character.FindByUID(param);
					found = game.caravan.ResetCharacter(character);
					if (!found) break;
					closelog = false;
					if (character) output.Add(character.GetName() + " reset");
				}
				break;

			case "removecharacter":
				if (param == "all")
				{
					found = true;
					closelog = false;
					text = "";
					// Uses the same GetPool(false) list as resetcharacter.
					List<Character> list = Character.GetPool(false);
					num = 0;
					foreach (Character character in list)
					{
						// Enemy characters are never removed by "all".
						if (!character.enemy && game.caravan.RemoveCharacter(character))
						{
							num++;
							if (text.Length > 0) text += ", ";
							text += character.GetName();
						}
					}
					text += "\n" + num + " characters removed from caravan";
					output.Add(text);
				}
				else
				{
					Character character = Character.FindByName(param);
					if (!character) character = Character.FindByUID(param);
					found = game.caravan.RemoveCharacter(character);
					if (!found) break;
					closelog = false;
					if (character) output.Add(character.GetName() + " removed");
				}
				break;

			case "getcompanions":
				found = true;
				closelog = false;
				// characters is declared here and reused by getcharacters below. The sections of a
				// switch share one scope, so the name cannot be declared a second time.
				List<GameCharacter> characters = game.caravan.characters;
				if (characters.Count == 0)
				{
					output.Add("no characters");
					break;
				}
				text = "";
				foreach (GameCharacter gc in characters)
				{
					if (text.Length > 0) text += ", ";
					// Each companion is shown with its IsPlayer flag, and the companions are
					// joined with commas.
					text = text + gc.GetName() + " player: " + gc.IsPlayer();
				}
				output.Add(text);
				break;

			case "getheroselects":
				found = true;
				closelog = false;
				// heroCharacters is declared here and assigned again in getheroselect, which
				// shares the switch scope.
				List<GameCharacter> heroCharacters = game.caravan.heroselects;
				if (heroCharacters.Count == 0)
				{
					output.Add("no hero selects");
					break;
				}
				text = "";
				foreach (GameCharacter gc in heroCharacters)
				{
					if (text.Length > 0) text += ", ";
					text = text + gc.GetName() + " player: " + gc.IsPlayer();
				}
				output.Add(text);
				break;

			case "getenemies":
				found = true;
				closelog = false;
				// The enemy list is printed in the same format as companions, with "no enemies"
				// when it is empty.
				List<GameCharacter> enemies = game.caravan.enemies;
				if (enemies.Count == 0)
				{
					output.Add("no enemies");
					break;
				}
				text = "";
				foreach (GameCharacter gc in enemies)
				{
					if (text.Length > 0) text += ", ";
					text = text + gc.GetName() + " player: " + gc.IsPlayer();
				}
				output.Add(text);
				break;

			case "getcharacters":
				found = true;
				closelog = false;
				// This assigns the variable declared in getcompanions. It is in scope here but not
				// definitely assigned, so the assignment cannot be dropped.
				characters = game.caravan.characters;
				if (characters.Count == 0)
				{
					output.Add("no characters");
					break;
				}
				text = "";
				foreach (GameCharacter character in characters)
				{
					if (text.Length > 0) text += "\n";
					// Each line shows health, the health status title or "no status", current
					// vitality, wounded maximum vitality and maximum vitality.
					text = text + character.GetName() + " health=" + character.GetHealth() + " Hth status=" + (character.GetHealthStatus() == null ? "no status" : (character.GetHealthStatus().GetTitle())) + " Vit=" + character.GetVitality() + " vs WMaxVit=" + character.GetWoundedMaxVitality() + " vs MaxVit=" + character.GetMaxVitality();
				};
				output.Add(text);
				break;

			case "getheroselect":
				found = true;
				closelog = false;
				// Reuses heroCharacters from getheroselects and prints only the names.
				heroCharacters = game.caravan.heroselects;
				if (heroCharacters.Count == 0)
				{
					output.Add("no heroselect characters");
					break;
				}
				text = "";
				foreach (GameCharacter gc in heroCharacters)
				{
					if (text.Length > 0) text += ", ";
					text += gc.GetName();
				}
				output.Add(text);
				break;

			case "addheroselect":
				Character selectChar = Character.FindByName(param);
				if (!selectChar) selectChar = Character.FindByUID(param);
				if (!selectChar) break;
				// An unknown character breaks before closelog is cleared. A found one clears it
				// even when AddHeroSelect refuses.
				found = game.caravan.AddHeroSelect(selectChar);
				closelog = false;
				if (!found) break;
				output.Add(selectChar.GetName() + " selected");
				break;

			case "removeheroselect":
				if (param == "all")
				{
					found = game.caravan.RemoveAllHeroSelect();
					closelog = false;
					if (!found) break;
					output.Add("all hero deselected");
				}
				else
				{
					// selectChar is the variable declared in addheroselect, reassigned here
					// through the shared switch scope.
					selectChar = Character.FindByName(param);
					if (!selectChar) selectChar = Character.FindByUID(param);
					if (!selectChar) break;
					found = game.caravan.RemoveHeroSelect(selectChar);
					closelog = false;
					if (!found) break;
					output.Add(selectChar.GetName() + " deselected");
				}
				break;

			case "isleaderdependency":
				found = true;
				closelog = false;
				// Reports the current flag without changing it.
				output.Add("IsLeaderDependency() = " + game.caravan.IsLeaderDependency());
				break;

			case "leaderdependency":
				found = true;
				closelog = false;
				bool isInt = false;

				// For example, "1" or "TRUE" sets the flag, "0" or "false" clears it, and "2"
				// prints the usage line.
				if (int.TryParse(param, out num)) isInt = true;

				// Accepts "true"/"false" in any case, or 1/0. Anything else prints usage and
				// leaves the flag unchanged, but the row is still recognised.
				if (param.ToLower() == "true" || (isInt && num == 1))
				{
					game.caravan.SetLeaderDependency(true);
				}
				else if (param.ToLower() == "false" || (isInt && num == 0))
				{
					game.caravan.SetLeaderDependency(false);
				}
				else
				{
					output.Add("invalid parameter [true|false]");
				}
				
				output.Add("IsLeaderDependency() = " + game.caravan.IsLeaderDependency());
				break;
			// ###########################################################

			case "role": {
				Character character = Character.FindByName(collection1);
				if (!character) character = Character.FindByUID(collection1);
				// An unknown role name passes RoleType.Unknown to AddCharacter. The result decides
				// found.
				RoleType type = String.ParseEnum<RoleType>(collection2, RoleType.Unknown);
				// The role holder's AddCharacter result decides found, so an unknown character or
				// role is left to that method to refuse.
				found = game.caravan.role.AddCharacter(character, type);
				if (!found) break;
				closelog = false;
				if (character) output.Add(character.GetName() + " -> " + type.ToString());
				break;
			}

			case "removerole":
				if (param == "all")
				{
					// RemoveAll runs unconditionally, so "all" is always recognised.
					game.caravan.role.RemoveAll();
					found = true;
					closelog = false;
					output.Add("all roles removed");
				}
				else
				{
					Character character = Character.FindByName(param);
					if (!character) character = Character.FindByUID(param);
					// RemoveCharacter's result decides found, and a success prints "degraded".
					found = game.caravan.role.RemoveCharacter(character);
					if (!found) break;
					closelog = false;
					if (character) output.Add(character.GetName() + " degraded");
				}
				break;

			case "getroles":
				found = true;
				closelog = false;
				// An empty role list prints "no roles". Otherwise each role prints as character
				// name and role type.
				if (game.caravan.role.GetRoles().Count == 0)
				{
					output.Add("no roles");
					break;
				}
				text = "";
				foreach (CaravanRole role in game.caravan.role.GetRoles())
				{
					if (text.Length > 0) text += ", ";
					text = text + role.character.GetName() + " -> " + role.type.ToString();
				}
				output.Add(text);
				break;

			// ###########################################################

			case "beast":
				// With no argument the current beast type is printed. An unknown name prints it
				// without changing it.
				if (param.Length > 0)
				{
					// An empty argument skips parsing; it reports the current type and counts as
					// recognised.
					BeastType type = String.ParseEnum<BeastType>(param, BeastType.Unknown);
					found = type != BeastType.Unknown;
					if (found)
					{
						closelog = false;
						game.caravan.SetBeastType(type);
					}
				}
				else
				{
					found = true;
					closelog = false;
				}
				output.Add(game.caravan.GetBeastType().ToString());
				break;

			// ###########################################################
			case "getproperties":

				List<PropInstance> sortedProperties = new List<PropInstance>();

				// Only the values of the caravan's key/value property collection are kept, so they
				// can be sorted by name before printing.
				foreach (KeyValuePair<Prop, PropInstance> kvp in game.caravan.properties)
				{
					sortedProperties.Add(kvp.Value);
				}

				// Sorted by property name. Max properties are skipped in the listing.
				sortedProperties.Sort((PropInstance m, PropInstance n) => { return String.CompareOrder(m.property.name, n.property.name); });
				text = "";

				foreach (PropInstance prop in sortedProperties)
				{
					if (!prop.IsMaxProperty()) text += prop.FormatFull() + "\n";
				}

				found = true;
				closelog = false;
				output.Add(text);
				break;

			case "resetactions":
				// Clears the game's scheduled actions. The row is always recognised.
				game.ResetScheduledActions();
				found = true;
				closelog = false;
				output.Add("scheduled actions cleared");
				break;

			case "addaction":
				// All crew combat commands are unrecognised outside a running crew combat.
				if (!game.crewCombat.IsRunning()) break;

				if (param == "all")
				{
					text = "";
					foreach (CrewCombatAction ac in CrewCombatAction.GetPool())
					{
						// Accepted action names are joined with " ," and " added" is appended only
						// when at least one was accepted. With none, an empty line is printed.
						if (game.crewCombat.AddAction(ac)) text += ac.GetName() + " ,";
					}
					if (text.Length > 0) text += " added";
					found = true;
					closelog = false;
					output.Add(text);
				}
				else
				{
					CrewCombatAction ac = CrewCombatAction.FindByName(param);
					if (!ac) ac = CrewCombatAction.FindByUID(param);
					if (!ac) break;
					found = game.crewCombat.AddAction(ac);
					closelog = false;
					if (!found) break;
					output.Add(ac.GetName() + " added");
				}
				break;

			case "removeaction":
				if (!game.crewCombat.IsRunning()) break;

				if (param == "all")
				{
					text = "";
					foreach (CrewCombatAction ac in CrewCombatAction.GetPool())
					{
						if (game.crewCombat.RemoveAction(ac)) text += ac.GetName() + " ,";
					}
					if (text.Length > 0) text += " removed";
					found = true;
					closelog = false;
					output.Add(text);
				}
				else
				{
					CrewCombatAction ac = CrewCombatAction.FindByName(param);
					if (!ac) ac = CrewCombatAction.FindByUID(param);
					if (!ac) break;
					found = game.crewCombat.RemoveAction(ac);
					closelog = false;
					if (!found) break;
					output.Add(ac.GetName() + " removed");
				}
				break;

			case "listactions":
				if (!game.crewCombat.IsRunning()) break;

				text = "";
				foreach (CrewCombatAction ac in CrewCombatAction.GetPool())
				{
					// Lists the actions for which IsActionAvailable, called with true, returns
					// Available.
					if (game.crewCombat.IsActionAvailable(ac, true) == ActionReason.Available) text += ac.GetName() + ", ";
				}
				found = true;
				closelog = false;
				output.Add("Available actions:\n" + text);
				break;

			case "testaction": {
				if (!game.crewCombat.IsRunning()) break;
				CrewCombatAction ac = CrewCombatAction.FindByName(param);
				if (!ac) ac = CrewCombatAction.FindByUID(param);
				if (!ac) break;
				// Prints the ActionReason for one action whatever its value, so refusals are shown
				// with their reason.
				ActionReason reason = game.crewCombat.IsActionAvailable(ac, true);
				found = true;
				closelog = false;
				output.Add(ac.GetName() + " : " + reason);
				break;
			}
			case "getattributes": {
				if (!game.crewCombat.IsRunning()) break;
				string playerAttributeText = "";
				string enemyAttributeText = "";
				// Player and enemy attribute names are collected separately and printed on two
				// lines.
				foreach (CrewCombatAttribute attribute in game.crewCombat.GetAttributes(CrewSide.Player)) {
					playerAttributeText += attribute.GetName() + ", ";
				}
				foreach (CrewCombatAttribute attribute in game.crewCombat.GetAttributes(CrewSide.Enemy)) {
					enemyAttributeText += attribute.GetName() + ", ";
				}
				found = true;
				closelog = false;
				output.Add("player attributes: " + playerAttributeText);
				output.Add("enemy attributes: " + enemyAttributeText);
				break;
			}
			case "getscheduledactions":
				found = true;
				closelog = false;
				// Prints the text returned by FormatScheduledActions as one output entry.
				output.Add(game.FormatScheduledActions());
				break;
			// ###########################################################

			case "get": {
				Character character = Character.FindByName(collection2);
				if (!character) character = Character.FindByUID(collection2);
				var gc = game.caravan.GetGameCharacter(character);
				PropInstance pr;
				// The form is "prop,character". Without a resolving character, the caravan
				// property named by collection1 is read; with no comma that is the whole param.
				if (gc != null) pr = gc.FindProperty(collection1);
				else pr = game.caravan.FindProperty(collection1);
				closelog = false;
				if (pr == null) break;
				found = true;
				output.Add(pr.FormatFull());
				break;
			}

			case "virtualvagrus": {
				VirtualVagrus vVagrus;

				// Prefers the leader UI's virtual vagrus when that UI exists, otherwise the
				// caravan's.
				if (game.caravan.leaderUI != null)
					vVagrus = game.caravan.leaderUI.virtualVagrus;
				else
					vVagrus = game.caravan.virtualVagrus;
					
				text = "";

				// Prints the initialised state first. The stored values follow only when
				// IsInitialized is true.
				text += vVagrus.IsInitialized() ? "initialized\n" : "not initialized\n";
				if (vVagrus.IsInitialized())
				{
					text += "insight=" + vVagrus.insight + "\n";
					text += "authority=" + vVagrus.authority + "\n";
					text += "resourcefulness=" + vVagrus.resourcefulness + "\n";
					text += "maxresourcefulness=" + vVagrus.maxresourcefulness + "\n";
					text += "initialInsight=" + vVagrus.initialInsight + "\n";
					text += "initialAuthority=" + vVagrus.initialAuthority + "\n";
					text += "initialResourcefulness=" + vVagrus.initialResourcefulness + "\n";
					text += "initialMaxResourcefulness=" + vVagrus.initialMaxResourcefulness + "\n";
				}

				closelog = false;
				found = true;
				output.Add(text);
				break;
			}

			case "set": {
				Character character = Character.FindByName(collection2);
				if (!character) character = Character.FindByUID(collection2);
				var gc = game.caravan.GetGameCharacter(character);
				PropInstance pr;
				bool parsed = false;
				bool test = false;
				if (gc != null)
				{
					// With a character named in the second comma entry, the form is
					// "prop,character,value[,simulate]".
					pr = gc.FindProperty(collection1);
					parsed = int.TryParse(collection3, out num);
					// With a character, "simulate" is recognised only as the fourth comma entry,
					// ignoring case. For example, "prop,name,50,Simulate" tests setting 50.
					test = (paramCollection.Length > 3 ? collection4.ToLower() == "simulate" : false);
				}
				else
				{
					// Without a character the form is space-separated, "prop value [simulate]", so
					// a comma form without a matching character reads param1 as the whole text.
					pr = game.caravan.FindProperty(param1);
					parsed = int.TryParse(param2, out num);
					// For example, "set prop 40 simulate" gives property "prop", value 40 and test
					// true.
					test = (paramEntries.Length > 2 ? param3.ToLower() == "simulate" : false);
				}
				closelog = false;
				if (pr == null || !parsed) break;
				// In simulate mode only the outcome is reported, then the property line is
				// printed.
				if (pr.Set(num, test))
				{
					if (test) output.Add("simulate is success");
				}
				else
				{
					if (test) output.Add("simulate is fail");
				}
				// Cargo size is recalculated even in simulate mode and even when Set returns
				// false.
				game.caravan.cargo.UpdateSize(true);
				found = true;
				output.Add(pr.FormatFull());
				break;
			}

			case "add": {
				Character character = Character.FindByName(collection2);
				if (!character) character = Character.FindByUID(collection2);
				var gc = game.caravan.GetGameCharacter(character);
				PropInstance pr;
				bool parsed = false;
				bool test = false;
				if (gc != null)
				{
					// Same argument forms as set, but the value is added through Add instead of
					// replacing the property.
					pr = gc.FindProperty(collection1);
					parsed = int.TryParse(collection3, out num);
					test = (paramCollection.Length > 3 ? collection4.ToLower() == "simulate" : false);
				}
				else
				{
					pr = game.caravan.FindProperty(param1);
					parsed = int.TryParse(param2, out num);
					test = (paramEntries.Length > 2 ? param3.ToLower() == "simulate" : false);
				}
				closelog = false;
				if (pr == null || !parsed) break;
				if (pr.Add(num, test))
				{
					if (test) output.Add("simulate is success");
				}
				else
				{
					if (test) output.Add("simulate is fail");
				}
				game.caravan.cargo.UpdateSize(true);
				found = true;
				output.Add(pr.FormatFull());
				break;

			}
			case "morality": {
				closelog = false;
				if (param.Length <= 0) break;
				// An unknown attribute name leaves found false. A parsed one runs the morality
				// action and prints each character's loyalty afterwards.
				ChoiceAttribute attribute = String.ParseEnum<ChoiceAttribute>(param, ChoiceAttribute.None);
				found = attribute != ChoiceAttribute.None;
				if (!found) break;
				game.caravan.RunMoralityAction(attribute);
				foreach (var character in game.caravan.GetCharacters())
					output.Add(character.GetName() + " loyalty=" + character.GetProperty(Prop.Loyalty));
				break;
			}

			// ###########################################################

			case "combat": {
				// The enemy template is looked up by name among Enemy-deployed templates, then by
				// uid. The player template is looked up the same way among Player ones.
				CombatTemplate enemyTemplate = CombatTemplate.FindByName(param1, CombatTplDeploy.Enemy);
				if (!enemyTemplate) enemyTemplate = CombatTemplate.FindByUID(param1);
				CombatTemplate playerTemplate = CombatTemplate.FindByName(param2, CombatTplDeploy.Player);
				if (!playerTemplate) playerTemplate = CombatTemplate.FindByUID(param2);
				found = true;
				// An empty template name is allowed and passes null. Only a name that does not
				// resolve rejects the command.
				if (param1.Length > 0 && !enemyTemplate) found = false;
				if (param2.Length > 0 && !playerTemplate) found = false;
				// A hero combat cannot be started while one is active.
				if (game.IsActiveHeroCombat()) found = false;
				if (!found) break;

				// The first argument to StartHeroCombat is null, and closelog is left as the
				// caller passed it.
				game.StartHeroCombat(null, enemyTemplate, playerTemplate);
				break;
			}

			case "combatback": {
				CombatTemplate enemyTemplate = CombatTemplate.FindByName(param2, CombatTplDeploy.Enemy);
				if (!enemyTemplate) enemyTemplate = CombatTemplate.FindByUID(param2);
				CombatTemplate playerTemplate = CombatTemplate.FindByName(param3, CombatTplDeploy.Player);
				if (!playerTemplate) playerTemplate = CombatTemplate.FindByUID(param3);
				// The background name is the first word. Templates shift to the second and third
				// words.
				CombatBack background = CombatBack.FindByName(param1);
				// The background is looked up by name only, and a background that does not resolve
				// does not reject the command.
				found = true;
				if (param2.Length > 0 && !enemyTemplate) found = false;
				if (param3.Length > 0 && !playerTemplate) found = false;
				if (!found) break;

				game.StartHeroCombat(null, enemyTemplate, playerTemplate, background);
				break;
			}

			// ###########################################################

			case "crewcombat": {
				// The template is found by name, then by uid. An unknown template or a running
				// crew combat leaves the row unrecognised.
				CrewCombatTemp cct = CrewCombatTemp.FindByName(param);
				if (!cct) cct = CrewCombatTemp.FindByUID(param);
				found = cct != null;
				// A new crew combat is not started while one is running.
				if (game.crewCombat.IsRunning()) found = false;
				if (!found) break;

				game.crewCombat.Begin(cct, null);
				break;
			}

			// ###########################################################

			case "exit":
				// Calls Game.Exit and leaves closelog as the caller passed it.
				Game.Exit();
				found = true;
				break;

			// ###########################################################

			case "newgame":
				// "prologue" sets the Prologue mode before NewGame. An empty argument starts a new
				// game in the current mode.
				if (param == "prologue")
				{
					Game.SetMode(GameMode.Prologue);
					found = true;
				}
				else if (param == "vanilla")
				{
					// "vanilla" is accepted only on a vanilla build. Any other unknown mode word
					// leaves found false and no new game starts.
					if (Game.build.IsVanilla())
					{
						Game.SetMode(GameMode.Vanilla);
						found = true;
					}
				}
				else if (param.Length == 0)
				{
					found = true;
				}
				if (!found) break;
				game.NewGame();
				break;

			// ###########################################################
			case "mode":
				found = true;
				closelog = false;
				// Prints the current mode from Game.GetMode without changing it.
				output.Add("game mode: " + Game.GetMode());
				break;

			// ###########################################################

			case "close":
				// This is the only case that sets forceclose. closelog is left as the caller
				// passed it.
				forceclose = true;
				found = true;
				break;

			// ###########################################################

			case "weather":
				if (!int.TryParse(param, out num))
				{
					break;
				}
				found = true;
				switch (num)
				{
					// For example, "weather 3" sets Weather3. "weather 5" or "weather x" leaves
					// the weather unchanged and the row unrecognised.
					case 1: game.map.weather = WeatherType.Weather1; break;
					case 2: game.map.weather = WeatherType.Weather2; break;
					case 3: game.map.weather = WeatherType.Weather3; break;
					case 4: game.map.weather = WeatherType.Weather4; break;
					// Only weather values 1–4 are accepted.
					default: found = false; break;
				}
				if (!found) break;
				closelog = false;
				// Line distances are recomputed, then movement points are refreshed, and the open
				// radial UI is closed so it does not show old costs.
				Line.UpdateDistances();
				game.caravan.RefreshMovementPoints();
				Node.CloseRadialUI();
				output.Add(game.map.weather.ToString());
				break;

			// ###########################################################

			case "mastervolume":
				found = true;
				closelog = false;
				if (param.Length > 0)
				{
					int.TryParse(param, out num);
					// Percent to fraction, e.g. 75 gives 0.75. A bad number gives 0, which
					// silences the channel. Both the live sound and the saved settings are
					// updated.
					game.sound.SetMasterVolume((float)num / 100.0f);
					game.settings.SetMasterVolume((float)num / 100.0f);
				}
				// Read back from the sound system, e.g. 0.75 prints 75, so the output shows the
				// applied value.
				output.Add(((int)(100.0f * game.sound.GetMasterVolume())).ToString());
				break;

			// ###########################################################

			case "musicvolume":
				found = true;
				closelog = false;
				if (param.Length > 0)
				{
					int.TryParse(param, out num);
					// Same conversion as mastervolume: for example, 40 sets 0.4 on both the sound
					// system and the settings.
					game.sound.SetMusicVolume((float)num / 100.0f);
					game.settings.SetMusicVolume((float)num / 100.0f);
				}
				output.Add(((int)(100.0f * game.sound.GetMusicVolume())).ToString());
				break;

			// ###########################################################

			case "sfxvolume":
				found = true;
				closelog = false;
				if (param.Length > 0)
				{
					int.TryParse(param, out num);
					game.sound.SetSfxVolume((float)num / 100.0f);
					game.settings.SetSfxVolume((float)num / 100.0f);
				}
				output.Add(((int)(100.0f * game.sound.GetSfxVolume())).ToString());
				break;

			// ###########################################################

			case "master":
				game.sound.MuteMaster(!game.sound.IsMasterMuted());
				// Mute is toggled on the sound system first, and that new state is saved to
				// settings. The printed word is "off" while muted.
				game.settings.SetMasterMute(game.sound.IsMasterMuted());
				found = true;
				closelog = false;
				output.Add("master " + (game.sound.IsMasterMuted() ? "off" : "on"));
				break;

			case "music":
				// Same toggle-then-store order as master, for music.
				game.sound.MuteMusic(!game.sound.IsMusicMuted());
				game.settings.SetMusicMute(game.sound.IsMusicMuted());
				found = true;
				closelog = false;
				output.Add("music " + (game.sound.IsMusicMuted() ? "off" : "on"));
				break;

			// ###########################################################

			case "dayevents":
				game.caravan.dayeventsDisabled = !game.caravan.dayeventsDisabled;
				// The settings store the disabled flag, so true here means day events are off.
				game.settings.SetDayEvents(game.caravan.dayeventsDisabled);
				found = true;
				closelog = false;
				output.Add("daytime events " + (game.caravan.dayeventsDisabled ? "off" : "on"));
				break;

			// ###########################################################
			case "freemove":
				// ToggleFreeMove flips the caravan flag, and its new value is read back for both
				// the settings and the message.
				game.caravan.ToggleFreeMove();
				game.settings.SetFreeMove(game.caravan.freemove);
				found = true;
				closelog = false;
				output.Add("free movement " + (game.caravan.freemove ? "on" : "off"));
				break;

			// ###########################################################
			case "allskill":
				game.caravan.ToggleSkills();
				// Same toggle-then-store pattern as freemove, for the all-skill flag.
				game.settings.SetAllSkill(game.caravan.allskill);
				found = true;
				closelog = false;
				output.Add("all skill " + (game.caravan.allskill ? "on" : "off"));
				break;

			case "testscout":
				// The test-scout toggle is not written to settings, unlike the toggles around it.
				game.caravan.ToggleTestScout();
				found = true;
				closelog = false;
				output.Add("test scouts mode " + game.caravan.testscout.ToString());
				break;

			// ###########################################################
			case "boost":
				// Flips Property.boost through SetBoost and prints the new value.
				Property.SetBoost(!Property.boost);
				found = true;
				closelog = false;
				output.Add("boost: " + Property.boost);
				break;

			// ###########################################################

			case "sendscout": {
				GameEvent gameEvent = GameEvent.FindByName(collection1);
				if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
				// The node is looked up by name only, without the uid fallback used for the event.
				Node node = Node.FindByName(collection2);

				if (gameEvent && node)
				{
					found = true;
					closelog = false;
					// IsEventAllowed checks the named event at the node as a daytime crew-combat
					// event. The three PickEvent calls below do not depend on that event.
					FailReason result = GameEvent.IsEventAllowed(gameEvent, node, EventOccurrence.Daytime, CityEventType.None, EventCategory.CrewCombat);
					bool isChoice = true;
					List<EventFreq> freqs = new List<EventFreq>();
					freqs.Add(EventFreq.HighPriority);
					freqs.Add(EventFreq.Common);
					freqs.Add(EventFreq.Rare);
					freqs.Add(EventFreq.VeryRare);

					// Picks one event per category using the caravan's own chances and the four
					// listed frequencies, to preview what a scout might find.
					GameEvent regularEvent = GameEvent.PickEvent(node, EventOccurrence.Daytime, CityEventType.None, EventCategory.Normal, game.caravan.GetEventChance(), freqs, false, isChoice);
					GameEvent taskEvent = GameEvent.PickEvent(node, EventOccurrence.Daytime, CityEventType.None, EventCategory.Task, game.caravan.GetTaskChance(), freqs, false, isChoice);
					GameEvent crewCombatEvent = GameEvent.PickEvent(node, EventOccurrence.Daytime, CityEventType.None, EventCategory.CrewCombat, game.caravan.GetCrewCombatChance(), freqs, false, isChoice);

					output.Add("normalEvent=" + (regularEvent ? regularEvent.GetName() : "null"));
					output.Add("taskEvent=" + (taskEvent ? taskEvent.GetName() : "null"));
					output.Add("ccEvent=" + (crewCombatEvent ? crewCombatEvent.GetName() : "null"));

					if (result == FailReason.Success)
						output.Add("TRUE dependency on " + node.GetName());
					else
						output.Add("FALSE dependency on " + node.GetName() + "\nREASON: " + result);
				}
				break;
			}

			case "freerf":
				game.caravan.ToggleFreeRF();
				// Same toggle-then-store pattern as freemove, for the free-resourcefulness flag.
				game.settings.SetFreeRF(game.caravan.freeRF);
				found = true;
				closelog = false;
				output.Add("free resourcefulness " + (game.caravan.freeRF ? "on" : "off"));
				break;

			// ###########################################################

			case "singlecoin":
				game.caravan.ToggleSingleCoin();
				// Same pattern for the single-coin flag.
				game.settings.SetSingleCoin(game.caravan.singlecoin);
				found = true;
				closelog = false;
				output.Add("single coin " + (game.caravan.singlecoin ? "on" : "off"));
				break;
			
			// ###########################################################

			case "animation":
				game.ToggleAnimation();
				// ToggleAnimation flips the static flag, which is then saved to settings and
				// printed.
				game.settings.SetCoCAnimation(Game.animationEnabledCoC);
				found = true;
				closelog = false;
				output.Add("animations " + (Game.animationEnabledCoC ? "on" : "off"));
				break;

			// ###########################################################

			case "audiowarning":
				found = true;
				closelog = false;
				// Flips the static Sound.audiowarning flag. It is not saved to settings.
				Sound.audiowarning = !Sound.audiowarning;
				output.Add("audiowarning " + (Sound.audiowarning ? "on" : "off"));
				break;
			case "cursor":
				// The printed state is read back through Game.IsCustomCursor after the toggle.
				game.ToggleCustomCursor();
				found = true;
				closelog = false;
				output.Add("custom cursor " + (Game.IsCustomCursor() ? "on" : "off"));
				break;

			// ###########################################################
			case "nodetracking":
				// The printed state is read back through Game.IsNodeTracking after the toggle.
				game.ToggleNodeTracking();
				found = true;
				closelog = false;
				output.Add("node tracking " + (Game.IsNodeTracking() ? "on" : "off"));
				break;

			// ###########################################################

			case "sfx":
				game.sound.MuteSfx(!game.sound.IsSfxMuted());
				// Same toggle-then-store pattern as master, for sound effects.
				game.settings.SetSfxMute(game.sound.IsSfxMuted());
				found = true;
				closelog = false;
				output.Add("sfx " + (game.sound.IsSfxMuted() ? "off" : "on"));
				break;

			// ###########################################################

			case "test":
				// IsTest is read once, and its inverse is written to both Game and settings, so
				// the two carry the same value.
				bool disable = Game.IsTest();
				Game.SetTest(!disable);
				game.settings.SetTest(!disable);
				found = true;
				closelog = false;
				output.Add("test mode " + (Game.IsTest() ? "on" : "off"));
				break;

			// ###########################################################

			case "testresult":

				// Any other word leaves testresult as it was and just prints it.
				if (param == "success")
				{
					testresult = TestResult.AlwaysSuccess;
				}
				else if (param == "fail")
				{
					testresult = TestResult.AlwaysFail;
				}
				else if (param == "normal")
				{
					testresult = TestResult.Normal;
				}
				found = true;
				closelog = false;
				output.Add("testresult is " + testresult.ToString());
				break;

			// ###########################################################

			case "tutorial":
				bool tutorial = !Game.GetTutorial();
				Game.SetTutorial(tutorial);
				game.settings.SetTutorial(tutorial);
				found = true;
				closelog = false;
				output.Add("tutorial " + (Game.GetTutorial() ? "on" : "off"));
				// Changing the tutorial flag immediately starts a new game.
				game.NewGame();
				break;

			// ###########################################################
			case "fps":
				Game.showfps = !Game.showfps;
				// Flips the fps display flag and saves it. No text is printed.
				game.settings.ShowFps(Game.showfps);
				found = true;
				closelog = false;
				break;

			// ###########################################################

			case "debug":
				// Flips Game.debuginfo without saving it or printing anything.
				Game.debuginfo = !Game.debuginfo;
				found = true;
				closelog = false;
				break;

			// ###########################################################
			case "aiverbose":
				// Flips Game.aiverbose without saving it or printing anything.
				Game.aiverbose = !Game.aiverbose;
				found = true;
				closelog = false;
				break;

			// ###########################################################

			case "uidebug":
				// Flips Game.UIdebuginfo without saving it or printing anything.
				Game.UIdebuginfo = !Game.UIdebuginfo;
				found = true;
				closelog = false;
				break;

			// ###########################################################
			
			case "getvariables":

				found = true;
				closelog = false;

				// Each global event variable is printed as "prop = val".
				foreach (EventVar var in GameEvent.globalVars)
				{
					output.Add(var.prop + " = " + var.val);
				}

				break;

			case "getlocalvariables":

				found = true;
				closelog = false;

				// Local variables are read from the active event. When there is none, a notice is
				// printed instead, and the row is still recognised.
				GameEvent game_event = Game.GetActiveEvent();
				if (game_event)
				{
					foreach (EventVar var in game_event.GetLocalVariables())
					{
						output.Add(var.prop + " = " + var.val);
					}
				}
				else
				{
					output.Add("no active event");
				}
				break;
			
			// ###########################################################

			case "variable":
				
				// With no value the variable is only read. A value is set with the Equal relation.
				if (param2.Length > 0) GameEvent.SetGlobalVariable(param1, param2, SetRelation.Equal);
				// For example, "variable flag 3" stores 3 and reads it back, while "variable flag"
				// only reads. A name never set prints "undefined".
				EventVar globalVar = GameEvent.GetGlobalVariable(param1);
				found = true;
				closelog = false;

				if (globalVar != null) { output.Add(globalVar.prop + " = " + globalVar.val); }
				else { output.Add(param1 + " = undefined"); }

				break;

			// ###########################################################

			case "listevent": {
				found = true;
				closelog = false;

				Node node = Node.FindByName(collection1);
				if (!node) node = Node.FindByUID(collection1);
				// An unknown or empty node name lists events for the caravan's current node.
				if (!node) node = game.caravan.curNode;

				EventOccurrence occurrence = String.ParseEnum<EventOccurrence>(collection2, EventOccurrence.Unknown);

				// For example, ",," with an unparsed occurrence lists candidates under "Any
				// occurence".
				output.Add("Events for " + node.GetName() + " (" + (occurrence != EventOccurrence.Unknown ? occurrence.ToString() : "Any occurence") + ")");

				EventPriorityGroups eventPriorityGroups = new EventPriorityGroups();
				// Lists the Normal-category candidates for the node grouped by priority. An
				// occurrence of Unknown means any occurrence.
				GameEvent.GetEventPriorityGroups(node, occurrence, eventPriorityGroups, CityEventType.None, EventCategory.Normal, false, false, true);

				text = "High Priority: ";
				// Each group is printed as its label followed by event names, each with a trailing
				// ", ".
				foreach (var ev in eventPriorityGroups.highPriorityEvents) { text += ev.GetName() + ", "; }
				output.Add(text);

				text = "Priority: ";
				foreach (var ev in eventPriorityGroups.priorityEvents) { text += ev.GetName() + ", "; }
				output.Add(text);

				text = "Preferred: ";
				foreach (var ev in eventPriorityGroups.preferredEvents) { text += ev.GetName() + ", "; }
				output.Add(text);

				text = "Common: ";
				foreach (var ev in eventPriorityGroups.commonEvents) { text += ev.GetName() + ", "; }
				output.Add(text);

				text = "Rare: ";
				foreach (var ev in eventPriorityGroups.rareEvents) { text += ev.GetName() + ", "; }
				output.Add(text);

				text = "Very Rare: ";
				foreach (var ev in eventPriorityGroups.veryRareEvents) { text += ev.GetName() + ", "; }
				output.Add(text);
				break;
			}

			case "testevent": {
				GameEvent gameEvent = GameEvent.FindByName(collection1);
				if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
				if (gameEvent)
				{
					found = true;
					closelog = false;
					Node node = Node.FindByName(collection2);
					// The node is looked up by name only, and an unresolved name falls back to the
					// current node.
					if (!node) node = game.caravan.curNode;
					EventOccurrence occurrence = String.ParseEnum<EventOccurrence>(collection3, EventOccurrence.Unknown);
					string occurenceString = (occurrence != EventOccurrence.Unknown ? occurrence.ToString() : "Any occurence");
					bool unlimited = false;
					bool noBeast = false;

					// unlimited and noBeast are passed explicitly as false. The crew-combat and
					// task variants below do not pass them.
					FailReason result = GameEvent.IsEventAllowed(gameEvent, node, occurrence, CityEventType.None, EventCategory.Normal, unlimited, noBeast);
					if (result == FailReason.Success)
						output.Add("TRUE dependency on " + node.GetName() + " (" + occurenceString + ")");
					else
						output.Add("FALSE dependency on " + node.GetName() + " (" + occurenceString + ")\nREASON: " + result);
				}
				break;
			}

			// ###########################################################

			case "testccevent": {
				GameEvent gameEvent = GameEvent.FindByName(collection1);
				if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
				if (gameEvent)
				{
					found = true;
					closelog = false;
					Node node = Node.FindByName(collection2);
					if (!node) node = game.caravan.curNode;
					EventOccurrence occurrence = String.ParseEnum<EventOccurrence>(collection3, EventOccurrence.Unknown);
					string occurenceString = (occurrence != EventOccurrence.Unknown ? occurrence.ToString() : "Any occurence");
					// Same check as testevent but under the CrewCombat category.
					FailReason result = GameEvent.IsEventAllowed(gameEvent, node, occurrence, CityEventType.None, EventCategory.CrewCombat);
					if (result == FailReason.Success)
						output.Add("TRUE dependency on " + node.GetName() + " (" + occurenceString + ")");
					else
						output.Add("FALSE dependency on " + node.GetName() + " (" + occurenceString + ")\nREASON: " + result);
				}
				break;
			}

			case "testtaskevent": {
				GameEvent gameEvent = GameEvent.FindByName(collection1);
				if (!gameEvent) gameEvent = GameEvent.FindByUID(collection1);
				if (gameEvent)
				{
					found = true;
					closelog = false;
					Node node = Node.FindByName(collection2);
					if (!node) node = game.caravan.curNode;
					EventOccurrence occurrence = String.ParseEnum<EventOccurrence>(collection3, EventOccurrence.Unknown);
					string occurenceString = (occurrence != EventOccurrence.Unknown ? occurrence.ToString() : "Any occurence");
					// Same check as testevent but under the Task category.
					FailReason result = GameEvent.IsEventAllowed(gameEvent, node, occurrence, CityEventType.None, EventCategory.Task);
					if (result == FailReason.Success)
						output.Add("TRUE dependency on " + node.GetName() + " (" + occurenceString + ")");
					else
						output.Add("FALSE dependency on " + node.GetName() + " (" + occurenceString + ")\nREASON: " + result);
				}
				break;
			}

			// ###########################################################

			case "initial":
				Initial initial = Initial.FindByName(param);
				if (!initial) initial = Initial.FindByUID(param);
				if (!initial) break;
				found = true;
				closelog = false;

				// The caravan is loaded from a new InitialMix built around the chosen Initial.
				game.caravan.LoadFromInitial(new InitialMix(initial));
				output.Add(initial.GetName() + " initial loaded");
				break;
				
			case "scrolllimit":
				// closelog is not touched here, so the caller's value stands.
				EventUI.LimitScrollSpeed = !EventUI.LimitScrollSpeed;
				found = true;
				output.Add("Scroll velocity limit " + (EventUI.LimitScrollSpeed ? "ON" : "OFF"));
				break;

			// ###########################################################

			case "roundlimit":
				if (int.TryParse(param, out num))
				{
					found = true;

					// FindObjectsOfType returns the loaded HeroCombat components. An empty result
					// means no combat is present, and the row is still recognised.
					HeroCombat[] heroCombats = UnityEngine.Object.FindObjectsOfType<HeroCombat>();
					if (heroCombats == null || heroCombats.Length == 0)
					{
						output.Add("This command can only be used in combat.");
						break;
					}

					// A limit of 0 is accepted. Only negative values are rejected.
					if (num < 0)
					{
						output.Add("Round limit must be greater than 0.");
						break;
					}

					foreach (HeroCombat heroCombat in heroCombats)
					{
						// Simulated combats are left unchanged. Only live ones get the new limit.
						if (!heroCombat.simulate)
							heroCombat.SetRoundLimit(num);
					}
					// The confirmation is printed after the loop, whether or not any live combat
					// received the new limit.
					output.Add("Round limit set to " + num);
				}
				else
				{
					output.Add("Unable to parse param " + param);
				}
				break;

			case "combatspeed":
				// Commas become dots and parsing uses the invariant culture, so "1,5" and "1.5"
				// both give 1.5 on any locale.
				if (float.TryParse(param.Replace(',','.'), System.Globalization.NumberStyles.Any, 
					System.Globalization.CultureInfo.InvariantCulture, out float speed))
				{
					found = true;

					// Valid range is above 0 up to and including 50.
					if (speed <= 0 || speed > 50)
					{
						output.Add("Speed must be between 0 and 50.");
						break;
					}

					game.settings.SetCombatClashSpeed(speed);
					output.Add("Clash speed set to " + speed);
				}
				else
				{
					output.Add("Unable to parse parameter " + param);
				}
				break;

			case "res":
				// Expects "WIDTHxHEIGHT", e.g. "1920x1080". The resolution is always applied
				// windowed.
				string[] elems = param.Split('x');
				// For example, "1280x720" gives width 1280 and height 720, while "1280x720x2"
				// splits into three parts and is ignored.
				if (elems.Length != 2 || !Int32.TryParse(elems[0], out int width) || !Int32.TryParse(elems[1], out int height)) 
					break;
				Screen.SetResolution(width, height, false);
				found = true;
				break;

			case "highlightskills":
				// Flips the static highlight flag on HeroCombat and prints the new state.
				HeroCombat.HighlightUsableSkillsOnTarget = !HeroCombat.HighlightUsableSkillsOnTarget;
				found = true;
				closelog = false;
				output.Add("Highlighting available skills " + (HeroCombat.HighlightUsableSkillsOnTarget ? "on" : "off"));
				break;

			case "checkdlc":

				// DLCInfo is printed first, before the platform check, so it appears even when no
				// platform is initialised.
				output.Add(Game.DLCInfo());

				if (Game.steamInitialized)
				{
					var status = "Steam id=" + Steamworks.SteamClient.SteamId + " name=" + Steamworks.SteamClient.Name;
					output.Add(status);
				}

				if (!Game.steamInitialized && !Game.gogInitialized)
				{
					output.Add("platforms not initialized");
					found = true;
					closelog = false;
					break;
				}

				if (string.IsNullOrEmpty(param) || param == "all")
				{
					// Enum.GetValues lists every DLCVersion value, and each prints with its name,
					// then the Steam app id when Steam is up, then its state.
					foreach (var dlc in Enum.GetValues(typeof(DLCVersion)))
					{
						// On Steam the app id is printed next to each DLC value.
						output.Add(dlc + (Game.steamInitialized ? GeneralSettings.DLCToSteamApp((DLCVersion)dlc).ToString() : "") + ": " + (Game.HasDLC((DLCVersion)dlc) ? "unlocked" : "not available"));
					}
				}
				else
				{
					// A numeric index is cast to DLCVersion without a range check.
					if (Int32.TryParse(param, out int index))
						if(Game.HasDLC((DLCVersion)index))
							output.Add("DLC is INSTALLED");
						else
							output.Add("DLC is NOT AVAILABLE");
					else
						output.Add("Invalid DLC index");
				}

				found = true;
				closelog = false;
				break;

			case "checkachievements":
				// The parameter check ignores case. An invalid word prints the list of valid words
				// and still counts as recognised.
				if (!string.IsNullOrEmpty(param) && 
					param.ToLower() != "locked" && param.ToLower() != "unlocked" && 
					param.ToLower() != "scheduled" && param.ToLower() != "ready")
					output.Add("Invalid parameter. Valid parameters are: locked, unlocked, scheduled, and ready.");
				else
				{
					var list = new List<string>();

					foreach (Achievement achievement in Achievement.GetPool())
					{
						var unlocked = "LOCKED";
						if (achievement.IsUnlocked())
							unlocked = "UNLOCKED";
						else if (achievement.IsScheduled())
							unlocked = "SCHEDULED";

						// "ready" matches both unlocked and scheduled achievements. No argument
						// matches all of them.
						if (string.IsNullOrEmpty(param) || param.ToUpper() == unlocked || 
							(param.ToLower() == "ready" && (unlocked == "UNLOCKED" || unlocked == "SCHEDULED")))
							list.Add(achievement.GetName() + ": " +
								achievement.GetTitle() + ": " +
								unlocked + " (" + (achievement.IsAvailable() ? "available" : "NOT AVAILABLE") + ", " +
								(achievement.IsMatch() ? "BUILD OK" : "BUILD MISMATCH") + ")");
					}

					// Lines are sorted as strings, and since each begins with the achievement
					// name, the list comes out ordered by name.
					list.Sort();

					foreach (string line in list)
					{
						output.Add(line);
					}

					output.Add("Achievements with " + param + " status:" + output.Count);
				}

				found = true;
				closelog = false;
				break;

			case "addgamelog":
				// An empty first word breaks with found false.
				if (string.IsNullOrEmpty(param1))
					break;
				else
				{
					if (paramEntries.Length > 1)
					{
						try
						{
							string message = "";
							// For example, "addgamelog Codex found a map" gives type Codex and the
							// text "found a map ". Empty words from repeated spaces are kept as
							// extra spaces.
							for (int i = 1; i < paramEntries.Length; i++)
								message += paramEntries[i] + " ";

							// Enum.Parse is case-sensitive and throws ArgumentException for an
							// unknown name, which is caught below. The text is every word after
							// the type, each followed by a space.
							GameLogUI.Add((GameLogType)Enum.Parse(typeof(GameLogType), param1), message);
						}
						catch (ArgumentException)
						{
							// The failure is reported as text, and the row is still recognised.
							output.Add("Invalid type. Valid types are: People, Chart, Journal, Codex, Faction and Gear.");
						}
					}
					else
						output.Add("No text parameter has been given. Parameters are: {Log Type} {Log text}");

					found = true;
					closelog = false;
				}
				break;

			case "cleargamelog":
				// Rows are cleared first, then outdated rows are deleted.
				GameLogUI.ClearRows();
				GameLogUI.DeleteOutdatedRows();
				// The row is always recognised, and nothing is printed.
				found = true;
				closelog = false;
				break;
		}

		// Runs after every command, whether it was recognised or not, so the UI reflects any state
		// the case changed.
		game.caravan.InvalidateUI();
		// Only found is returned. closelog and forceclose reach the caller through their ref
		// parameters.
		return found;
	}
}
