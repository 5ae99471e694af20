// Stand-in for GameAnalytics' GAResourceFlowType (resource event direction), the values the game names.
public enum GAResourceFlowType
{
	Source = 1,
	Sink = 2
}
