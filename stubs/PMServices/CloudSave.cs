// Stand-in for the iCloud key-value store behind the maker's PM.CloudSave: values kept in a JSON file of its own (CloudSave.json under Application.persistentDataPath), written on every set.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace PM
{
	public static class CloudSave
	{
		private static Dictionary<string, string> values;
		private static string loadedFrom;

		// the store is there whenever the device is signed in to iCloud: always, for this stand-in
		public static bool isAvailable
		{
			get { return true; }
		}

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "CloudSave.json"); }
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					Synchronize();
				}
				return values;
			}
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		public static int GetInt(string key, int defaultValue)
		{
			string text;
			int value;
			return Values.TryGetValue(key, out text) && int.TryParse(text, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		// takes the store's current values (what other devices wrote) from its file
		public static void Synchronize()
		{
			loadedFrom = FilePath;
			values = File.Exists(loadedFrom)
				? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom))
				: new Dictionary<string, string>();
		}
	}
}
