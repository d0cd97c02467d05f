/*
 * Wraps a TextMeshPro input field with an optional reset button and passes trimmed text to a
 * callback set by the caller. The placeholder shows only while the field is blank and unfocused.
 * Both a submit and every value change reach the callback, and each value change also invalidates
 * the caravan UI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class TextInputUI : MonoBehaviour
{
    public static Game game;

    GameObject holder;
    System.Action<string> submitMethod = null;
    TMP_InputField inputField;
    Button buttonReset;
    Vector3 origPosition;
    bool selected = false;

    void Awake()
    {
        FindComponents();
        // SetRelativePosition offsets from this captured spot, so repeated calls replace each
        // other rather than add up.
        origPosition = gameObject.transform.localPosition;
    }

    void Start()
    {
    }

    void FindComponents()
    {
        holder = transform.Find("Holder").gameObject;
        inputField = holder.transform.Find("InputField").GetComponent<TMP_InputField>();
        inputField.onSubmit.AddListener(delegate (string s) { OnSubmit(s); });
        // Together with the listener added below, every edit reaches the callback, and it runs
        // before OnValueChange because listeners run in the order they were added.
        inputField.onValueChanged.AddListener(delegate (string s) { OnSubmit(s); });
        inputField.onSelect.AddListener(delegate (string s) { OnSelect(s); });
        inputField.onDeselect.AddListener(delegate (string s) { OnDeselect(s); });
        inputField.onValueChanged.AddListener(delegate (string s) { OnValueChange(s); });
        // The reset button is optional; without it, buttonReset stays null.
        if (holder.transform.Find("ButtonReset"))
        {
            buttonReset = holder.transform.Find("ButtonReset").GetComponent<Button>();
            buttonReset.onClick.AddListener(() => ResetField());
        }
    }

    public void SetRelativePosition(Vector3 offset)
    {
        gameObject.transform.localPosition = origPosition + offset;
    }

    public void Visible(bool visible)
    {
        transform.gameObject.SetActive(visible);
    }

    public void Focus()
    {
        EventSystem.current.SetSelectedGameObject(inputField.gameObject, null);
        // Besides selecting the field, this sends it a pointer click as if the player had clicked
        // it.
        inputField.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    void ResetField()
    {
        // Setting the text raises onValueChanged, so clearing also sends "" to the callback and
        // shows the placeholder.
        inputField.text = "";
    }

    void OnSubmit(string text)
    {
        inputField.text = text;
        if (submitMethod != null) submitMethod(text.Trim());
    }

    public void UpdateText(string text)
    {
        inputField.text = text;
        if (submitMethod != null) submitMethod(text.Trim());
    }

    public string GetText() { return inputField.text; }

    void OnSelect(string text)
    {
        selected = true;
        inputField.placeholder.gameObject.SetActive(false);
    }

    void OnDeselect(string text)
    {
        selected = false;

        // Whitespace-only text is wiped on leaving the field, and the placeholder returns.
        if (text.Trim() == "")
        {
            inputField.text = "";
            inputField.placeholder.gameObject.SetActive(true);
        }
    }

    void OnValueChange(string text)
    {
        // Only shows the placeholder; hiding it happens in OnSelect.
        if (text.Trim() == "") inputField.placeholder.gameObject.SetActive(true);

        game.caravan.InvalidateUI();
    }

    public void SetSubmitMethod(System.Action<string> submitMethod)
    {
        this.submitMethod = submitMethod;
    }

    public bool IsSelected() { return selected; }
    public bool IsEmpty() { return inputField.text.Trim().Length == 0; }

    void Click()
    {
        game.sound.ClickSfx();
    }
}
