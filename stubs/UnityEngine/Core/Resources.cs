// Stand-in for Unity's Resources, TextAsset and ScriptableObject: Resources.Load reads the game's
// src/Resources folder (copied beside the program): text files as TextAssets, JSON assets into
// ScriptableObjects, and a blank placeholder of the asked type (by file extension, or the type asked
// for) for art and sound that the repo holds only as an empty placeholder file.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Call(so, "OnEnable", new object[0]);
			return so;
		}
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".plist", ".bytes", ".csv" };

		// Placeholder types by extension for blank art and sound files.
		static readonly (string ext, string type)[] assetExtensions =
		{
			(".mat", "UnityEngine.Material"), (".mp3", "UnityEngine.AudioClip"), (".wav", "UnityEngine.AudioClip"),
			(".ogg", "UnityEngine.AudioClip"), (".png", "UnityEngine.Texture2D"), (".jpg", "UnityEngine.Texture2D"),
		};

		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string dir = Path.GetDirectoryName(Path.Combine(root, path));
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
			if (file == null) return null;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileName(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var so = (ScriptableObject)JsonUtility.FromJson(File.ReadAllText(file), type);
				so.name = name;
				return so;
			}
			if (textExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset)))
				return new TextAsset { name = name, text = File.ReadAllText(file) };
			string typeName = assetExtensions.FirstOrDefault(a => a.ext == ext).type;
			Type placeholder = typeName != null ? typeof(Object).Assembly.GetType(typeName) : type;
			if (placeholder == null || !type.IsAssignableFrom(placeholder) || placeholder == typeof(Object)) return null;
			var asset = (Object)Activator.CreateInstance(placeholder, true);
			asset.name = name;
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}
