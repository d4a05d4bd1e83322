/// <summary>
/// Ap is value 0, so it is the default damage type.
/// </summary>
public enum DamageType
{
    Ap,
    Frag,
    Plasma,
    StunShort,
    StunMedium,
    StunLong,
    Percentage
}
