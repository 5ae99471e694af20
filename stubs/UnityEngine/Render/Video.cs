// Stand-in for Unity's VideoPlayer and VideoClip (UnityEngine.Video): the clip and target a player is given;
// preparing completes on the next frame (prepareCompleted); playing shows nothing.
using System;

namespace UnityEngine.Video
{
	public sealed class VideoClip : Object { }

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		public event EventHandler prepareCompleted;

		public VideoClip clip { get; set; }
		public RenderTexture targetTexture { get; set; }
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }

		public void Prepare()
		{
			Action done = null;
			done = () =>
			{
				Engine.frameActions.Remove(done);
				isPrepared = true;
				prepareCompleted?.Invoke(this);
			};
			Engine.frameActions.Add(done);
		}

		public void Play() { isPlaying = true; }
	}
}
