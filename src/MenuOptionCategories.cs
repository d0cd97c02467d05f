/*
 * Builds the main-menu option widgets and tears them down again. Small wrapper classes add a UI
 * MonoBehaviour to a GameObject, or instantiate a prefab, and place the result under a
 * caller-supplied holder. Each wrapper exposes Kill so that a list of mixed options can be
 * destroyed through MenuOption without knowing the kind. The MonoBehaviours MenuButtonUI,
 * CheckboxUI and KeybindUI share one pattern: load a prefab from Resources, instantiate it, find
 * named children, then wire clicks or toggles to the caller's delegates. Their Initialize must run
 * first, because Visible, Enable, Pressed, Click and Update read the fields it fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tagged holder for one option widget. Each constructor sets exactly one field and leaves the
/// other four null, so code reading an option has to null-check to find out which kind it is.
/// </summary>
public class MenuOption
{
    public MenuCheckbox menuCheckbox;
    public MenuSlider menuSlider;
    public MenuDropdown menuDropdown;
    public MenuLabel menuLabel;
    public MenuKeybind menuKeybind;

    public MenuOption(MenuCheckbox menuCheckbox) => this.menuCheckbox = menuCheckbox;
    public MenuOption(MenuSlider menuSlider) => this.menuSlider = menuSlider;
    public MenuOption(MenuDropdown menuDropdown) => this.menuDropdown = menuDropdown;
    public MenuOption(MenuLabel menuLabel) => this.menuLabel = menuLabel;
    public MenuOption(MenuKeybind menuKeybind) => this.menuKeybind = menuKeybind;

    /// <summary>
    /// Checks every field for null, so only the widget this option was built with is destroyed.
    /// </summary>
    public void Kill()
    {
        if (menuCheckbox != null)
            menuCheckbox.Kill();

        if (menuSlider != null)
            menuSlider.Kill();

        if (menuDropdown != null)
            menuDropdown.Kill();

        if (menuLabel != null)
            menuLabel.Kill();

        if (menuKeybind != null)
            menuKeybind.Kill();
    }
}

public class MenuKeybind
{
    public KeybindUI keybind;

    /// <summary>
    /// Keybind mode. When a toggle turns on, callback receives the slot (0 for primary, 1 for
    /// secondary), the key type and KeybindUI.Refresh. The delete button invokes delCallback.
    /// </summary>
    public MenuKeybind(GameObject holder, GameObject go, string title, KeyType keyType, Action<int, KeyType, Action<bool>> callback, Action delCallback, bool addTooltip = false)
    {
        keybind = (KeybindUI)go.AddComponent(typeof(KeybindUI));
        keybind.InitializeKeybind(holder, title, keyType, callback, delCallback);
    }

    /// <summary>
    /// Label mode shows fixed primary and secondary texts and has no buttons, so Refresh on this
    /// KeybindUI does nothing.
    /// </summary>
    public MenuKeybind(GameObject holder, GameObject go, string title, string primary, string secondary, bool addTooltip = false)
    {
        keybind = (KeybindUI)go.AddComponent(typeof(KeybindUI));
        keybind.InitializeLabel(holder, title, primary, secondary);
    }
    public void Kill() => keybind.Kill();

}

/// <summary>
/// Plain data for one slot. Only slotidx is set here, and the Unity references start out null.
/// </summary>
public class GameModeSlot
{

    public int slotidx;
    public Canvas canvas;
    public GameObject instance;
    public GameObject holder;
    public GameObject frame;
    public GameObject frameHover;

    public GameModeSlot(int slotidx) => this.slotidx = slotidx;
}

public class MenuButton
{
    public MMButton mmButton;
    public string menuName;
    public string menuDescription;
    public MenuButtonUI button;
    public bool enabled;
    public bool show;

    /// <summary>
    /// Maps the enum to the label shown on the button. A value not covered by the switch leaves
    /// menuName and menuDescription null, and the button is still initialized with that null text.
    /// </summary>
    public MenuButton(Canvas holderCanvas, GameObject holder, GameObject go, MMButton mmButton, ButtonClickDelegate clickfunc)
    {
        this.mmButton = mmButton;

        switch(mmButton)
        {
            case MMButton.Continue: menuName = "继 续 游 戏";
                                    menuDescription = "";
                                    break;
            case MMButton.Resume:
                menuName = "返 回 游 戏";
                menuDescription = "";
                break;
            case MMButton.NewGame: menuName = "新 游 戏";
                                    // Only NewGame gets a non-empty description.
                                    menuDescription = "之 后 无 法 再 次 进 行 更 改 。";
                                    break;
            case MMButton.LoadGame: menuName = "载 入 游 戏";
                                    menuDescription = "";
                                    break;
            case MMButton.SaveGame: menuName = "保 存 游 戏";
                                    menuDescription = "";
                                    break;
            case MMButton.Options:  menuName = "设 置";
                                    menuDescription = "";
                                    break;
            case MMButton.Credits:  menuName = "制 作 人 员";
                                    menuDescription = "";
                                    break;
            case MMButton.Extras:   menuName = "其 他";
                                    menuDescription = "";
                                    break;
            case MMButton.QuitGame: menuName = "退 出 游 戏";
                                    menuDescription = "";
                                    break;
            case MMButton.ExitToMainMenu: menuName = "退 至 主 菜 单";
                                    menuDescription = "";
                                    break;
        }

        // The visual prefab ends up under holder, not under go. go only carries the MenuButtonUI
        // component, which Kill removes. The enabled and show flags set below are separate from
        // MenuButtonUI's own enableclick and visible state.
        button = (MenuButtonUI)go.AddComponent(typeof(MenuButtonUI));
        button.Initialize(holderCanvas, holder, menuName, ButtonType.Menu, clickfunc);
        enabled = true;
        show = true;
    }

    public void Kill() => button.Kill();
}

public class MenuButtonUI : MonoBehaviour
{
    GameObject      prefab;
    GameObject      instance;
    Canvas          parentCanvas;
    GameObject      holder;
    GameObject      back;
    GameObject      backPressed;
    GameObject      disable;
    Button          button;
    TextMeshProUGUI buttonText;
    TextMeshProUGUI buttonTextPressed;
    ButtonClickDelegate     clickMethod;
    ButtonClickParamDelegate clickParamMethod;

    ButtonType      type;
    bool            enableclick;
    bool            visible;
    bool            hover;

    /// <summary>
    /// Argument for clickParamMethod. It stays 0 until SetPassValue is called.
    /// </summary>
    int passval;
    /// <summary>
    /// Used only by Update for ButtonType.Menu: near-white when clickable, menuHoverColor under the
    /// mouse, and white at 40% alpha when disabled.
    /// </summary>
    Color menuEnabledColor = new Color(0.95f, 0.95f, 0.95f, 1.0f);
    Color menuDisabledColor = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    Color menuHoverColor = new Color(0.72f, 0.6f, 0.36f, 1.0f);

    void Awake()
    {
    }

    void LoadResources()
    {
        // Only Normal and Menu load a prefab. Any other ButtonType leaves prefab null before Init
        // instantiates it.
        switch(type)
        {
            case ButtonType.Normal: prefab = Resources.Load("UI/Prefab/ButtonNormal") as GameObject;
                                    break;
            case ButtonType.Menu:   prefab = Resources.Load("UI/Prefab/ButtonMenu") as GameObject;
                                    break;
        }
    }

    void FindComponents()
    {
        // Holder, Button and Text must exist in the prefab. TextPressed, Back, BackPressed and
        // Disable are optional and stay null when absent, which is why the later methods test them
        // before use.
        holder = instance.transform.Find("Holder").gameObject;
        button = holder.transform.Find("Button").gameObject.GetComponent<Button>();
        buttonText = button.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>();
        if (button.transform.Find("TextPressed"))
            buttonTextPressed = button.transform.Find("TextPressed").gameObject.GetComponent<TextMeshProUGUI>();
        if (holder.transform.Find("Back"))
            back = holder.transform.Find("Back").gameObject;
        if (holder.transform.Find("BackPressed"))
            backPressed = holder.transform.Find("BackPressed").gameObject;
        if (holder.transform.Find("Disable"))
            disable = holder.transform.Find("Disable").gameObject;
        // RemoveAllListeners clears runtime listeners only, not persistent ones set in the
        // inspector, so Click is the only listener this code adds.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => Click());
    }

    /// <summary>
    /// Stores only the int-parameter delegate. Click calls it with passval when no plain delegate
    /// is set.
    /// </summary>
    public void Initialize(Canvas parentCanvas, GameObject parent, string text = "BUTTON", ButtonType type = ButtonType.Normal, ButtonClickParamDelegate clickMethod = null, bool stretchToParentWidth = false)
    {
        clickParamMethod = clickMethod;
        this.type = type;

        Init(parentCanvas, parent, text, stretchToParentWidth);
    }

    public void Initialize(Canvas parentCanvas, GameObject parent, string text = "BUTTON", ButtonType type = ButtonType.Normal, ButtonClickDelegate clickMethod = null, bool stretchToParentWidth = false)
    {
        this.clickMethod = clickMethod;
        this.type = type;

        Init(parentCanvas, parent, text, stretchToParentWidth);
    }

    /// <summary>
    /// The order of steps matters. type must be set before LoadResources picks the prefab, and
    /// FindComponents must run before Visible, Enable and Pressed, which use holder and button.
    /// </summary>
    void Init(Canvas parentCanvas, GameObject parent, string text, bool stretchToParentWidth)
    {

        this.parentCanvas = parentCanvas;
        LoadResources();

        instance = Instantiate(prefab) as GameObject;
        FindComponents();

        // Visible then Enable sets visible and enableclick to true, so the guard in Pressed lets
        // Pressed(false) reset the visuals.
        Visible();
        Enable();
        Pressed(false);

        buttonText.text = text;
        if (buttonTextPressed)
            buttonTextPressed.text = text;

        float width;
        // preferredWidth is read after the text is assigned. For example, a label whose preferred
        // width is 120 gives a width of 150, which is then applied to every background, text and
        // overlay rect below.
        if (stretchToParentWidth)
            width = parent.GetComponent<RectTransform>().sizeDelta.x;
        else
            width = buttonText.preferredWidth + 30;

        // Only holder is moved under parent, and the instantiated root stays where Instantiate put
        // it. For this reason Kill destroys both holder and instance.
        holder.transform.SetParent(parent.transform);
        holder.transform.localPosition = Vector3.zero;
        holder.transform.localScale = Vector3.one;

        if (back)
        {
            RectTransform rtb = back.GetComponent<RectTransform>();
            rtb.sizeDelta = new Vector2(width, rtb.sizeDelta.y);
        }
        if (backPressed)
        {
            RectTransform rtb = backPressed.GetComponent<RectTransform>();
            rtb.sizeDelta = new Vector2(width, rtb.sizeDelta.y);
        }
        RectTransform rt = button.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
        if (buttonText)
        {
            RectTransform rtTxt = buttonText.GetComponent<RectTransform>();
            rtTxt.sizeDelta = new Vector2(width, rtTxt.sizeDelta.y);
        }
        if (buttonTextPressed)
        {
            RectTransform rtTxt = buttonTextPressed.GetComponent<RectTransform>();
            rtTxt.sizeDelta = new Vector2(width, rtTxt.sizeDelta.y);
        }
        if (disable)
        {
            RectTransform rtb = disable.GetComponent<RectTransform>();
            rtb.sizeDelta = new Vector2(width, rtb.sizeDelta.y);
        }
    }

    public void SetPassValue(int val) => passval = val;

    public void Visible(bool visible = true)
    {
        this.visible = visible;
        holder.SetActive(visible);
    }

    /// <summary>
    /// Besides setting interactable, this always resets the visuals to the unpressed state, and it
    /// shows the Disable overlay only while clicks are off.
    /// </summary>
    public void Enable(bool enableclick = true)
    {
        this.enableclick = enableclick;

        button.interactable = enableclick;
        if (disable)
            disable.SetActive(!enableclick);
        if (back)
            back.SetActive(true);
        if (backPressed)
            backPressed.SetActive(false);
        if (buttonText)
            buttonText.gameObject.SetActive(true);
        if (buttonTextPressed)
            buttonTextPressed.gameObject.SetActive(false);
    }

    /// <summary>
    /// Has no effect on a disabled or hidden button, so the pressed look cannot show there.
    /// Otherwise it swaps Back with BackPressed and Text with TextPressed.
    /// </summary>
    public void Pressed(bool pressed = true)
    {
        if (!enableclick || !visible)
            return;

        if (back)
            back.SetActive(!pressed);
        if (backPressed)
            backPressed.SetActive(pressed);
        if (buttonText)
            buttonText.gameObject.SetActive(!pressed);
        if (buttonTextPressed)
            buttonTextPressed.gameObject.SetActive(pressed);
    }

    public bool IsEnabled() => enableclick;

    public bool IsVisible() => visible;

    /// <summary>
    /// Guards the same way as Pressed. When both delegates are set, the plain delegate wins and the
    /// parameter delegate is skipped.
    /// </summary>
    private void Click()
    {
        if (!enableclick || !visible)
            return;

        if (clickMethod != null)
        {
            clickMethod();
            return;
        }

        if (clickParamMethod != null)
            clickParamMethod(passval);
    }

    /// <summary>
    /// Polls the mouse every frame instead of using pointer events. The hover result only affects
    /// the colour for Menu buttons, and a disabled button keeps the disabled colour even when
    /// hovered.
    /// </summary>
    private void Update()
    {
        if (buttonText != null)
        { 
            hover = Game.IsMouseOverObjectRect(parentCanvas, button.gameObject);
            if (type == ButtonType.Menu)
                buttonText.color = (enableclick ? (hover ? menuHoverColor : menuEnabledColor) : menuDisabledColor);
        }
    }

    /// <summary>
    /// Destroys the moved holder, the original instance root and this component. The GameObject the
    /// component was added to stays.
    /// </summary>
    public void Kill()
    {
        Destroy(holder);
        Destroy(instance);
        Destroy(this);
    }
}

public class MenuCheckbox
{
    public CheckboxUI checkbox;

    /// <summary>
    /// The tooltip keys drop the spaces from the title. For example, title "Show Hints" gives
    /// "OptionsShowHintsTitle" and "OptionsShowHintsButton", and the description key is
    /// "OptionsShowHints", or "Options" plus tooltipName when one is given. The tooltip goes on
    /// holder's first child, which is the checkbox instance if holder had no children before.
    /// </summary>
    public MenuCheckbox(GameObject holder, GameObject go, Action<bool> clickfunc, bool pressed, string title = "", string subtitle = "", bool addTooltip = false, string tooltipName = "")
    {
        checkbox = (CheckboxUI)go.AddComponent(typeof(CheckboxUI));
        checkbox.Initialize(holder, clickfunc, pressed, title, subtitle);
        if (addTooltip)
        {
            Tooltip tooltip = holder.transform.GetChild(0).gameObject.AddComponent<Tooltip>();
            tooltip.useScaleFactor = true;
            tooltip.AddLink("MainMenu", "Options" + title.Replace(" ", "") + "Title", Tooltip.GetDescription("Options" + (tooltipName != "" ? tooltipName : title.Replace(" ", ""))), tooltip.gameObject, holder.GetComponentInChildren<TextMeshProUGUI>().gameObject);
            tooltip.AddLink("MainMenu", "Options" + title.Replace(" ", "") + "Button", Tooltip.GetDescription("Options" + (tooltipName != "" ? tooltipName : title.Replace(" ", ""))), tooltip.gameObject, holder.GetComponentInChildren<Button>().gameObject);
        }
    }

    public void Kill() => checkbox.Kill();
}

public class CheckboxUI : MonoBehaviour
{
    GameObject                      prefab;
    GameObject                      instance;
    GameObject                      holder;
    GameObject                      mark;
    Button                          button;
    TextMeshProUGUI                 text;
    TextMeshProUGUI                 subtext;
    /// <summary>
    /// Unlike MenuButtonUI, this flag gates Click but changes nothing visible.
    /// </summary>
    bool                            enableclick;
    bool                            visible;
    Action<bool>                    clickfunc;
    bool                            pressed;
    
    void Awake()
    {
    }

    void LoadResources() => prefab = Resources.Load("UI/Prefab/Checkbox") as GameObject;

    void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;
        button = holder.transform.Find("CheckMarkButton").gameObject.GetComponent<Button>();
        text = holder.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>();
        subtext = holder.transform.Find("SubText").gameObject.GetComponent<TextMeshProUGUI>();
        mark = button.transform.Find("Mark").gameObject;
        // Listener is added without clearing first. Every child looked up above must exist in the
        // prefab.
        button.onClick.AddListener(() => Click());
    }

    public void Initialize(GameObject parent, Action<bool> clickfunc, bool pressed, string title = "", string subtitle = "")
    {
        this.clickfunc = clickfunc;
        LoadResources();

        instance = Instantiate(prefab) as GameObject;
        FindComponents();

        Visible();
        Enable();
        // Sets the mark from the initial state without calling clickfunc, so building the menu
        // never fires the callback.
        Pressed(pressed);
        // Both texts start hidden, and SetTitle or SetSubTitle shows one only when its string is
        // non-empty.
        text.gameObject.SetActive(false);
        subtext.gameObject.SetActive(false);
        if (title.Length > 0)
            SetTitle(title);
        if (subtitle.Length > 0)
            SetSubTitle(subtitle);

        instance.transform.SetParent(parent.transform);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;
    }

    public void SetTitle(string title)
    {
        text.text = title;
        text.gameObject.SetActive(true);
    }

    public void SetSubTitle(string subtitle)
    {
        subtext.text = subtitle;
        subtext.gameObject.SetActive(true);
    }

    public void Visible(bool visible = true)
    {
        this.visible = visible;
        holder.SetActive(visible);
    }

    public void Enable(bool enableclick = true) => this.enableclick = enableclick;

    public bool IsEnabled() => enableclick;

    public bool IsVisible() => visible;

    public void Pressed(bool pressed = true)
    {
        this.pressed = pressed;
        mark.SetActive(pressed);
    }

    /// <summary>
    /// Toggles first and then passes the new state. For example, an unchecked box calls
    /// clickfunc(true), and the click sound plays after the callback returns.
    /// </summary>
    private void Click()
    {
        if (!enableclick || !visible)
            return;

        Pressed(!pressed);
        clickfunc(pressed);
        Game.game.sound.ClickSfx();
    }

    private void Update()
    {

    }

    /// <summary>
    /// The instance was parented directly under the holder, so destroying it removes the whole
    /// checkbox.
    /// </summary>
    public void Kill()
    {
        Destroy(instance);
        Destroy(this);
    }

}

public class KeybindUI : MonoBehaviour
{
    /// <summary>
    /// LoadResources overwrites both serialized prefabs every time it runs, so values set in the
    /// inspector are replaced.
    /// </summary>
    [SerializeField]
    private GameObject KeybindPrefab;
    [SerializeField]
    private GameObject KeybindLabelPrefab;

    private GameObject instance;

    private Toggle btnPrimary;
    private Toggle btnSecondary;
    private Button btnDel;
    private Sprite baseSprite;
    private Sprite unassignedSprite;

    private TextMeshProUGUI title;
    private TextMeshProUGUI primary;
    private TextMeshProUGUI secondary;

    public KeyType type;
    /// <summary>
    /// Makes a second call to either Initialize a no-op, so one component is bound to one mode and
    /// one type only.
    /// </summary>
    private bool isInitialized = false;

    public void InitializeKeybind(GameObject holder, string title, KeyType type, Action<int, KeyType, Action<bool>> callback, Action delCallback)
    {
        if (isInitialized)
            return;
        this.type = type;
        LoadResources();

        instance = Instantiate(KeybindPrefab, holder.transform);
        FindComponentsKey();
        // Captures the prefab's normal sprite before Refresh can swap it for the unassigned
        // sprite, so it can be restored later.
        baseSprite = btnPrimary.targetGraphic.gameObject.GetComponent<Image>().sprite;

        this.title.text = title;
        // Runs before the listeners are added, so resetting isOn here calls no callback.
        Refresh(false);

        btnDel.onClick.AddListener(() => delCallback());

        // The delete button appears on any value change, including a toggle turning off. Refresh
        // called with false then hides it again.
        btnPrimary.onValueChanged.AddListener((isOn) => {

            if (isOn)
                callback(0, type, Refresh);
            btnDel.gameObject.SetActive(true);
        });
        btnSecondary.onValueChanged.AddListener((isOn) => {

            if (isOn)
                callback(1, type, Refresh);
            btnDel.gameObject.SetActive(true);
        });

        btnDel.gameObject.SetActive(false);

        isInitialized = true;
    }

    public void InitializeLabel(GameObject holder, string title, string primary, string secondary)
    {
        if (isInitialized)
            return;
        LoadResources();

        instance = Instantiate(KeybindLabelPrefab, holder.transform);
        FindComponentsLabel();
        this.title.text = title;
        this.primary.text = primary;
        this.secondary.text = secondary;
        isInitialized = true;
    }

    void FindComponentsKey()
    {
        btnPrimary = instance.transform.Find("KeyBindButtonPrimary").GetComponent<Toggle>();
        btnSecondary = instance.transform.Find("KeyBindButtonSecondary").GetComponent<Toggle>();
        btnDel = instance.transform.Find("DeleteBindButton").GetComponent<Button>();
        title = instance.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        primary = btnPrimary.transform.Find("Name").GetComponent<TextMeshProUGUI>();
        secondary = btnSecondary.transform.Find("Name").GetComponent<TextMeshProUGUI>();
    }

    void FindComponentsLabel()
    {
        title = instance.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        primary = instance.transform.Find("Primary").GetComponent<TextMeshProUGUI>();
        secondary = instance.transform.Find("Secondary").GetComponent<TextMeshProUGUI>();
    }

    void LoadResources()
    {
        KeybindPrefab = Resources.Load("UI/MainMenuUI/KeybindBox") as GameObject;
        KeybindLabelPrefab = Resources.Load("UI/MainMenuUI/KeybindLabel") as GameObject;
        unassignedSprite = Game.LoadSprite("MainMenu/", "key-unassigned");
    }

    /// <summary>
    /// Called with false after a rebind, it clears both toggles. Clearing them may raise
    /// onValueChanged, which shows the delete button, but the SetActive(isOn) line after it hides
    /// the button again. In label mode btnPrimary is null and nothing happens.
    /// </summary>
    public void Refresh(bool isOn)
    {
        if (btnPrimary != null)
        {
            // Index 0 of these arrays is read below, so GetKeyCode must return at least one key
            // for each slot.
            KeyCode[] buttonPrimaryKey = Keybinding.GetKeyCode(type, true);
            KeyCode[] buttonSecondaryKey = Keybinding.GetKeyCode(type, false);
            primary.text = Keybinding.GetKeyCodeText(type, true);
            secondary.text = Keybinding.GetKeyCodeText(type, false);

            if (!isOn)
                btnPrimary.isOn = false;
            if (!isOn)
                btnSecondary.isOn = false;
            btnDel.gameObject.SetActive(isOn);
            // One flag for the type decides both buttons, so both show the unassigned sprite or
            // both show the base sprite.
            if (Keybinding.IsUnassigned(type))
            {
                btnPrimary.targetGraphic.gameObject.GetComponent<Image>().sprite = unassignedSprite;
                btnSecondary.targetGraphic.gameObject.GetComponent<Image>().sprite = unassignedSprite;
            }
            else {
                btnPrimary.targetGraphic.gameObject.GetComponent<Image>().sprite = baseSprite;
                btnSecondary.targetGraphic.gameObject.GetComponent<Image>().sprite = baseSprite;
            }
            // these can never be rebinded
            btnPrimary.interactable = !Keybinding.ForbiddenKeys.Contains(buttonPrimaryKey[0]);
            btnSecondary.interactable = !Keybinding.ForbiddenKeys.Contains(buttonSecondaryKey[0]);
        }
    }

    public void Kill()
    {
        Destroy(instance);
        Destroy(this);
    }
}

public class MenuSlider
{
    public HSliderUI slider;

    /// <summary>
    /// position and the int range are passed on unchanged. The tooltip keys are built from label
    /// like the checkbox ones, for example "Master Volume" gives "OptionsMasterVolume", so label
    /// must be non-null when addTooltip is true.
    /// </summary>
    public MenuSlider(GameObject holder, GameObject go, Action<float> valuefunc, float position, int minValue = 0, int maxValue = 100, string label = null, bool addTooltip = false, string tooltipName = "")
    {
        slider = (HSliderUI)go.AddComponent(typeof(HSliderUI));
        slider.Initialize(holder, valuefunc, position, minValue, maxValue);
        if (label != null)
            slider.SetLabel(label);
        if (addTooltip)
        {
            Tooltip tooltip = holder.transform.GetChild(0).gameObject.AddComponent<Tooltip>();
            tooltip.useScaleFactor = true;
            tooltip.AddLink("MainMenu", "Options" + label.Replace(" ", ""), Tooltip.GetDescription("Options" + (tooltipName != "" ? tooltipName : label.Replace(" ", ""))), tooltip.gameObject, holder.GetComponentInChildren<TextMeshProUGUI>().gameObject);
        }
    }

    public void Kill() => slider.Kill();
}

public class MenuDropdown
{
    public TMP_Dropdown dropdown;

    public MenuDropdown(GameObject holder, Action<int> onValueChanged, int current, string label, string[] items, bool addTooltip = false, string tooltipName = "")
    {
        // The prefab root is parented under holder, and its "Text" child shows the label.
        Transform tr = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("MainMenu/Prefab/Dropdown2")).transform;
        dropdown = tr.GetComponentInChildren<TMP_Dropdown>();
        tr.Find("Text").GetComponentInChildren<TextMeshProUGUI>().text = label;
        tr.SetParent(holder.transform);
        tr.localPosition = Vector3.zero;
        tr.localScale = Vector3.one;

        List<TMP_Dropdown.OptionData> optionsDataList = new List<TMP_Dropdown.OptionData>();
        foreach (string option in items)
        {
            optionsDataList.Add(new TMP_Dropdown.OptionData(option));
        }
        // Replaces all prefab options with items, in order, so an index in current and in
        // onValueChanged refers to items.
        dropdown.ClearOptions();
        dropdown.AddOptions(optionsDataList);
        // Sets the starting value before the listener is added, so the initial selection does not
        // invoke onValueChanged.
        dropdown.value = current;
        dropdown.onValueChanged.AddListener(i => onValueChanged(i));

        if (addTooltip)
        {
            Tooltip tooltip = holder.transform.GetChild(0).gameObject.AddComponent<Tooltip>();
            tooltip.useScaleFactor = true;
            tooltip.AddLink("MainMenu", "Options" + label.Replace(" ", "") + "Title", Tooltip.GetDescription("Options" + (tooltipName != "" ? tooltipName : label.Replace(" ", ""))), tooltip.gameObject, holder.GetComponentInChildren<TextMeshProUGUI>().gameObject);
        }
    }

    /// <summary>
    /// Destroys the GameObject that carries the TMP_Dropdown, found via GetComponentInChildren on
    /// the instantiated prefab.
    /// </summary>
    public void Kill()
    {
        if (dropdown != null)
            UnityEngine.Object.Destroy(dropdown.gameObject);
    }
}

public class MenuLabel
{
    Transform tr;
    public MenuLabel(GameObject holder, string label)
    {
        // Instantiates an informational text row, parents it under holder and sets its label.
        tr = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("MainMenu/Prefab/InfoLabel")).transform;
        tr.SetParent(holder.transform);
        tr.localPosition = Vector3.zero;
        tr.localScale = Vector3.one;
        tr.Find("Text").GetComponentInChildren<TextMeshProUGUI>().text = label;
    }

    public void Kill()
    {
        if (tr != null)
            UnityEngine.Object.Destroy(tr.gameObject);
    }
}
