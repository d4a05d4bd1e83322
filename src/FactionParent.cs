/*
 * Attaches a faction instance to a GameObject, hidden from the Inspector.
 */
using UnityEngine;

public class FactionParent : MonoBehaviour {
    [HideInInspector]
    public FactionInstance faction;
}
