using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// The table side of a codex entry, under the entry's own id: its category, tags, the node or
/// region it describes and the content it needs. CodexEntry joins it when the codex loads.
/// </summary>
public class CodexEntryTable : AirTableItem<CodexEntryTable>
{
	public CodexCategory category;
	public List<string> tags = new List<string>();
	public string nodeuid = "";
	public string regionuid = "";
	public List<DLCVersion> DLCs = new List<DLCVersion>();
}
