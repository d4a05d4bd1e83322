/*
 * Moves a drone between its port's clamp and a mission target. Update calls Flight every frame,
 * which steers the transform toward targetPosition and turns it toward targetRotationPosition. The
 * coroutines never move the drone themselves; they rewrite those two targets each frame. Deploy
 * starts a mission, climbs out of the port when docked, yields to GoToObjective, then hands off to
 * RetrieveObject or RepairShip by mission type, and these end with ReturnHome when the ship has no
 * queued missions. The deployed, atHome and flyingHome flags are shared by the coroutines and
 * Flight, and flyingHome switches Flight to clamp-local coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DroneHealth))]
public class Drone : MonoBehaviour
{
    public DroneType type;
    public DroneHealth droneHealth;
    [Header("Drone Settings")]
    public float flySpeed;
    public float minSpeed;
    public float dockSpeed;
    public float rotationSpeed;

    /// <summary>
    /// Port the drone belongs to; its ship, showDrones and drones list are read during flight,
    /// display and death.
    /// </summary>
    [HideInInspector]
    public DronePort home;
    public Transform clamp;

    public bool deployed;
    public DroneMission currentMission;

    Renderer rend;
    MeshRenderer[] renderers;
    public Color emissionColor;
    Material mat;

    /// <summary>
    /// Current speed, ramped by Flight between minSpeed and flySpeed and forced to 0 while docked.
    /// </summary>
    public float calSpeed;

    /// <summary>
    /// World-space goal for Flight, except while flyingHome, when it is read as a local position
    /// under clamp.
    /// </summary>
    public Vector3 targetPosition;
    [HideInInspector]
    public Vector3 targetRotationPosition;
    /// <summary>
    /// Point the drone currently looks at; Flight eases it toward targetRotationPosition so turns
    /// are smoothed.
    /// </summary>
    [HideInInspector]
    public Vector3 oldRotationPosition;

    public ParticleSystem thrusterFx;
    public TrailRenderer trailFx;
    public AudioSource droneBleep;

    bool Resetting;
    Vector3 lastPos;
    /// <summary>
    /// True while docked at the clamp; Flight then holds the drone still and Update dims it.
    /// </summary>
    public bool atHome;

    public void forceResetToHome()
    {
        if (!atHome)
        {
            // Only a carried crate is let go: it is unparented and dropped to the y = 0 plane so
            // it does not vanish with the drone. A drone flying home has no mission left.
            if (currentMission != null && currentMission.type == DroneType.retrieve && currentMission.missionObject != null)
            {
                if(currentMission.missionObject != null)
                 {
                     currentMission.missionObject.SetParent(null);
                     currentMission.missionObject.position = new Vector3(currentMission.missionObject.position.x, 0, currentMission.missionObject.position.z);
                 }


                currentMission = null; 
            }
            atHome = true;
            flyingHome = false;
            // Parenting to clamp with a zero local pose docks the drone instantly, without the
            // flight in ReturnHome.
            transform.SetParent(clamp);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.Euler(Vector3.zero);
            deployed = false;
            thrusterFx.Stop();
            trailFx.enabled = false;
        }
    }

	public virtual void Start ()
    {
        droneHealth = GetComponent<DroneHealth>();
        rend = GetComponent<MeshRenderer>();
        renderers = GetComponentsInChildren<MeshRenderer>();
        // Material slot 2 is the one whose emission is toggled, so the MeshRenderer needs at least
        // three materials; its starting emission colour is kept to restore it when the drone
        // leaves the port.
        emissionColor = rend.materials[2].GetColor("_EmissionColor");
        mat = rend.materials[2];
    }

	public virtual void Update ()
    {
        Flight();

        if (atHome)
        {
            // Docked drones show no emission glow and are visible only if the port's showDrones is
            // set.
            mat.SetColor("_EmissionColor", Color.black);

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = home.showDrones;
            }
        }
        else
        {
            mat.SetColor("_EmissionColor", emissionColor);

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = true;
            }
        }
	}

    public void Flight()
    {
        // Speed ramp: while the remaining distance is below the current speed value the drone
        // slows down, otherwise it speeds up, by flySpeed per second. For example, with flySpeed
        // 20 and 0.02 s frames the step is 0.4, so from 0 it reaches full speed in 50 frames.
        if (Vector3.Distance(transform.position, targetPosition) < calSpeed)
        {
            calSpeed -= flySpeed * Time.deltaTime;
        }
        else
        {
            calSpeed += flySpeed * Time.deltaTime;
        }
        calSpeed = Mathf.Clamp(calSpeed, minSpeed, flySpeed);

        if (!atHome)
        {
            if (flyingHome)
            {
                // While docking, the drone is parented to clamp and moved in clamp-local space, so
                // the port's own motion carries it; dockSpeed divides the speed, e.g. calSpeed 10
                // and dockSpeed 5 give 2 local units per second.
                transform.SetParent(clamp);
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, targetPosition, (calSpeed/dockSpeed) * Time.deltaTime);
            }
            else if(home.ship != null)
            {
                // The ship's current speed is added so the drone can keep up with, or catch, a
                // moving ship.
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, (calSpeed + home.ship.rigid.velocity.magnitude) * Time.deltaTime);
            }
            else
            {
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, calSpeed * Time.deltaTime);
            }
            // oldRotationPosition trails the target point by a rotationSpeed-weighted Lerp each
            // frame, so LookAt turns the drone gradually rather than snapping.
            oldRotationPosition = Vector3.Lerp(oldRotationPosition, targetRotationPosition, rotationSpeed * Time.deltaTime);
            transform.LookAt(oldRotationPosition);
        }
        else
        {
            // Docked, the drone rests with zero speed and a target equal to its own position, so
            // on launch it starts from rest instead of heading for a stale target.
            calSpeed = 0;
            targetPosition = transform.position;
            targetRotationPosition = home.transform.forward;
        }
        
    }
    /// <summary>
    /// Set by ReturnHome and by the final leg of RetrieveObject; makes Flight move in clamp-local
    /// space.
    /// </summary>
    public bool flyingHome = false;
    /// <summary>
    /// Hovers over the mission object for as long as it exists. Each frame a ray is cast from the
    /// drone toward the object, up to 20 units; on a hit the drone aims for a point along the
    /// object's up axis at the object-to-hit distance plus 6, so a hit 4 units from the object's
    /// centre gives a point 10 units up. When the object is gone the mission is cleared, and the
    /// drone goes home only if the ship has no queued missions.
    /// </summary>
    IEnumerator RepairShip(DroneMission mission)
    {
        thrusterFx.Play();
        Vector3 randomRotation = new Vector3();
        while (currentMission.missionObject != null)
        {
            RaycastHit rotationCheck;
            if(Physics.Raycast(transform.position, -(transform.position - mission.missionObject.transform.position).normalized, out rotationCheck, 20))
            {
                targetPosition = mission.missionObject.position + (mission.missionObject.up * (Vector3.Distance(mission.missionObject.transform.position, rotationCheck.point) + 6)) ;
            }
            targetRotationPosition = mission.missionObject.transform.position;
            randomRotation += new Vector3(UnityEngine.Random.Range(0,30) * Time.deltaTime, 0, UnityEngine.Random.Range(0, 30) * Time.deltaTime);
            yield return null;
        }
        deployed = false;
        currentMission = null;
        flyingHome = false;
        if(home.ship.droneMissions.Count <= 0)
        {
            StartCoroutine(ReturnHome());
        }
    }

    /// <summary>
    /// Carries a crate to the clamp in stages, each a loop that ends once the drone is within 0.1
    /// of its point (then snapped onto it) or the object is gone: hover 3 units above the crate
    /// along its up axis, drop to 1 unit above, take the crate as a child, climb past y 4.8,
    /// approach the clamp and switch to local docking within 50 units, then settle 1 unit below the
    /// clamp and hand the crate to the ship.
    /// </summary>
    IEnumerator RetrieveObject(DroneMission mission)
    {
        thrusterFx.Play();

        while (currentMission.missionObject != null)
        {
            // Within 5 units the crate's rigidbody is stopped so it holds still under the
            // descending drone.
            if (Vector3.Distance(mission.missionObject.position, transform.position) < 5)
            {
                mission.crate.rigid.angularVelocity = Vector3.zero;
                mission.crate.rigid.velocity = Vector3.zero;
                mission.crate.rigid.interpolation = RigidbodyInterpolation.None;
            }
            targetPosition = mission.missionObject.position + (mission.missionObject.up * 3);
            targetRotationPosition = mission.missionObject.position;
            if (Vector3.Distance(mission.missionObject.position + (mission.missionObject.up * 3), transform.position) < .1f)
            {
                transform.position = mission.missionObject.position + (mission.missionObject.up * 3);
                break;
            }
            yield return null;
        }
        while (currentMission.missionObject != null)
        {
            targetPosition = mission.missionObject.position + mission.missionObject.up;
            targetRotationPosition = mission.missionObject.position;
            if (Vector3.Distance(mission.missionObject.position + (mission.missionObject.up), transform.position) < .1f)
            {
                transform.position = mission.missionObject.position + (mission.missionObject.up);
                break;
            }
            yield return null;
        }
        if (currentMission != null && currentMission.missionObject != null)
        {
            transform.SetParent(mission.missionObject);
        }
        // From here the crate is a child of the drone, so Flight carries it along.
        if (currentMission != null && currentMission.missionObject != null)
        {
            transform.SetParent(null);
            mission.crate.SetLayer();
            mission.missionObject.SetParent(transform);
            
        }
        while (currentMission.missionObject != null)
        {
            // The target is always 5 units above the current position, so the drone climbs
            // steadily until it passes y 4.8.
            targetPosition = transform.position + (Vector3.up * 5);
            targetRotationPosition = clamp.position;
            if (transform.position.y > 4.8f)
            {
                break;
            }
            yield return null;
        }
        while (currentMission.missionObject != null)
        {
            targetRotationPosition = (clamp.position  - (Vector3.up * 2));
            // flyingHome latches on within 50 units of the clamp; from then on the targets are
            // clamp-local values, matching how Flight moves a homing drone.
            if (Vector3.Distance(transform.position, clamp.position) < 50 && !flyingHome)
            {
                flyingHome = true;
            }
            if (flyingHome)
            {
                targetPosition = (clamp.localPosition + (Vector3.up * 2));
            } else
            {
                targetPosition = (clamp.position + (Vector3.up * 2));
            }
            if (Vector3.Distance(clamp.localPosition + (Vector3.up * 2), transform.localPosition) < .1f)
            {
                transform.localPosition = (clamp.localPosition + (Vector3.up * 2));
                break;
            }
            yield return null;
        }
        while (currentMission.missionObject != null)
        {
            targetPosition = (clamp.localPosition + (-Vector3.up * 1));

            targetRotationPosition = (clamp.position - (Vector3.up * 4));
            if (Vector3.Distance(clamp.localPosition + (-Vector3.up), transform.localPosition) < .1f)
            {
                transform.localPosition = (clamp.localPosition + (-Vector3.up));
                // The crate is credited only if it still exists at this point, and the ship's
                // currentMissions count is lowered with it.
                if(mission.missionObject != null)
                {
                    home.ship.AddItem(mission.crate);
                    home.ship.currentMissions--;
                }
                
                break;
            }
            yield return null;
        }
        deployed = false;
        currentMission = null;
        flyingHome = false;

        // With missions still queued on the ship, the drone is left where it is rather than sent
        // home.
        if (home.ship.droneMissions.Count <= 0)
        {
            StartCoroutine(ReturnHome());
        }
    }

    /// <summary>
    /// Docks when the local position exactly equals the clamp's local position; the exact match
    /// relies on MoveTowards landing precisely on its target. Quits early if a new Deploy sets
    /// deployed, and then clears flyingHome so Flight reads the new mission's targets in world
    /// space.
    /// </summary>
    public virtual IEnumerator ReturnHome()
    {
        transform.SetParent(clamp);
        flyingHome = true;
        while (!atHome)
        {
            if (deployed )
            {
                flyingHome = false;
                yield break;
            }
            targetPosition = clamp.localPosition;
            // Aiming one unit ahead of the clamp along its forward makes the drone face the
            // clamp's direction as it docks.
            targetRotationPosition = clamp.transform.position + clamp.forward;
            if (transform.localPosition == clamp.localPosition)
            {
                transform.position = clamp.transform.position;
                transform.rotation = clamp.transform.rotation;
                atHome = true;
                thrusterFx.Stop();
                flyingHome = false;
                trailFx.enabled = false;
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Chases the mission object's current position until the drone is within 10 units of it or the
    /// object is gone; Deploy yields on this, so Deploy resumes only after it ends.
    /// </summary>
    public IEnumerator GoToObjective()
    {
        while (currentMission.missionObject != null && Vector3.Distance(transform.position,currentMission.missionObject.position) > 10)
        {
            targetPosition = currentMission.missionObject.position;
            targetRotationPosition = currentMission.missionObject.position;
            if (Vector3.Distance(transform.position, currentMission.missionObject.position) < 10)
            {
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Starts a mission from wherever the drone is. The mission is taken off the ship's queue, the
    /// effects start, the drone is unparented and deployed is set, which makes a running ReturnHome
    /// quit. A docked drone first climbs straight up toward y 11 and moves on once past y 10.
    /// Mission types other than retrieve and repair get no stage after the approach.
    /// </summary>
    public virtual IEnumerator Deploy(DroneMission mission)
    {
        if (home.ship != null)
        {
            home.ship.RemoveMission(mission);
        }
     
        thrusterFx.Play();
        trailFx.enabled = true;
        droneBleep.Play();
        transform.SetParent(null);
        deployed = true;
        currentMission = mission;
        if (atHome)
        {
            targetPosition = new Vector3(transform.position.x, 11.0f, transform.position.z);
            atHome = false;
            while(currentMission != null && transform.position.y < 10)
            {
                yield return null; ;
            }
        }
        if (currentMission.missionObject != null)
        {
            yield return GoToObjective();
        }
        if (currentMission.missionObject != null)
        {
            if(mission.type == DroneType.retrieve)
            {
                StartCoroutine(RetrieveObject(mission));
            }

            if(mission.type == DroneType.repair)
            {
                StartCoroutine(RepairShip(mission));
            }
        }
    }

    /// <summary>
    /// True when position lies within a 30-degree cone around target's up axis, measured from
    /// target. A point straight above gives 0 degrees (true); one level beside it gives 90 (false).
    /// The debug ray shows that direction for 5 units.
    /// </summary>
    public bool aboveObject(Vector3 position, Transform target)
    {
        Vector3 direction = -(target.transform.position - position).normalized;
        float angle = Vector3.Angle(direction, target.transform.up);
        Debug.DrawRay(target.transform.position, direction * 5, Color.white);

        if (angle < 30)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
