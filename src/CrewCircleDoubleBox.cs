/*
 * Shows combat strength and combat defense side by side in one box for the crew group selected in
 * a CrewCircleGroup, and keeps a hover tooltip that breaks both values down. TooltipInitialize
 * registers the tooltip link once; every later Update either rewrites the link text or clears it
 * when nothing is selected, and leaves the tooltip alone if TooltipInitialize was never called.
 * Update also switches between normal and alternate icons for enchanted or impervious groups and
 * offsets the box from its constructor-time position. Only the Strength category is handled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class CrewCircleDoubleBox {

	CrewCircleGroup circleGroup;
	CircleBoxCategory category;
	GameObject holder;
	GameObject inactive;
	Image iconCS, iconCD, iconCS2, iconCD2;
	TextMeshProUGUI valueCS, valueCD;
	Tooltip tooltip;
	string uiName;
	GameObject uiHolder;
	string linkid;

	Vector3 origpos;

	/// <summary>
	/// Expects IconCS, IconCS2, ValueCS, IconCD, IconCD2 and ValueCD children under holder;
	/// Inactive is optional.
	/// </summary>
	public CrewCircleDoubleBox(CrewCircleGroup circleGroup, GameObject holder, CircleBoxCategory category){
		this.holder = holder;
		this.circleGroup = circleGroup;
		this.category = category;

		if(holder.transform.Find("Inactive")){
			inactive = holder.transform.Find("Inactive").gameObject;
			inactive.SetActive(false);
		}

		iconCS = holder.transform.Find("IconCS").GetComponent<Image>();   
		iconCS2 = holder.transform.Find("IconCS2").GetComponent<Image>();   
		valueCS = holder.transform.Find("ValueCS").GetComponent<TextMeshProUGUI>();  
		iconCD = holder.transform.Find("IconCD").GetComponent<Image>();   
		iconCD2 = holder.transform.Find("IconCD2").GetComponent<Image>();   
		valueCD = holder.transform.Find("ValueCD").GetComponent<TextMeshProUGUI>(); 
		origpos = GetPosition(); 
	}

	public void TooltipInitialize(Tooltip tooltip, string uiName, GameObject uiHolder, int circleIdx){
		this.tooltip = tooltip;
		this.uiName = uiName;
		this.uiHolder = uiHolder;
		// The link id is built from circleIdx alone, so each circle registering under the same
		// uiName needs its own index; the link starts with empty text.
		this.linkid = "DoubleBox"+circleIdx.ToString();
		tooltip.AddLink(uiName, linkid, "", uiHolder, holder, false);
	}

	private void SetCSValue(int val){
		valueCS.text = val.ToString();
	}
	private void SetCDValue(int val){
		valueCD.text = val.ToString();
	}

	private void SetPosition(Vector3 pos){
		holder.transform.localPosition = pos;
	}

	private Vector3 GetPosition(){
		return holder.transform.localPosition;
	}

	/// <summary>
	/// Wraps text in bold and a percentage size tag; with a header size of 120, "CS" becomes
	/// &lt;b&gt;&lt;size=120%&gt;CS&lt;/size&gt;&lt;/b&gt;.
	/// </summary>
	private string HeaderSizeTooltip(string str){
		return "<b><size="+VisualTweak.TooltipHeaderSize.ToString()+"%>"+str+"</size></b>";
	}

	/// <summary>
	/// Builds the rich-text tooltip with totals first, then unit values and caravan property
	/// breakdowns chosen by whether the group is a character or crew and by its side. A group that
	/// is neither a character nor crew yields an empty string.
	/// </summary>
	string FormatStrengthTooltip(CrewCombatGroup crewCombatGroup){
		string str = "";
		int cs = crewCombatGroup.GetCombatStrength();
		int cd = crewCombatGroup.GetCombatDefense();
		if(crewCombatGroup.IsCharacter()){
			if(crewCombatGroup.side == CrewSide.Player){
				str += HeaderSizeTooltip("Combat Strength: "+cs.ToString())+"\n";
				str += Game.game.caravan.GetPropertyTooltip(Prop.CompanionCS, true, true, false).Trim()+"\n\n";
				str += HeaderSizeTooltip("Combat Defense: "+cd.ToString())+"\n";
				str += Game.game.caravan.GetPropertyTooltip(Prop.CompanionDef, true, true, false).Trim()+"\n\n";
			}
			else{ //enemies
				str += HeaderSizeTooltip("Combat Strength: "+cs.ToString())+"\n";
				str += HeaderSizeTooltip("Combat Defense: "+cd.ToString())+"\n";
				str += "\n";
				// Elite enemies are labelled Leader or Elite; ordinary ones get just "Units:".
				str += (crewCombatGroup.IsElite() ? (crewCombatGroup.IsLeader() ? "Leader " : "Elite ") : "")+"Units:\n";
				string tooltype;
				// Per-unit values come from the group's character, using the elite variants for
				// elite groups; each breakdown is appended only when it is non-empty after
				// trimming.
				if(crewCombatGroup.IsElite()){
					str += HeaderSizeTooltip("Combat Strength: "+crewCombatGroup.gchar.GetCombatStrength(true, false).ToString())+"\n";
					tooltype = Game.game.caravan.GetPropertyTooltip(Prop.EnemyEliteCS, true, true, false).Trim();
					if(tooltype.Length > 0) str += tooltype+"\n\n";
					str += HeaderSizeTooltip("Combat Defense: "+crewCombatGroup.gchar.GetDefense(true, false).ToString())+"\n";
					tooltype = Game.game.caravan.GetPropertyTooltip(Prop.EnemyEliteDef, true, true, false).Trim();
					if(tooltype.Length > 0) str += tooltype+"\n\n";
				}
				else{
					str += HeaderSizeTooltip("Combat Strength: "+crewCombatGroup.gchar.GetCombatStrength(false, false).ToString())+"\n";
					tooltype = Game.game.caravan.GetPropertyTooltip(Prop.EnemyCS, true, true, false).Trim();
					if(tooltype.Length > 0) str += tooltype+"\n\n";
					str += HeaderSizeTooltip("Combat Defense: "+crewCombatGroup.gchar.GetDefense(false, false).ToString())+"\n";
					tooltype = Game.game.caravan.GetPropertyTooltip(Prop.EnemyDef, true, true, false).Trim();
					if(tooltype.Length > 0) str += tooltype+"\n\n";
				}
			}
		}
		//crew
		else if(crewCombatGroup.IsCrew()){
			str += HeaderSizeTooltip("Combat Strength: "+cs.ToString())+"\n";
			str += HeaderSizeTooltip("Combat Defense: "+cd.ToString())+"\n";
			str += "\n";
			str += "Units:\n";
			if(crewCombatGroup.side == CrewSide.Player){
				Prop cstype = Property.ToCombatStrength(crewCombatGroup.prop);
				// Crew props that have no combat strength or defense mapping return Prop.None and
				// add no section.
				if(cstype != Prop.None){ str += Game.game.caravan.GetPropertyTooltip(cstype, true, false, false)+"\n\n"; }
				Prop deftype = Property.ToDefense(crewCombatGroup.prop);
				if(deftype != Prop.None){ str += Game.game.caravan.GetPropertyTooltip(deftype, true, false, false)+"\n\n"; }
			}
			else{
				if(crewCombatGroup.IsElite()){
					str += Game.game.caravan.GetPropertyTooltip(Prop.EnemyEliteCS, true, false, false)+"\n\n";
					str += Game.game.caravan.GetPropertyTooltip(Prop.EnemyEliteDef, true, false, false)+"\n\n";
				}
				else{
					str += Game.game.caravan.GetPropertyTooltip(Prop.EnemyCS, true, false, false)+"\n\n";
					str += Game.game.caravan.GetPropertyTooltip(Prop.EnemyDef, true, false, false)+"\n\n";					
				}
			}
		}
		return str;
	}

	public void Update(){
		CrewCombatGroup ccg = circleGroup.crewCombatGroup;
		if(ccg == null){ //Nothing selected
			holder.SetActive(false);
			if(inactive) inactive.SetActive(true);
			this.iconCS.gameObject.SetActive(false);
			this.iconCS2.gameObject.SetActive(false);
			this.valueCS.gameObject.SetActive(false);
			this.iconCD.gameObject.SetActive(false);
			this.iconCD2.gameObject.SetActive(false);
			this.valueCD.gameObject.SetActive(false);
			if(category == CircleBoxCategory.Strength) SetPosition(origpos);
			// Clears the link text so no stale breakdown stays on hover.
			if(tooltip) tooltip.UpdateLink(linkid, "");

			return;
		}
		if(inactive) inactive.SetActive(false);
		this.iconCS.gameObject.SetActive(true);
		this.iconCS2.gameObject.SetActive(true);
		this.valueCS.gameObject.SetActive(true);
		this.iconCD.gameObject.SetActive(true);
		this.iconCD2.gameObject.SetActive(true);
		this.valueCD.gameObject.SetActive(true);

		bool isPlayer = (ccg.IsCharacter() &&  ccg.gchar.IsPlayer());
		float displace = 0;
		bool bDead = ccg.GetCombatStrength() == 0;
		bool bShowHealthy = Game.game.crewCombat.IsShowHealthy();
		bool bEnd = Game.game.crewCombat.IsEnd();
		bool bRound = !Game.game.crewCombat.IsEnd();
		bool bRound1 = !Game.game.crewCombat.IsEnd();
		bool bMount = ccg.prop == Prop.Mount;
		int round = Game.game.crewCombat.GetRound();
		bool bFirstRoundMount = round == 1 && bMount;
		bool bDeadAll = ccg.IsDeadAll();
		bool bEnchant = ccg.IsEnchanted();
		bool bImpervious = ccg.IsImpervious();

		if(category == CircleBoxCategory.Strength){
			// Hidden after combat ends, for mounts, for unarmed groups and when the whole group is
			// dead.
			holder.SetActive((ccg.armed && (bRound || bRound1)) && !bMount && !bDeadAll);
			SetCSValue(ccg.GetCombatStrength());
			SetCDValue(ccg.GetCombatDefense());
			// A zero combat strength counts as dead and hides both numbers and all four icons;
			// otherwise the enchanted flag picks IconCS or IconCS2 and the impervious flag picks
			// IconCD or IconCD2.
			valueCS.gameObject.SetActive(!bDead);
			valueCD.gameObject.SetActive(!bDead);
			iconCS.gameObject.SetActive(!bDead && !bEnchant);
			iconCD.gameObject.SetActive(!bDead && !bImpervious);
			iconCS2.gameObject.SetActive(!bDead && bEnchant);
			iconCD2.gameObject.SetActive(!bDead && bImpervious);
			if(tooltip) tooltip.UpdateLink(linkid, FormatStrengthTooltip(ccg));
			// Groups other than the player character shift 55 with wounded or 40 with only
			// healthy; the sign flips below for groups off the player side, so an enemy with
			// wounded ends at +55 from origpos.
			if(!isPlayer){
				if(ccg.HasWounded()) displace = -55f;
				else if(ccg.HasHealthy()) displace = -40f;
			}
		}
		else Game.Exception("Invalid CircleBoxCategory for double box: "+category.ToString());

		// Any other category is reported through Game.Exception; if that returns, the box stays at
		// origpos because displace is still zero.
		if(!ccg.IsPlayer()) displace *= -1f;
		Vector3 displacement = new Vector3(displace, 0, 0);
		SetPosition(origpos + displacement);

	}

}
