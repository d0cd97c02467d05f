/*
 * Shows one tutorial or narration box as an on-screen panel, with a minimized twin for ordinary
 * tutorials, and removes it once the player acts. Initialize loads the prefab for the tutorial's
 * type, builds the description text once and opens the box. Update then calls Refresh every frame,
 * which resizes the box, fades opacity in after a delay, and watches keys and clicks. Kill stops
 * narration audio, runs the callback at most once and destroys the UI objects and this component.
 * The static Tutorial.minimized flag decides which of the two panels is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class TutorialUI : MonoBehaviour {
  public static Game game;
  private GameObject prefab;
  private GameObject instance;
  private GameObject holder;
  private GameObject blockLayer;
  public Canvas canvas;

  private GameObject prefabMini;
  private GameObject instanceMini;
  private TextMeshProUGUI description;

  /// <summary>
  /// Alpha applied to the canvas group, starting at 0 and kept between 0 and 1 by Refresh.
  /// </summary>
  private float opacity;
  /// <summary>
  /// Time.time after which the fade-in starts.
  /// </summary>
  private float startTime;
  /// <summary>
  /// Time.time at which the reminder cursor is shown over the minimized panel; 0 means no reminder
  /// is pending.
  /// </summary>
  private float showTutorialCursorTime;

  private bool fadeKill = false;
  /// <summary>
  /// Set once the fade-out has reached zero, so Refresh stops changing opacity while the kill runs.
  /// </summary>
  private bool goingToKill = false;
  private bool visible = false;
  public Action callback;
  public Action<int> pincallback;
  /// <summary>
  /// Keeps the callback from running twice when both a close path and Kill reach DoCallback.
  /// </summary>
  private bool callbackCalled = false;

  public Tutorial tutorial;
  private Vector2 boxSize;
  private Vector2 boxOffset;
  private string initialText;
  private Tooltip tooltip;

  private AudioSource narrationSfx;

  //[Info: name="IsMouseOver", desc="Mouse hovers over the tutorial UI.", type="bool"]
  public bool IsMouseOver() { return game.IsMouseOverUI(instance); }

  private void Awake() {
    showTutorialCursorTime = 0f;
  }
  
  //[Info: name="Start", desc="Called on the frame when a script is enabled just before any of the Update methods are called the first time.", type="void"]
  private void Start() {
  }

  //[Info: name="SetVisible", desc="Set visibility of the tutorial UI.", type="void"]
  public void SetVisible(bool show) {
    instance.SetActive(show);
  }

  //[Info: name="IsVisible", desc="Check visibility of the specified tutorial name.", type="bool"]
  public bool IsVisible(string name) {
    return tutorial.GetName() == name;
  }

  // Initialize
  public void Initialize(Tutorial tutorial, Action callback, Action<int> pincallback, float delay = 0.6f) {
    // The order below matters: the prefabs must be loaded before instantiation, and the tooltip
    // and mini panel must exist before FindComponents, which uses both.
    Console.Debug("[TUTORIAL] " + tutorial.GetName());
    tutorial.Register();
    this.callback = callback;
    this.pincallback = pincallback;
    this.tutorial = tutorial;

    LoadResources();

    int order = BaseUI.GetTutorialOrder();
    instance = (GameObject) Instantiate(prefab);
    canvas = instance.GetComponent<Canvas>();
    canvas.overrideSorting = true;
    canvas.sortingOrder = order;
    tooltip = this.gameObject.AddComponent<Tooltip>();

    if (prefabMini) {
      instanceMini = (GameObject) Instantiate(prefabMini);
      instanceMini.GetComponent<Canvas>().sortingOrder = order;
      UpdateActive();
    }
    
    FindComponents();
    // Opacity is still 0 here, so the box starts invisible until Refresh fades it in.
    UpdateOpacity();
    
    string text = "";
    if (Game.IsTest()) text += String.TestBlock(tutorial.GetName() + "   ");
    if (IsNarration()) {
      text += FormatText(tutorial.GetDescription()) + "\n\n<color=" + Game.highLightColor + ">Hold Space</color>";
    } else {
      // The box text is the formatted description followed by the formatted action line in the
      // highlight color; narration shows a hold-Space hint instead.
      text += FormatText(tutorial.GetDescription()) + "\n\n<color=" + Game.highLightColor + "><width=90%>" + FormatText(tutorial.actionDescription) + "</color>";
    }
    initialText = text;

    ButtonOpen();

    // With the default delay of 0.6 and a fade-in of 2 per second, the box is fully opaque about
    // 1.1 seconds after Initialize.
    startTime = Time.time + delay;
  }

  /// <summary>
  /// Converts inline markup to rich text, copying characters inside &lt;...&gt; tags unchanged: *
  /// toggles the highlight color, / toggles italics (closing adds a space), \ gives a literal /,
  /// and # plus the next character gives a pin link. For example, "Press *E* #3" becomes "Press
  /// &lt;color=H&gt;E&lt;/color&gt; &lt;link=tutorialpin3&gt;...&lt;/link&gt;".
  /// </summary>
  private string FormatText(string text) {
    string result = "";
    bool tag = false;
    bool colorOn = false;
    bool italicOn = false;
    for (int i = 0; i < text.Length; i++) {
      char c = text[i];
      // Look-ahead character for # links; at the end of the text it falls back to '0'.
      char d = i + 1 < text.Length ? text[i + 1] : '0';
      if (c == '<') {
        tag = true;
        result += c;
      } else if (c == '>') {
        tag = false;
        result += c;
      } else if (!tag && c == '*') {
        result += colorOn ? "</color>" : "<color=" + Game.highLightColor + ">";
        colorOn = !colorOn;
      } else if (!tag && c == '/') {
        result += italicOn ? "</i> " : "<i>";
        italicOn = !italicOn;
      } else if (!tag && c == '\\') {
        result += "/";
      } else if (!tag && c == '#') {
        if (pincallback != null) {
          result += "<link=tutorialpin" + d + "><sprite=\"icons36\" index=0></link>";
        }
        // Skips the pin digit, which is consumed even when no pin callback is set and no link is
        // emitted.
        i += 1;
      } else {
        result += c;
      }
    }
    return result;
  }

  private void UpdateActive() {
    // At most one of the full and minimized panels is active, and neither is while visible is
    // false.
    instance.SetActive(!Tutorial.minimized && visible);
    if (instanceMini) instanceMini.SetActive(Tutorial.minimized && visible);    
  }

  /// <summary>
  /// Turns the tutorial's percentage layout into canvas units, with zero or negative values falling
  /// back to 40% width, 50% left and 3% top. At 1920x1080 the width is 3840, so boxSize.x is 1536,
  /// offset x is 0 and offset y is -64.8.
  /// </summary>
  private void CalculateSize() {
    float k = tutorial.width > 0 ? tutorial.width : 40f;
    float left = tutorial.left > 0 ? tutorial.left : 50f;
    float top = tutorial.top > 0 ? tutorial.top : 3f;

    float aspect = (float)Screen.width / (float)Screen.height;
    float unmultiply = (aspect / 1.7777f);
    float baseWidth = 3840f;
    float width = tutorial.aspectRatioCorrection ? baseWidth * unmultiply : baseWidth;
    float baseHeight = 2160f;
    // With the correction on, the height works out to about 2160 at any aspect, because width
    // already carries the aspect; for 2560x1080 the width becomes 5120.
    float height = tutorial.aspectRatioCorrection ? width / aspect : baseHeight;

    boxSize = new Vector2(width * (k / 100f), 0);
    boxOffset = new Vector2(width * (left / 100f - 0.5f), -height * (top / 100f));
  }

  private void ResizeBox() {
    RectTransform rt = holder.GetComponent<RectTransform>();

    RectTransform trBack = holder.transform.Find("Back").gameObject.GetComponent<RectTransform>();
    Vector2 prevSize = trBack.sizeDelta;
    // The box grows by -diff, so each corner anchor below moves outward by half of that on each
    // axis, keeping it on the edge of the resized background.
    Vector2 diff = prevSize - boxSize;
    trBack.sizeDelta = boxSize;
    
    RectTransform trDescription = description.gameObject.GetComponent<RectTransform>();
    trDescription.sizeDelta = boxSize;

    RectTransform anchorBL = holder.transform.Find("BottomLeft").gameObject.GetComponent<RectTransform>();
    RectTransform anchorBR = holder.transform.Find("BottomRight").gameObject.GetComponent<RectTransform>();

    if (!IsNarration()) {
      RectTransform anchorBC = holder.transform.Find("ButtonClose").gameObject.GetComponent<RectTransform>();
      anchorBC.anchoredPosition = new Vector2(anchorBC.anchoredPosition.x - (diff.x / 2.0f), anchorBC.anchoredPosition.y + (diff.y / 2.0f));
    }

    anchorBL.anchoredPosition = new Vector2(anchorBL.anchoredPosition.x + (diff.x / 2.0f), anchorBL.anchoredPosition.y + (diff.y / 2.0f));
    anchorBR.anchoredPosition = new Vector2(anchorBR.anchoredPosition.x - (diff.x / 2.0f), anchorBR.anchoredPosition.y + (diff.y / 2.0f));

    RectTransform anchorTL = holder.transform.Find("TopLeft").gameObject.GetComponent<RectTransform>();
    RectTransform anchorTR = holder.transform.Find("TopRight").gameObject.GetComponent<RectTransform>();
    anchorTL.anchoredPosition = new Vector2(anchorTL.anchoredPosition.x + (diff.x / 2.0f), anchorTL.anchoredPosition.y - (diff.y / 2.0f));
    anchorTR.anchoredPosition = new Vector2(anchorTR.anchoredPosition.x - (diff.x / 2.0f), anchorTR.anchoredPosition.y - (diff.y / 2.0f));

    // Shifts the holder down by half the box height, so the top edge sits at the computed offset.
    rt.anchoredPosition = boxOffset + new Vector2(0, -boxSize.y / 2.0f);
  }

  private bool IsNarration() { return tutorial.type == TutorialType.Narration; }

  private void LoadResources() {
    if (IsNarration()) {
      prefab = Resources.Load("Tutorial/Prefab/NarrationUI") as GameObject;
    } else {
      prefab = Resources.Load("Tutorial/Prefab/TutorialUI") as GameObject;
      prefabMini = Resources.Load("Tutorial/Prefab/TutorialMini") as GameObject;
      narrationSfx = null;
    }
    
    // Narration audio starts while the resources load, before the box has faded in.
    StartNarrationSfx();
  }

  private void StartNarrationSfx() {
    if (!IsNarration()) return;
 
    narrationSfx = game.sound.LoadSfx("Narration/" + tutorial.GetName());
    game.sound.PlaySfx(narrationSfx, AudioGroup.Narration, GeneralSettings.NarrationDelay);
    // Music is turned down during narration; StopNarrationSfx calls SetMusicTargetVolume with no
    // arguments.
    game.sound.SetMusicTargetVolume(GeneralSettings.NarrationMusicVolume);
  }

  public void StopNarrationSfx() {
    if (IsNarration() && narrationSfx) {
      game.sound.StopSfx(narrationSfx);
      game.sound.SetMusicTargetVolume();
    }
  }

  public void PauseNarrationSfx() {
    if (IsNarration() && narrationSfx) game.sound.PauseSfx(narrationSfx, AudioGroup.Sound);
  }

  public void ContinueNarrationSfx() {
    if (IsNarration() && narrationSfx) game.sound.ContinueSfx(narrationSfx, AudioGroup.Sound);
  }

  /// <summary>
  /// Sets the description width and reads TextMeshPro's preferred height for that width, which
  /// Refresh uses as the box height.
  /// </summary>
  private float GetHeightForWidth(float width) {
    RectTransform trDescription = description.gameObject.GetComponent<RectTransform>();
    trDescription.sizeDelta = new Vector2(width, trDescription.sizeDelta.y);
    return description.preferredHeight;
  }

  private void FindComponents() {
    holder = instance.transform.Find("Holder").gameObject;
    blockLayer = instance.transform.Find("BlockLayer").gameObject;
    description = holder.transform.Find("Description").gameObject.GetComponent<TextMeshProUGUI>();
    tooltip.AddSourceText(description);
    if (!IsNarration()) {
      Button closeButton = holder.transform.Find("ButtonClose").gameObject.GetComponent<Button>();
      closeButton.onClick.AddListener(delegate { ButtonClose(); });
      // Boxes that need a held key have no close button; they can only be dismissed by holding a
      // key.
      closeButton.gameObject.SetActive(!IsNeedHoldAnyKey());
    
      Button openButton = instanceMini.transform.Find("Holder").gameObject.transform.Find("ButtonOpen").gameObject.GetComponent<Button>();
      openButton.onClick.AddListener(delegate { ButtonOpen(); });
    }

    // The block layer is on only for hold-to-dismiss boxes.
    blockLayer.SetActive(IsNeedHoldAnyKey());
  }

  public void Minimize() {
    if (!IsNarration()) ButtonClose();
  }

  private void ButtonClose() {
    Tutorial.minimized = true;
    UpdateActive();
    // Arms the reminder cursor, which Refresh shows once TutorialReminderTime has passed while the
    // box stays minimized.
    showTutorialCursorTime = Time.time + GeneralSettings.TutorialReminderTime;
  }

  private void ButtonCloseDoCallback() {
    ButtonClose();
    DoCallback();
  }

  private void ButtonOpen() {
    Tutorial.minimized = false;
    UpdateActive();
    showTutorialCursorTime = 0f;
    game.caravan.HideTutorialCursor();
  }

  public bool IsNeedHoldAnyKey() {
    // Narration always needs a held key, whatever holdAnyKey says.
    return tutorial.holdAnyKey ? true : tutorial.type == TutorialType.Narration;
  }

  void Update() {
    Tooltip.ActivatePage("tutorial", IsTop());
    if (!IsTop()) return;
    Refresh();
  }
  
  private void Refresh() {
    bool isKey = false;
    // Hold-to-dismiss boxes wait for a held key; other boxes react to any key only when
    // auto-minimize is on.
    if (IsNeedHoldAnyKey())
      isKey = Game.IsHoldAnyKey();
    else isKey = GeneralSettings.AutoMinimizeTutorial ? Game.IsAnyKey() : false;

    if (!IsNarration()) {
      // The size is recomputed every frame, so changes in screen size or text are picked up.
      CalculateSize();
      boxSize.y = GetHeightForWidth(boxSize.x);
      
      ResizeBox();
    
      if (showTutorialCursorTime > 0 && Time.time > showTutorialCursorTime) {
        showTutorialCursorTime = 0;
        game.caravan.ShowTutorialCursor(instanceMini.transform.Find("Holder/Image").gameObject, -120f, 0f, false);
      }
    }

    if (!goingToKill) {
      if (fadeKill) {
        // The fade-out runs from 1 to 0 in about 0.33 seconds, then the box is killed with its
        // callback.
        opacity -= 3.030303f * Time.deltaTime;
        if (opacity < 0) {
          goingToKill = true;
          NormalKill();
          return;
        }
      } else {
        if (Time.time > startTime) opacity += 2f * Time.deltaTime;
      }
    }
    opacity = Mathf.Clamp(opacity, 0f, 1f);

    UpdateOpacity();
    UpdateText();
    UpdateVisible();

    // Keys are ignored until the box is almost fully opaque, so a key that is still held from
    // earlier cannot dismiss it at once.
    if (isKey && opacity > 0.99f) { // StopAction
      if (IsNarration())
        FadeKill();
      else {
        if (!Tutorial.minimized) {
          if (IsNeedHoldAnyKey())
            NormalKill();
          else
            Invoke("ButtonClose", 0.5f);
        }
      }
    } else {
      if (Input.GetMouseButtonDown(0) && game.IsMouseOverUI(instance)) ClickOnText();
    }
  }

  private void ClickOnText() {
    string link = RichText.GetHoverLink(description);
    // Links are named "tutorialpin" followed by the pin character, so the first 11 characters are
    // compared and the rest is parsed; if parsing fails, k is 0.
    if (String.Sub(link, 0, 11) == "tutorialpin") {
      game.sound.ClickSfx();
      int k;
      int.TryParse(String.Sub(link, 11, 0), out k);
      if (pincallback != null) {
        game.caravan.InvalidateUI();
        pincallback(k);
      }
    }
  }

  private void UpdateVisible() {
    visible = true;
    // The box is hidden while the main menu is open, but it keeps fading and updating.
    if (game.caravan.IsOpenUI(MenuType.MainMenu)) visible = false;
    UpdateActive();
  }

  private void UpdateText() {
    string text = IsNeedHoldAnyKey() ? Game.GetHoldingText() : "";
    // The held-key progress text is appended to the fixed text every frame.
    description.text = initialText + text + "\n";
  }

  private void UpdateOpacity() {
    CanvasGroup cg = canvas.GetComponent<CanvasGroup>();
    cg.alpha = opacity;
  }

  //[Info: name="FadeKill", desc="Start method of self-destruction.", type="void"]
  public void FadeKill() {
    fadeKill = true;
  }

  private void DoCallback() {
    if (callback != null && !callbackCalled) {
      callbackCalled = true;
      callback();
    }
  }

  private void ForceKill() { Kill(false); }

  private void NormalKill() { Kill(); }

  /// <summary>
  /// Stops audio and tears down the tooltip before running the callback, then destroys both panels
  /// and this component, and refreshes the caravan UI.
  /// </summary>
  public void Kill(bool withCallback = true) {
    StopNarrationSfx();
    if (tooltip) {
      tooltip.ClearSourceTextList();
      Destroy(tooltip);
    }
    if (withCallback) DoCallback();
    Tooltip.ActivatePage("tutorial", false);
    Destroy(instance);
    if (instanceMini) Destroy(instanceMini);
	  Destroy(this);
    game.caravan.InvalidateUI();
    game.caravan.HideTutorialCursor();
  }

  //[Info: name="IsTop", desc="Tutorial UI is top-layer menu.", type="bool"]
  public bool IsTop() {
    return true;
  }
}
