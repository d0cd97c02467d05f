using UnityEngine;

namespace Assets.Scripts.MapProclamationSystem
{
	/// <summary>
	/// Compares map distances, each from a node to a map position, for sorting nearest first.
	/// </summary>
	public static class Distance
	{
		public static int Compare(Node from1, Vector2 pos1, Node from2, Vector2 pos2)
		{
			return Vector3.Distance(from1.GetMapPos(), pos1).CompareTo(Vector3.Distance(from2.GetMapPos(), pos2));
		}
	}
}
