// Stand-in for the Unity engine's Mathf and Random, written from the callers in this repository.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public const float Infinity = float.PositiveInfinity;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;

		// Zero counts as positive.
		public static float Sign(float f) => f >= 0 ? 1 : -1;

		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0, 1);

		// Where value lies between a and b, 0..1.
		public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0;
	}

	public static class Random
	{
		static readonly System.Random rnd = new System.Random();

		/// <summary>
		/// NextDouble never returns 1, so this stub's value stays below 1, unlike Unity's
		/// Random.value, which can return 1.
		/// </summary>
		public static float value => (float)rnd.NextDouble();

		// Floats include max; ints exclude it.
		public static float Range(float min, float max) => min + (float)rnd.NextDouble() * (max - min);
		public static int Range(int min, int max) => max > min ? rnd.Next(min, max) : min;

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				while (v.sqrMagnitude > 1 || v.sqrMagnitude < 1e-4f);
				return v.normalized;
			}
		}
	}
}
