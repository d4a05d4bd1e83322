/*
 * Exposes damage type, surface type, decal scale and random rotation as fields editable in the
 * Unity inspector.
 */
using UnityEngine;

public class DecalSpawnerTest : MonoBehaviour
{    
    public DamageType damageType;
    public SurfaceType surfaceType;
    public float decalScale;
    public float randomRotation;  

    private void Start()
    {
    }

    private void Update()
    {
    }
}
