/// <summary>
/// Pairs a placeable ship object with an amount.
/// </summary>
public class ShipObjectPart
{
	public ShipObjectPlaceable shipObject;
    
    public int amount;
}
