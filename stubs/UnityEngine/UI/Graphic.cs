// Stand-in for Unity UI (uGUI): graphics (Image, Text) and the graphic raycaster. Nothing is
// drawn: a graphic holds what it would draw, and UIHost.Print reads it.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

	public class VertexHelper
	{
		readonly List<Vector3> positions = new List<Vector3>();
		public void Clear() => positions.Clear();
	}

	public class Graphic : UIBehaviour
	{
		Material m_Material;
		Color m_Color = Color.white;
		bool m_RaycastTarget = true;

		public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
		public RectTransform rectTransform => transform as RectTransform;
		public CanvasRenderer canvasRenderer => UIHost.Get<CanvasRenderer>(gameObject) ?? gameObject.AddComponent<CanvasRenderer>();

		// With no renderer to rebuild (see DESIGN), a dirty mesh or material needs no work.
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

		// The fade completes at once.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		Sprite m_Sprite;
		float m_FillAmount = 1f;
		Sprite m_OverrideSprite;

		public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetVerticesDirty(); } }
		public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetVerticesDirty(); } }
		public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
		public float alphaHitTestMinimumThreshold { get; set; }

		public void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s == null || rectTransform == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
		}
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); } }
	}

	public class GraphicRaycaster : BaseRaycaster
	{
		// The graphics under this canvas that take raycasts and contain the point, topmost first.
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var hits = new List<GameObject>();
			Canvas.Fit();
			UIHost.Walk(transform, t =>
			{
				foreach (Graphic g in UIHost.All<Graphic>(t.gameObject))
					if (g.IsActive() && g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)) hits.Add(g.gameObject);
			});
			for (int i = hits.Count - 1; i >= 0; i--) resultAppendList.Add(new RaycastResult { gameObject = hits[i] });
		}
	}
}
