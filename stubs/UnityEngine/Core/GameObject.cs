// Stand-in for Unity's GameObject: components, active state through the hierarchy, tag, layer, scene, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		Scene ownScene;

		/// <summary>
		/// tag is a plain field here that takes any string, whereas Unity's tag is a property that
		/// throws when it is given a tag not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) : this(name, null, true) { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, Transform parent, bool activeSelf)
		{
			this.name = name;
			active = activeSelf;
			ownScene = SceneManager.sceneBeingBuilt ?? SceneManager.GetActiveScene();
			all.Add(this);
			var t = new Transform();
			AttachComponent(t);
			if (parent != null) t.SetParent(parent, false);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }

		public Scene scene
		{
			get { return transform.parent != null ? transform.root.gameObject.scene : ownScene; }
			internal set { ownScene = value; }
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && active && (transform.parent == null ? ownScene.isLoaded : transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// A destroyed object ignores SetActive here, whereas in Unity the call on a destroyed
			// object throws MissingReferenceException.
			if (active == value || destroyed) return;
			bool wasActive = activeInHierarchy;
			active = value;
			if (!wasActive && activeInHierarchy) Engine.Activate(this);
			else if (wasActive && !activeInHierarchy) Engine.Deactivate(this);
		}

		void AttachComponent(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		internal Component AddComponentSilently(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is RectTransform rt && !(transform is RectTransform)) return rt.Replace(transform);
			if (c is Transform) return transform;
			AttachComponent(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1 })
					if (needed != null && GetComponent(needed) == null) AddComponent(needed);
			Component c = AddComponentSilently(type);
			if (activeInHierarchy) Engine.AwakeAndEnable(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		}
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}
		internal IEnumerable<Component> GetComponentsInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			foreach (Transform child in transform.children.ToArray())
				foreach (Component c in child.gameObject.GetComponentsInChildren(type, includeInactive))
					yield return c;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public static GameObject Find(string name)
		{
			// Only an exact name matches here, whereas Unity's Find also accepts a hierarchy path
			// with slashes between parent and child names.
			return all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
		}
	}
}
