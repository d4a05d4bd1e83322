/// <summary>
/// Ship part holding a fuel amount and capacity, typed storage or burner.
/// </summary>
public class FuelDevice : ShipObjectPlaceable
{
    public enum deviceTypes
    {
        Storage,
        Burner
    }
    public deviceTypes deviceType;

    public float fuelAmount;
    public float maxFuel;
}
