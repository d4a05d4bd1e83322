/*
 * Two shop kinds: wholesale has value 0, utility has value 1.
 */
using UnityEngine;

[ExecuteInEditMode]
public enum ShopType
{
    wholesale,
    utility,
}
