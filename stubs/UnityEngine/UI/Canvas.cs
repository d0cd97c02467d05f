// Stand-in for Unity UI: Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility. A root canvas is a screen-space
// overlay: it covers the screen, so world units are screen pixels.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float scaleFactor { get; set; } = 1f;

		// Runs the layout pass of every live canvas now instead of before the next frame is drawn.
		public static void ForceUpdateCanvases()
		{
			foreach (Canvas c in Fit()) UI.LayoutRebuilder.ForceRebuildLayoutImmediate(c.transform as RectTransform);
		}

		// The live canvases, the root ones sized to the screen as the engine keeps them.
		internal static Canvas[] Fit()
		{
			Canvas[] all = FindObjectsOfType<Canvas>();
			foreach (Canvas c in all)
			{
				if (c.transform.parent != null || !(c.transform is RectTransform rt)) continue;
				rt.sizeDelta = new Vector2(Screen.width, Screen.height) / c.scaleFactor;
				rt.localScale = new Vector3(c.scaleFactor, c.scaleFactor, 1f);
				rt.pivot = new Vector2(0.5f, 0.5f);
				rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			}
			return all;
		}
	}

	public class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;
		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
	}

	public class CanvasRenderer : Component
	{
		float alpha = 1f;
		public void SetAlpha(float alpha) => this.alpha = alpha;
		public float GetAlpha() => alpha;
	}

	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			if (rect == null) return false;
			var c = new Vector3[4];
			rect.GetWorldCorners(c);
			return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y;
		}
	}
}
