/*
 * Keeps a standalone Scrollbar and a ScrollRect's vertical position in step in both directions,
 * and shows the scrollbar only when the content is taller than its parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarController : MonoBehaviour
{
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Scrollbar scrollbar;

    private float prevContentHeight;

    private void Start()
    {
        this.scrollRect.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<Vector2>(OnScrollValueChange));
		this.scrollbar.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(OnScrollbarValueChange));
		this.scrollbar.value = scrollRect.normalizedPosition.y;
    }

    private void OnScrollValueChange(Vector2 value)
    {
        this.scrollbar.value = value.y;
    }

	private void OnScrollbarValueChange(float value)
    {
		// The horizontal position is always reset to 0.
		this.scrollRect.normalizedPosition = new Vector2(0, value);
    }

	private void Update()
	{
		// Visibility is rechecked only when the content height changes; prevContentHeight starts
		// at 0, so the first frame with content runs the check.
		if(prevContentHeight != this.scrollRect.content.rect.height){
			this.scrollbar.gameObject.SetActive(this.scrollRect.content.rect.height > ((RectTransform)this.scrollRect.content.parent).rect.height);
		}
		prevContentHeight = this.scrollRect.content.rect.height;
	}
}
