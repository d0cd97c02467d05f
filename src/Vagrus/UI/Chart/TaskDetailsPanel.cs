/*
 * Shows a task's details for a chart marker. UpdateContent always switches to the no-faction
 * layout, showing the plain task image and hiding the faction container, then sets the title from
 * the marker's journal and the region text from the name of the marker node's parent region.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus.Data;

namespace Vagrus.UI.Chart
{
    public class TaskDetailsPanel : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI titleText;

        [SerializeField]
        TextMeshProUGUI regionText;

        [SerializeField]
        TextMeshProUGUI detailsText;

        [SerializeField]
        Button markButton;

        [SerializeField]
        Button journalButton;

        [SerializeField]
        Image taskImageNoFaction;

        [SerializeField]
        GameObject factionTaskContainer;

        [SerializeField]
        Image factionIcon;

        [SerializeField]
        Image factionTaskImage;

        public void UpdateContent(POIAreaMarker marker)
        {
            taskImageNoFaction.gameObject.SetActive(true);
            factionTaskContainer.SetActive(false);

            titleText.text = marker.Journal.title;
            regionText.text = marker.Node.GetParentRegion().GetName();
        }
    }
}
