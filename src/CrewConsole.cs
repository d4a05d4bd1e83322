/// <summary>
/// Ship part whose interaction does nothing; Trigger is empty.
/// </summary>
public class CrewConsole : ShipObjectPlaceable
{
    public override void Trigger(InputObject input)
    {
    }
}
