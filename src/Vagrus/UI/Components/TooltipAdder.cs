/*
 * Registers a tooltip link on the nearest Tooltip in the parents, either automatically after Start
 * or on demand. Apply registers the text from tooltipDescriptionID under tooltipLinkID, or under a
 * hash-based ID when that is empty. UpdateTooltipDynamic fills a %key% placeholder in the same
 * text, registers it under the same link, and sets a flag that makes a pending Apply stop. The
 * static helpers register a link for any GameObject, or enable the tooltip and force a page on.
 */
using Vagrus.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Vagrus.UI.Components
{
    public class TooltipAdder : MonoBehaviour
    {
        public string TooltipPage;
        [SerializeField]
        private bool waitOneFrame = true;
        [SerializeField]
        private string tooltipDescriptionID;
        [SerializeField]
        private string tooltipLinkID;

        private bool updatedManually = false;
        /// <summary>
        /// Kept so every dynamic update reuses the link ID chosen first.
        /// </summary>
        private string appliedLink = "";

        public void UpdateTooltipDynamic(string key, string value)
        {
            // Does nothing without a description ID, and the updatedManually flag stays unset.
            if (string.IsNullOrEmpty(tooltipDescriptionID)) return;
            Tooltip tooltip = GetComponentInParent<Tooltip>();
            if (tooltip != null)
            {
                if (string.IsNullOrEmpty(appliedLink)) appliedLink = !string.IsNullOrEmpty(tooltipLinkID) ? tooltipLinkID : "tooltip" + GetHashCode();
                string desc = Tooltip.GetDescription(tooltipDescriptionID);
                // With key "gold" and value "12", each "%gold%" in the text becomes "12"; only one
                // placeholder is filled per call.
                desc = desc.Replace("%" + key + "%",value);
                tooltip.AddLink(TooltipPage, appliedLink, desc, tooltip.gameObject, gameObject);
                updatedManually = true;
            }
        }
       
        void Start()
        {
            StartCoroutine(Apply());
        }
        IEnumerator Apply()
        {
            if (waitOneFrame) yield return null;
            // Stops if a dynamic update already registered the link, so its filled-in text is not
            // overwritten.
            if (updatedManually) yield break;
            Tooltip tooltip = GetComponentInParent<Tooltip>();
            if (tooltip != null)
            {
                // Without a description ID, the link is registered with empty text.
                string desc = !string.IsNullOrEmpty(tooltipDescriptionID) ? Tooltip.GetDescription(tooltipDescriptionID) : "";
                appliedLink = !string.IsNullOrEmpty(tooltipLinkID) ? tooltipLinkID : "tooltip" + GetHashCode();
                tooltip.AddLink(TooltipPage, appliedLink, desc, tooltip.gameObject, gameObject);
            }
        }
        /// <summary>
        /// tooltip page or key/pair value
        /// </summary>
        /// <param name="tooltipPage">tooltip page or key/pair value</param>
        public static void AddTooltip(GameObject go,string description, string tooltipPage, string tooltipLinkID = "") 
        {
            Tooltip tooltip = go.GetComponentInParent<Tooltip>();
            if (tooltip != null)
            {
                // The fallback ID hashes the GameObject that was passed in, not a component.
                string link = !string.IsNullOrEmpty(tooltipLinkID) ? tooltipLinkID : "tooltip" + go.GetHashCode();
                tooltip.AddLink(tooltipPage, link, description, tooltip.gameObject, go);
            }
        }
        /// <summary>
        /// for forced tooltip pages
        /// </summary>
        public static void ForceEnablePage(GameObject go, string tooltipPage)
        {
            Tooltip tooltip = go.GetComponentInParent<Tooltip>();
            if (tooltip != null) 
            {
                // Enables the tooltip before activating the page; nothing happens when no parent
                // Tooltip exists.
                tooltip.Enable();
                Tooltip.ActivatePage(tooltipPage);
            }
        }
    }
}
