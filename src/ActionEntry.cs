/*
 * Shows one selectable crew-combat action row and keeps its look in step with the combat state.
 * Outside code assigns the public widget fields before the first call. Each frame, Update asks
 * Game.game.crewCombat whether the action is taken or can be added, then shows one background
 * state object. The row's vertical placement comes from voffset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActionEntry
{
	public CrewCombatAction action;
	/// <summary>
	/// voffsetorig is the baseline offset that ResetPosition returns to, while voffset is the
	/// current offset that AddPosition shifts.
	/// </summary>
	public float voffsetorig;
	public float voffset;
	public GameObject instance;
	public GameObject normal;
	public GameObject selected;
	public GameObject hover;
	public GameObject inactive;
	public TextMeshProUGUI title;
	public Image icon;
	public GameObject actived;
	public Button buttonOpen;
    public Button buttonActive;
	public bool isSelected;
	public bool isInactive;
	public bool isActive;

	public static Canvas canvas;
	public static float height = 65f;

	public ActionEntry(CrewCombatAction action)
	{
		this.action = action;
	}

	public void SetTitle(string t)
	{ 
		title.text = t;
	}

	public void Select(bool sel = true)
	{
		isSelected = sel;
	}

	private void Inactive(bool ina = true)
	{
		isInactive = ina;
	}

	private void Active(bool act = true)
	{
		isActive = act;
	}

	public void Hover(bool h = true)
	{
		hover.SetActive(h);
	}

	public void ResetPosition()
	{
		voffset = voffsetorig;
		UpdatePosition();
	}

	public void UpdatePosition()
	{
		// The offset is a distance downward, so it is negated: voffset 130 puts the row at y =
		// -130, which is two rows of height 65.
		instance.transform.localPosition = new Vector3(0f, -voffset, 0f);
		instance.transform.localScale = Vector3.one;
	}

	public void AddPosition(float add)
	{
		voffset += add;
		UpdatePosition();
	}

	public void Update()
	{
		CrewCombat crewCombat = Game.game.crewCombat;

		// The hover highlight shows only while the pointer is over the open button and the left
		// mouse button is not held.
		Hover(Game.IsMouseOverObjectRect(canvas, buttonOpen.gameObject, 1f) && !Input.GetMouseButton(0));
		Active(crewCombat.HasAction(action));
		// An action that is already taken is never marked inactive, even when CanAddAction returns
		// false for it.
		Inactive(!crewCombat.CanAddAction(action) && !crewCombat.HasAction(action));

		// Inactive overrides selection: an inactive row hides both the normal and selected
		// objects, while actived is set on its own.
		normal.SetActive(!isSelected && !isInactive);
		selected.SetActive(isSelected && !isInactive);
		inactive.SetActive(isInactive);
		actived.SetActive(isActive);

		// The title stays black and its alpha drops to 0.33 when the row is inactive.
		title.color = new Color(0, 0, 0, isInactive ? 0.33f : 1f);
	}
}
