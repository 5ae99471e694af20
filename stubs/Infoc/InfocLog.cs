// Shared helper of the analytics-SDK stand-ins (infoc, AppsFlyer, CMP): logs an event's name with the values the game handed in.
using System.Text;
using UnityEngine;

internal static class InfocLog
{
	// names: the values' names, comma separated, in the order of values.
	internal static void Send(string sdk, string eventName, string names = "", params object[] values)
	{
		var line = new StringBuilder("[" + sdk + "] " + eventName);
		var valueNames = names.Split(',');
		for (int i = 0; i < values.Length; i++)
			line.Append(i == 0 ? ": " : ", ").Append(valueNames[i]).Append('=').Append(values[i]);
		Debug.Log(line.ToString());
	}
}
