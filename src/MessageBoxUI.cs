/*
 * Shows a message popup with confirm and close buttons and reports which one ended it through
 * optional callbacks. Awake instantiates the prefab hidden and claims a sorting order, and
 * Initialize sets the text, callbacks and button flags. Each Update reveals the popup, lets ESC
 * act as close when it is topmost, and refreshes the buttons' enabled states from the two flags.
 * Kill releases the order, destroys the popup and then runs the confirm or cancel callback.
 */
using System;
using UnityEngine;
using TMPro;

public class MessageBoxUI : MonoBehaviour
{
    public static Game game;

    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;
    public GameObject holder;

    private ButtonUI buttonClose;
    private ButtonUI buttonCheck;

    private TextMeshProUGUI titleText;

    private System.Action callbackConfirm;
    private System.Action callbackCancel;
    /// <summary>
    /// Both flags start false and Initialize sets them to true. The click handlers check them
    /// again, so ESC also does nothing while close is disabled.
    /// </summary>
    private bool confirmEnabled;
    private bool closeEnabled;
    private bool confirmed;

    public bool IsMouseOver()
    {
        return game.IsMouseOverUI(instance, null);
    }

    void Awake()
    {
        LoadResources();

        instance = GameObject.Instantiate(prefab);
        instance.GetComponent<CanvasGroup>().alpha = 0f;

        canvas = instance.GetComponent<Canvas>();
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        FindComponents();
    }

    void Start()
    {
        Refresh();
    }

    public void SetVisible(bool show)
    {
        instance.SetActive(show);
    }

    private void LoadResources()
    {
        string prefabPath = "UI/Prefab/MessageBox";
        prefab = Resources.Load(prefabPath) as GameObject;
    }

    private void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;

        var back = holder.transform.Find("Back").gameObject;
        buttonClose = back.transform.Find("BtnClose").GetComponent<ButtonUI>();
        buttonClose.SetClickMethod(ButtonClose);

        buttonCheck = back.transform.Find("BtnCheck").GetComponent<ButtonUI>();
        buttonCheck.SetClickMethod(ButtonConfirm);

        titleText = back.transform.Find("Title").GetComponent<TextMeshProUGUI>();
    }

    public void EnableConfirm(bool enable)
    {
        confirmEnabled = enable;
    }

    public void EnableClose(bool enable)
    {
        closeEnabled = enable;
    }

    public bool IsConfirmEnabled()
    {
        return confirmEnabled;
    }

    public bool IsCloseEnabled()
    {
        return closeEnabled;
    }

    private void UpdateButtons()
    {
        buttonClose.Enable(IsCloseEnabled());
        buttonCheck.Enable(IsConfirmEnabled());
    }

    private void ButtonClose()
    {
        if (!IsCloseEnabled())
            return;

        Console.ClickLog("messagebox.Close");
        game.sound.ClickSfx();
        Kill();
    }

    private void ButtonConfirm()
    {
        if (!IsConfirmEnabled())
            return;

        Console.ClickLog("messagebox.Confirm");
        game.sound.ClickSfx();
        confirmed = true;
        Kill();
    }

    void Update()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1.0f;
        Refresh();
    }

    private bool IsTop()
    {
        // Same topmost test as the quantity popup: ESC is handled only when this canvas holds the
        // last order handed out and neither the console nor the bug report is open.
        if (canvas.sortingOrder != BaseUI.order - 1 || Console.open || BugReport.open)
            return false;

        return true;
    }

    private void Refresh()
    {
        if (IsTop())
        {
            if (Game.IsEscapeSafe(true, true))
            {
                Console.KeyLog("messagebox.ESC");
                ButtonClose();
            }
        }

        UpdateButtons();
    }

    public void Initialize(string message, System.Action callbackConfirm = null, System.Action callbackCancel = null, string _bodyColor = "")
    {
        // When the newest game event on the stack has its UI open, the box is never shown: the
        // confirm callback runs at once and the popup is removed without further callbacks.
        if (GameEvent.stack.Count > 0 &&
            GameEvent.stack[GameEvent.stack.Count - 1].eventUI != null)
        {
            if (callbackConfirm != null)
                callbackConfirm.Invoke();
            Kill(false);
            return;
        }

        confirmEnabled = true;
        closeEnabled = true;
        this.callbackConfirm = callbackConfirm;
        this.callbackCancel = callbackCancel;

        // An empty colour falls back to VisualTweak.Black, and the message is wrapped in a
        // TextMeshPro color tag.
        string bodyColor = (_bodyColor.Length == 0) ? VisualTweak.Black : _bodyColor;

        titleText.text = "<color="+bodyColor+">" + message + "</color>";
    }

    public bool IsConfirmed()
    {
        return confirmed;
    }

    /// <summary>
    /// Cleanup comes before the callbacks, so by the time they run the order is released and the
    /// caravan's messageBoxUI is null. Destroy takes effect at the end of the frame, so the code
    /// after it still runs. Without withCallback neither callback runs; otherwise confirmed selects
    /// confirm or cancel.
    /// </summary>
    public void Kill(bool withCallback = true)
    {
        BaseUI.DecreaseOrder(1);
        GameObject.Destroy(instance);
        GameObject.Destroy(this);
        game.caravan.InvalidateUI();
        game.caravan.messageBoxUI = null;

        if (withCallback)
        {
            if (IsConfirmed() && callbackConfirm != null)
                callbackConfirm();
            else if (!IsConfirmed() && callbackCancel != null)
                callbackCancel();
        }
    }
}
