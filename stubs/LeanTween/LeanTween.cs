// Stand-in for LeanTween (the tweening package): the static tween calls the game makes; a hidden '~LeanTween' object's Update runs them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
	static LeanTween runner;
	/// <summary>
	/// Tweens are kept in one list with no upper bound, unlike LeanTween, which has a fixed number
	/// of tween slots (400 unless LeanTween.init sets more) and logs an error when all of them are
	/// in use.
	/// </summary>
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static int lastId;

	static LTDescr Add(GameObject target, float time, Func<Action<float>> start)
	{
		if (runner == null)
		{
			var go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<LeanTween>();
		}
		var tween = new LTDescr(++lastId, target != null ? target : runner.gameObject, time, start);
		tweens.Add(tween);
		return tween;
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		return Add(gameObject, time, () => { var from = t.localScale; return r => t.localScale = from + (to - from) * r; });
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		return Add(gameObject, time, () => { var from = t.localPosition; return r => t.localPosition = from + (to - from) * r; });
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		var t = gameObject.transform;
		return Add(gameObject, time, () =>
		{
			var from = t.localPosition.x;
			return r => { var p = t.localPosition; p.x = from + (to - from) * r; t.localPosition = p; };
		});
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		var t = gameObject.transform;
		return Add(gameObject, time, () =>
		{
			var from = t.localPosition.y;
			return r => { var p = t.localPosition; p.y = from + (to - from) * r; t.localPosition = p; };
		});
	}

	// World rotation to the given euler angles, each axis the short way round.
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		return Add(gameObject, time, () =>
		{
			var from = t.eulerAngles;
			var delta = new Vector3(ShortAngle(to.x - from.x), ShortAngle(to.y - from.y), ShortAngle(to.z - from.z));
			return r => t.rotation = Quaternion.Euler(from + delta * r);
		});
	}

	static float ShortAngle(float a)
	{
		a %= 360f;
		return a > 180f ? a - 360f : a < -180f ? a + 360f : a;
	}

	// Local rotation through the given euler angles as written (0 -> 360 is a full turn).
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
	{
		var t = gameObject.transform;
		return Add(gameObject, time, () => { var from = t.localEulerAngles; return r => t.localEulerAngles = from + (to - from) * r; });
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Add(gameObject, time, () => r => callOnUpdate(from + (to - from) * r));
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return delayedCall(null, delayTime, callback);
	}

	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		return Add(gameObject, delayTime, () => r => { }).setOnComplete(callback);
	}

	public static void cancel(int uniqueId)
	{
		tweens.RemoveAll(t => t.id == uniqueId);
	}

	private void Update()
	{
		foreach (var tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween))
				continue; // cancelled by an earlier callback this frame
			if (tween.target == null)
			{
				tweens.Remove(tween);
				continue;
			}
			if (tween.Advance(Time.deltaTime))
			{
				tweens.Remove(tween);
				tween.onComplete?.Invoke();
			}
		}
	}
}
