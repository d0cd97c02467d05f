/*
 * Drives one indicator box of a crew combat circle. Each Update reads the group selected in the
 * owning CrewCircleGroup and the global combat state, then shows or hides the box, writes its
 * count and shifts it sideways. Whenever it moves the box, it sets an offset from the local
 * position captured at construction, so repeated calls never accumulate. The box category picks
 * which count is shown and which rule decides visibility.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class CrewCircleBox {

	CrewCircleGroup circleGroup;
	CircleBoxCategory category;
	GameObject holder;
	GameObject inactive;
	Image icon;
	TextMeshProUGUI value;
	Vector3 origpos;

	/// <summary>
	/// Requires Icon and Value children under holder; Inactive is optional and starts hidden.
	/// </summary>
	public CrewCircleBox(CrewCircleGroup circleGroup, GameObject holder, CircleBoxCategory category){
		this.holder = holder;
		this.circleGroup = circleGroup;
		this.category = category;

		if(holder.transform.Find("Inactive")){
			inactive = holder.transform.Find("Inactive").gameObject;
			inactive.SetActive(false);
		}

		icon = holder.transform.Find("Icon").GetComponent<Image>();   
		value = holder.transform.Find("Value").GetComponent<TextMeshProUGUI>();  
		origpos = GetPosition(); 
	}

	private void SetValue(int val){
		this.value.text = val.ToString();
	}

	private void SetPosition(Vector3 pos){
		holder.transform.localPosition = pos;
	}

	private Vector3 GetPosition(){
		return holder.transform.localPosition;
	}

	public void Update(){
		CrewCombatGroup ccg = circleGroup.crewCombatGroup;
		if(ccg == null){ //Nothing selected
			holder.SetActive(false);
			if(inactive) inactive.SetActive(true);
			this.icon.gameObject.SetActive(false);
			this.value.gameObject.SetActive(false);
			if(category == CircleBoxCategory.Strength) SetPosition(origpos);
			return;
		}
		if(inactive) inactive.SetActive(false);
		this.icon.gameObject.SetActive(true);
		this.value.gameObject.SetActive(true);

		bool isPlayer = (ccg.IsCharacter() &&  ccg.gchar.IsPlayer());
		float displace = 0;
		bool bDead = ccg.GetCombatStrength() == 0;
		bool bShowHealthy = Game.game.crewCombat.IsShowHealthy();
		bool bEnd = Game.game.crewCombat.IsEnd();
		bool bRound = !Game.game.crewCombat.IsEnd();
		bool bMount = ccg.prop == Prop.Mount;
		int round = Game.game.crewCombat.GetRound();
		bool bFirstRoundMount = round == 1 && bMount;
		switch(category){
			case CircleBoxCategory.Strength:
				holder.SetActive(ccg.armed && bRound && !bMount);
				SetValue(ccg.GetCombatStrength());
				value.gameObject.SetActive(!bDead);
				this.icon.gameObject.SetActive(!bDead);
				// Groups other than the player character shift 55 left when they have wounded and
				// 40 when they have only healthy; the sign is flipped below for groups not on the
				// player side.
				if(!isPlayer){
					if(ccg.HasWounded()) displace = -55f;
					else if(ccg.HasHealthy()) displace = -40f;
				}
				break;
			case CircleBoxCategory.Healthy:
				// After combat ends, a player-side group other than the player character shows one
				// count: healthy first, then taken, then dead.
				if(Game.game.crewCombat.IsEnd()){
					holder.SetActive(ccg.IsPlayer() && !isPlayer);
					if(ccg.IsShowHealthyQty()) SetValue(ccg.GetHealthyCount());
					else if(ccg.IsShowTakenQty()) SetValue(ccg.GetTakenCount());
					else SetValue(ccg.GetDeadCount());
				}
				else{
					holder.SetActive((bFirstRoundMount || ccg.armed) && bShowHealthy && ccg.HasHealthy() && !isPlayer);
					SetValue(ccg.GetHealthyCount());
					if(!isPlayer && !bFirstRoundMount){
						if(ccg.HasWounded()) displace = 30f;
						else displace = 40f;
					}
				}
				break;
			case CircleBoxCategory.Wounded:
				holder.SetActive(ccg.armed && ccg.HasWounded() && !isPlayer);
				SetValue(ccg.GetWoundedCount());
				if(!isPlayer && ccg.HasWounded() && bShowHealthy) displace = -140;
				break;
		}
		// Worked case: an enemy Strength box with wounded gets -55, which is flipped to +55, so
		// enemy boxes mirror player ones.
		if(!ccg.IsPlayer()) displace *= -1f;
		Vector3 displacement = new Vector3(displace, 0, 0);
		SetPosition(origpos + displacement);

	}

}
