/// <summary>
/// None is value 0, so nothing is selected by default.
/// </summary>
public enum BuildableTypes
{
    None,
    Tools,
    Rooms,
    Avionics,
    Combat,
    Auxiliary
}
