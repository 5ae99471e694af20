/// <summary>
/// The time span of a leaderboard; only the all-time scope exists.
/// </summary>
public enum LeaderboardTimeScope {
    all
}
