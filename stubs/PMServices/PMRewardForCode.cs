// Stand-in for the maker's redeem-code server (PMRewardForCode): code -> profile records kept in a JSON file (PMRewardForCode.json under Application.persistentDataPath, {"CODE": {"profile": {...}, "read": false}}); a profile is given out once.
using System.Collections;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

public class PMRewardForCode : MonoBehaviour
{
	private static PMRewardForCode instance;

	public static event System.Action<string> GetProfileSuccessEvent;
	public static event System.Action<string> FailToGetProfileEvent;

	// the server answers on a later frame, as a web request does
	public static void GetProfile(string code)
	{
		if (instance == null)
		{
			instance = new GameObject("PMRewardForCode").AddComponent<PMRewardForCode>();
			DontDestroyOnLoad(instance.gameObject);
		}
		instance.StartCoroutine(Answer(code));
	}

	private static IEnumerator Answer(string code)
	{
		yield return null;

		string path = Path.Combine(Application.persistentDataPath, "PMRewardForCode.json");
		JsonObject records = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
		JsonNode record = code != null && records.ContainsKey(code) ? records[code] : null;
		if (record == null)
		{
			FailToGetProfileEvent?.Invoke("DATAPOINT_ID_INCORRECT");
		}
		else if (record["read"] != null && record["read"].GetValue<bool>())
		{
			FailToGetProfileEvent?.Invoke("DATAPOINT_ALREADY_READ");
		}
		else
		{
			record["read"] = true;
			File.WriteAllText(path, records.ToJsonString());
			GetProfileSuccessEvent?.Invoke(record["profile"].ToJsonString());
		}
	}
}
