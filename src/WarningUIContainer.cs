using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Container object for referencing various elements needed by the WarningUI
/// script. Made to make usage easier than a bunch of setter methods.
/// </summary>
public class WarningUIContainer : MonoBehaviour
{
    public Image warningSlot1;
    public Image warningSlot2;

    public GameObject tooltipRect1;
    public GameObject tooltipRect2;
}
