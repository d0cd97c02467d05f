// Stand-in for the Unity engine: Random, on a seeded System.Random so that runs repeat.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		public static void InitState(int seed) => rng = new System.Random(seed);

		public static int Range(int minInclusive, int maxExclusive) =>
			minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) :
			minInclusive > maxExclusive ? minInclusive - rng.Next(minInclusive - maxExclusive) : minInclusive;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
	}
}
