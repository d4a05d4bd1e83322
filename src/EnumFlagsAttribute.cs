/*
 * Empty PropertyAttribute used as the [EnumFlags] tag on bit-flag enum fields.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
}
