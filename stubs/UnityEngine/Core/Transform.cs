// Stand-in for the Unity engine: Transform and RectTransform. Positions and scales are plain offsets and factors along the parents; rotations are stored values.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform p;
		internal readonly List<Transform> kids = new List<Transform>();
		internal Vector3 lp;

		public virtual Vector3 localPosition { get => lp; set => lp = value; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Quaternion rotation { get => localRotation; set => localRotation = value; }
		public Vector3 eulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => p is null ? localPosition : p.position + localPosition;
			set => localPosition = p is null ? value : value - p.position;
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale, q = p is null ? Vector3.one : p.lossyScale;
				return new Vector3(s.x * q.x, s.y * q.y, s.z * q.z);
			}
		}

		public Vector3 TransformPoint(Vector3 position) => this.position + position;

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.p is not null) t = t.p;
				return t;
			}
		}

		public Transform parent { get => p; set => SetParent(value); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, p)) return;
			Vector3 wp = position, ws = lossyScale;
			SceneData scene = root.go.sc;
			Siblings.Remove(this);
			p = parent;
			if (parent is null) go.sc = scene;
			Siblings.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				Vector3 q = parent is null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3(Div(ws.x, q.x), Div(ws.y, q.y), Div(ws.z, q.z));
			}
			Player.RefreshTree(go);
		}
		static float Div(float a, float b) => b == 0f ? a : a / b;

		// The list this transform is in: its parent's children, or its scene's roots.
		List<Transform> Siblings => p is not null ? p.kids : go.sc?.roots ?? new List<Transform> { this };

		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
		public int GetSiblingIndex() => Siblings.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			List<Transform> list = Siblings;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public void DetachChildren()
		{
			foreach (Transform k in kids.ToArray()) k.SetParent(null);
		}

		public Transform Find(string n) => Find(n, go.lenient);
		internal Transform Find(string path, bool make)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = t.kids.Find(k => k.go.name == part);
				if (next is null)
				{
					if (!make || !t.go.lenient || EndsSeries(t, part)) return null;
					next = new GameObject(part, null, true, true).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t;
		}

		// A placeholder has every child asked for, except that numbered series counted up one by one (Row1, Row2, ...) end at 24 (the longest fixed series the code asks for: the 24 group slots 1..24 of the crew combat board), so loops that look for the end of one stop; lone numbered names (Btn50, Btn100) are made.
		const int LongestSeries = 24;
		static bool EndsSeries(Transform t, string name)
		{
			int i = name.Length;
			while (i > 0 && char.IsDigit(name[i - 1])) i--;
			return i < name.Length && int.TryParse(name.Substring(i), out int n) && n > LongestSeries && t.kids.Exists(k => k.go.name == name.Substring(0, i) + (n - 1));
		}

		internal virtual void CopyFrom(Transform t)
		{
			lp = t.lp;
			localScale = t.localScale;
			localRotation = t.localRotation;
		}
	}

	public class RectTransform : Transform
	{
		Vector2 ap;

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchoredPosition { get => ap; set => ap = value; }

		// The pivot's place relative to the anchors, so that a parent's size moves its children as the layout engine does.
		public override Vector3 localPosition
		{
			get { Vector2 a = AnchorPoint; return new Vector3(ap.x + a.x, ap.y + a.y, lp.z); }
			set { Vector2 a = AnchorPoint; ap = new Vector2(value.x - a.x, value.y - a.y); lp.z = value.z; }
		}

		Vector2 AnchorPoint
		{
			get
			{
				if (p is not RectTransform r) return Vector2.zero;
				Rect pr = r.rect;
				return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 s = sizeDelta;
				if (p is RectTransform r)
				{
					Rect pr = r.rect;
					s = new Vector2(s.x + pr.width * (anchorMax.x - anchorMin.x), s.y + pr.height * (anchorMax.y - anchorMin.y));
				}
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}

		// Bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			Vector3 o = position, s = lossyScale;
			float x0 = o.x + r.x * s.x, y0 = o.y + r.y * s.y, x1 = x0 + r.width * s.x, y1 = y0 + r.height * s.y;
			fourCornersArray[0] = new Vector3(x0, y0, o.z);
			fourCornersArray[1] = new Vector3(x0, y1, o.z);
			fourCornersArray[2] = new Vector3(x1, y1, o.z);
			fourCornersArray[3] = new Vector3(x1, y0, o.z);
		}

		internal override void CopyFrom(Transform t)
		{
			base.CopyFrom(t);
			if (t is not RectTransform r) return;
			ap = r.ap;
			anchorMin = r.anchorMin;
			anchorMax = r.anchorMax;
			pivot = r.pivot;
			sizeDelta = r.sizeDelta;
		}
	}
}
