using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Role icon used in mini UIs for deputy to help prevent frame rate stutters.
/// </summary>
public class UIMiniRoleChar
{
    public GameObject holder;
    public Button iconBtn;
    public Image back;
    public Image border;
    public TextMeshProUGUI role;
    public string tooltiplink;

    public UIMiniRoleChar(GameObject holder, Button iconBtn, Image back, Image border, TextMeshProUGUI role, string tooltiplink)
    {
        this.holder = holder;
        this.iconBtn = iconBtn;
        this.back = back;
        this.border = border;
        this.role = role;
        this.tooltiplink = tooltiplink;
    }
}
