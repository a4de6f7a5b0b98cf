/// <summary>
/// The last thing that changed the player data; SlotPlayerData stores it as a long.
/// </summary>
public enum PlayerDataStates
{
    ChangedMachine,
    SpinStart,
    SpinEnd,
    TimedBonusCollected,
    OneTimeBonusCollected,
    BoughtBonus
}
