namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be set to receive notifications when scrolling has changed.
    /// </summary>
    /// <param name="scroller">The EnhancedScroller reporting the event.</param>
    /// <param name="scrolling">If set to <c>true</c> the scroller is scrolling.</param>
    public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);
}
