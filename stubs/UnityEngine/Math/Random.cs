// Stand-in for UnityEngine.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_rng = new System.Random();

		// Set through Engine.SeedRandom (the host's --seed, the tests) to make runs repeatable; else random as in the engine.
		internal static int Seed { set => s_rng = new System.Random(value); }

		// max is exclusive; if max < min the result lies in (max, min]; min == max gives min.
		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + (long)(s_rng.NextDouble() * ((long)max - min)));
			if (min > max)
				return (int)(min - (long)(s_rng.NextDouble() * ((long)min - max)));
			return min;
		}

		// Both ends inclusive.
		public static float Range(float min, float max) => min + (max - min) * (s_rng.Next(0x1000001) / (float)0x1000000);
	}
}
