using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A codex entry of the scripted content (PoolLoader). It becomes known to the player when made
/// available, e.g. when event text links to it.
/// </summary>
public class CodexEntry : AirTableItem<CodexEntry>
{
	public string title = "";
	public string description = "";

	public CodexCategory category;
	public List<CodexTag> tags = new List<CodexTag>();
	public string nodeuid = "";
	public string regionuid = "";
	public List<DLCVersion> DLCs = new List<DLCVersion> { DLCVersion.Vanilla };

	public bool available;
	public bool read;

	public override string GetName() => title;
	public override string GetTitle() => title;
	public string GetDescription() => description;
	public CodexCategory GetCategory() => category;
	public bool HasCategory(CodexCategory codexCategory) => category == codexCategory;

	public override void RunAfterSync(string jsonData)
	{
		CodexEntryTable table = CodexEntryTable.FindByUID(ID);
		if (!table) return;
		category = table.category;
		nodeuid = table.nodeuid;
		regionuid = table.regionuid;
		if (table.DLCs.Count > 0) DLCs = table.DLCs;
		tags.Clear();
		foreach (string uid in table.tags)
		{
			CodexTag tag = CodexTag.FindByUID(uid);
			if (tag) tags.Add(tag);
		}
	}

	public override bool IsAvailable() => available && Game.AreContentRequirementsMet(DLCs);

	public bool IsRead() => read;

	public void MarkAsRead() => read = true;

	/// <summary>
	/// Makes the entry known; a newly known entry is unread and, with log set, reported in the
	/// game log. True when the entry is known afterwards.
	/// </summary>
	public bool MarkAsAvailable(bool log = true)
	{
		if (!available)
		{
			available = true;
			read = false;
			if (log && Game.game != null) GameLogUI.Add(GameLogType.Codex, "New codex entry: " + title, ID);
		}
		return IsAvailable();
	}

	public void Remove()
	{
		available = false;
		read = false;
	}

	public bool Search(string text) => title.ToLower().Contains(text.ToLower()) || description.ToLower().Contains(text.ToLower());

	public static List<CodexEntry> GetAvailable()
	{
		List<CodexEntry> list = new List<CodexEntry>();
		foreach (CodexEntry codex in pool.Values) if (codex.IsAvailable()) list.Add(codex);
		return list;
	}

	public static int GetAvailableCount() => GetAvailable().Count;

	public static bool HasUnread()
	{
		foreach (CodexEntry codex in pool.Values) if (codex.IsAvailable() && !codex.read) return true;
		return false;
	}

	public static void RemoveAll()
	{
		foreach (CodexEntry codex in pool.Values) codex.Remove();
	}

	public static void Load(CodexEntrySave save)
	{
		CodexEntry codex = FindByUID(save.codex);
		if (!codex) return;
		codex.available = save.available;
		codex.read = save.read;
	}
}
