// Stand-in for Unity's SceneManager: a scene is loaded by running the builder that the host registered
// under its name (the objects a scene file would hold); Awake/OnEnable run once the whole scene is built,
// as when Unity loads a scene file. Prefab assets live in a scene that is never loaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal class Data { public string name; public bool loaded; }
		internal Data data;

		public string name { get { return data == null ? null : data.name; } }
		public bool isLoaded { get { return data != null && data.loaded; } }
		public bool IsValid() { return data != null; }
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
		public override bool Equals(object o) { return o is Scene s && s.data == data; }
		public override int GetHashCode() { return data == null ? 0 : data.GetHashCode(); }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<Scene> loaded = new List<Scene>();
		static Scene active;
		internal static Scene? sceneBeingBuilt;
		internal static Scene dontDestroyScene = New("DontDestroyOnLoad", true);
		internal static readonly Scene prefabScene = New("(prefab assets)", false);

		static Scene New(string name, bool isLoaded) { return new Scene { data = new Scene.Data { name = name, loaded = isLoaded } }; }

		// The host: what building the named scene creates.
		public static void RegisterBuilder(string sceneName, Action build) { builders[sceneName] = build; }

		// The host: objects made inside build are prefab assets (not in any loaded scene), ready to Instantiate.
		public static T BuildPrefab<T>(Func<T> build)
		{
			Scene? outer = sceneBeingBuilt;
			sceneBeingBuilt = prefabScene;
			try { return build(); }
			finally { sceneBeingBuilt = outer; }
		}

		public static int sceneCount { get { return loaded.Count; } }
		public static Scene GetSceneAt(int index) { return loaded[index]; }
		public static Scene GetActiveScene() { return active; }
		public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }
		public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.scene = scene; }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var op = new AsyncOperation();
			Action load = null;
			load = () =>
			{
				Engine.frameActions.Remove(load);
				if (mode == LoadSceneMode.Single)
					foreach (Scene s in loaded.ToArray()) Unload(s);
				Scene scene = New(sceneName, false);
				loaded.Add(scene);
				if (!active.isLoaded) active = scene;
				sceneBeingBuilt = scene;
				try { builders[sceneName](); }
				finally { sceneBeingBuilt = null; }
				scene.data.loaded = true;
				foreach (GameObject go in GameObject.all.ToArray())
					if (go.scene == scene && go.transform.parent == null) Engine.Activate(go);
				op.isDone = true;
			};
			Engine.frameActions.Add(load);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			Scene scene = GetSceneByName(sceneName);
			if (!scene.IsValid()) return null;
			Unload(scene);
			return new AsyncOperation { isDone = true };
		}

		static void Unload(Scene scene)
		{
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed && go.transform.parent == null && go.scene == scene) Engine.DestroyNow(go);
			scene.data.loaded = false;
			loaded.Remove(scene);
			if (active == scene) active = loaded.FirstOrDefault();
		}

		internal static void Reset()
		{
			loaded.Clear();
			active = default(Scene);
			sceneBeingBuilt = null;
			dontDestroyScene = New("DontDestroyOnLoad", true);
		}
	}
}
