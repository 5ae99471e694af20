// Stand-in for Unity's Random (UnityEngine): a fixed-seed generator so that runs repeat exactly.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random rng = new System.Random(12345);

		// Max is exclusive for ints (Range(0, 0) gives 0), inclusive for floats.
		public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;
		public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, 16777217) / 16777216.0);
	}
}
