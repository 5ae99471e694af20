// Builds a scene's objects from its data file under src/Resources/Scenes, as Unity reads a scene file:
// objects, their components and the inspector's field values, references between them ("@path"),
// assets from Resources ("res:path") and prefab assets ("@prefab:name"). Unity's serializer never leaves a
// serialized array, list, string or [Serializable] class null; a reference to art or a UI element that the
// file does not set gets a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host
{
	public class SceneFile
	{
		/// <summary>
		/// DeclaredOnly makes GetFields return only the fields a class declares itself. Fill walks
		/// the base classes one by one, so it sees each field once, including private fields of
		/// base classes.
		/// </summary>
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// FindType searches these assemblies in this order, so a game type wins over an engine or
		/// host type with the same name.
		/// </summary>
		static readonly Assembly[] assemblies = { typeof(GameManager).Assembly, typeof(GameObject).Assembly, typeof(SceneFile).Assembly };

		readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		readonly List<GameObject> roots = new List<GameObject>();
		readonly List<Action> links = new List<Action>();

		// Builds the objects of src/Resources/Scenes/<name>.json in the scene being loaded.
		public static List<GameObject> Build(string name)
		{
			var file = new SceneFile();
			// "objects" is required: without it AsArray is called on null and Build throws.
			// "prefabs" may be left out.
			var data = JsonNode.Parse(Resources.Load<TextAsset>("Scenes/" + name).text).AsObject();
			foreach (JsonNode p in data["prefabs"]?.AsArray() ?? new JsonArray())
				SceneManager.BuildPrefab(() => file.prefabs[(string)p["name"]] = file.Create(p.AsObject(), null));
			// Roots are kept in file order. Reference takes the first root with a matching name.
			foreach (JsonNode o in data["objects"].AsArray()) file.roots.Add(file.Create(o.AsObject(), null));
			// This is an index loop, not foreach, because running a link can call Child, which
			// appends more links to this list; Count is read again on each pass.
			for (int i = 0; i < file.links.Count; i++) file.links[i]();
			return file.roots;
		}

		/// <summary>
		/// Tries each assembly with each namespace prefix and returns the first match. For example,
		/// a name the game does not declare, such as "Canvas", is tried as "UnityEngine.Canvas". An
		/// unknown name throws.
		/// </summary>
		public static Type FindType(string name)
		{
			foreach (Assembly a in assemblies)
				foreach (string ns in new[] { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.Video.", "Host." })
				{
					Type t = a.GetType(ns + name);
					if (t != null) return t;
				}
			throw new ArgumentException("No component type " + name);
		}

		/// <summary>
		/// Builds one object and, recursively, all its children before returning. Component values
		/// are only queued in links, not set yet.
		/// </summary>
		GameObject Create(JsonObject o, Transform parent)
		{
			var go = new GameObject((string)o["name"]);
			if (parent != null) go.transform.SetParent(parent, false);
			// UI objects get a RectTransform when their parent has one or when they carry a Canvas
			// themselves.
			if (parent is RectTransform || o["components"]?["Canvas"] != null) go.AddComponent<RectTransform>();
			if (o["active"] != null) go.SetActive((bool)o["active"]);
			if (o["layer"] != null) go.layer = LayerMask.NameToLayer((string)o["layer"]);
			if (o["tag"] != null) go.tag = (string)o["tag"];
			// Position, rotation and scale are local; with SetParent(parent, false) they are kept
			// relative to the parent.
			if (o["position"] != null) go.transform.localPosition = (Vector3)Value(o["position"], typeof(Vector3));
			if (o["rotation"] != null) go.transform.localEulerAngles = (Vector3)Value(o["rotation"], typeof(Vector3));
			if (o["scale"] != null) go.transform.localScale = (Vector3)Value(o["scale"], typeof(Vector3));
			foreach (var c in o["components"]?.AsObject() ?? new JsonObject())
			{
				Type type = FindType(c.Key);
				// Reuses a component the object already has, such as its Transform, instead of
				// adding a second one.
				Component comp = go.GetComponent(type) ?? go.AddComponent(type);
				// A component whose entry is not a JSON object still gets a Fill with null values,
				// so its empty fields get defaults.
				links.Add(() => Fill(comp, c.Value as JsonObject));
			}
			foreach (JsonNode child in o["children"]?.AsArray() ?? new JsonArray()) Create(child.AsObject(), go.transform);
			return go;
		}

		/// <summary>
		/// Game classes (no namespace) get every serialized field set, from the file or from
		/// Default. Engine classes get only the properties or fields the file names.
		/// </summary>
		void Fill(object target, JsonObject values)
		{
			// The walk stops at the first base type that has a namespace, such as MonoBehaviour.
			for (Type t = target.GetType(); t != null && t.Namespace == null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					// Mirrors Unity's rule: a field is serialized only if it is public or marked
					// [SerializeField], is not [NonSerialized], and is not readonly.
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
					// The current value is passed on so events and nested objects are filled in
					// place. Default only replaces null, so values that the code's initializers
					// set survive.
					if (values != null && values.TryGetPropertyValue(f.Name, out JsonNode node)) f.SetValue(target, Value(node, f.FieldType, f.GetValue(target), target as Component, f.Name));
					else if (f.GetValue(target) == null) f.SetValue(target, Default(f.FieldType, f.Name, target as Component));
				}
			if (target.GetType().Namespace != null && values != null)
				foreach (var v in values)
				{
					// "clips" lists names; each becomes an empty AnimationClip added under that
					// name.
					if (target is Animation anim && v.Key == "clips")
					{
						foreach (JsonNode clip in v.Value.AsArray()) anim.AddClip(new AnimationClip { name = (string)clip }, (string)clip);
						continue;
					}
					// A property with the key's name is tried first, then a field. A key that
					// names neither makes GetField return null, and SetValue then throws.
					PropertyInfo p = target.GetType().GetProperty(v.Key);
					if (p != null) p.SetValue(target, Value(v.Value, p.PropertyType, p.GetValue(target)));
					else target.GetType().GetField(v.Key).SetValue(target, Value(v.Value, target.GetType().GetField(v.Key).FieldType));
				}
		}

		// What Unity's serializer gives a field that the file leaves empty.
		object Default(Type type, string fieldName, Component owner)
		{
			// The checks run in order: strings become "", arrays become empty, and lists and
			// UnityEvents become new empty instances.
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type == typeof(UnityEvent)) return Activator.CreateInstance(type);
			if (owner == null || !typeof(Object).IsAssignableFrom(type))
			{
				// Outside components, only [Serializable] game classes get an instance, itself
				// filled with defaults. Everything else stays null.
				if (!type.IsClass || !type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace != null || typeof(Object).IsAssignableFrom(type)) return null;
				object instance = Activator.CreateInstance(type, true);
				Fill(instance, null);
				return instance;
			}
			// On a component, fields typed as game classes or as plain Object stay null.
			if (type.Namespace == null || !type.Namespace.StartsWith("UnityEngine") || type == typeof(Object)) return null;
			// GameObject and Component fields become child objects, via Child.
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return Child(type, fieldName, owner);
			if (type.IsAbstract) return null;
			// Any other concrete engine asset (a material, a mesh) is created blank and named
			// after the field.
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = fieldName;
			return asset;
		}

		// A child object named after the field, holding a component of the field's type ("+" in the file,
		// "+Image,Button" adds those components too).
		object Child(Type type, string name, Component owner, string extra = "")
		{
			// The child is named after the field, so Show and "@path" references can reach it.
			var child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			if (owner.transform is RectTransform) child.AddComponent<RectTransform>();
			// The extra component names from the file's "+" value are added before the field's own
			// type.
			foreach (string t in extra.Split(',', StringSplitOptions.RemoveEmptyEntries)) child.AddComponent(FindType(t));
			if (type == typeof(GameObject)) return child;
			if (type == typeof(Transform)) return child.transform;
			Component c = child.AddComponent(type);
			// The new component's fields are filled later, like any other component's.
			links.Add(() => Fill(c, null));
			return c;
		}

		object Value(JsonNode node, Type type, object current = null, Component owner = null, string fieldName = null)
		{
			if (node == null) return null;
			// With an owner, a "+" string makes a child object instead of a reference. This check
			// comes before the type checks.
			if (owner != null && node.GetValueKind() == System.Text.Json.JsonValueKind.String && ((string)node).StartsWith("+"))
				return Child(type, fieldName, owner, ((string)node).Substring(1));
			if (type == typeof(string)) return (string)node;
			if (type == typeof(bool)) return (bool)node;
			if (type.IsEnum) return node.GetValueKind() == System.Text.Json.JsonValueKind.String ? Enum.Parse(type, (string)node) : Enum.ToObject(type, (long)node);
			// JSON numbers arrive as double and are converted. For example, 2.7 for an int field
			// gives 3.
			if (type.IsPrimitive) return Convert.ChangeType((double)node, type, CultureInfo.InvariantCulture);
			if (type == typeof(Vector3) || type == typeof(Vector2) || type == typeof(Color) || type == typeof(Vector4) || type == typeof(Quaternion))
			{
				float[] v = node.AsArray().Select(x => (float)(double)x).ToArray();
				if (type == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
				if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
				// A quaternion is written as three Euler angles in degrees.
				if (type == typeof(Quaternion)) return Quaternion.Euler(v[0], v[1], v[2]);
				if (type == typeof(Vector4)) return new Vector4(v[0], v[1], v[2], v[3]);
				// A colour with three entries gets alpha 1.
				return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
			}
			if (typeof(UnityEvent).IsAssignableFrom(type))
			{
				// The existing event is reused, so its listeners stay; each entry in the file adds
				// one persistent listener.
				var ev = (UnityEvent)(current ?? Activator.CreateInstance(type));
				foreach (JsonNode call in node.AsArray())
				{
					// the inspector's call targets the object's component that has the method (else the object itself)
					var target = (Object)Value(call["target"], typeof(Object));
					string method = (string)call["method"];
					// A GameObject target without the method is replaced by its first component
					// that declares an instance method of that name; if none does, the GameObject
					// stays the target.
					if (target is GameObject go && go.GetType().GetMethod(method) == null)
						target = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == method)) ?? target;
					// an argument set in the inspector ("arg"), of the type of the method's parameter
					object arg = call["arg"] == null ? null : Value(call["arg"], target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(m => m.Name == method && m.GetParameters().Length == 1).GetParameters()[0].ParameterType);
					ev.AddPersistentListener(target, method, arg);
				}
				return ev;
			}
			// An asset written out as a JSON object is created new and filled from it.
			if (typeof(Object).IsAssignableFrom(type) && node is JsonObject data)
			{
				// an asset written out in the file (a mesh's data)
				var asset = (Object)Activator.CreateInstance(type, true);
				Fill(asset, data);
				return asset;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Reference((string)node, type);
			if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				// Each element gets the field name plus its index. For example, "+" elements of
				// field "frames" become children "frames0", "frames1", and so on.
				foreach (JsonNode item in node.AsArray()) items.Add(Value(item, element, null, owner, fieldName + items.Count));
				if (!type.IsArray) return items;
				Array arr = Array.CreateInstance(element, items.Count);
				items.CopyTo(arr, 0);
				return arr;
			}
			// For plain classes and structs, the current value is reused; otherwise a new one is
			// made. A class without a parameterless constructor is given a single null constructor
			// argument.
			object obj = current ?? (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type, true) : Activator.CreateInstance(type, new object[] { null }));
			Fill(obj, node.AsObject());
			return obj;
		}

		// An asset's prefabs that the repo cannot hold (models): a blank model, an object with an empty mesh.
		static void BlankModels(object asset)
		{
			// Arrays and lists are walked item by item.
			if (asset is IList list) { foreach (object item in list) BlankModels(item); return; }
			if (asset == null || asset is string || asset.GetType().IsPrimitive || asset.GetType().IsEnum) return;
			foreach (FieldInfo f in asset.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				// Only public instance GameObject fields that are still null get a blank model.
				// Non-Object reference fields are searched recursively; struct fields are not.
				if (f.FieldType == typeof(GameObject) && f.GetValue(asset) == null)
					f.SetValue(asset, SceneManager.BuildPrefab(() =>
					{
						var model = new GameObject(f.Name);
						// The blank model is a root named after the field, with a child "Model"
						// holding a MeshFilter, a MeshRenderer and an empty Mesh.
						new GameObject("Model", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(model.transform, false);
						model.transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh = new Mesh();
						return model;
					}));
				else if (!typeof(Object).IsAssignableFrom(f.FieldType) && !f.FieldType.IsValueType) BlankModels(f.GetValue(asset));
			}
		}

		Object Reference(string text, Type type)
		{
			if (text.StartsWith("res:"))
			{
				Object asset = Resources.Load(text.Substring(4), type);
				// The loaded asset's missing model prefabs are filled before it is returned.
				BlankModels(asset);
				return asset;
			}
			GameObject go;
			if (text.StartsWith("@prefab:")) go = prefabs[text.Substring(8)];
			else
			{
				// Everything after the leading character is split once at the first "/". For
				// example, "@Canvas/Panel/Title" gives root "Canvas" and then Find("Panel/Title").
				string[] path = text.Substring(1).Split(new[] { '/' }, 2);
				GameObject root = roots.First(r => r.name == path[0]);
				// An unknown root makes First throw. An unknown child path makes Find return null,
				// which then fails on .gameObject.
				go = path.Length == 1 ? root : root.transform.Find(path[1]).gameObject;
			}
			if (type == typeof(GameObject) || type == typeof(Object)) return go;
			// For a component type, the object must carry that component; otherwise an
			// ArgumentException names the reference.
			return go.GetComponent(type) ?? throw new ArgumentException(text + " has no " + type.Name);
		}
	}
}
