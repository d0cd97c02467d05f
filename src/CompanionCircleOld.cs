/*
 * Drives one portrait circle in the companion UI. The constructor finds its child objects under a
 * "Holder" transform, hides the overlays, wires the click callbacks and then calls Update to draw.
 * Setters such as Deploy, Select, Deployable or the ShowButton methods only record flags, so
 * nothing changes on screen until Update runs again; Update also polls the mouse to start a drag.
 * Static state links all circles: the shared drag record and the top and bottom lists set by
 * EnableDrag. A separate drag companion circle follows the mouse, and UpdateActiveDrag must run
 * every frame to move it, finish the drag or animate it back.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class CompanionCircleOld {
	bool top;
	bool visible;
	Character character;
	GameCharacter gameCharacter;
	EmptyCompanionIcon emptyCompanionIcon;
	bool draggable;

	/// <summary>
	/// One drag record shared by every circle holds the drag settings, callbacks and progress.
	/// CheckDrag refuses to start while it is active, so only one drag runs at a time.
	/// </summary>
	static CompanionDrag drag;
	/// <summary>
	/// Each TooltipInitialize call takes the next value, so each initialized circle gets a distinct
	/// link id "CompanionCircle"+circleIdx. circleIdx stays 0 until that call.
	/// </summary>
	static int circleIdxCount;
	int circleIdx;

	GameObject root;
	GameObject holder;
	Button button;
	GameObject mask;
	Image border;
	GameObject heroSlot;
	GameObject companionSlot;
	GameObject backPlayer;
	GameObject backEnemy;
	Image icon;
	Image iconGray;
	GameObject shadow;
	GameObject shadow2;
	GameObject shadowHover;
	GameObject shadowSelect;
	GameObject shadowWounded;
	GameObject deployChain;
	GameObject deployBlueSword;
	GameObject deployYellowSword;
	TextMeshProUGUI title;
	public ButtonUI buttonInfo;
	public ButtonUI buttonDefend;
	public ButtonUI buttonBanter;
	public ButtonUI buttonHealthy;
	public ButtonUI buttonCompReset;
	public ButtonUI buttonWounded;

	/// <summary>
	/// These lists are assigned by EnableDrag. FindNearCompanionCircle, IsTopCircle, IsBottomCircle
	/// and FindByCharacter iterate them, so those calls depend on EnableDrag having run first.
	/// </summary>
	static List<CompanionCircleOld> topCircles;
	static List<CompanionCircleOld> bottomCircles;

	Action<CompanionCircleOld> circleClick;
	Action<CompanionCircleOld> infoClick;
	Action<CompanionCircleOld> defendClick;
	Action<CompanionCircleOld> banterClick;
	Action<CompanionCircleOld> healthyClick;
	Action<CompanionCircleOld> compResetClick;
	Action<CompanionCircleOld> woundedClick;
	Tooltip tooltip;
	string uiName;
	Sprite iconimg;
	Sprite icongrayimg;
	bool deployed;
	bool selected;
	bool deployable;
	bool removable;
	bool alreadyDeployed;
	bool mustDeploy;
	bool showTitle;
	bool showButtonInfo;
	bool showButtonDefend;
	bool showButtonBanter;
	bool showButtonHealthy;
	bool showButtonCompReset;
	bool showButtonWounded;
	bool showCircleTooltip;

	/// <summary>
	/// root must hold a "Holder" child containing Border, Mask (with the slot, back, icon, shadow
	/// and deploy children), Button, Title and the six ButtonUI children. Transform.Find returns
	/// null for a missing child, and the following .gameObject or GetComponent call then throws.
	/// </summary>
	public CompanionCircleOld (GameObject root, Character character = null, Action<CompanionCircleOld> circleClick = null, Action<CompanionCircleOld> infoClick = null, Action<CompanionCircleOld> defendClick = null, Action<CompanionCircleOld> banterClick = null, Action<CompanionCircleOld> compResetClick = null, Action<CompanionCircleOld> healthyClick = null, Action<CompanionCircleOld> woundedClick = null) {
		this.root = root;
		holder = root.transform.Find("Holder").gameObject;

		this.character = character;
		this.circleClick = circleClick;
		this.infoClick = infoClick;
		this.defendClick = defendClick;
		this.banterClick = banterClick;
		this.compResetClick = compResetClick;
		this.healthyClick = healthyClick;
		this.woundedClick = woundedClick;

		deployed = false;
		selected = false;
		mustDeploy = false;
		alreadyDeployed = false;
		deployable = true;
		removable = true;
		draggable = false;
		showTitle = false;
		showCircleTooltip = false;
		showButtonInfo = true;
		showButtonDefend = true;
		showButtonBanter = false;
		showButtonCompReset = false;
		showButtonHealthy = false;
		showButtonWounded = false;
		emptyCompanionIcon = EmptyCompanionIcon.None;

		// Show only touches holder, which is already assigned above, so it can run before the
		// other children are looked up. A circle with no character starts hidden.
		Show(character != null);

		border = holder.transform.Find("Border").GetComponent<Image>();

		mask = holder.transform.Find("Mask").gameObject;
		heroSlot = mask.transform.Find("HeroSlot").gameObject;
		companionSlot = mask.transform.Find("CompanionSlot").gameObject;
		backPlayer = mask.transform.Find("BackPlayer").gameObject;
		backEnemy = mask.transform.Find("BackEnemy").gameObject;
		icon = mask.transform.Find("Icon").GetComponent<Image>();
		iconGray = mask.transform.Find("IconGray").GetComponent<Image>();
		shadow = mask.transform.Find("Shadow").gameObject;
		shadow2 = mask.transform.Find("Shadow2").gameObject;
		shadowHover = mask.transform.Find("ShadowHover").gameObject;
		shadowSelect = mask.transform.Find("ShadowSelect").gameObject;
		shadowWounded = mask.transform.Find("ShadowWounded").gameObject;
		deployChain = mask.transform.Find("DeployChain").gameObject;
		deployBlueSword = mask.transform.Find("DeployBlueSword").gameObject;
		deployYellowSword = mask.transform.Find("DeployYellowSword").gameObject;
		heroSlot.SetActive(false);
		companionSlot.SetActive(false);
		shadow.SetActive(false);
		shadow2.SetActive(false);
		shadowHover.SetActive(false);
		shadowSelect.SetActive(false);
		shadowWounded.SetActive(false);
		deployChain.SetActive(false);
		deployBlueSword.SetActive(false);
		deployYellowSword.SetActive(false);
		iconGray.gameObject.SetActive(false);

		button = holder.transform.Find("Button").GetComponent<Button>();

		button.onClick.AddListener(() => CircleClick());

		title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
		title.text = "";

		buttonInfo = holder.transform.Find("ButtonInfo").GetComponent<ButtonUI>();
		buttonInfo.SetClickMethod(infoClick, this);

		buttonDefend = holder.transform.Find("ButtonDefend").GetComponent<ButtonUI>();
		buttonDefend.SetClickMethod(defendClick, this);
		// In toggle mode the selected state stands for Evade; SetDefendType selects it, and
		// TooltipInitialize gives it a separate selected tooltip.
		buttonDefend.SetToggleMode(toggle: true);

		buttonBanter = holder.transform.Find("ButtonBanter").GetComponent<ButtonUI>();
		buttonBanter.SetClickMethod(banterClick, this);

		buttonCompReset = holder.transform.Find("ButtonCompReset").GetComponent<ButtonUI>();
		buttonCompReset.SetClickMethod(compResetClick, this);

		buttonHealthy = holder.transform.Find("ButtonHealthy").GetComponent<ButtonUI>();
		buttonHealthy.SetClickMethod(healthyClick, this);

		buttonWounded = holder.transform.Find("ButtonWounded").GetComponent<ButtonUI>();
		buttonWounded.SetClickMethod(woundedClick, this);

		// Update returns at once while the circle is hidden, so a circle built without a character
		// draws nothing more here.
		Update();
	}

	/// <summary>
	/// Each call consumes a new index and adds another tooltip link. Update refreshes only the link
	/// for the latest index, so this should run once per circle.
	/// </summary>
	public void TooltipInitialize (Tooltip tooltip, string uiName) {
		this.tooltip = tooltip;
		this.uiName = uiName;

		circleIdx = circleIdxCount++;

		tooltip.AddLink(uiName, "CompanionCircle"+circleIdx, "", root, button.gameObject);

		buttonInfo.InitializeTooltip(uiName);
		buttonInfo.UpdateTooltip(Tooltip.GetDescription("CharacterInfoButton"));

		buttonDefend.InitializeTooltip(uiName);
		buttonDefend.UpdateTooltip(Tooltip.GetDescription("CharacterBlockButton"));
		buttonDefend.UpdateSelectedTooltip(Tooltip.GetDescription("CharacterEvadeButton"));

		buttonBanter.InitializeTooltip(uiName);
		buttonBanter.UpdateTooltip(Tooltip.GetDescription("CharacterBanterButton"));

		buttonCompReset.InitializeTooltip(uiName);
		buttonCompReset.UpdateTooltip(Tooltip.GetDescription("CharacterPerkReset"));
	}

	string GetCharacterUID () {
		if (!character)
			return "";

		return character.GetUID();
	}

	public void Show (bool show = true) {
		visible = show;
		holder.SetActive(show);
	}

	public bool IsVisible () {
		return visible;
	}

	/// <summary>
	/// Unwraps the game character; null yields an empty circle that shows the given placeholder.
	/// </summary>
	public void SetGameCharacter (GameCharacter gchar, EmptyCompanionIcon emptyCompanionIcon = EmptyCompanionIcon.None) {
		if (gchar != null)
			SetCharacter(gchar.character, emptyCompanionIcon);
		else
			SetCharacter(null, emptyCompanionIcon);
	}

	/// <summary>
	/// With no character, the circle stays visible only when a Hero or Companion placeholder is
	/// requested, and Update then shows just that slot. Otherwise gameCharacter is fetched here so
	/// Update's wound checks can use it.
	/// </summary>
	public void SetCharacter (Character character = null, EmptyCompanionIcon emptyCompanionIcon = EmptyCompanionIcon.None) {
		this.character = character;
		this.emptyCompanionIcon = emptyCompanionIcon;

		if (!character) {
			Show(emptyCompanionIcon != EmptyCompanionIcon.None);
			Update();
			return;
		}

		Show();

		gameCharacter = character.GetGameCharacter();

		UpdateIcon(character.GetIcon(), character.GetIconGray());
		SetDefendType(character.GetDefendType());

		Update();
	}

	/// <summary>
	/// Evade selects the defend toggle; any other defend type deselects it.
	/// </summary>
	public void SetDefendType (DefendType defendType) {
		buttonDefend.Select(defendType==DefendType.Evade);
	}

	public void SetPosition (Vector3 pos) {
		holder.transform.position = pos;
	}

	public Vector3 GetPosition () {
		return holder.transform.position;
	}

	public GameObject GetRoot () {
		return root;
	}
	public GameObject GetHolder () {
		return holder;
	}

	public Button GetButton () {
		return button;
	}

	public Character GetCharacter () {
		return character;
	}

	public GameCharacter GetGameCharacter () {
		return gameCharacter;
	}

	void CircleClick () {
		if (circleClick != null)
			circleClick(this);
	}

	public void UpdateIcon (Sprite iconimg, Sprite icongrayimg) {
		this.iconimg = iconimg;
		this.icongrayimg = icongrayimg;
		Game.UpdateSprite(icon, iconimg);
		Game.UpdateSprite(iconGray, icongrayimg);
	}

	public Sprite GetIcon () {
		return iconimg;
	}

	/// <summary>
	/// These flag setters take effect only on the next Update.
	/// </summary>
	public void Deploy (bool deployed) {
		this.deployed = deployed;
	}

	public void Select (bool selected) {
		this.selected = selected;
	}

	public void Deployable (bool deployable) {
		this.deployable = deployable;
	}

	public void Removable (bool removable) {
		this.removable = removable;
	}

	public void AlreadyDeployed (bool alreadyDeployed) {
		this.alreadyDeployed = alreadyDeployed;
	}

	public void MustDeploy (bool mustDeploy) {
		this.mustDeploy = mustDeploy;
	}

	/// <summary>
	/// Unlike the flag setters, ShowBorder and the slot methods change the scene immediately.
	/// </summary>
	public void ShowBorder (bool show) {
		border.gameObject.SetActive(show);
	}

	public void ShowHeroSlot (bool show) {
		heroSlot.SetActive(show);
	}
	public void ShowCompanionSlot (bool show) {
		companionSlot.SetActive(show);
	}

	public void ShowCircleTooltip (bool show = true) {
		showCircleTooltip = show;
	}

	public void ShowTitle (bool show = true) {
		showTitle = show;
	}

	public void ShowButtonInfo (bool show = true) {
		showButtonInfo = show;
	}

	public void ShowButtonDefend (bool show = true) {
		showButtonDefend = show;
	}

	public void ShowButtonBanter (bool show = true) {
		showButtonBanter = show;
	}
	
	public void ShowButtonCompReset (bool show = true) {
		showButtonCompReset = show;
	}

	public void ShowButtonHealthy (bool show=true) {
		showButtonHealthy = false;
	}

	public void ShowButtonWounded (bool show=true) {
		showButtonWounded = false;
	}

	/// <summary>
	/// The title text changes now, but the title object is shown or hidden only by Update.
	/// </summary>
	public void SetTitle (string str) {
		title.text = str;
		ShowTitle();
	}

	public void SetTitleFromRole () {
		if (!character)
			return;

		RoleType roleType = Game.game.caravan.role.GetRole(character);
		SetTitle(Role.GetName(roleType));
	}

	/// <summary>
	/// minMoveDistance is measured in mouse pixels from the press point: the drag icon starts
	/// following only after the cursor moves more than 15. A drop target counts only within 50
	/// units (nearDistance). dragFinishCallback is invoked without a null check, so it must be
	/// given.
	/// </summary>
	public static void EnableDrag (CompanionCircleOld dragCompanion, List<CompanionCircleOld> _topCircles, List<CompanionCircleOld> _bottomCircles, Func<CompanionCircleOld, bool> dragFinishCallback, Action<CompanionCircleOld> dragStartCallback=null, Action<CompanionCircleOld> dragUpdateCallback=null) {
		drag.enabled = true;
		drag.minMoveDistance = 15;
		drag.nearDistance = 50;
		drag.dragCompanion = dragCompanion;
		drag.dragStartCallback = dragStartCallback;
		drag.dragFinishCallback = dragFinishCallback;
		drag.dragUpdateCallback = dragUpdateCallback;

		dragCompanion.InitDragCompanion();

		topCircles = _topCircles;
		bottomCircles = _bottomCircles;
	}

	public static void DisableDrag () {
		drag.enabled = false;
	}

	/// <summary>
	/// Scans both lists for the circle closest to the drag companion, starting from a bound of
	/// 65536. The out value is always the nearest circle found, but the result is true only within
	/// nearDistance. For example, nearest at 40 returns true, and nearest at 60 returns false with
	/// the circle still set. Ties keep the earlier circle, top before bottom, and empty lists give
	/// null and false.
	/// </summary>
	public static bool FindNearCompanionCircle (out CompanionCircleOld nearCompanion) {
		float nearDist = 65536;
		nearCompanion = null;

		foreach (CompanionCircleOld tc in topCircles) {
			float dist = Vector3.Distance(tc.GetPosition(), drag.dragCompanion.GetPosition());
			if (dist < nearDist) {
				nearDist = dist;
				nearCompanion = tc;
			}
		}

		foreach (CompanionCircleOld bc in bottomCircles) {
			float dist = Vector3.Distance(bc.GetPosition(), drag.dragCompanion.GetPosition());
			if (dist < nearDist) {
				nearDist = dist;
				nearCompanion = bc;
			}
		}

		return (nearDist < drag.nearDistance);
	}

	public bool IsTopCircle () {
		foreach (CompanionCircleOld tc in topCircles)
			if (tc==this)
				return true;

		return false;
	}

	public bool IsBottomCircle () {
		foreach (CompanionCircleOld bc in bottomCircles)
			if (bc==this)
				return true;

		return false;
	}

	/// <summary>
	/// Returns the first match in the chosen list. Passing null matches the first circle that holds
	/// no character.
	/// </summary>
	public static CompanionCircleOld FindByCharacter (Character character, bool topchar) {
		if (topchar) {
			foreach (CompanionCircleOld tc in topCircles)
				if (tc.GetCharacter() == character)
					return tc;
		}
		else {
			foreach (CompanionCircleOld bc in bottomCircles)
				if (bc.GetCharacter() == character)
					return bc;
		}
		return null;
	}

	/// <summary>
	/// Strips the drag companion down to its icon by hiding the tooltip, title, all buttons and the
	/// border.
	/// </summary>
	void InitDragCompanion () {
		ShowCircleTooltip(false);
		ShowTitle(false);
		ShowButtonInfo(false);
		ShowButtonDefend(false);
		ShowButtonBanter(false);
		ShowButtonCompReset(false);
		ShowButtonHealthy(false);
		ShowButtonWounded(false);
		ShowBorder(false);
	}

	public void SetTop (bool top) {
		this.top = top;
	}

	/// <summary>
	/// Polled from outside; a selected border animates only if this runs every frame. A hidden
	/// circle is skipped entirely.
	/// </summary>
	public void Update () {
		if (!visible)
			return;

		if (!character) {
			heroSlot.SetActive(emptyCompanionIcon==EmptyCompanionIcon.Hero);
			companionSlot.SetActive(emptyCompanionIcon==EmptyCompanionIcon.Companion);
			backPlayer.SetActive(false);
			backEnemy.SetActive(false);
			shadow.SetActive(false);
			shadow2.SetActive(false);
			shadowHover.SetActive(false);
			shadowSelect.SetActive(false);
			shadowWounded.SetActive(false);
			deployChain.SetActive(false);
			deployBlueSword.SetActive(false);
			deployYellowSword.SetActive(false);
			icon.gameObject.SetActive(false);
			iconGray.gameObject.SetActive(false);
			buttonInfo.Visible(false);
			buttonDefend.Visible(false);
			buttonBanter.Visible(false);
			buttonCompReset.Visible(false);
			buttonHealthy.Visible(false);
			buttonWounded.Visible(false);
			return;
		}

		title.gameObject.SetActive(showTitle);
		buttonInfo.Visible(showButtonInfo);
		buttonDefend.Visible(showButtonDefend);
		buttonBanter.Visible(showButtonBanter);
		buttonCompReset.Visible(showButtonCompReset);
		buttonBanter.Enable(!character.IsHireling());
		buttonCompReset.Enable(!character.IsHireling());
		buttonHealthy.Visible(showButtonHealthy);
		buttonWounded.Visible(showButtonWounded);

		// noUse means locked (not removable). deployNeeded means removable, not yet deployed and
		// required, which shows the blue sword. disableUse means removable and already deployed,
		// which shows the yellow sword. For example, removable=false gives the chain and shadow,
		// and neither sword shows.
		bool noUse = !removable;
		bool deployNeeded = removable && !alreadyDeployed && mustDeploy;
		bool disableUse = removable && alreadyDeployed;
		// A missing gameCharacter is treated as unwounded.
		bool wounded = (gameCharacter != null && !gameCharacter.IsMaxHealth());
		bool severeWound = (gameCharacter != null && gameCharacter.IsSeverelyWounded());
		bool mortalWound = (gameCharacter != null && gameCharacter.IsMortallyWounded());

		// The first matching case wins: a hireling that does not fight outranks wounds, the worst
		// wound comes first, then unavailability, lock, must-deploy and deployed.
		if (tooltip && showCircleTooltip) {
			string linkDesc = "";
			if (character.IsHirelingNoFight())
				linkDesc = "CombatDeploymentCompHirelingNoFight";
			else if (mortalWound)
				linkDesc = "CombatDeploymentCompMortallyW";
			else if (severeWound)
				linkDesc = "CombatDeploymentCompSeverelyW";
			else if (wounded)
				linkDesc = "CombatDeploymentCompWounded";
			else if (!deployable)
				linkDesc = "CombatDeploymentCompNotAvailable";
			else if (noUse)
				linkDesc = "CombatDeploymentCompLocked";
			else if (deployNeeded)
				linkDesc = "CombatDeploymentMustDeploy";
			else if (disableUse)
				linkDesc = "CombatDeploymentCompDeployed";
			else
				linkDesc = "CombatDeploymentDefault";
			tooltip.UpdateLink("CompanionCircle"+circleIdx, Tooltip.GetDescription(linkDesc));
		}

		heroSlot.SetActive(false);
		companionSlot.SetActive(false);
		backPlayer.SetActive(character!=null && !character.enemy);
		backEnemy.SetActive(character!=null && character.enemy);
		shadow.SetActive(noUse);
		// The general dimming shadow is suppressed while the wounded shadow shows.
		shadow2.SetActive((!deployable || alreadyDeployed || mustDeploy) && !wounded);
		shadowWounded.SetActive(wounded);
		deployChain.SetActive(noUse);
		deployBlueSword.SetActive(deployNeeded);
		deployYellowSword.SetActive(disableUse);

		// Alpha pulses between 0.2 and 1.0 (0.6 ± 0.4), with a period of 2π/7.5, about 0.84 s.
		if (selected)
			border.color = new Color(1, 1, 1, 0.6f + 0.4f * Mathf.Sin(7.5f * Time.time));
		else
			border.color = new Color(1, 1, 1);

		// Deployable circles show the colour icon and others the gray one; alreadyDeployed or
		// mustDeploy force the colour icon.
		bool iconEnable = deployable;
		bool iconGrayEnable = !deployable;
		float alpha = 1f;

		if (alreadyDeployed || mustDeploy) {
			iconEnable = true;
			iconGrayEnable = false;
			alpha = 0.5f;
		}

		icon.gameObject.SetActive(iconEnable);
		iconGray.gameObject.SetActive(iconGrayEnable);
		iconGray.color = new Color(1, 1, 1, alpha);

		// Drags start from Update, so only a circle updated on the frame the button goes down can
		// begin one.
		CheckDrag();
	}

	/// <summary>
	/// Requires a top circle, drag enabled, a character, deployable, and SetDraggable(true).
	/// </summary>
	bool IsDraggable () {
		if (!IsTop())
			return false;

		if (!drag.enabled)
			return false;

		if (!character)
			return false;

		if (!deployable)
			return false;

		return draggable;
	}

	public void SetDraggable (bool draggable) {
		this.draggable = draggable;
	}

	/// <summary>
	/// Acts only on the frame the left button is pressed over this circle's button while it has an
	/// icon. It copies this circle's position and character onto the drag companion, then fires the
	/// start callback.
	/// </summary>
	void CheckDrag () {
		if (!IsDraggable())
			return;

		if (drag.active || !Input.GetMouseButtonDown(0))
			return;

		if (Game.game.IsMouseOverUI(GetRoot(), GetButton().gameObject) && GetIcon() && !drag.active) {
			drag.StartDrag(this);

			drag.startmousepos = Input.mousePosition;
			drag.dragCompanion.SetPosition(GetPosition());
			drag.dragCompanion.SetCharacter(GetCharacter());

			if (drag.dragStartCallback != null)
				drag.dragStartCallback(this);
		}
	}

	/// <summary>
	/// The finish callback receives selectCompanion. A false result sets jumpback, so
	/// UpdateActiveDrag animates the drag companion home instead of hiding it.
	/// </summary>
	static bool DragFinish () {
		drag.finish = true;

		bool success = drag.dragFinishCallback(drag.selectCompanion);

		drag.jumpback = !success;

		return success;
	}

	/// <summary>
	/// Does nothing unless a drag is active; otherwise it ends the drag and hides the drag
	/// companion.
	/// </summary>
	public static void DeactiveDrag () {
		if (!drag.active)
			return;

		drag.active = false;
		drag.dragCompanion.Show(false);
	}

	/// <summary>
	/// On button release, DragFinish runs; success hides the drag companion at once. A release
	/// before any movement still counts as a drop.
	/// </summary>
	public static void UpdateActiveDrag () {
		if (!drag.enabled)
			return;

		if (drag.active && !drag.finish) {
			if (Input.GetMouseButtonUp(0) && DragFinish())
				DeactiveDrag();
		}

		if (!drag.active)
			return;

		// After a failed drop, the drag companion glides back to its source circle and is hidden
		// once within 1 unit.
		if (drag.jumpback) {
			drag.dragCompanion.SetPosition(Game.SmoothVector(drag.dragCompanion.GetPosition(), drag.selectCompanion.GetPosition(), 0.04f, float.PositiveInfinity));
			if (Vector3.Distance(drag.dragCompanion.GetPosition(), drag.selectCompanion.GetPosition()) < 1)
				DeactiveDrag();

			return;
		}

		// The offset from the press point is added to the source circle's position. For example, a
		// press at (100,200) and a cursor at (130,210) give a distance of about 31.6 > 15, so
		// moved is set and the icon sits at source + (30,10).
		Vector3 relmove = Input.mousePosition - drag.startmousepos;
		if (Vector3.Distance(Input.mousePosition, drag.startmousepos) > drag.minMoveDistance)
			drag.moved = true;

		if (drag.moved) {
			drag.dragCompanion.Show();
			drag.dragCompanion.SetPosition(drag.selectCompanion.GetPosition() + relmove);

			if (drag.dragUpdateCallback != null)
				drag.dragUpdateCallback(drag.selectCompanion);
		}
	}

	bool IsTop () {
		return top;
	}
}
