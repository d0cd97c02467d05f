// Stand-in for the Unity engine: 2D colliders and raycasts. A collider is a box of one unit (times its world scale) around its object.
using System;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		internal bool Hit(Vector2 origin, Vector2 direction, float distance, out float at)
		{
			// The box ignores the object's rotation, while Unity's box colliders turn with their
			// transform.
			Vector3 c = transform.position, s = transform.lossyScale;
			float[] o = { origin.x, origin.y }, d = { direction.x, direction.y };
			float[] lo = { c.x - Math.Abs(s.x) / 2f, c.y - Math.Abs(s.y) / 2f }, hi = { c.x + Math.Abs(s.x) / 2f, c.y + Math.Abs(s.y) / 2f };
			float t0 = 0f, t1 = distance;
			at = 0f;
			for (int i = 0; i < 2; i++)
			{
				if (d[i] == 0f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
				float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
				t0 = Math.Max(t0, Math.Min(a, b));
				t1 = Math.Min(t1, Math.Max(a, b));
				if (t0 > t1) return false;
			}
			at = t0;
			return true;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
	}

	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			Vector3 dir = ((Vector3)direction).normalized;
			RaycastHit2D hit = default;
			float best = float.PositiveInfinity;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
				if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && c.Hit(origin, dir, distance, out float at) && at < best)
				{
					best = at;
					hit.collider = c;
				}
			return hit;
		}
	}
}
