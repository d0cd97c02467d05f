using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be set to receive notifications when tweening has changed.
    /// </summary>
    /// <param name="scroller">The EnhancedScroller reporting the event.</param>
    /// <param name="tweening">If set to <c>true</c> the scroller is tweening.</param>
    public delegate void ScrollerTweeningChangedDelegate(EnhancedScroller scroller, bool tweening);
}
