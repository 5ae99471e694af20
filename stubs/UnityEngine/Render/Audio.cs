// Stand-in for Unity's AudioSource, AudioClip and AudioListener (UnityEngine): silent. A clip is a
// placeholder with a length; a playing source's time runs with the real-time clock at its pitch and the
// clip stops at its end unless it loops.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// A placeholder for a sound the repo lacks: 300 s of silence unless its length is set.
		public float length { get; set; } = 300f;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		const int frequency = 44100;

		AudioClip clipRef;
		float position, stamp, pitchValue = 1f, volumeValue = 1f;
		bool playing;

		public bool loop { get; set; }
		public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }

		public float pitch
		{
			get { return pitchValue; }
			set { Advance(); pitchValue = value; }
		}

		// A new clip stops the old one.
		public AudioClip clip
		{
			get { return clipRef; }
			set
			{
				if (value == clipRef) return;
				Stop();
				clipRef = value;
			}
		}

		public bool isPlaying { get { Advance(); return playing; } }

		public float time
		{
			get { Advance(); return position; }
			set { Advance(); position = clipRef == null ? 0f : Mathf.Clamp(value, 0f, clipRef.length); }
		}

		public int timeSamples
		{
			get { return (int)(time * frequency); }
			set { time = (float)value / frequency; }
		}

		// Resumes a paused source, restarts a playing one, else plays from the time set (0 after Stop).
		public void Play()
		{
			if (clipRef == null) return;
			Advance();
			if (playing) position = 0f;
			playing = true;
			stamp = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			playing = false;
			position = 0f;
		}

		public void Pause()
		{
			Advance();
			playing = false;
		}

		// Moves the play position on by the real time passed since the last look.
		void Advance()
		{
			float now = Time.realtimeSinceStartup;
			if (!playing) { stamp = now; return; }
			position += (now - stamp) * pitchValue;
			stamp = now;
			if (clipRef == null || position < clipRef.length) return;
			if (loop && clipRef.length > 0f) position %= clipRef.length;
			else Stop();
		}
	}
}
