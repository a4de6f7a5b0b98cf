/// <summary>
/// Leaderboards; each value is the index of its id in SocialPlatformMgr's leaderboard id arrays.
/// </summary>
public enum LeaderboardTypes
{
    BiggestWin,
    TotalXp,
    TotalWon
}
