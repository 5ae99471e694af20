// Stand-in for GameAnalytics' GAProgressionStatus (progression event status), the values the game names.
public enum GAProgressionStatus
{
	Start = 1,
	Complete = 2,
	Fail = 3
}
