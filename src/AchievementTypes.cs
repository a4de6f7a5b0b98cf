/// <summary>
/// Achievements; each value is the index of its id in SocialPlatformMgr's achievement id arrays.
/// </summary>
public enum AchievementTypes
{
    ReachedLv2,
    ReachedLv10,
    ReachedLv100,
    WonMillionTotal,
    WonBillionTotal
}
