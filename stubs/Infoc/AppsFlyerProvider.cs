// Stand-in for the AppsFlyer provider's static calls: each event is logged with the values handed in.
public static class AppsFlyerProvider
{
	public static void LogEvent(string eventName, string eventValue)
	{
		InfocLog.Send("AppsFlyer", eventName, "value", eventValue);
	}

	// AppsFlyer reports a finished tutorial as its af_tutorial_completion event.
	public static void TrackTutorial(bool success, string content)
	{
		InfocLog.Send("AppsFlyer", "af_tutorial_completion", "af_success,af_content", success, content);
	}
}
