/*
 * Drives a vertical scroll bar and an optional content object inside a masked UI area, in one of
 * two modes. In pixel mode content is moved smoothly toward a target offset; in row mode only an
 * index is tracked for the caller to read. The owner calls Initialize once layout is ready, feeds
 * UpdateHeight or UpdateNumRows as content changes, and calls Update every frame to apply wheel
 * input, pin dragging and positions. Dragging sets the scroll from the pin and the wheel sets the
 * pin from the scroll, so only one of the two runs in a frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Scroller
{
    private GameObject holder;
    private Canvas canvas;
    private GameObject mask;
    private GameObject pin;
    private Rect maskRect;
    private Rect pinRect;
    private GameObject content;
    private GameObject bar;
    private GameObject hideFrame;

    /// <summary>
    /// Captured by Initialize; Destroy restores content and bar to these positions, and
    /// maskOrigPosition is the reference for maskDelta.
    /// </summary>
    private Vector3 maskOrigPosition;
    private Vector3 contentOrigPosition;
    private Vector3 barOrigPosition;
    /// <summary>
    /// Vertical shift of the mask since Initialize, added to bar and content positions so they
    /// follow if the whole panel moves.
    /// </summary>
    private Vector3 maskDelta;
    private Vector3 contentTopPos;
    /// <summary>
    /// Pin track limits in world y; the travel between them is mask height minus pin height.
    /// </summary>
    private float barTopY;
    private float barBottomY;

    /// <summary>
    /// Pixel mode: scrollY is the applied offset, eased toward scrollTarget, and both stay within
    /// 0..scrollMax.
    /// </summary>
    private float scrollY;
    private float prevScrollY;
    private float scrollMax;
    private float scrollTarget;
    private float height;
    private float prevHeight;
    /// <summary>
    /// Largest unscaled height ever passed to UpdateHeight; it never shrinks.
    /// </summary>
    private float maxHeight;
    private float smoothTime;
    private float speed;
    private bool rowScrollMode;
    private bool autoScrollToBottom;
    /// <summary>
    /// One-shot request to jump without easing, raised by the ScrollTo methods and cleared in
    /// Update once the jump is applied.
    /// </summary>
    private bool instant;
    private bool visibleBar;

    private bool drag;
    private bool enabled;
    private bool show;
    private Vector3 mouseDrag;
    private Vector3 barDrag;

    /// <summary>
    /// Row mode offset, kept within 0..scrollMaxRows.
    /// </summary>
    private int scrollIdx;
    private int prevScrollIdx;
    private int visibleRows;
    private int scrollMaxRows;
    private int prevNumRows;

    private bool scrolling;
    private bool initialized;

    /// <summary>
    /// Shared by every Scroller: the Time.time of the latest frame in which any of them moved.
    /// </summary>
    public static float lastScrollTime;

    private DropDownUI dropDownParent;

    // rowScrollMode false/true - use height/rows
    public Scroller(Canvas canvas, GameObject mask, int visibleRows = -1, float speed = 150.0f, float smoothTime = 0.04f, Transform scrollBarParent = null)
    {
        // Any visibleRows other than -1 selects row mode. The bar is looked up under
        // scrollBarParent when given, otherwise under the mask, and must have a Pin child; Content
        // is optional. Show(false) at the end runs Update once, keeping the bar hidden until
        // Initialize.
        this.canvas = canvas;
        holder = canvas.gameObject;
        this.mask = mask;
        this.speed = speed;
        this.smoothTime = smoothTime;
        this.visibleRows = visibleRows;
        rowScrollMode = visibleRows != -1;

        if (mask.transform.Find("Content"))
            content = mask.transform.Find("Content").gameObject;
        bar = (scrollBarParent) != (null) ? scrollBarParent.Find("ScrollBar").gameObject : mask.transform.Find("ScrollBar").gameObject;
        pin = bar.transform.Find("Pin").gameObject;

        Show(false);
    }

    public void Initialize()
    {
        // Must run after layout, because every scroll calculation uses the mask and pin rects and
        // the positions recorded here. It then enables and shows the scroller and marks it
        // initialized for Destroy.
        pinRect = Game.GetObjectRect(canvas, pin);
        maskRect = Game.GetObjectRect(canvas, mask);
        if (maskRect.height < pinRect.height)
            Debug.LogError("Scroll rect height less than pin height");

        maskOrigPosition = mask.transform.position;
        barOrigPosition = bar.transform.position;

        if (content)
        {
            contentOrigPosition = content.transform.position;
            contentTopPos = content.transform.position;
        }
        barTopY = bar.transform.position.y;
        // Example: a mask 300 high and a pin 100 high leave 200 units of travel below barTopY.
        barBottomY = bar.transform.position.y - (maskRect.height - pinRect.height);

        Enable();
        Show();
        initialized = true;
    }

    public void SetHideFrame(GameObject hideFrame) => this.hideFrame = hideFrame;

    /// <summary>
    /// Ignored in pixel mode. Example: 25 rows with 10 visible give scrollMaxRows 15; fewer rows
    /// than visible floor it at 0, and scrollIdx is pulled back if it now exceeds the maximum. With
    /// AutoScrollToBottom on, any change in row count jumps to the end.
    /// </summary>
    public void UpdateNumRows(int numRows)
    {
        if (!rowScrollMode) return;
        scrollMaxRows = numRows - visibleRows;
        if (scrollMaxRows < 0) scrollMaxRows = 0;
        if (scrollIdx > scrollMaxRows) scrollIdx = scrollMaxRows;
        if (autoScrollToBottom && numRows != prevNumRows)
            ScrollToBottom();
        prevNumRows = numRows;
    }

    /// <summary>
    /// Ignored in row mode. h is in canvas units and is multiplied by scaleFactor before being
    /// compared with the mask rect measured in Initialize, so Initialize must have run first.
    /// Content that fits gives a scrollMax of 0 or less, which hides the bar. Auto-scroll fires on
    /// a height change larger than 0.01.
    /// </summary>
    public void UpdateHeight(float h)
    {
        if (rowScrollMode) return;
        height = h * canvas.scaleFactor;
        scrollMax = height - maskRect.height;
        if (h > maxHeight) maxHeight = h;
        if (autoScrollToBottom && Mathf.Abs(height - prevHeight) > .01)
            ScrollToBottom();
        prevHeight = height;
    }

    /// <summary>
    /// Converts back to canvas units: the tallest content seen minus the mask height.
    /// </summary>
    public float GetMaxHeight() => maxHeight - maskRect.height / canvas.scaleFactor;
    public float GetMaskHeight() => maskRect.height;
    public void SetSpeed(float speed) => this.speed = speed;
    public void Enable(bool enable = true) => enabled = enable;
    /// <summary>
    /// Runs Update at once so the bar's active state changes without waiting for the next frame.
    /// </summary>
    public void Show(bool show = true)
    {
        this.show = show;
        Update();
    }
    public void AutoScrollToBottom() => autoScrollToBottom = true;

    /// <param name="y">0..1 value as a percentage between min and max scroll values</param>
    /// <param name="instant">instant scrolling without smooth moving</param>
    public void ScrollToPosition(float y, bool instant = false) // 0..1
    {
        // Only raises the instant flag; Update clears it. Row mode example: y 0.4 with
        // scrollMaxRows 15 gives scrollIdx 6. Pixel mode sets only the target, which Update eases
        // toward.
        if (instant) this.instant = instant;
        if (rowScrollMode)
        {
            scrollIdx = Mathf.RoundToInt(y * scrollMaxRows);
            if (scrollIdx > scrollMaxRows)
                scrollIdx = scrollMaxRows;
            if (scrollIdx < 0)
                scrollIdx = 0;
        }
        else
        {
            scrollTarget = y * scrollMax;
            if (scrollTarget > scrollMax)
                scrollTarget = scrollMax;
            if (scrollTarget < 0)
                scrollTarget = 0;
        }
    }

    /// <summary>
    /// Jumps without easing by default, whereas ScrollToBottom eases unless told otherwise.
    /// </summary>
    public void ScrollToTop(bool instant = true)
    {
        if (instant) this.instant = instant;
        ScrollToPosition(0, instant);
    }
    public void ScrollToBottom(bool instant = false)
    {
        if (instant) this.instant = instant;
        ScrollToPosition(1, instant);
    }

    public bool IsBarVisible { get { return visibleBar; } }
    public bool IsScrolling { get { return scrolling; } }
    public int GetScrollIdx() => scrollIdx;


    /// <summary>
    /// Fraction of the target, not of the eased offset; 0 when nothing can scroll, which always
    /// holds in row mode, where scrollMax stays 0.
    /// </summary>
    public float GetScrollPosition()
    {
        if (scrollMax > 0)
            return scrollTarget / scrollMax;
        return 0;
    }

    /// <summary>
    /// Special handling of mouse events for drop-down menu scrolling (wheel doesn't close menu)
    /// </summary>
    public void DropDownScroll(DropDownUI dropDownUI) => dropDownParent = dropDownUI;

    public void Update()
    {
        // While hidden or disabled, Update only sets the bar's visibility and cancels any drag.
        bar.SetActive(show);

        if (!enabled || !show)
        {
            drag = false;
            scrolling = false;
            return;
        }

        // Only the vertical part of the shift is kept, so horizontal moves of the mask don't carry
        // over.
        maskDelta = mask.transform.position - maskOrigPosition;
        maskDelta = new Vector3(0, maskDelta.y, 0);

        // The bar shows only when there is something to scroll; otherwise the offset is reset so
        // content sits at the top.
        visibleBar = rowScrollMode ? scrollMaxRows > 0 : scrollMax > 0;
        if (hideFrame)
            hideFrame.SetActive(!visibleBar);

        if (visibleBar)
            UpdateDrag();
        else
        {
            if (rowScrollMode)
                scrollIdx = 0;
            else
            {
                scrollY = 0;
                scrollTarget = 0;
            }
        }

        bar.SetActive(visibleBar);

        // Wheel input, easing and bar placement are skipped while the bar is hidden, while the pin
        // is dragged, or while DropDownUI.IsOpenAny reports true; during a drag UpdateDrag places
        // the bar instead.
        if (IsEnableWheelScroll())
        {
            var delta = Game.GetMouseScroll();
            // Wheel input counts only while the mouse is over the mask and GameLogUI.IsMouseOver
            // is false.
            if (delta != 0 && Game.IsMouseOverObjectRect(canvas, mask) && !GameLogUI.IsMouseOver())
            {
                if (rowScrollMode)
                {
                    // In row mode each wheel unit moves one row; in pixel mode a unit moves speed
                    // times the canvas scale factor.
                    scrollIdx += delta;
                    if (scrollIdx < 0) scrollIdx = 0;
                    if (scrollIdx > scrollMaxRows) scrollIdx = scrollMaxRows;
                }
                else
                {
                    scrollTarget += delta * speed * canvas.scaleFactor;
                    if (scrollTarget < 0) scrollTarget = 0;
                    if (scrollTarget > scrollMax) scrollTarget = scrollMax;
                }
            }

            if (!rowScrollMode)
            {
                float velocity = 0;
                // An instant request jumps straight to the target once and is then cleared.
                if (instant)
                {
                    scrollY = scrollTarget;
                    instant = false;
                }
                else
                    scrollY = Mathf.SmoothDamp(scrollY, scrollTarget, ref velocity, smoothTime);
            }

            // The bar follows the target rather than the eased scrollY, so it runs ahead of the
            // content while easing.
            CalculateBarPositionFromScrollTarget();
        }

        // Only y is driven: content top plus scrollY plus the mask shift, with x kept. In row mode
        // scrollY stays 0, so content doesn't move and callers read GetScrollIdx.
        if (content)
            content.transform.position = maskDelta + new Vector3(content.transform.position.x, contentTopPos.y + scrollY, 0);

        // Compares with the previous frame; in pixel mode a change of 0.01 or less counts as
        // stopped.
        if (rowScrollMode)
        {
            scrolling = scrollIdx != prevScrollIdx;
            prevScrollIdx = scrollIdx;
        }
        else
        {
            scrolling = Mathf.Abs(scrollY - prevScrollY) > .01;
            prevScrollY = scrollY;
        }
        if (scrolling)
            lastScrollTime = Time.time;
    }

    public void Destroy()
    {
        // Does nothing before Initialize. Otherwise it requests an instant jump to the top and
        // restores content and bar to their captured positions.
        if (!initialized) return;

        ScrollToTop();
        if (content)
            content.transform.position = contentOrigPosition;
        bar.transform.position = barOrigPosition;
    }

    private void UpdateDrag()
    {
        // A press on the pin starts a drag and records the mouse and bar positions, and release
        // ends it. While dragging, the bar follows the mouse vertically, clamped to the track
        // shifted by maskDelta.
        if (Input.GetMouseButtonDown(0) && !drag && Game.game.IsMouseOverUI(holder, pin))
        {
            drag = true;
            mouseDrag = Input.mousePosition;
            barDrag = bar.transform.position;
        }
        else if (Input.GetMouseButtonUp(0) && drag)
            drag = false;

        if (drag)
        {
            var delta = Input.mousePosition - mouseDrag;
            bar.transform.position = new Vector3(bar.transform.position.x, barDrag.y + delta.y, 0);
            bar.transform.position = new Vector3(bar.transform.position.x, Mathf.Clamp(bar.transform.position.y, barBottomY + maskDelta.y, barTopY + maskDelta.y), 0);

            CalculateScrollTargetFromBarPosition();
        }
    }

    // get scroll from bar position
    private void CalculateScrollTargetFromBarPosition()
    {
        // 0 with the pin at the top, 1 at the bottom. Example: with 200 units of travel and the
        // pin 50 below the top, the value is 0.25, giving scrollIdx 4 of 15 after rounding 3.75,
        // or a target of 200 when scrollMax is 800.
        var value = (barTopY + maskDelta.y - bar.transform.position.y) / (maskRect.height - pinRect.height);
        if (rowScrollMode)
        {
            scrollIdx = Mathf.RoundToInt(value * scrollMaxRows);
            if (scrollIdx < 0) scrollIdx = 0;
            if (scrollIdx > scrollMaxRows) scrollIdx = scrollMaxRows;
        }
        else
        {
            scrollTarget = value * scrollMax;
            if (scrollTarget < 0)
                scrollTarget = 0;
            if (scrollTarget > scrollMax)
                scrollTarget = scrollMax;
            // Sets scrollY as well, so content tracks the pin directly, with no easing, while
            // dragging.
            scrollY = scrollTarget;
        }
    }

    // get bar position from scroll target
    private void CalculateBarPositionFromScrollTarget()
    {
        // Inverse of the drag mapping; it is reached only through the wheel branch, which needs a
        // visible bar, so scrollMaxRows or scrollMax is positive here.
        var data = rowScrollMode ? (float)scrollIdx / scrollMaxRows : scrollTarget / scrollMax;
        var pos = (maskRect.height - pinRect.height) * data;
        bar.transform.position = maskDelta + new Vector3(bar.transform.position.x, barTopY - pos, 0);
    }

    private bool IsEnableWheelScroll()
    {
        if (!visibleBar)
            return false;
        if (drag)
            return false;
        if (DropDownUI.IsOpenAny(dropDownParent))
            return false;
        return true;
    }

}
