using System.Collections.Generic;
using System.Text.Json;
using TMPro;
using UnityEngine;

/// <summary>
/// Tooltips. The class holds the tooltip texts of the game by name (AirTable/Tooltip.json), the
/// colours used in them and which pages are active; a component of a window holds that window's
/// links - a text for a hovered object or for a link of its texts - and shows the one hovered.
/// </summary>
public class Tooltip : MonoBehaviour
{
	public static Game game;

	public static string red = "#e05050";
	public static string gray = "#a8a8a8";
	public static string green = "#50c070";
	public static string white = "#ffffff";
	public static string orange = "#f09030";
	public static string blue = "#6090f0";
	public static string purple = "#b070e0";
	public static string yellow = "#f0d050";

	static readonly Dictionary<string, string> descriptions = new Dictionary<string, string>();
	static readonly HashSet<string> activePages = new HashSet<string>();

	class Link
	{
		public string page;
		public string text;
		public GameObject instance;
		public GameObject target;
		public bool hasTarget;
		public bool doNotDestroy;
	}

	readonly Dictionary<string, Link> links = new Dictionary<string, Link>();
	readonly List<TextMeshProUGUI> sourceTexts = new List<TextMeshProUGUI>();
	bool enableTooltip = true;
	bool mouseHoverUI = true;
	/// <summary>
	/// Scales the tooltip with the canvas of the hovered object.
	/// </summary>
	public bool useScaleFactor;
	GameObject popup;
	Link hovered;
	float hoverStart;

	/// <summary>
	/// Reads the tooltip texts: a JSON array of records with a name and a description.
	/// </summary>
	public static void LoadPool()
	{
		descriptions.Clear();
		using (JsonDocument doc = JsonDocument.Parse(Resources.Load<TextAsset>("AirTable/Tooltip").text))
			foreach (JsonElement record in doc.RootElement.EnumerateArray())
				descriptions[record.GetProperty("name").GetString()] = record.GetProperty("description").GetString();
	}

	/// <summary>
	/// The names of the tooltip texts.
	/// </summary>
	public static List<string> GetPool(bool available = false) => new List<string>(descriptions.Keys);

	/// <summary>
	/// The tooltip text of the name, "" when there is none.
	/// </summary>
	public static string GetDescription(string name) => descriptions.TryGetValue(name, out string text) ? text : "";

	/// <summary>
	/// Links of a page show only while the page is active (its window on top).
	/// </summary>
	public static void ActivatePage(string page, bool active = true)
	{
		if (active) activePages.Add(page);
		else activePages.Remove(page);
	}

	/// <summary>
	/// Adds or replaces the link: text shows when target (inside instance) is hovered, or a
	/// &lt;link=linkid&gt; of a source text. A link goes with its target when that is destroyed,
	/// unless doNotDestroy is set (targets reused by scroll views).
	/// </summary>
	public void AddLink(string page, string linkid, string text, GameObject instance = null, GameObject target = null, bool doNotDestroy = false)
	{
		links[linkid] = new Link { page = page, text = text, instance = instance, target = target, hasTarget = target != null, doNotDestroy = doNotDestroy };
	}

	public void UpdateLink(string linkid, string text)
	{
		if (links.TryGetValue(linkid, out Link link)) link.text = text;
	}

	public void RemoveLink(string linkid) => links.Remove(linkid);

	public void AddSourceText(TextMeshProUGUI text)
	{
		if (!sourceTexts.Contains(text)) sourceTexts.Add(text);
	}

	public void ClearSourceTextList() => sourceTexts.Clear();

	public void Enable(bool enable = true)
	{
		enableTooltip = enable;
		if (!enable) Hide();
	}

	/// <summary>
	/// Told each frame whether the mouse is over the window's UI at all.
	/// </summary>
	public void MouseHoverUI(bool hover) => mouseHoverUI = hover;

	public Transform InstanceTransform => GetPopup().transform;

	public TextMeshProUGUI TooltipText => GetPopup().GetComponentInChildren<TextMeshProUGUI>();

	GameObject GetPopup()
	{
		if (!popup)
		{
			popup = Instantiate(Resources.Load<GameObject>("UI/Prefab/Tooltip"));
			popup.SetActive(false);
		}
		return popup;
	}

	bool IsShown(Link link) => activePages.Contains(link.page) && !string.IsNullOrEmpty(link.text);

	Link FindHovered()
	{
		foreach (TextMeshProUGUI text in sourceTexts)
		{
			string linkid = text ? RichText.GetHoverLink(text) : "";
			if (linkid.Length > 0 && links.TryGetValue(linkid, out Link link) && IsShown(link)) return link;
		}
		List<string> dead = new List<string>();
		foreach (KeyValuePair<string, Link> pair in links)
			if (pair.Value.hasTarget && !pair.Value.target && !pair.Value.doNotDestroy) dead.Add(pair.Key);
		foreach (string linkid in dead) links.Remove(linkid);
		foreach (Link link in links.Values)
		{
			if (!IsShown(link) || !link.target || !link.target.activeInHierarchy) continue;
			RectTransform rt = link.target.GetComponent<RectTransform>();
			if (rt && RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition)) return link;
		}
		return null;
	}

	void Hide()
	{
		hovered = null;
		if (popup) popup.SetActive(false);
	}

	void Update()
	{
		Link link = enableTooltip && mouseHoverUI && Game.tooltipShow ? FindHovered() : null;
		if (link == null) { Hide(); return; }
		if (link != hovered)
		{
			hovered = link;
			hoverStart = Time.unscaledTime;
		}
		if (Time.unscaledTime - hoverStart < Game.tooltipDelay) return;

		GameObject go = GetPopup();
		TooltipText.text = link.text;
		Canvas canvas = link.instance ? link.instance.GetComponentInParent<Canvas>() : null;
		go.transform.localScale = useScaleFactor && canvas ? Vector3.one * canvas.scaleFactor : Vector3.one;
		go.transform.position = Input.mousePosition;
		go.SetActive(true);
	}

	void OnDestroy()
	{
		if (popup) Destroy(popup);
	}
}
