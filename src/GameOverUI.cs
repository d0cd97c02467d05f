/*
 * Shows the game-over panel. Awake loads and instantiates the prefab, puts its canvas one sorting
 * step higher, adds a tooltip and wires four buttons, three of them enabled only when the matching
 * save exists. Each frame, Update makes the panel opaque and switches the gameover tooltip page by
 * whether the panel is on top. Every button handler first calls Close, which tears the panel down
 * through Kill, and then loads a save, opens the load menu or exits to the main menu. The static
 * game reference must be set before the component is added, because Awake reads its save data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Vagrus;

public class GameOverUI : MonoBehaviour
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
        // The panel starts fully transparent, and the first Update sets alpha to 1, so it is not
        // seen on the frame it is created.
        instance.GetComponent<CanvasGroup>().alpha = 0;
        canvas = instance.GetComponent<Canvas>();
        // Paired with BaseUI.DecreaseOrder(1) in Kill, and IsTop compares against this value.
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        tooltip = gameObject.AddComponent<Tooltip>();

        FindComponents();
    }

    public void Initialize()
    {
    }

    public void SetVisible(bool show) => instance.SetActive(show);

    void LoadResources() => prefab = Resources.Load("GameOver/Prefab/GameOverUI") as GameObject;

    void FindComponents()
    {
        this.holder = instance.transform.Find("Holder").gameObject;
        back = holder.transform.Find("Back").gameObject;
        // Clicks on pixels of the back image whose alpha is below 0.5 do not hit it.
        back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        // One variable is reused for the three load buttons, and each is enabled only when its
        // save exists, while the main menu button is never disabled here.
        ButtonUI buttonContinue = back.transform.Find("ButtonLoadDaily").GetComponent<ButtonUI>();
        buttonContinue.SetClickMethod(ClickLoadDaily);
        buttonContinue.Enable(game.saveGame.HasDailySave());

        buttonContinue = back.transform.Find("ButtonLoadLeftSettlement").GetComponent<ButtonUI>();
        buttonContinue.SetClickMethod(ClickLoadLeftSettlement);
        buttonContinue.Enable(game.saveGame.HasAutoSave());

        buttonContinue = back.transform.Find("ButtonLoad").GetComponent<ButtonUI>();
        buttonContinue.SetClickMethod(ClickLoad);
        buttonContinue.Enable(game.saveGame.HasAnySave());

        ButtonUI buttonMainMenu = back.transform.Find("ButtonMainMenu").GetComponent<ButtonUI>();
        buttonMainMenu.SetClickMethod(ClickMainMenu);
    }

    void ClickLoadDaily()
    {
        Console.ClickLog("gameover.ClickLoadDaily");
        Close();
        game.saveGame.LoadDailySave();
    }
    void ClickLoadLeftSettlement()
    {
        Console.ClickLog("gameover.ClickLoadLeftSettlement");
        Close();
        game.saveGame.LoadAutoSave();
    }
    void ClickLoad()
    {
        Console.ClickLog("gameover.ClickLoad");
        Close();
        game.caravan.OpenMainMenuUI(false);
        // The double negation uses Unity's object-to-bool conversion, so the load menu is
        // requested only when OpenMainMenuUI left a live menu.
        if (!!game.caravan.mainMenuUI) game.caravan.mainMenuUI.WillOpenLoadMenu();
    }

    void ClickMainMenu()
    {
        Console.ClickLog("gameover.ClickMainMenu");
        Close();
        game.ExitToMainMenu();
    }

    void Update()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1;

        Refresh();
    }

    /// <summary>
    /// The panel counts as top only when its sorting order equals BaseUI.order minus one and
    /// neither the console nor the bug report is open.
    /// </summary>
    public bool IsTop() => canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open;

    void Refresh()
    {
        Tooltip.ActivatePage("gameover", IsTop());
    }

    public void Close() => Kill();

    public void Kill()
    {
        if (!!tooltip) Destroy(tooltip);
        Tooltip.ActivatePage("gameover", false);

        BaseUI.DecreaseOrder(1);  // reset ordering
        Destroy(instance);
        // Destroy takes effect at the end of the frame, so the two caravan calls below still run.
        Destroy(this);

        game.caravan.InvalidateUI(); // allow normal ESC
        game.caravan.gameOverUI = null;
    }
}
