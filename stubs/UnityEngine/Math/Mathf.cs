// Stand-in for UnityEngine.Mathf.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;

		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);

		// Like Unity: rounding to even at .5.
		public static float Round(float f) => (float)Math.Round(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);

		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

		// 2D gradient (Perlin) noise, mapped to [0, 1]; 0.5 on integer lattice points.
		static readonly int[] perm = MakePermutation();

		static int[] MakePermutation()
		{
			int[] p = new int[256];
			for (int i = 0; i < 256; i++)
				p[i] = i;
			System.Random rng = new System.Random(1);
			for (int i = 255; i > 0; i--)
			{
				int j = rng.Next(i + 1);
				(p[i], p[j]) = (p[j], p[i]);
			}
			int[] r = new int[512];
			for (int i = 0; i < 512; i++)
				r[i] = p[i & 255];
			return r;
		}

		public static float PerlinNoise(float x, float y)
		{
			double fx = Math.Floor(x), fy = Math.Floor(y);
			int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
			double dx = x - fx, dy = y - fy;
			double u = Fade(dx), v = Fade(dy);
			int a = perm[xi] + yi, b = perm[xi + 1] + yi;
			double n = LerpD(v,
				LerpD(u, Grad(perm[a], dx, dy), Grad(perm[b], dx - 1, dy)),
				LerpD(u, Grad(perm[a + 1], dx, dy - 1), Grad(perm[b + 1], dx - 1, dy - 1)));
			// Clamped to [0, 1] here; Unity documents that its PerlinNoise may return values
			// slightly below 0 or above 1.
			return Clamp01((float)(n * 0.5 + 0.5));
		}

		static double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);
		static double LerpD(double t, double a, double b) => a + t * (b - a);

		static double Grad(int hash, double x, double y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
	}
}
