public enum LeaderboardTimeScope
{
	all
}
