// Stand-in for the CMP SDK's CMPProvider: InitCMP starts the SDK once (logged).
public static class CMPProvider
{
	static bool initialized;

	public static void InitCMP()
	{
		if (initialized)
			return;
		initialized = true;
		InfocLog.Send("CMP", nameof(InitCMP));
	}
}
