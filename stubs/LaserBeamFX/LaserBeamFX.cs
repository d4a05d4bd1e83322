// Stand-in for the LaserBeamFX beam effect: a component that keeps whether its beam is on and draws nothing.
using UnityEngine;

public class LaserBeamFX : MonoBehaviour
{
    public bool beamActive;
}
