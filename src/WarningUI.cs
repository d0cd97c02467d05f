using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows up to two warning icons, for worker and fighter shortage, each with a tooltip that is
/// rewritten whenever the warning changes.
/// </summary>
public class WarningUI
{
    private static List<Sprite> fighterImages = new List<Sprite>();
    private static List<Sprite> workerImages = new List<Sprite>();

    private static Image warningSlot1;
    private static Image warningSlot2;
    private static Tooltip tooltip;
    /// <summary>
    /// Must run before UpdateWarning can show anything; the container must have both slots and both
    /// tooltip rects set.
    /// </summary>
    public static void Initialize(
        string ui, 
        Tooltip tooltip, 
        WarningUIContainer container, 
        GameObject instance)
    {
        WarningUI.tooltip = tooltip;

        // Store our 3 images
        if (fighterImages.Count == 0)
        {
            for (int i = 1; i <= 3; i++)
                fighterImages.Add(Game.LoadSprite("Caravan/Mini/Warning/", "warn-fighter" + i));
        }
        if (workerImages.Count == 0)
        {
            for (int i = 1; i <= 3; i++)
                workerImages.Add(Game.LoadSprite("Caravan/Mini/Warning/", "warn-worker" + i));
        }


        // Get a reference to our images
        warningSlot1 = container.warningSlot1;
        warningSlot2 = container.warningSlot2;
        // Start disabled
        warningSlot1.gameObject.SetActive(false);
        warningSlot2.gameObject.SetActive(false);

        // Set up the tooltips (they will stay active, but be dynamically updated based on which warning happens)
        tooltip.AddLink(ui, "warningslot1", "", instance, container.tooltipRect1, true);
        tooltip.AddLink(ui, "warningslot2", "", instance, container.tooltipRect2, true);

    }
    public static void UpdateWarning()
    {
        // Check for resource warnings
        // | Variable  | Level | Warning                |
        // | Slot1     | 0     | None                   |
        // | Slot1     | 1     | Understaffed (worker)  |
        // | Slot2     | 0     | None                   |
        // | Slot2     | 1     | Undefended (fighter)   |
        // 
        // Possible outcomes:
        // S1: 0 S2: 0   No warning images present 
        // S1: >0 S2: 0  Double-size warning image, S1 value
        // S1: 0 S2: >0  Double-size warning image, S2 value
        // S1: >0 S2: >0 Two half-size warning images

        // Check for worker shortage
        int worker = 0;
        int fighter = 0;
        Property warningTooltip1 = null;
        Property warningTooltip2 = null;

        // Go through worker checks
        if (TweakFunctions.UnderStaffedCheck1())
        {
            worker = 1;
            warningTooltip1 = Property.FindByUID("rec3oWeGrMkltXOCe");
        }
        else if (TweakFunctions.UnderStaffedCheck2())
        {
            worker = 2;
            warningTooltip1 = Property.FindByUID("recEsnwlf86bWsQLi");
        }
        else if (TweakFunctions.UnderStaffedCheck3())
        {
            worker = 3;
            warningTooltip1 = Property.FindByUID("recJ90eM2hVY2mvJD");
        }

        // Go through fighter checks
        if (TweakFunctions.UnDefendedCheck1())
        {
            fighter = 1;
            warningTooltip2 = Property.FindByUID("recVa4MG7fWdBfiXG");
        }
        else if (TweakFunctions.UnDefendedCheck2())
        {
            fighter = 2;
            warningTooltip2 = Property.FindByUID("rechQ0IddKvVrKJh3");
        }
        else if (TweakFunctions.UnDefendedCheck3())
        {
            fighter = 3;
            warningTooltip2 = Property.FindByUID("recAzSfGmcYbx5BwQ");
        }

        // The levels are still worked out before this check, but nothing is shown until Initialize
        // has set the slots.
        if (warningSlot1 == null)
            return;
        if (worker == 0 && fighter == 0)
        {
            // Disable 
            warningSlot1.gameObject.SetActive(false);
            warningSlot2.gameObject.SetActive(false);
        }
        else if (worker > 0 && fighter > 0)
        {
            // Use both
            warningSlot1.gameObject.SetActive(true);
            // Both slots show at once: slot 1 always carries the worker warning and slot 2 the
            // fighter warning.
            warningSlot2.gameObject.SetActive(true);
            // Levels run 1 to 3 while the sprite lists start at 0, so level 3 reads index 2.
            Game.UpdateSprite(warningSlot1, workerImages[worker - 1]);       // Minus 1 since those are stuck as 0th index
            Game.UpdateSprite(warningSlot2, fighterImages[fighter - 1]);
            tooltip.UpdateLink("warningslot1", warningTooltip1.GetDescription());
            tooltip.UpdateLink("warningslot2", warningTooltip2.GetDescription());
        }
        else
        {
            // Just use 1
            warningSlot1.gameObject.SetActive(true);
            warningSlot2.gameObject.SetActive(false);
            // With one warning only slot 1 is used, so a fighter warning moves into slot 1 and
            // takes the fighter tooltip text.
            if (worker > 0)
            {
                Game.UpdateSprite(warningSlot1, workerImages[worker - 1]);
                tooltip.UpdateLink("warningslot1", warningTooltip1.GetDescription());
            }
            else
            {
                Game.UpdateSprite(warningSlot1, fighterImages[fighter - 1]);
                tooltip.UpdateLink("warningslot1", warningTooltip2.GetDescription());
            }            
        }
    }

}
