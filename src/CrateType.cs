using System;

/// <summary>
/// Bit flags: a container's crateFilter may accept several kinds at once, and callers test with
/// (filter &amp; type) == type, so every kind is its own bit.
/// </summary>
[Flags]
public enum CrateType
{
    Generic = 1,
    Pilot = 2
}
