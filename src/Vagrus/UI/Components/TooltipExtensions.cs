/*
 * Extension methods that let any GameObject call the TooltipAdder helpers directly, passing itself
 * on as the first argument; the link id may be left out.
 */
using UnityEngine;

namespace Vagrus.UI.Components
{
    public static class TooltipExtensions
    {
        // go.AddTooltip(...) and go.ForceEnablePage(...) for the TooltipAdder helpers.
        public static void AddTooltip(this GameObject go, string description, string tooltipPage, string tooltipLinkID = "") => TooltipAdder.AddTooltip(go, description, tooltipPage, tooltipLinkID);

        public static void ForceEnablePage(this GameObject go, string tooltipPage) => TooltipAdder.ForceEnablePage(go, tooltipPage);
    }
}
