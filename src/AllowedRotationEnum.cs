using System;

/// <summary>
/// Bit flags, one bit per facing a placeable may take; callers test with
/// (allowedRotation &amp; facing) == facing and combine facings with |.
/// </summary>
[Flags]
public enum AllowedRotationEnum
{
    Forward = 1,
    Right = 2,
    Back = 4,
    Left = 8
}
