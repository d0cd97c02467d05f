using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the scrolling list of the leader's visible statuses, one prefab row each, stacked
/// downward by measured height.
/// </summary>
public class FactionStatusHolderUI
{
    GameObject root;
    GameObject holder;
	List<GameObject> instances;

	const float mingap = 60f;

	Tooltip tooltip;
	Canvas canvas;
	Scroller scroller;

	public FactionStatusHolderUI(string ui, GameObject root, GameObject holder, Tooltip tooltip)
    {
		this.root = root;
        this.holder = holder;
		this.tooltip = tooltip;
		canvas = root.GetComponent<Canvas>();

		GameObject mask = holder.transform.Find("Mask").gameObject;
		GameObject content = holder.transform.Find("Mask/Content").gameObject;

		GameObject prefab = Resources.Load("UI/Prefab/StatusRow") as GameObject;
		instances = new List<GameObject>();

		List<PropertyStatus> statuses = new List<PropertyStatus>();
		// Only statuses that are not hidden and that target the leader are listed.
		foreach (PropertyStatus propertyStatus in Game.game.caravan.propertyStatusList)
			if (!propertyStatus.property.IsHidden() && propertyStatus.property.target == PropertyTarget.Leader) statuses.Add(propertyStatus);

		// Sorted by name
		statuses.Sort((a,b) => a.GetName().CompareTo(b.GetName()));

		float scrollHeigth = 0f;
		bool firstInstance = true;
		foreach (PropertyStatus propertyStatus in statuses)
        {
			// Instantiate UI prefab
			GameObject instance = UnityEngine.Object.Instantiate(prefab);
			instance.transform.SetParent(content.transform);
			// Rows are placed by hand at the running height, going downward from the top of the
			// content.
			instance.transform.localPosition = new Vector3(0, -scrollHeigth);
			instance.transform.localScale = Vector3.one;
			
			// Keep track of instances for destruction later
			instances.Add(instance);

			// Area used for the tooltip
			GameObject tooltipRect = instance.transform.Find("TooltipRect").gameObject;

			// Divider only between rows
			instance.transform.Find("Holder/Divider").gameObject.SetActive(!firstInstance);
			
			// Populate content
			instance.transform.Find("Holder/Status").GetComponent<TextMeshProUGUI>().text = propertyStatus.property.GetName();

			TextMeshProUGUI textMP = instance.transform.Find("Holder/Effect").GetComponent<TextMeshProUGUI>();
			textMP.text = propertyStatus.property.GetStatusDescription(Colorize.Vagrus);
			
			instance.transform.Find("Holder/Expires").GetComponent<TextMeshProUGUI>().text = propertyStatus.FormatDuration(true);
			
			// Next row goes below this one, sized by its description
			scrollHeigth = scrollHeigth + FactionStatusHolderUI.mingap + textMP.preferredHeight;

			// Tooltip should only be area with description
			if (tooltip)
				tooltip.AddLink(ui, "status" + propertyStatus.property.GetUID(), propertyStatus.property.GetStatusTooltip(true, true), instance, tooltipRect);
			
			firstInstance = false;
		}

		// Last item blank space under after it grows
		scrollHeigth = scrollHeigth + 50;

		// Setup the scroll behaviour
		scroller = new Scroller(canvas, mask, -1, 150f);
		scroller.Initialize();

		// Show correct scroll height
		scroller.UpdateHeight(scrollHeigth);

		// Make sure content is at top from beginning
		scroller.ScrollToTop(true);
    }

	public void Update()
    {
		scroller.Update();
	}

	public void Destroy()
	{
		// Remove every object that was instantiated
		foreach (GameObject instance in instances)
			UnityEngine.Object.Destroy(instance);
		instances.Clear();

		scroller.Destroy();
	}
}
