// Stand-in for Unity's ParticleSystem (UnityEngine) with its main and colour-over-lifetime modules,
// MinMaxGradient, Gradient and its keys: the settings the game gives and whether it plays; no particles.
namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha, time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public class Gradient
	{
		GradientColorKey[] colorKeys = new GradientColorKey[0];
		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			// Keeps the caller's arrays themselves, so later changes to those arrays still show in
			// this gradient, whereas Unity copies the keys when they are set.
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxGradient
		{
			public Color color;
			internal Gradient gradient;

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
			public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient { gradient = gradient }; }
		}

		// As Unity's modules: handles whose settings are the particle system's own.
		public struct MainModule
		{
			internal ParticleSystem system;

			public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
		}

		public struct ColorOverLifetimeModule
		{
			internal ParticleSystem system;

			public bool enabled { get { return system.lifetimeColorOn; } set { system.lifetimeColorOn = value; } }
			public MinMaxGradient color { get { return system.lifetimeColor; } set { system.lifetimeColor = value; } }
		}

		MinMaxGradient startColor = Color.white;
		bool lifetimeColorOn;
		MinMaxGradient lifetimeColor = Color.white;
		bool playing;

		public MainModule main { get { return new MainModule { system = this }; } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule { system = this }; } }
		public int maxParticles { get; set; } = 1000;
		public bool isPlaying { get { return playing; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
