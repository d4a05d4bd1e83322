// Stand-in for the volumetric-light camera renderer: a component that is switched on and off and draws nothing.
using UnityEngine;

public class VolumetricLightRenderer : MonoBehaviour { }
