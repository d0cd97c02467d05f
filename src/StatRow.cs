/*
 * Wraps one property/value line of text. When built with a tooltip it registers hover links on the
 * label and value under ids built from linkid. Each Update rewrites both texts and the matching
 * tooltip texts.
 */
using UnityEngine;
using TMPro;

public class StatRow
{
    public TextMeshProUGUI prop;
    public TextMeshProUGUI val;
    public TextMeshProUGUI val2;

    private string linkid;
    private Tooltip tooltip;

    public StatRow(TextMeshProUGUI prop = null, TextMeshProUGUI val = null, TextMeshProUGUI val2 = null, Tooltip tooltip = null, GameObject instance = null, string ui = "", string linkid = "")
    {
        this.prop = prop;
        this.val = val;
        this.val2 = val2;
        this.linkid = linkid;
        this.tooltip = tooltip;

        // Links are added only for texts that exist, with ids linkid+"prop" and linkid+"val"; val2
        // gets no link and is not touched by Update.
        if (tooltip)
        {
            if (prop) tooltip.AddLink(ui, linkid + "prop", "", instance, prop.gameObject, true);
            if (val) tooltip.AddLink(ui, linkid + "val", "", instance, val.gameObject, true);
        }
	}

    /// <summary>
    /// Needs prop and val to be set, since both are written without a check; the value colour falls
    /// back to black when none is passed.
    /// </summary>
    public void Update(string p = "", string v = "", Color? color = null, string propTooltip = "", string valTooltip = "")
    {
        prop.text = p;
        val.text = v;
        val.color = color ?? Color.black;

        if (tooltip)
        {
            tooltip.UpdateLink(linkid + "prop", propTooltip);
            tooltip.UpdateLink(linkid + "val", valTooltip);
        }
    }

    /// <summary>
    /// Same as the string overload, except that v is turned into text with ToString.
    /// </summary>
    public void Update(string p, int v, Color? color = null, string propTooltip = "", string valTooltip = "")
    {
        prop.text = p;
        val.text = v.ToString();
        val.color = color ?? Color.black;

        if (tooltip)
        {
            tooltip.UpdateLink(linkid + "prop", propTooltip);
            tooltip.UpdateLink(linkid + "val", valTooltip);
        }
    }
}
