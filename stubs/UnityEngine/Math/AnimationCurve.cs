// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): keys with tangents, Hermite evaluation, clamped ends.
namespace UnityEngine
{
	/// <summary>
	/// Interpolates keys by cubic Hermite and clamps past the ends. Unity's wrap modes and tangent
	/// weights are absent.
	/// </summary>
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time > keys[i].time)
					continue;
				Keyframe k0 = keys[i - 1], k1 = keys[i];
				float dt = k1.time - k0.time;
				float t = (time - k0.time) / dt;
				float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
				if (float.IsInfinity(m0) || float.IsInfinity(m1))
					return k0.value; // stepped key
				float t2 = t * t, t3 = t2 * t;
				return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0
					+ (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
			}
			return keys[keys.Length - 1].value;
		}
	}
}
