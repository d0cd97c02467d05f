using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be connected to receive events when the scroller has scrolled.
    /// Useful way to check on scroll changes.
    /// </summary>
    /// <param name="scroller">The EnhancedScroller reporting the event.</param>
    /// <param name="val">The velocity of the scroller.</param>
    /// <param name="scrollPosition">The position of the scroller.</param>
    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
}
