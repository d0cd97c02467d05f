/*
 * Shows the current date as two rotating disks and a line of curved text. Awake builds the canvas
 * hidden (alpha 0). Update only reveals and redraws it when the caravan reports that a refresh is
 * needed. Kill destroys both the instance and this component and clears the caravan's reference.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus;

public class CalendarUI : MonoBehaviour
{
    public static Game game;
    // Prefab
    private GameObject prefab;
    // Instance
    private GameObject instance;
    public Canvas canvas;
    public GameObject holder;
    private Image imgBase;
    private Image imgDay;
    private Image imgMonth;
    private Image imgYear;
    private Image imgPin;


    private TextMeshProUGUI curveText;

    /// <summary>
    /// Degrees the day disk turns per day, week and month of the date; negative values accumulate
    /// the same way for every step.
    /// </summary>
    private int rotateDayPerDay = -5;
    private int rotateDayPerWeek = -30;
    private int rotateDayPerMonth = -150;

    private float rotateMonthPerDay = -(2f / 3f);
    private int rotateMonthPerWeek = -6;
    private int rotateMonthPerMonth = -30;
    private float rotateMonthPerLine = -(2f / 3f);

   
    /// <summary>
    /// Starting angle of the month disk; pinOffsetDay is the day disk's and is never set here, so
    /// it stays 0.
    /// </summary>
    private float pinOffsetMonth = 91.25f; 

    private int pinOffsetDay;
    /// <summary>
    /// The prefab must exist under Resources at this path; otherwise Instantiate gets null and the
    /// panel fails to build.
    /// </summary>
    private void Awake()
    {
        LoadResources();
        instance = GameObject.Instantiate(prefab);
        instance.GetComponent<CanvasGroup>().alpha = 0f;
        canvas = instance.GetComponent<Canvas>();
        FindComponents();
    }

    private void Start()
    {
        Refresh();
    }


    public void SetVisible(bool show)
    {
        instance.SetActive(show);
    }

    private void LoadResources()
    {
        prefab = Resources.Load("UI/Prefab/CalendarUI") as GameObject;
    }

    private void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;
        GameObject holderDisks = holder.transform.Find("Disks").gameObject;
        GameObject holderTexts = holder.transform.Find("Texts").gameObject;
        imgBase = holderDisks.transform.Find("Base").GetComponent<Image>();
        imgDay = holderDisks.transform.Find("Day").GetComponent<Image>();
        imgMonth = holderDisks.transform.Find("Month").GetComponent<Image>();
        imgYear = holderDisks.transform.Find("Year").GetComponent<Image>();
        imgPin = holder.transform.Find("Center/Pin").GetComponent<Image>();
        curveText = holderTexts.transform.Find("CurveText").GetComponent<TextMeshProUGUI>();
        // A threshold of 1 means only fully opaque pixels catch raycasts.
        imgBase.alphaHitTestMinimumThreshold = 1f;
        imgDay.alphaHitTestMinimumThreshold = 1f;
        imgMonth.alphaHitTestMinimumThreshold = 1f;
        imgYear.alphaHitTestMinimumThreshold = 1f;
        imgPin.alphaHitTestMinimumThreshold = 1f;
        
        // Order 1 keeps the calendar below canvases with higher sorting orders.
        canvas.sortingOrder = 1;
    }

    private bool IsTop()
    {
        if (game.caravan.IsOpenAnyDynamicUI(true))
            return false;
        return true;
    }

    private void Update()
    {
        if (game.caravan == null)
        {
            Debug.LogWarning("game.caravan == null during calendarUI update");
            return;
        }
        // Skips the frame unless the caravan flags a refresh; the first such frame also makes the
        // canvas visible.
        if (!game.caravan.IsNeedRefresh())
            return;
        if (instance == null || instance.GetComponent<CanvasGroup>() == null)
        {
            Debug.LogWarning("instance == null or instance.GetComponent<CanvasGroup>() == null during calendarUI update");
            return;
        }
        instance.GetComponent<CanvasGroup>().alpha = 1f;
        Refresh();
    }

    private void Refresh()
    {
        int curDayStamp = game.calendar.GetDayStamp();

        int month = game.calendar.GetMonth(curDayStamp);
        int w = game.calendar.GetDayOfWeek(curDayStamp);
        int p = game.calendar.GetWeek(curDayStamp);

        // For month 3, week 2, day 4: 0 + 2·(-150) + 1·(-30) + 3·(-5) = -345 degrees.
        int angleDay = pinOffsetDay + (month - 1) * rotateDayPerMonth + (p - 1) * rotateDayPerWeek + (w - 1) * rotateDayPerDay;
        // Same date: 91.25 - 60 - 6 - 2 - 2/3 ≈ 22.58 degrees; the last term uses month - 2, so
        // month 1 adds +2/3 instead.
        float angleMonth = pinOffsetMonth + (month - 1) * rotateMonthPerMonth + (p - 1) * rotateMonthPerWeek + (w - 1) * rotateMonthPerDay + (month - 2) * rotateMonthPerLine;
        Vector3 rotationDay = new Vector3(0f, 0f, angleDay);
        Vector3 rotationMonth = new Vector3(0f, 0f, angleMonth);
        imgDay.transform.rotation = Quaternion.Euler(rotationDay);
        imgMonth.transform.rotation = Quaternion.Euler(rotationMonth);

        //string
        string strYear = "Year " + game.calendar.FormatDate("y", 0);
        string strMonth = "Month " + game.calendar.FormatDate("m", 0);
        string strDay = "Day " + game.calendar.FormatDate("d", 0);
        string strWeek = "Week "+ game.calendar.FormatDate("w", 0);


        string strFullDate = game.calendar.FormatDate("l", 0);

        curveText.text = strWeek + " " + strFullDate + "          " + strYear + " " + strMonth + " " + strDay;

        // The radius, start angle, spacing and flip set below replace whatever the constructor put
        // in those fields.
        CurveInfo cu = new CurveInfo(200, -90f, 0, false);
        cu.radius = 410f;
        cu.startAngle = 225f;
        cu.spacing = 0f;
        cu.flip = true;
        RichText.MakeCurveText(curveText, cu);
    }

    public void Kill()
    {
        GameObject.Destroy(instance);
        GameObject.Destroy(this);
        game.caravan.InvalidateUI();
        game.caravan.calendarUI = null;
    }

    public void Initialize()
    {
    }
}
