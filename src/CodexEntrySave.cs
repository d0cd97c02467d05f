using System;

/// <summary>
/// Whether a codex entry is unlocked and read.
/// </summary>
[Serializable]
public class CodexEntrySave
{
	public string codex;
	public bool available;
	public bool read;

	public CodexEntrySave(CodexEntry codex)
	{
		this.codex = codex.ID;
		available = codex.available;
		read = codex.read;
	}
}
