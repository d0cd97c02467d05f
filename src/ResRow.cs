using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resist row of a combat sheet: an optional label, the value and the resist's icon.
/// </summary>
public class ResRow
{
    public TextMeshProUGUI prop;
    public TextMeshProUGUI val;
    public Image icon;

    public ResRow(TextMeshProUGUI prop, TextMeshProUGUI val, Image icon)
    {
        this.prop = prop;
        this.val = val;
        this.icon = icon;
    }

    /// <summary>
    /// A null color shows the value in black; a null sprite hides the icon.
    /// </summary>
    public void Update(string p, string v, Sprite sprite, Color? color)
    {
        if (prop) prop.text = p;
        val.text = v;
        val.color = color ?? Color.black;
        Game.UpdateSprite(icon, sprite);
    }
}
