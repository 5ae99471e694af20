// Stand-in for Unity's UnityEngine.Object: names, Unity's null rules (a destroyed object == null),
// Instantiate as a deep copy, Destroy at the end of the frame (DestroyImmediate at once), FindObjectOfType over live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Gives objects Unity's null and equality rules. Instantiate goes through Cloner, which first
	/// builds the tree with blank components and copies fields only once every copy exists, so that
	/// references inside the tree can be redirected. It then activates the clone.
	/// </summary>
	public class Object
	{
		static int nextId;
		internal readonly int id = ++nextId;
		internal bool destroyed;
		string objName;

		public string name
		{
			get { return NameOwner().objName ?? ""; }
			set { NameOwner().objName = value; }
		}

		internal virtual Object NameOwner() { return this; }

		public int GetInstanceID() { return id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return id; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Unity warns and does nothing unless the target is a root GameObject or a component
			// on one. This stub moves the target's root instead.
			if (go != null) go.transform.root.gameObject.scene = SceneManagement.SceneManager.dontDestroyScene;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (GameObject go in GameObject.all.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) result.Add(c);
			}
			return result.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			T copy = (T)Instantiate((Object)original);
			GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
			if (go != null && parent != null) go.transform.SetParent(parent, worldPositionStays);
			return copy;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = Instantiate(original, parent, false);
			GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
			if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
			return copy;
		}
		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return Cloner.CloneGameObject(go);
			if (original is Component comp)
			{
				GameObject copy = Cloner.CloneGameObject(comp.gameObject);
				// Unity returns the copy of this very component. GetComponent here gives the first
				// of its type, which is another copy when two components share a type.
				return copy.GetComponent(comp.GetType());
			}
			Object asset = Cloner.CloneAsset(original);
			asset.name = original.name + "(Clone)";
			return asset;
		}
	}

	// Deep copy of an object tree: every component's fields are copied, references into the copied
	// tree are pointed at their copies, other references stay shared (as Unity's Instantiate does).
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static GameObject CloneGameObject(GameObject original)
		{
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			Transform parent = original.transform.parent;
			GameObject copy = CopyTree(original, null, map, pairs);
			copy.name = original.name + "(Clone)";
			if (parent == null) copy.scene = SceneManagement.SceneManager.GetActiveScene();
			foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
			copy.transform.localPosition = original.transform.position;
			copy.transform.localRotation = original.transform.rotation;
			copy.transform.localScale = original.transform.localScale;
			Engine.Activate(copy);
			return copy;
		}

		static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var copy = new GameObject(original.name, parent, original.activeSelf);
			if (original.transform is RectTransform rt) ((RectTransform)copy.AddComponentSilently(typeof(RectTransform))).sizeDelta = rt.sizeDelta;
			copy.tag = original.tag;
			copy.layer = original.layer;
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components)
			{
				if (c is Transform) continue;
				Component cc = copy.AddComponentSilently(c.GetType());
				map[c] = cc;
				pairs.Add(new KeyValuePair<Component, Component>(c, cc));
			}
			foreach (Transform child in original.transform.children.ToArray())
				CopyTree(child.gameObject, copy.transform, map, pairs);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
					if (Serialized(t, f)) f.SetValue(to, Remap(f.GetValue(from), map));
		}

		// Unity's field rules: public or [SerializeField], not [NonSerialized]; the stand-in's own
		// components keep all their state.
		static bool Serialized(Type owner, FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (owner.Namespace != null && owner.Namespace.StartsWith("UnityEngine")) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (value is Array arr)
			{
				var copy = (Array)arr.Clone();
				if (!arr.GetType().GetElementType().IsPrimitive)
					for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is System.Collections.IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			if (value != null && !(value is string) && value.GetType().IsClass && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value.GetType().Namespace ?? "").StartsWith("System"))
			{
				object copy = Activator.CreateInstance(value.GetType(), true);
				CopyFields(value, copy, map);
				return copy;
			}
			// Other references, such as a Dictionary or a class without [Serializable], end up
			// shared by the original and the copy. Unity leaves such fields as the copy's
			// initializers set them.
			return value;
		}

		internal static Object CloneAsset(Object original)
		{
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(original);
					// Unity copies only serialized data, but here every field is copied and only
					// arrays get new instances. Lists and nested objects stay shared with the
					// original.
					f.SetValue(copy, v is Array a ? a.Clone() : v);
				}
			return copy;
		}
	}
}
