// Stand-in for the Crasheye crash-reporting SDK: StartInitCrasheye watches the log for exceptions and reports each one (to the log) under the app key.
using UnityEngine;

public static class Crasheye
{
	static string appKey;

	public static void StartInitCrasheye(string appKeyValue)
	{
		if (appKey == null)
			Application.logMessageReceived += OnLog;
		appKey = appKeyValue;
		Debug.Log("[Crasheye] initialized, app key " + appKey);
	}

	static void OnLog(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
			Debug.Log("[Crasheye] crash report for " + appKey + ": " + condition + "\n" + stackTrace);
	}
}
