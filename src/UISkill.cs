using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISkillLevel
{
	public Button button;
	public GameObject levelUp;
	public GameObject levelDown;

	public bool nextLevel;

	public List<Skill> skills;

	public UISkillLevel(Button button)
	{
		this.button = button;
		this.levelUp = button.transform.Find("UpArrowActive").gameObject;
		this.levelDown = button.transform.Find("DownArrowActive").gameObject;
		this.nextLevel = false;
		this.skills = new List<Skill>();
	}

	public void Update(int activeLevel)
	{
		// This is true when more skills exist than the active level number; for example, 2 skills
		// at level 1 shows the up arrow.
		bool skillsAboveActiveLevel = skills.Count > activeLevel;
		//up arrow shows when not swapped and there is another skill
		levelUp.SetActive(!this.nextLevel && skillsAboveActiveLevel);
		//down arrow shows when swapped
		levelDown.SetActive(this.nextLevel);
	}
}
public class UIFullSkill //data relations for base skill widget
{
	public GameObject skillHolder;
	public TextMeshProUGUI name;
	public TextMeshProUGUI desc;
	public TextMeshProUGUI effectLabel;

	public List<StatRow> statRows;
	public List<Image> effectIcons;

	public UISkillLevel levels;

	public Skill baseSkill;

	public int startLevel;
	public int activeLevel;

	public UIFullSkill()
	{
		skillHolder = null;
		name = null;
		desc = null;
		effectLabel = null;
		statRows = new List<StatRow>();
		effectIcons = new List<Image>();
		levels = null;

		baseSkill = null;

		startLevel = 1;
		activeLevel = 1;
	}

	public void ResetLevel()
	{
		// Clears the preview before the level is reset, so that the arrows update correctly.
		this.levels.nextLevel = false;
		this.activeLevel = this.startLevel;
		this.levels.Update(this.activeLevel); 
	}

	public void SwapNextLevel()
	{
		// This requires at least startLevel + 1 skills; for example, startLevel 1 needs 2 skills.
		bool hasNextSkill =  this.levels.skills.Count >= this.startLevel + 1;
		//swapping up to show next level changes
		if(!this.levels.nextLevel && hasNextSkill){
			this.levels.nextLevel = true;
		}
		//swapping down to show this level changes
		else if(this.levels.nextLevel) {
			this.levels.nextLevel = false;
		}
		//update skill
		this.activeLevel = this.levels.nextLevel ? this.startLevel+1 : this.startLevel;
		this.levels.Update(this.activeLevel);
	}
}
