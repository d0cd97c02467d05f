/*
 * Wraps one row of a crew table, finding its text fields by child name. It fills them through
 * three UpdateValues overloads. The first reads every stat from caravan properties. The second
 * takes passenger, attack and defense counts directly. The third takes finished values and a
 * preformatted upkeep string. Work values come in hundredths and are shown with two decimals, with
 * zero shown as a dash.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CrewRow
{
   public GameObject gameObject;
   public TextMeshProUGUI title;
   public TextMeshProUGUI upkeep;
   public TextMeshProUGUI people;
   public TextMeshProUGUI attack;
   public TextMeshProUGUI defense;
   public TextMeshProUGUI supplies;
   public TextMeshProUGUI work;
   public TextMeshProUGUI workNeeded;
   public GameObject workPlus;
   public GameObject workMinus;
   public Button button;
   
   public CrewRow(Transform tr)
   {
		gameObject = tr.gameObject;
		title = tr.Find("Title").GetComponent<TextMeshProUGUI>();
		upkeep = tr.Find("Upkeep").GetComponent<TextMeshProUGUI>();
		people = tr.Find("People").GetComponent<TextMeshProUGUI>();
		attack = tr.Find("Attack").GetComponent<TextMeshProUGUI>();
		defense = tr.Find("Defense").GetComponent<TextMeshProUGUI>();
		supplies = tr.Find("Supplies").GetComponent<TextMeshProUGUI>();
		work = tr.Find("Work").GetComponent<TextMeshProUGUI>();
		workNeeded = tr.Find("WorkNeeded").GetComponent<TextMeshProUGUI>();
		button = tr.Find("Button").GetComponent<Button>();
   }

   public void FadeCombatStats()
   {
		attack.color = Color.gray;
		defense.color = Color.gray;
   }

	public void UpdateValues(Game game, string title, Prop upkeep, Prop peopleCount, Prop attack, Prop defense, Prop supplies, Prop workforce, Prop workNeeded)
	{
		this.title.text = title;
		// Prop.None leaves the upkeep column blank instead of formatting a money value.
		if (upkeep != Prop.None)
			this.upkeep.text = game.caravan.FormatMoney(game.caravan.GetProperty(upkeep), true, false, 3, "");
		else
			this.upkeep.text = "";
		// Each value is prefixed with an inline sprite from the "icon_collector" asset, and the
		// size percentage scales only that icon relative to the text.
		people.text =       "<size=110%><sprite=\"icon_collector\" index=67></size>" + game.caravan.GetProperty(peopleCount);
		// Attack and defense go through GetCSDef, which can multiply by a related combat property.
		this.attack.text =  "<size=75%><sprite=\"icon_collector\" index=13></size>" + GetCSDef(game, attack);
		this.defense.text = "<size=120%><sprite=\"icon_collector\" index=47></size>" + GetCSDef(game, defense);
		this.supplies.text =   "<size=80%><sprite=\"icon_collector\" index=41></size>" + game.caravan.GetProperty(supplies);
		float work = GetWorkProperty(game, workforce);
		float need = GetWorkProperty(game, workNeeded);
		// An exact zero shows as a dash. For example, a stored property of 250 becomes 2.5 and
		// shows as "2.50".
		if (work == 0)
			this.work.text = "<sprite=\"icon_collector\" index=18>-";
		else
			this.work.text = "<sprite=\"icon_collector\" index=18>" + work.ToString("0.00");
		if (need == 0)
			this.workNeeded.text = "<sprite=\"icon_collector\" index=19>-";
		else
			this.workNeeded.text = "<sprite=\"icon_collector\" index=19>" + need.ToString("0.00");
	}

	public void UpdateValues(Game game, string title, Prop upkeep, int passengerCount, int attack, int defense, Prop supplies, Prop workforce, Prop workNeeded)
	{
		this.title.text = title;
		if (upkeep != Prop.None)
			this.upkeep.text = game.caravan.FormatMoney(game.caravan.GetProperty(upkeep), true, false, 3, "");
		else
			this.upkeep.text = "";
		// Unlike the first overload, passengers, attack and defense arrive as plain counts rather
		// than properties to look up.
		people.text =       "<size=110%><sprite=\"icon_collector\" index=67></size>" + passengerCount.ToString();
		this.attack.text =  "<size=75%><sprite=\"icon_collector\" index=13></size>" + attack.ToString();
		this.defense.text = "<size=120%><sprite=\"icon_collector\" index=47></size>" + defense.ToString();
		this.supplies.text =   "<size=80%><sprite=\"icon_collector\" index=41></size>" + game.caravan.GetProperty(supplies);
		float work = GetWorkProperty(game, workforce);
		float need = GetWorkProperty(game, workNeeded);

		if (work == 0)
			this.work.text = "<sprite=\"icon_collector\" index=18>-";
		else
			this.work.text = "<sprite=\"icon_collector\" index=18>" + work.ToString("0.00");
		
		if (need == 0)
			this.workNeeded.text = "<sprite=\"icon_collector\" index=19>-";
		else
			this.workNeeded.text = "<sprite=\"icon_collector\" index=19>" + need.ToString("0.00");
	}

	public void UpdateValues(string title, string upkeep, int passengerCount, int attack, int defense, int supplies, float workforce, float workNeed)
	{
		this.title.text = title;
		this.upkeep.text = upkeep;
		people.text =       "<size=110%><sprite=\"icon_collector\" index=67></size>" + passengerCount.ToString();
		this.attack.text =  "<size=75%><sprite=\"icon_collector\" index=13></size>" + attack.ToString();
		this.defense.text = "<size=120%><sprite=\"icon_collector\" index=47></size>" + defense.ToString();
		this.supplies.text =   "<size=80%><sprite=\"icon_collector\" index=41></size>" + supplies.ToString();
		// Mathf.Abs makes a negative value show as its size, so -1.5 becomes "1.50". The other
		// overloads do not apply Abs.
		if (workforce == 0)
			this.work.text = "<sprite=\"icon_collector\" index=18>-";
		else
			this.work.text = "<sprite=\"icon_collector\" index=18>" + Mathf.Abs(workforce).ToString("0.00");

		if (workNeed == 0)
			this.workNeeded.text = "<sprite=\"icon_collector\" index=19>-";
		else
			this.workNeeded.text = "<sprite=\"icon_collector\" index=19>" + Mathf.Abs(workNeed).ToString("0.00");
	}

	/// <summary>
	/// When prop maps to a combat property, the result is the product of the two caravan values,
	/// e.g. 3 × 4 = 12. Otherwise the raw value of prop is returned.
	/// </summary>
	int GetCSDef(Game game, Prop prop)
	{
		Prop combatProp = Property.FromCSDef(prop);
		if (combatProp != Prop.None)
			return game.caravan.GetProperty(combatProp) * game.caravan.GetProperty(prop);
		else
			return game.caravan.GetProperty(prop);
	}

	/// <summary>
	/// Divides the stored value by 100, so 125 becomes 1.25. Prop.None returns 0, which the callers
	/// show as a dash.
	/// </summary>
	float GetWorkProperty(Game game, Prop prop)
	{
		if (prop == Prop.None) return 0;
		return game.caravan.GetProperty(prop) / 100f;
	}
}
