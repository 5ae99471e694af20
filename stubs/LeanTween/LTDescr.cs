// Stand-in for LeanTween's LTDescr: one running tween (its id, ease, loop and completion callback), advanced by LeanTween's Update.
using System;
using UnityEngine;

public class LTDescr
{
	public readonly int id;
	internal readonly GameObject target;
	internal Action onComplete;
	readonly float time;
	readonly Func<Action<float>> start;
	Action<float> apply;
	Func<float, float> ease = r => r;
	bool loopClamp;
	float passed;

	internal LTDescr(int id, GameObject target, float time, Func<Action<float>> start)
	{
		this.id = id;
		this.target = target;
		this.time = time;
		this.start = start;
	}

	public LTDescr setEaseInCubic() { ease = r => r * r * r; return this; }

	public LTDescr setEaseOutCubic() { ease = r => 1f - (1f - r) * (1f - r) * (1f - r); return this; }

	public LTDescr setEaseInOutCubic()
	{
		ease = r => r < 0.5f ? 4f * r * r * r : 1f - (2f - 2f * r) * (2f - 2f * r) * (2f - 2f * r) / 2f;
		return this;
	}

	public LTDescr setEaseOutBack()
	{
		const float s = 1.70158f;
		ease = r => (r - 1f) * (r - 1f) * ((s + 1f) * (r - 1f) + s) + 1f;
		return this;
	}

	public LTDescr setLoopClamp() { loopClamp = true; return this; }

	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

	// Moves the tween on by dt seconds; true once it has reached its end (a clamp loop never ends).
	internal bool Advance(float dt)
	{
		if (apply == null)
			apply = start(); // the start value is read when the tween first runs, as LeanTween does
		passed += dt;
		if (loopClamp && time > 0f)
			passed %= time; // back to the start value each lap
		float ratio = time > 0f ? Math.Min(passed / time, 1f) : 1f;
		apply(ease(ratio));
		return !loopClamp && ratio >= 1f;
	}
}
