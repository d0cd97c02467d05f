/*
 * Bottom bar with supply and combat texts and a close button for the caravan panels. Update runs
 * every frame to turn on its tooltip page, enable the close button from IsCloseEnabled and handle
 * Escape. Close picks between closing the caravan UI outright, closing the settlement side while
 * camping, and switching to the mini caravan view.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Vagrus.Data;

public class StickyUI : MonoBehaviour
{
    public static Game game;
    public GameObject holder;

    public ButtonUI buttonClose;

    public TextMeshProUGUI suppliesText;

    [SerializeField]
	private TextMeshProUGUI marchText;
	[SerializeField]
	private TextMeshProUGUI attackText;
	[SerializeField] 
    private TextMeshProUGUI defenseText;

    
    void Awake()
    {
        FindComponents();
    }

    private void FindComponents()
    {
        holder = gameObject.transform.Find("Holder").gameObject;
        // The button is looked up and wired only when the inspector left it empty; an assigned
        // button keeps whatever click method it already has.
        if (buttonClose == null)
        {
            buttonClose = holder.transform.Find("BtnClose").gameObject.GetComponent<ButtonUI>();
            buttonClose.SetClickMethod(delegate () { ButtonClose(); });
        }
    }
    
    private void ButtonClose()
    {
        Console.ClickLog("sticky.ButtonClose");
        Close();
    }

    /// <summary>
    /// In the prologue tutorial, closing needs the leave flag while the settlement UI is open and
    /// the sticky-close flag otherwise. Throw-out mode, or anything over the caravan panels, also
    /// blocks it.
    /// </summary>
    public bool IsCloseEnabled()
    {
        if (Game.IsPrologueTutorial())
        {
            if (BaseUIEx.IsOpenSettlementUI)
            {
                if (!Tutorial.status.leaveEnabled)
                    return false;
            }
            else
            {
                if (!Tutorial.status.stickyCloseEnabled)
                    return false;
            }
        }
        if (BaseUIEx.IsOpenThrowOutUI)
            return false;
        if (!IsTop())
            return false;
        return true;
    }

    public void Close(bool fromButton = false)
    {
        if (!IsCloseEnabled() )
            return;
        
        game.sound.PaperSfx();

        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("CrewPane3"))
            game.caravan.tutorialUI.FadeKill();
        // While camping, an open settlement UI closes the caravan UI without reopening the mini
        // caravan.
        if (game.camp.IsCamping() && BaseUIEx.IsOpenSettlementUI) {
            game.caravan.CloseCaravanUI(false);
            return;
        }
        if (game.camp.IsCamping() && !fromButton) { //to close settlement ui when camping
            BaseUIEx.Instance.ButtonCloseLeft();
            return;
        }
        game.caravan.CloseCaravanUI(false);
        game.caravan.OpenUI(MenuType.MiniCaravan, false);
    }
    
    private bool IsTop()
    {
        if (BaseUIEx.IsTop() && !Console.open && !BugReport.open)
            return true;
        return false;
    }
    
    void Update()
    {
        Tooltip.ActivatePage("sticky");
        
        // Sets the button state every frame, replacing whatever other code passed to Enable
        // earlier, such as BaseUI.SelectTab.
        buttonClose.Enable(IsCloseEnabled());
        
        if (IsTop() && Game.IsEscapeSafe())
        {
            Console.KeyLog("sticky.ESC");
            if (BaseUIEx.IsTop())
            {
                BaseUIEx.Instance.ButtonCloseLeft();
                return;
            }
        }
        
    }
}
