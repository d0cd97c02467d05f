using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The healthy or the wounded circle of a crew combat group: the group's icon, gray while that
/// part of the group stays out of the fight, in a healthy or wounded frame. Clicking it on an armed
/// player group during the fight sends that part in or pulls it out.
/// </summary>
public class CrewCircle
{
	static Sprite healthyFrame;
	static Sprite woundedFrame;

	CrewCircleGroup circleGroup;
	bool healthy;
	GameObject holder;
	Image icon;
	Button button;

	public CrewCircle(CrewCircleGroup circleGroup, GameObject holder, bool healthy)
	{
		this.circleGroup = circleGroup;
		this.holder = holder;
		this.healthy = healthy;
		icon = holder.transform.Find("Icon").GetComponent<Image>();
		holder.transform.Find("Frame").GetComponent<Image>().sprite = healthy ? healthyFrame : woundedFrame;
		button = holder.GetComponent<Button>();
		button.onClick.AddListener(Click);
	}

	public static void LoadIcons()
	{
		healthyFrame = Game.LoadSprite("CrewCombat/Circles/", "circle-healthy");
		woundedFrame = Game.LoadSprite("CrewCombat/Circles/", "circle-wounded");
	}

	void Click()
	{
		CrewCombatGroup ccg = circleGroup.crewCombatGroup;
		if (ccg == null || !button.interactable)
			return;
		Game.game.sound.ClickSfx();
		ccg.Toggle(healthy);
		Game.game.caravan.InvalidateUI();
	}

	/// <summary>
	/// While the group's updates are frozen the circle keeps its look and takes no clicks. The
	/// healthy circle stays up for a group with no one left, showing it gray.
	/// </summary>
	public void Update(bool updateEnabled)
	{
		CrewCombatGroup ccg = circleGroup.crewCombatGroup;
		if (ccg == null)
		{
			holder.SetActive(false);
			return;
		}
		button.interactable = updateEnabled && ccg.IsPlayer() && ccg.IsArmed() && Game.game.crewCombat.IsFight();
		if (!updateEnabled)
			return;
		holder.SetActive(healthy ? ccg.HasHealthy() || !ccg.HasWounded() : ccg.HasWounded());
		bool active = (healthy ? ccg.IsHealthyFighting() : ccg.IsWoundedFighting()) && !ccg.IsDeadAll();
		Sprite sprite;
		if (ccg.IsCharacter()) sprite = active ? ccg.gchar.character.GetIcon() : ccg.gchar.character.GetIconGray();
		else if (ccg.IsCrew()) sprite = active ? ccg.crew.GetIcon() : ccg.crew.GetIconGray();
		else sprite = active ? Passenger.GetIcon() : Passenger.GetIconGray();
		Game.UpdateSprite(icon, sprite);
	}
}
