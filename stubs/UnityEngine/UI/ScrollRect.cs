// Stand-in for Unity UI (uGUI): ScrollRect, the layout groups and the layout rebuilder. Positions
// are plain offsets of the RectTransforms (see DESIGN).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement { void CalculateLayoutInputVertical(); }

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, ILayoutElement
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		float m_ScrollSensitivity = 1f;
		RectTransform m_Content, m_Viewport;
		[NonSerialized] ScrollRectEvent m_OnValueChanged;
		[NonSerialized] Vector2 prevPosition;
		[NonSerialized] bool dragging;

		/// <summary>
		/// When unset, content and viewport are filled through Parts from the path Viewport/Content
		/// under this object. Unity's ScrollRect never looks up its children and gives null until
		/// they are assigned.
		/// </summary>
		public RectTransform content { get { if (m_Content == null) Parts(); return m_Content; } set => m_Content = value; }
		public RectTransform viewport { get { if (m_Viewport == null) Parts(); return m_Viewport; } set => m_Viewport = value; }

		// As in the default scroll view: a Viewport filling the scroll rect, its Content hanging from the top.
		void Parts()
		{
			bool made = transform.Find("Viewport/Content", false) == null;
			if (m_Viewport == null) m_Viewport = UIHost.Part<RectTransform>(this, "Viewport");
			if (m_Content == null) m_Content = UIHost.Part<RectTransform>(this, "Viewport/Content");
			if (!made || m_Content == null || m_Viewport == null) return;
			m_Viewport.anchorMin = Vector2.zero;
			m_Viewport.anchorMax = Vector2.one;
			m_Viewport.sizeDelta = Vector2.zero;
			m_Content.anchorMin = new Vector2(0f, 1f);
			m_Content.anchorMax = Vector2.one;
			m_Content.pivot = new Vector2(0f, 1f);
			m_Content.sizeDelta = new Vector2(0f, m_Content.sizeDelta.y);
			m_Content.anchoredPosition = Vector2.zero;
		}
		protected RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;
		public ScrollRectEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new ScrollRectEvent(); return m_OnValueChanged; } set => m_OnValueChanged = value; }

		// 0 is the bottom (left) end of the content in view, 1 the top (right) end.
		public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
		public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		void Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			var v = new Vector3[4];
			var c = new Vector3[4];
			viewRect.GetWorldCorners(v);
			content.GetWorldCorners(c);
			viewMin = axis == 0 ? v[0].x : v[0].y;
			viewSize = axis == 0 ? v[2].x - v[0].x : v[2].y - v[0].y;
			contentMin = axis == 0 ? c[0].x : c[0].y;
			contentSize = axis == 0 ? c[2].x - c[0].x : c[2].y - c[0].y;
		}

		float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			Bounds(axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
			if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalized(float value, int axis)
		{
			if (content == null) return;
			Bounds(axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
			float move = viewMin - value * (contentSize - viewSize) - contentMin;
			Vector2 p = content.anchoredPosition;
			if (axis == 0) p.x += move; else p.y += move;
			content.anchoredPosition = p;
		}

		// Keeps the content inside the view where it is larger than the view.
		void Clamp()
		{
			// The content snaps back at once, and only after a scroll or the end of a drag.
			// Unity's default Elastic movement springs it back over time instead.
			for (int axis = 0; axis < 2; axis++)
			{
				float n = GetNormalized(axis);
				if (n < 0f || n > 1f)
				{
					Bounds(axis, out _, out float viewSize, out _, out float contentSize);
					if (contentSize > viewSize) SetNormalized(Mathf.Clamp01(n), axis);
				}
			}
		}

		public virtual void CalculateLayoutInputVertical() { }

		protected virtual void LateUpdate()
		{
			if (content == null) return;
			Vector2 p = normalizedPosition;
			if (p != prevPosition) { prevPosition = p; onValueChanged.Invoke(p); }
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || content == null) return;
			content.anchoredPosition += new Vector2(data.scrollDelta.x, -data.scrollDelta.y) * m_ScrollSensitivity;
			Clamp();
		}

		/// <summary>
		/// Any pointer starts a drag here, while Unity's starts one only for the left button.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData) => dragging = IsActive();
		public virtual void OnDrag(PointerEventData eventData)
		{
			// The raw screen delta is added, with no inertia after release. Unity converts pointer
			// positions into the view's local space and by default lets the content glide on.
			if (dragging && content != null) content.anchoredPosition += eventData.delta;
		}
		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (dragging && content != null) Clamp();
			dragging = false;
		}
	}

	public class LayoutGroup : UIBehaviour
	{
		RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get => m_Padding; set => m_Padding = value; }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public int constraintCount { get; set; } = 2;
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }

		void LateUpdate() => Arrange();

		// Cells fill rows of constraintCount columns (the fixed column count constraint) from the upper left corner.
		internal void Arrange()
		{
			var rt = transform as RectTransform;
			if (rt == null || !IsActive()) return;
			var children = new System.Collections.Generic.List<RectTransform>();
			for (int i = 0; i < rt.childCount; i++)
				if (rt.GetChild(i) is RectTransform c && c.gameObject.activeSelf) children.Add(c);
			int columns = Mathf.Max(1, constraintCount);
			for (int i = 0; i < children.Count; i++)
			{
				RectTransform c = children[i];
				c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
				c.sizeDelta = cellSize;
				c.anchoredPosition = new Vector2(padding.left + (i % columns) * (cellSize.x + spacing.x) + cellSize.x * c.pivot.x,
					-padding.top - (i / columns) * (cellSize.y + spacing.y) - cellSize.y * (1f - c.pivot.y));
			}
		}
	}

	public static class LayoutRebuilder
	{
		// Lays out the groups under the root, then lets the layout elements read the result.
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null) return;
			Canvas.Fit();
			UIHost.Walk(layoutRoot, t => { foreach (GridLayoutGroup g in UIHost.All<GridLayoutGroup>(t.gameObject)) g.Arrange(); });
			UIHost.Walk(layoutRoot, t => { foreach (ILayoutElement e in UIHost.All<ILayoutElement>(t.gameObject)) e.CalculateLayoutInputVertical(); });
		}
	}
}
