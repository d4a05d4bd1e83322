/// <summary>
/// Keys into GameData.intConditions for the rank conditions that GameData.UpdateConditionNameIndexes
/// adds: -2 "Offensive Rank", 0 "Defensive Rank" and -3 "Ship Rank", their mean.
/// </summary>
public enum ConditionKeys
{
    AIShipDPS = -2,
    AIShipShields = 0,
    AIShipMedian = -3
}
