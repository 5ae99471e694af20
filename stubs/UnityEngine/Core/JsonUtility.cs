// Stand-in for Unity's JsonUtility: Unity's field rules (public or [SerializeField] fields, not
// [NonSerialized]; arrays, List<T>, [Serializable] classes and structs, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	/// <summary>
	/// Writes an object's serializable fields, base-class fields first, as a JSON tree. FromJson
	/// fills a new instance from such a tree and leaves alone any field the JSON omits or sets to
	/// null.
	/// </summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			// Unity's FromJson refuses types derived from ScriptableObject and needs
			// FromJsonOverwrite for them. This stub builds one through CreateInstance instead, so
			// its OnEnable runs before the fields are filled.
			object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
			return Fill(obj, JsonNode.Parse(json) as JsonObject);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly)
						yield return f;
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static JsonNode Write(object value)
		{
			if (value == null) return null;
			Type t = value.GetType();
			if (value is string s) return JsonValue.Create(s);
			if (value is bool b) return JsonValue.Create(b);
			if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
			if (t.IsPrimitive || value is decimal) return JsonNode.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
			if (value is Object) return new JsonObject { ["instanceID"] = ((Object)value).GetInstanceID() };
			if (value is IList list)
			{
				var arr = new JsonArray();
				foreach (object item in list) arr.Add(Write(item));
				return arr;
			}
			var o = new JsonObject();
			foreach (FieldInfo f in Fields(t)) o[f.Name] = Write(f.GetValue(value));
			return o;
		}

		static object Fill(object obj, JsonObject json)
		{
			if (json == null) return obj;
			foreach (FieldInfo f in Fields(obj.GetType()))
				if (json.TryGetPropertyValue(f.Name, out JsonNode node) && node != null)
					f.SetValue(obj, Read(node, f.FieldType, f.GetValue(obj)));
			return obj;
		}

		static object Read(JsonNode node, Type type, object current)
		{
			if (type == typeof(string)) return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
			if (type.IsEnum) return Enum.ToObject(type, node.GetValueKind() == JsonValueKind.String ? Enum.Parse(type, node.GetValue<string>()) : node.GetValue<long>());
			if (type == typeof(bool)) return node.GetValue<bool>();
			if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(type)) return current;
			if (type.IsArray || IsList(type))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var items = new List<object>();
				foreach (JsonNode item in node.AsArray()) items.Add(item == null ? null : Read(item, element, null));
				if (type.IsArray)
				{
					Array arr = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
					return arr;
				}
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in items) list.Add(item);
				return list;
			}
			return Fill(current ?? Activator.CreateInstance(type, true), node as JsonObject);
		}
	}
}
