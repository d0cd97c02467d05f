using System.Text;

/// <summary>
/// One icon of an event choice's requirement, action or test line: a sprite of the icon atlas
/// (gray when not met) wrapped in its tooltip link.
/// </summary>
public class ChoiceIcon
{
	public int idx;
	public string linkid;
	public bool gray;
	/// <summary>
	/// Met together with its alternatives: listed after the other icons as "X or Y".
	/// </summary>
	public bool succeedWithOr;

	public ChoiceIcon(EventSprite sprite, string linkid, bool gray, bool succeedWithOr = false)
	{
		this.idx = (int)sprite;
		this.linkid = linkid;
		this.gray = gray;
		this.succeedWithOr = succeedWithOr;
	}

	public void AppendToStringBuilder(StringBuilder sb)
	{
		sb.Append("<link=").Append(linkid).Append("><sprite=\"").Append(gray ? "icon_collector_gray" : "icon_collector").Append("\" index=").Append(idx).Append("></link>");
	}
}
