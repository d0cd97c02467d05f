/*
 * Shows a panel whose description comes from the OneMoreDay general text template and which offers
 * Continue or Main menu. Setup and teardown follow the same pattern as GameOverUI: Awake
 * instantiates the prefab one sorting step up, Update makes it opaque and switches the timelimit
 * tooltip page, and Kill undoes the order, destroys the panel and clears the caravan's timeLimitUI
 * reference. Continue keeps the run going in freeplay with achievements off, then rebuilds the
 * caravan UI.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class TimeLimitUI : MonoBehaviour
{
    public static Game game; //copy of singleton
    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;
    private GameObject holder;
    private GameObject back;
    private Tooltip tooltip;

    public bool IsMouseOver() => game.IsMouseOverUI(instance);

    void Awake()
    {
        LoadResources();
        instance = Instantiate(prefab);
        // The panel stays transparent until the first Update sets alpha to 1.
        instance.GetComponent<CanvasGroup>().alpha = 0;
        canvas = instance.GetComponent<Canvas>();
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        tooltip = gameObject.AddComponent<Tooltip>();

        FindComponents();
    }

    public void Initialize()
    {
    }

    public void SetVisible(bool show) => instance.SetActive(show);

    void LoadResources() => prefab = Resources.Load("GameOver/Prefab/TimeLimitUI") as GameObject;

    void FindComponents()
    {
        this.holder = instance.transform.Find("Holder").gameObject;
        back = holder.transform.Find("Back").gameObject;
        back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        TextMeshProUGUI description = back.transform.Find("Description").GetComponent<TextMeshProUGUI>();
        description.text = TextTemplate.GetText(TextTemplateType.General, "OneMoreDay");

        ButtonUI buttonContinue = back.transform.Find("ButtonContinue").GetComponent<ButtonUI>();
        buttonContinue.SetClickMethod(ClickContinue);

        ButtonUI buttonMainMenu = back.transform.Find("ButtonMainMenu").GetComponent<ButtonUI>();
        buttonMainMenu.SetClickMethod(ClickMainMenu);
    }


    /// <summary>
    /// Close runs before CloseCaravanUI and LoadAllUI, so this panel has already released its
    /// sorting order and caravan reference when the caravan UI is rebuilt.
    /// </summary>
    void ClickContinue()
    {
        Console.ClickLog("timelimit.ClickContinue");
        Game.SetNoAchievementMode(true);
        Game.game.leader.SetAmbitionType(AmbitionType.Freeplay);
        Game.reachMaxDaysPass = true;
        Close();
        game.caravan.CloseCaravanUI(false);
        game.caravan.LoadAllUI();
    }

    void ClickMainMenu()
    {
        Console.ClickLog("timelimit.ClickMainMenu");
        Close();
        game.ExitToMainMenu();
    }

    void Update()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1;

        Refresh();
    }

    /// <summary>
    /// True only when this canvas's order equals BaseUI.order minus one and neither the console nor
    /// the bug report is open; Refresh uses it to switch the tooltip page each frame.
    /// </summary>
    public bool IsTop() => canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open;

    void Refresh()
    {
        Tooltip.ActivatePage("timelimit", IsTop());
    }

    public void Close() => Kill();

    public void Kill()
    {
        if (!!tooltip) Destroy(tooltip);
        Tooltip.ActivatePage("timelimit", false);

        // Undoes the step taken by GetIncrementOrder(1) in Awake.
        BaseUI.DecreaseOrder(1);  // reset ordering
        Destroy(instance);
        // Destroy is deferred to the end of the frame, so the caravan calls below still run.
        Destroy(this);

        game.caravan.InvalidateUI(); // allow normal ESC
        game.caravan.timeLimitUI = null;
    }
}
