/*
 * Draws a beam forward from this object in local space, cut short at the first hit on layer within
 * range.
 */
using UnityEngine;

public class LaserBeam : MonoBehaviour
{

    private RaycastHit hit;
    public LineRenderer laserBeam;
    public CharacterItem origin;
    public LayerMask layer;
    public bool isOnWeapon = true;
    public float range = 100;

    void Start()
    {
        laserBeam.useWorldSpace = false;
        laserBeam.SetPosition(0, Vector3.zero);
    }

    // Update is called once per frame
    void Update()
    {
        // A beam not on a weapon always shows; on a weapon it shows only while carried, not
        // reloading, not switching, and with the HoldWeapon animator flag off.
        if (!isOnWeapon || (origin.parentCharacter != null && !origin.parentCharacter.anim.GetBool("HoldWeapon") && !origin.reloading && !origin.parentCharacter.switchingItem))
        {
            laserBeam.enabled = true;
            float currentRange = range;
            if (Physics.Raycast(transform.position, transform.forward, out hit, range, layer))
            {
                currentRange = hit.distance;
            }
            laserBeam.SetPosition(1, new Vector3(0, 0, currentRange));
        }
        else
        {
            laserBeam.enabled = false;
        }
    }
}
