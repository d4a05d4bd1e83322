/// <summary>
/// defense is value 0, so it is the default for unset drones and missions.
/// </summary>
public enum DroneType
{
    defense,
    repair,
    repairBay,
    retrieve
}
