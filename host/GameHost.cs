// The start: does Unity's part and no more. Registers the scenes' builders, loads "Loading" as Unity
// loads the first scene, runs frames on the stand-in's fixed clock and carries out a script's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
	/// <summary>
	/// Scene names and script commands that the host drives, run against the game's own components
	/// by reflection.
	/// </summary>
	public static class GameHost
	{
		/// <summary>
		/// Each of these gets a scene builder in Start, under the same name as its scene file.
		/// </summary>
		public static readonly string[] levelScenes = { "Level1", "Level2" };

		public static string loadedScenes
		{
			// Names of all loaded scenes, joined by commas in SceneManager's index order.
			get { return string.Join(",", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)); }
		}

		// Starts the game with its saved data in dataPath.
		public static void Start(string dataPath)
		{
			Engine.Reset();
			// Set before any scene loads, so whatever the first scene reads from
			// persistentDataPath comes from dataPath.
			Application.persistentDataPath = dataPath;
			PM.TimeServer.Start("http://127.0.0.1:8791/");
			SceneManager.RegisterBuilder("Loading", () => SceneFile.Build("Loading"));
			SceneManager.RegisterBuilder("Main", () => SceneFile.Build("Main"));
			// The foreach variable is fresh on each pass, so each builder keeps its own level
			// name.
			foreach (string level in levelScenes) SceneManager.RegisterBuilder(level, () => SceneFile.Build(level));
			SceneManager.LoadSceneAsync("Loading", LoadSceneMode.Single);
			// The load is asynchronous; this one frame runs it before Start returns.
			Engine.Step();
		}

		// Carries out one line of a script; returns what it prints.
		public static string Run(string line)
		{
			// a word in double quotes may hold spaces (a popup button's title)
			string[] words = System.Text.RegularExpressions.Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
			// Empty lines and lines starting with # print nothing.
			if (words.Length == 0 || words[0].StartsWith("#")) return null;
			switch (words[0])
			{
				case "wait":
					// Parsed with the invariant culture, so "wait 1.5" means one and a half under
					// any locale.
					Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
					return null;
				case "tap":
					// Without coordinates the tap hits the screen's centre; the integer halving
					// gives 960,540 on a 1920x1080 screen.
					var at = words.Length > 2 ? new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0) : new Vector3(Screen.width / 2, Screen.height / 2, 0);
					// Press and release come on separate frames, so a handler sees the button down
					// in one frame and up in the next.
					Input.SetMouse(true, at);
					Engine.Step();
					Input.SetMouse(false, at);
					Engine.Step();
					return null;
				case "press":
					return Press(words[1], words.Skip(2).ToArray());
				case "show":
					return Show();
				case "print":
					return words[1] + " = " + Member(words[1]);
				default:
					throw new ArgumentException("Unknown script line: " + line);
			}
		}

		// What a button's onClick would call: a method of the active component of that type, or of the
		// component a member path holds (one of several buttons, e.g. MissionsBoardController.missionFrames.2.OnClick).
		static string Press(string target, string[] args)
		{
			// The method is what follows the last dot:
			// "MissionsBoardController.missionFrames.2.OnClick" gives the path
			// "MissionsBoardController.missionFrames.2" and "OnClick". A target with no dot makes
			// Substring throw.
			string typeName = target.Substring(0, target.LastIndexOf('.')), method = target.Substring(target.LastIndexOf('.') + 1);
			Object comp = typeName.Contains('.') ? (Object)Member(typeName) : Object.FindObjectOfType(SceneFile.FindType(typeName));
			if (comp == null) return "press " + target + ": no active " + typeName;
			MethodInfo m = comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
				.First(x => x.Name == method && x.GetParameters().Length == args.Length);
			// Enums are read by name; other arguments go through ChangeType with the invariant
			// culture, so "2.5" becomes a float.
			object[] values = m.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			object result = m.Invoke(m.IsStatic ? null : comp, values);
			// A method returning IEnumerator is run as a coroutine on comp, which must then be a
			// MonoBehaviour.
			if (result is System.Collections.IEnumerator routine) ((MonoBehaviour)comp).StartCoroutine(routine);
			Engine.Step();
			return null;
		}

		// The current board and the texts that the screen shows.
		public static string Show()
		{
			BoardManager boards = BoardManager.Instance;
			// Shows "board: -" while there is no BoardManager.
			var lines = new List<string> { "board: " + (boards != null ? boards.currentBoard.ToString() : "-") };
			if (boards != null)
				foreach (Text t in boards.boards[(int)boards.currentBoard].GetComponentsInChildren<Text>())
					if (t.enabled && !string.IsNullOrEmpty(t.text)) lines.Add("  " + t.transform.parent.name + "/" + t.name + ": " + t.text);
			return string.Join("\n", lines);
		}

		// A field or property of the active component of a type (or a static one), and of what it holds in
		// turn, e.g. GameManager.paused or RedeemCodePanel.settingsButton.activeSelf.
		public static object Member(string path)
		{
			string[] names = path.Split('.');
			Type type = SceneFile.FindType(names[0]);
			// Gives null when no object of the type is active; then only static members resolve.
			object target = Object.FindObjectOfType(type);
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (string member in names.Skip(1))
			{
				// A numeric segment indexes into an array or list; an index out of range throws.
				if (target is System.Collections.IList list && int.TryParse(member, out int index))
				{
					// an element of an array or list, e.g. ShopSlotMeshBuilder.SlotCovers.2.vertexCount
					target = list[index];
					type = target?.GetType();
					continue;
				}
				if (type == null) return null;
				FieldInfo f = type.GetField(member, all);
				// A field wins over a property of the same name.
				PropertyInfo p = f == null ? type.GetProperty(member, all) : null;
				if (f == null && p == null) return null;
				// An instance member of a null value gives null for the whole path instead of
				// throwing.
				if (target == null && !(f != null ? f.IsStatic : p.GetGetMethod(true).IsStatic)) return null;
				target = f != null ? f.GetValue(target) : p.GetValue(target);
				type = target?.GetType();
			}
			return target;
		}
	}
}
