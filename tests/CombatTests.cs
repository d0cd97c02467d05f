/*
 * Plays combat scenes from a fresh new game and checks both the game state and the printed UI
 * tree. The tests act only through keys, clicks, drags and developer-console rows. Each test
 * starts with GameRun.NewGame, feeds commands through Command, and then polls with
 * GameRun.RunUntil for a status or phase before acting, because screens appear some frames after
 * the input. Hero-combat tests wait for deployment, place or pick on board fields, and step frames
 * until the combat object is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
	// Types a row into the developer console; commands that leave it open are closed with the key again.
	private static void Command(string row, bool close = false)
	{
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText(row);
		// Typing waits one frame per character plus two, so the whole row has reached the field
		// before Return submits it.
		Player.Run(row.Length + 2);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		// With close false, the console key is not pressed again, so the console is left in
		// whatever state the command put it in.
		if (!close) return;
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
	}

	/// <summary>
	/// UIHost.Find returns null for a missing path, and GetComponent returns null without a Button;
	/// either way, reading interactable throws rather than giving false.
	/// </summary>
	private static bool Enabled(string path) => UIHost.Find(path).GetComponent<Button>().interactable;

	[Fact]
	public void ClickingAFieldSelectsAndStrikesTheBanditOnIt()
	{
		GameRun.NewGame();
		Command("combat Bandits Party", true);
		// The combat row does not open the board at once, so deployment is waited for up to 600
		// frames; the 30 frames after it let the deploy UI appear before its button is clicked.
		Assert.True(GameRun.RunUntil(() => Game.game.herocombat != null && Game.game.herocombat.status == CombatStatus.PlayerDeployment, 600), "no deployment");
		Player.Run(30);
		Assert.True(UIHost.Click("DeployBeginFight(Clone)/Holder/Button"));
		HeroCombat hc = Game.game.herocombat;
		// hc is captured once, so the wait watches this combat; it holds when the player must act
		// at the start of a turn.
		Assert.True(GameRun.RunUntil(() => hc.IsNeedPlayerInput() && hc.status == CombatStatus.TurnStart, 600), "no turn");
		// Alpha1 chooses the first skill slot, the skill the last assert expects to read as
		// Strike.
		Player.PressKey(KeyCode.Alpha1);
		Player.Run(5);
		// The first click on the bandit's field picks him, the second strikes (a hit or a miss).
		CombatPosition target = hc.allPos.Find(p => p.availByType && hc.GetCharacterAtPosition(p) != null);
		// The +1 turns the list's 0-based index into the path's numbering, in which the board's
		// first field is #1, as in the drag test below.
		string field = "CombatBoard/Field(Clone)#" + (Object.FindObjectOfType<CombatBoard>().boardFields.IndexOf(target.field) + 1);
		Assert.True(UIHost.Click(field));
		Player.Run(1);
		// After one click the status is still TurnStart, because that click only selected the
		// target.
		Assert.Equal(CombatStatus.TurnStart, hc.status);
		// The full sheets are inverted: on the player's turn the left one shows the picked bandit.
		Player.PressKey(HotKey.CombatSheet);
		Player.Run(5);
		// Print lists each object by path, with its text in quotes, so this matches the left
		// sheet's name label.
		Assert.Contains("Full/CharUI2-SmallLeft/labelName \"Bandit\"", UIHost.Print());
		// The sheet key toggles, so this second press closes the sheets before the field is
		// clicked again.
		Player.PressKey(HotKey.CombatSheet);
		Player.Run(5);
		Assert.True(UIHost.Click(field));
		// On failure the whole printed tree becomes the message, showing what the log held
		// instead.
		Assert.True(GameRun.RunUntil(() => UIHost.Print().Contains(" with Strike"), 300), UIHost.Print());
	}

	[Fact]
	public void AnEventFightIsDeployedByDragWonAndItsVictoryStepPays()
	{
		GameRun.NewGame();
		// Two characters join first, so the deploy holder offers the two icons dragged below.
		Command("character char-companion", true);
		Command("character char-drover", true);
		Command("event ev-bandits", true);
		Player.Run(30);
		// Money is read before the fight so the Victory step's payment can be checked as a
		// difference.
		int money = Game.game.caravan.GetProperty(Prop.Money), overflows = 0;
		// A blank decal spawns no chain of blank child decals.
		Application.LogCallback count = (text, stack, type) => { if (text == "Decale child overflow") overflows++; };
		Application.logMessageReceived += count;
		Assert.True(UIHost.Click("Fight them."));
		Assert.True(GameRun.RunUntil(() => Game.game.herocombat != null && Game.game.herocombat.status == CombatStatus.PlayerDeployment, 600), "no deployment");
		Player.Run(30);
		// Before any icon is placed, the begin button is off and its Inactive overlay is shown.
		Assert.False(Game.game.herocombat.IsBeginCombatEnabled());
		Assert.True(UIHost.Find("DeployBeginFight(Clone)/Holder/Button/Inactive").activeSelf);
		// The count after each drag confirms that the drop placed a character: 1 after the first
		// drag, 2 after the second.
		Assert.True(UIHost.Drag("DeploySelectHolder(Clone)/Left/CharacterIconHolder/1", "CombatBoard/Field(Clone)#1"));
		Assert.Equal(1, Game.game.herocombat.CountPlayerCharacters());
		// The second icon is deployed by its own drag, beside the first.
		Assert.True(UIHost.Drag("DeploySelectHolder(Clone)/Left/CharacterIconHolder/2", "CombatBoard/Field(Clone)#2"));
		Assert.Equal(2, Game.game.herocombat.CountPlayerCharacters());
		Assert.True(UIHost.Click("DeployBeginFight(Clone)/Holder/Button"));
		// These flags are gathered across the loop's frames; banners keeps the largest number of
		// round banners seen on one printed screen.
		bool enemyActed = false;
		bool secondRound = false;
		int banners = 0;
		// The player picks the first skill he can use, a target (Tab) and uses it (Space); the AI
		// plays the bandits.
		bool over = GameRun.RunUntil(() =>
		{
			HeroCombat hc = Game.game.herocombat;
			// Once the combat object is gone, the fight is over, and success then needs the game
			// back in the Playing phase.
			if (hc == null) return Game.phase == GamePhase.Playing;
			// A stepping character that needs no player input yet has a skill selected means the
			// AI chose one.
			if (hc.stepChar != null && !hc.IsNeedPlayerInput() && hc.selectSkill != null) enemyActed = true;
			// Each round's banner is gone (about 2 s) before the next round's comes up.
			if (Time.frameCount % 30 == 0)
			{
				string screen = UIHost.Print();
				secondRound |= screen.Contains("Round 2.");
				banners = System.Math.Max(banners, screen.Split("textRounds \"ROUND ").Length - 1);
			}
			if (hc.IsNeedPlayerInput() && hc.status == CombatStatus.TurnStart)
			{
				int skill = 1;
				while (Time.frameCount % 20 == 0 && skill < 5 && !Enabled("Closed/Left/Skills/Skill" + skill)) skill++;
				if (Time.frameCount % 20 == 0) Player.PressKey(hc.selectSkill == null ? KeyCode.Alpha0 + skill : KeyCode.Tab);
				// Space comes 10 frames after the select or Tab press, so each action is a choice
				// followed by a use.
				if (Time.frameCount % 20 == 10) Player.PressKey(KeyCode.Space);
			}
			return false;
		}, 4000);
		// 4000 frames bound the whole fight; the message names the status if the combat object
		// still exists.
		Assert.True(over, "combat not over, status " + Game.game.herocombat?.status);
		Assert.True(enemyActed, "the AI never chose a skill");
		Assert.True(secondRound, "one round only");
		// Round 2 seen together with never more than one banner on screen means the first banner
		// left before the second came.
		Assert.Equal(1, banners);
		// The board object is destroyed once the combat ends.
		Assert.Null(Object.FindObjectOfType<CombatBoard>());
		Application.logMessageReceived -= count;
		Assert.Equal(0, overflows);
		// The event comes back with its Victory step, whose action has paid the coins.
		Player.Run(10);
		Assert.Contains("Victory / The bandits flee.", UIHost.Print());
		// The Victory step's action added exactly 15 coins to the amount read before the fight.
		Assert.Equal(money + 15, Game.game.caravan.GetProperty(Prop.Money));
		Assert.True(UIHost.Click("End"));
		Player.Run(5);
		Assert.False(Game.game.IsActiveEvent());
	}

	[Fact]
	public void CombatCommandRejectsAnUnknownTemplate()
	{
		GameRun.NewGame();
		// Nobody matches no template, so no combat opens and the phase stays Playing.
		Command("combat Nobody Party", true);
		Player.Run(30);
		Assert.False(Game.game.IsActiveHeroCombat());
		Assert.Equal(GamePhase.Playing, Game.phase);
	}

	[Fact]
	public void CrewCombatIsOpenedFoughtThroughItsRoundsAndEnded()
	{
		GameRun.NewGame();
		Command("crewcombat Bandits", true);
		Player.Run(30);
		Assert.True(Game.game.crewCombat.IsRunning());
		Assert.Equal(CrewCombatStatus.Open, Game.game.crewCombat.GetStatus());
		string screen = UIHost.Print();
		Assert.Contains("Choices/Flee/Button [Button] \"Flee\"", screen);
		// Fight moves the status from Open to OpenGoal, and choosing the first goal entry then
		// starts Fight at round 1 of 3.
		Assert.True(UIHost.Click("Holder/Open/Choices/Fight/Button"));
		Player.Run(10);
		Assert.Equal(CrewCombatStatus.OpenGoal, Game.game.crewCombat.GetStatus());
		Assert.True(UIHost.Click("Holder/Open/Goals/GoalEntry(Clone)/Holder/Button"));
		Player.Run(30);
		Assert.Equal(CrewCombatStatus.Fight, Game.game.crewCombat.GetStatus());
		Assert.Contains("Fight/Round \"Round 1/3\"", UIHost.Print());
		// Each round, the aftermath and the end are taken with the execute button, once the animations have played.
		bool aftermath = false;
		Assert.True(GameRun.RunUntil(() =>
		{
			// Click's result is ignored, so frames where the execute button is absent or inactive
			// just pass.
			if (Time.frameCount % 30 == 0) UIHost.Click("Holder/Fight/ButtonExecute");
			aftermath |= Game.game.crewCombat.IsAftermath();
			// The loop ends only when the crew combat has stopped and its UI object has also left
			// the tree.
			return !Game.game.crewCombat.IsRunning() && !UIHost.Print().Contains("CrewCombatUI(Clone)");
		}, 3000), "crew combat not over, status " + Game.game.crewCombat.GetStatus() + "\n" + UIHost.Print());
		// aftermath is read on every frame, so it passes if the aftermath stage showed on at least
		// one of them.
		Assert.True(aftermath);
	}

	[Fact]
	public void GameOverWithoutSavesOffersOnlyTheMainMenu()
	{
		GameRun.NewGame();
		// gameover is sent without close, so the console key is not pressed a second time.
		Command("gameover");
		Player.Run(30);
		// The fresh data folder holds no saves, so both load buttons are off and only the
		// main-menu button works.
		Assert.True(Enabled("GameOverUI(Clone)/Holder/Back/ButtonMainMenu"));
		Assert.False(Enabled("GameOverUI(Clone)/Holder/Back/ButtonLoadDaily"));
		Assert.False(Enabled("GameOverUI(Clone)/Holder/Back/ButtonLoadLeftSettlement"));
		Assert.True(UIHost.Click("GameOverUI(Clone)/Holder/Back/ButtonMainMenu"));
		Assert.True(GameRun.RunUntil(() => Game.game.caravan.IsOpenUI(MenuType.MainMenu), 600), "no main menu");
	}

	[Fact]
	public void PassingTheLastDayOpensTheTimeLimit()
	{
		GameRun.NewGame();
		// Day 7201 followed by one camp day moves the calendar far enough for the time-limit
		// screen awaited below.
		Command("day 7201", true);
		Command("campdays 1", true);
		Assert.True(GameRun.RunUntil(() => UIHost.Print().Contains("TimeLimitUI(Clone)"), 600), "no time limit screen");
		Assert.True(UIHost.Click("TimeLimitUI(Clone)/Holder/Back/ButtonContinue"));
		Player.Run(10);
		// Continuing sets the static reachMaxDaysPass and switches the leader's ambition to
		// Freeplay.
		Assert.True(Game.reachMaxDaysPass);
		Assert.Equal(AmbitionType.Freeplay, Game.game.leader.GetAmbitionType());
		Assert.DoesNotContain("TimeLimitUI(Clone)", UIHost.Print());
		// The static no-achievement mode is set back to false here, so later tests do not start
		// with it.
		Game.SetNoAchievementMode(false);
	}
}
