/// <summary>
/// Disable is value 0, so an unset mode leaves the camera alone.
/// </summary>
public enum CameraControleMode
{
    Disable,
    FollowShip,
    BuildMode,
    FollowCharacter,
    FrozenMode,
    LockToTarget,
    ZoomOnly
}
