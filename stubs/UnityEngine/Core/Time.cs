// Stand-in for Unity's Time: a fixed-step clock advanced by Engine.Step, scaled by timeScale.
namespace UnityEngine
{
	/// <summary>
	/// Advances only by Engine's fixed steps, so realtimeSinceStartup is not wall-clock time as in
	/// Unity.
	/// </summary>
	public static class Time
	{
		static float scale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get { return scale; } set { scale = Mathf.Max(0f, value); } }

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			realtimeSinceStartup += step;
			deltaTime = step * scale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			scale = 1f;
		}
	}
}
