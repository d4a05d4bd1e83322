/*
 * Turret that emits a caster's beam; LaserCaster aims and fires every cannon its traced beam
 * reaches. setAimPos and setIdlePos turn gunPivot about the vertical axis only and set canFire.
 * Fire checks canFire, then stamps the laser with the ship's identity and fires it.
 */
using UnityEngine;

public class LaserCannon : ShipObjectPlaceable
{
    /// <summary>
    /// Shared by all cannons, so LaserCaster shows its beam previews while one is being placed.
    /// </summary>
    public static bool placeing = false;

    [HideInInspector]
    public Laser laser;
    public LaserCaster source;
    public bool shooting;
    public bool canFire;
    public Transform gunPivot;
    public float maxAngle;
    public float aimSpeed = 1;

    // Use this for initialization
    public override void Start()
    {
        base.Start();
    }

    public override void DestroyObject()
    {
        base.DestroyObject();
    }

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);
    }

    public override void OnDeselect()
    {
        placeing = false;
        base.OnDeselect();
    }

    public override void OnSelect()
    {
        placeing = true;
        base.OnSelect();
    }

    public override void UpdatePart()
    {
        // shooting follows the beam: it is true while the laser has any width.
        shooting = laser.width > 0;
    }

    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        placeing = false;
        base.DestroyObject(ref shipGrid, updateWalls, givePart);
    }

    public void Fire(float damageAmount)
    {
        if (canFire)
        {
            // The ship's ID, faction and ship are written onto the laser for each shot.
            laser.fromObjectID = parentShip.persistentID;
            laser.faction = parentShip.faction;
            laser.fromShip = this.parentShip;
            laser.fire(damageAmount);
        }
    }

    public virtual void setIdlePos()
    {
        Vector3 dir = transform.forward;
        canFire = false;
        Vector3 angles = Quaternion.LookRotation(dir).eulerAngles;
        angles.x = 0;
        angles.z = 0;
        Quaternion qhigh = Quaternion.Euler(angles);
        // RotateTowards turns the pivot at most aimSpeed degrees per second towards the hull's
        // forward.
        gunPivot.transform.rotation = Quaternion.RotateTowards(gunPivot.rotation, qhigh, Time.deltaTime * aimSpeed);
    }

    public bool setAimPos(Vector3 aimPos, bool look)
    {
        // An aimSpeed of 0 marks a fixed gun: it never turns and can always fire.
        if (aimSpeed == 0)
        {
            canFire = true;
            return true;
        }
        // The target is lifted to the pivot's height so the gun only turns horizontally.
        aimPos.y = gunPivot.position.y;
        Vector3 dir = (aimPos - gunPivot.position).normalized;
        // Outside the maxAngle cone, or with look off, the gun swings back to forward and cannot
        // fire; with maxAngle 30, a target 45 degrees off is refused. canFire becomes true as soon
        // as the target is inside the cone, before the pivot has reached it.
        if (Vector3.Angle(dir, transform.forward) > maxAngle ||!look)
        {
            dir = transform.forward;
            canFire = false;
        }
        else
        {
            canFire = true;
        }
        Vector3 angles = Quaternion.LookRotation(dir).eulerAngles;
        angles.x = 0;
        angles.z = 0;
        Quaternion qhigh = Quaternion.Euler(angles);
        gunPivot.transform.rotation = Quaternion.RotateTowards(gunPivot.rotation, qhigh, Time.deltaTime * aimSpeed);

        return canFire;
    }

}
