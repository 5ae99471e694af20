// Stand-in for Unity's Material, Shader, RenderSettings and Graphics (UnityEngine): a material keeps its
// shader, property values, keywords and tags; shaders are found by name; global shader values and the
// scene's fog and ambient light are kept; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader shaderRef;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		Dictionary<string, string> tags = new Dictionary<string, string>();
		HashSet<string> keywords = new HashSet<string>();

		// A placeholder material asset: the standard shader with its colour and main texture properties.
		Material() : this(Shader.Find("Standard")) { }

		public Material(Shader shader)
		{
			shaderRef = shader;
			colors["_Color"] = Color.white;
			textures["_MainTex"] = null;
		}

		public Material(Material source)
		{
			name = source.name;
			shaderRef = source.shaderRef;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
			tags = new Dictionary<string, string>(source.tags);
			keywords = new HashSet<string>(source.keywords);
			renderQueue = source.renderQueue;
		}

		public Shader shader { get { return shaderRef; } set { shaderRef = value; } }
		public int renderQueue { get; set; } = -1;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset
		{
			get { return offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; }
			set { offsets["_MainTex"] = value; }
		}

		public bool HasProperty(string name)
		{
			return colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name);
		}

		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f); }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetInt(string name, int value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
		public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
		public void SetOverrideTag(string tag, string val) { tags[tag] = val; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		Shader() { }

		// The shaders are not in the repo: each name stands for one blank shader of that name.
		public static Shader Find(string name)
		{
			if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
			return s;
		}

		public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
		public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f);
	}

	public static class Graphics
	{
		// Copies source into destination through the material's shader: there are no pixels to copy.
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}
}
