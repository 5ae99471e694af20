// Stand-in for Unity's Application, Screen, SystemInfo and Debug: the editor's play mode, a portrait
// phone screen, and the log, which goes to logMessageReceived and to standard output.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string persistentPath;
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
		public static string identifier { get { return "com.rollingball.dancingball"; } }
		public static string version { get { return "1.0"; } }
		public static int targetFrameRate = -1;
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/'); } }

		// Where PlayerPrefs and the game's files are kept; the host may point it elsewhere.
		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null) persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), identifier);
				return persistentPath;
			}
			// Unity's persistentDataPath is read-only, but this stub lets it be set. Setting it
			// creates the folder and reloads PlayerPrefs from it.
			set
			{
				persistentPath = value;
				Directory.CreateDirectory(value);
				PlayerPrefs.Load();
			}
		}

		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "Cache"); } }

		public static bool quitRequested { get; private set; }
		/// <summary>
		/// This only logs and sets quitRequested, whereas a Unity player build closes the
		/// application.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitRequested = true;
		}

		/// <summary>
		/// This only logs the URL, whereas Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		internal static void RaiseLog(string message, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(message, stackTrace, type);
		}
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return Environment.MachineName; } }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			System.Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLog(text, type == LogType.Exception ? ((Exception)message).StackTrace ?? "" : "", type);
		}
	}
}
