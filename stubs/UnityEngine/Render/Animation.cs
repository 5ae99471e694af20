// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip (UnityEngine): the clips an
// Animation holds by name and each state's play time, which runs with the game clock at the state's
// speed until the clip's end (a clip plays once); queued states start when the others end. No pose is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class AnimationClip : Object
	{
		// A placeholder for an animation the repo lacks: one second long unless set.
		public float length { get; set; } = 1f;
	}

	[Serializable]
	public sealed class AnimationState
	{
		internal string stateName;
		AnimationClip clipRef;
		bool on;
		float stored, stamp, speedValue = 1f;

		AnimationState() { }
		internal AnimationState(AnimationClip clip, string name) { clipRef = clip; stateName = name; }

		public float length { get { return clipRef != null ? clipRef.length : 0f; } }
		public float weight { get; set; } = 1f;

		public float speed
		{
			get { return speedValue; }
			set { Rebase(); speedValue = value; }
		}

		public float time
		{
			get { Settle(); return on ? stored + Elapsed * speedValue : stored; }
			set { Settle(); stored = value; stamp = Time.time; }
		}

		public bool enabled
		{
			get { Settle(); return on; }
			set
			{
				Settle();
				if (value == on) return;
				Rebase();
				on = value;
				stamp = Time.time;
			}
		}

		// The stamp may lie ahead: a queued state waits for it.
		float Elapsed { get { return Mathf.Max(0f, Time.time - stamp); } }

		void Rebase()
		{
			if (!on || Time.time <= stamp) return;
			stored += (Time.time - stamp) * speedValue;
			stamp = Time.time;
		}

		// A state that ran past its clip's end (or its start, backwards) stops and rewinds.
		void Settle()
		{
			if (!on) return;
			float t = stored + Elapsed * speedValue;
			if (speedValue > 0f ? t >= length : speedValue < 0f && t <= 0f) Stop();
		}

		// When this state will reach its end, on the game clock.
		internal float EndTime
		{
			get
			{
				Settle();
				if (!on) return Time.time;
				Rebase();
				float start = Mathf.Max(stamp, Time.time);
				if (speedValue > 0f) return start + (length - stored) / speedValue;
				return speedValue < 0f ? start + stored / -speedValue : float.PositiveInfinity;
			}
		}

		internal void Begin(float at)
		{
			Settle();
			if (!on) stamp = at;
			on = true;
		}

		internal void Stop()
		{
			on = false;
			stored = 0f;
		}
	}

	public class Animation : Behaviour
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip defaultClip;

		// The default clip; it is one of the Animation's clips.
		public AnimationClip clip
		{
			get { return defaultClip; }
			set
			{
				defaultClip = value;
				if (value != null && this[value.name] == null) AddClip(value, value.name);
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.stateName == newName);
			states.Add(new AnimationState(clip, newName));
		}

		public AnimationState this[string name] { get { return states.Find(s => s.stateName == name); } }

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }

		public bool Play() { return defaultClip != null && Play(defaultClip.name); }

		// Stops the other states; a state already playing goes on, a stopped one plays from its time.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			foreach (AnimationState s in states) if (s != state) s.Stop();
			state.Begin(Time.time);
			return true;
		}

		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation, QueueMode.CompleteOthers); }

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState state = this[animation];
			if (state == null) return null;
			float at = Time.time;
			if (queue == QueueMode.CompleteOthers)
				foreach (AnimationState s in states) if (s != state) at = Mathf.Max(at, s.EndTime);
			state.Stop();
			state.Begin(at);
			return state;
		}

		public void Stop(string name) { this[name]?.Stop(); }
		public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }

		// Poses the objects as the states' times say: there is no pose to set.
		public void Sample() { }
	}
}
