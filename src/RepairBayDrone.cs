/*
 * Drone variant for a repair bay that circles its target instead of flying out on a normal
 * mission. Deploy waits for the drone to be docked, then launches straight into RepairAtBay,
 * without the base version's climb or approach. RepairAtBay keeps the drone orbiting until
 * flyingHome is set, then calls the overridden ReturnHome, which turns off the laser beam and
 * docks by comparing world positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RepairBayDrone : Drone
{
    public LaserBeamFX laserBeam;

    public override IEnumerator Deploy(DroneMission mission)
    {
        // A call while the drone is out is held until it has docked.
        yield return new WaitUntil(()=>atHome);
        thrusterFx.Play();
        trailFx.enabled = true;
        droneBleep.Play();
        transform.SetParent(null);
        deployed = true;
        currentMission = mission;
        atHome = false;

        yield return new WaitForEndOfFrame();
        StartCoroutine(RepairAtBay(mission));
    }
    IEnumerator RepairAtBay(DroneMission mission)
    {
        thrusterFx.Play();
        laserBeam.beamActive = true;

        Vector3 randomRotation = new Vector3();
        // Orbit points lie 30 to 49 units from the object along its up axis, turned by random x
        // and z angles. The point is rebuilt each frame so it follows a moving object, and a new
        // angle is picked on arrival or after 3 seconds.
        int randomHeight = UnityEngine.Random.Range(30,50);
        randomRotation = new Vector3(UnityEngine.Random.Range(-360, 360), 0 , UnityEngine.Random.Range(-360, 360));
        targetPosition = mission.missionObject.position + (Quaternion.Euler(randomRotation) * mission.missionObject.up * randomHeight);
        float timer = 0;
        // The loop runs until flyingHome becomes true, which this method never sets itself.
        while (!flyingHome)
        {
            targetRotationPosition = mission.missionObject.position;
            targetPosition = mission.missionObject.position + (Quaternion.Euler(randomRotation) * mission.missionObject.up * randomHeight);
            timer += Time.deltaTime;
            if(transform.position == targetPosition || timer > 3)
            {
                timer = 0;
                randomRotation = new Vector3(UnityEngine.Random.Range(-360, 360), 0, UnityEngine.Random.Range(-360, 360));

            }
            yield return new WaitForEndOfFrame();
        }
        flyingHome = false;
        deployed = false;
        currentMission = null;
        StartCoroutine(ReturnHome());
    }

    public override IEnumerator ReturnHome()
    {
        laserBeam.beamActive = false;

        transform.SetParent(clamp);
        flyingHome = true;
        while (!atHome)
        {
            // On a new deployment this returns at once, without the clean-up after the loop.
            if (deployed)
            {
                yield break;
            }
            // Zero is the clamp's own origin, since Flight reads targets in clamp-local space
            // while flyingHome is set.
            targetPosition = Vector3.zero;
            targetRotationPosition = clamp.transform.position + clamp.forward;
            if (transform.position == clamp.transform.position)
            {
                transform.position = clamp.transform.position;
                transform.rotation = clamp.transform.rotation;
                atHome = true;
                thrusterFx.Stop();
                flyingHome = false;
                trailFx.enabled = false;
                break; ;
            }
            yield return new WaitForEndOfFrame();
        }
        currentMission = null;
        deployed = false;

    }
}
