/// <summary>
/// Size of one ship grid tile in world units; grid positions times tileSize give local positions.
/// </summary>
public static class GlobalGrid
{
    public const int tileSize = 3;
}
