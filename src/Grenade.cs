/*
 * Aims and throws a grenade: while a character holds it and the cooldown is full, LateUpdate
 * computes a launch velocity that reaches the mouse point after travelTime seconds and draws its
 * arc, with bounces, in the LineRenderer. ActivatItem fires only once the cooldown has counted up
 * to rateOfFire and hands the projectile a copy of the plotted points.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grenade : CharacterItem
{
    public float rateOfFire;
    public float fireCooldown;
    public float reloadTime;

    private LineRenderer line;
    private Vector3 startPos;
    private Vector3 endPos;
    private float timer;
    private Vector3 throwDir;

    public float travelTime;
    public int bounceAmount = 3;
    private List<Vector3> linePosList = new List<Vector3>();
    private int currentBounces;
    public float maxLength = 30;
    private float currentLength;
    

    private void Start()
    {

        line = GetComponent<LineRenderer>();
        startPos = transform.position;


    }

    public override void ActivatItem()
    {
        // The clamp in Update makes this exact comparison reachable. The pooled projectile must be
        // a FragGrenade; Throw gets a copy, so the next LateUpdate's Clear leaves it untouched.
        if (fireCooldown == rateOfFire)
        {
            parentCharacter.ActivetItemAnim();
            ((FragGrenade)FireProjectile(transform.rotation, transform.position)).Throw(new List<Vector3>(linePosList));
            fireCooldown = 0;
        }
    }

    private void Update()
    {
        if (fireCooldown != rateOfFire)
        {
            fireCooldown += Time.deltaTime;
            fireCooldown = Mathf.Clamp(fireCooldown, 0, rateOfFire);
        }
    }



    private void LateUpdate()
    {

        if (parentCharacter == null || fireCooldown != rateOfFire)
            return;

        if (timer > travelTime)
            timer = 0;

        endPos = CameraController.mousePos;
        // Moves the target 0.1 units off the hit surface along its normal.
        endPos += CameraController.normalHitDir * 0.1f;

        startPos = transform.position;
        throwDir = CalculateBestThrowSpeed(startPos, endPos, travelTime);
        // These counters and the point list are shared with the recursive PlotTrajectory, so they
        // are reset before each plot.
        linePosList.Clear();
        currentBounces = 0;
        currentLength = 0;
        PlotTrajectory(startPos, throwDir, 0.1f, travelTime);

        //start line at weapon muzzle
        line.positionCount = linePosList.Count + 1;
        line.SetPosition(0, transform.position);
        for (int i = 0; i < linePosList.Count; i++)
        {
            line.SetPosition(i + 1, linePosList[i]);
        }

        timer += Time.deltaTime;
    }

    Vector3 CalculateBestThrowSpeed(Vector3 origin, Vector3 target, float timeToTarget)
    {
        // calculate vectors
        Vector3 toTarget = target - origin;
        Vector3 toTargetXZ = toTarget;
        toTargetXZ.y = 0;

        // calculate xz and y
        float y = toTarget.y;
        float xz = toTargetXZ.magnitude;

        // calculate starting speeds for xz and y. 
        // (formula: Vi = Δd/Δt − ½*overallAcceleration*Δt; Δd = Vi * Δt + ½ * overallAcceleration * Δt²)
        float t = timeToTarget; // alias time variable to short t, for syntax reasons
        float overallAcceleration = Physics.gravity.magnitude;
        // Solves y = vy0·t − ½g·t² for vy0; e.g. a target 10 units away at equal height with t = 1
        // and g = 9.81 gives horizontal speed 10 and vertical speed 4.905.
        float vy0 = y / t + 0.5f * overallAcceleration * t;
        float vxz = xz / t;

        // create result vector for calculated starting speeds
        Vector3 result = toTargetXZ.normalized;        // get direction of xz but with magnitude 1
        result *= vxz;                                  // set magnitude of xz to vxz (or hspeed)
        result.y = vy0;                                 // set y to vy0 (or vspeed)

        return result;
    }

    Vector3 PlotTrajectoryAtTime(Vector3 start, Vector3 startVelocity, float time)
    {
        return start + startVelocity * time + Physics.gravity * time * time * 0.5f;
    }

    void PlotTrajectory(Vector3 start, Vector3 startVelocity, float timestep, float maxTime)
    {
        Vector3 posOld = start;

        for (int i = 1; i < maxLength; i++)
        {
            float t = timestep * i;
            currentLength++;
            // currentLength counts steps across every bounce call, so the whole arc takes at most
            // maxLength sampled steps.
            if (currentLength > maxLength)
            {
                break;
                
            }

            var pos = PlotTrajectoryAtTime(start, startVelocity, t);
            RaycastHit hit;
            float range = Vector3.Distance(pos, posOld);
            Vector3 direction = (pos - posOld).normalized;
            // Ray normalises its direction and the cast uses range, so the 1.05 factor only
            // lengthens the debug line.
            direction = direction * range * 1.05f;
            Ray ray = new Ray(posOld, direction);
            Debug.DrawRay(posOld, direction, Color.green);
            if (Physics.Raycast(ray, out hit, range))
            {
                linePosList.Add(hit.point);
                if (currentBounces < bounceAmount)
                {

                    currentBounces++;
                    Vector3 newStartVelocity = (pos - posOld).normalized ;
                    // Each bounce restarts at the hit with the reflected unit direction times a
                    // shrinking speed: with bounceAmount 3 the speeds are 5, 4 and then 3.
                    PlotTrajectory(hit.point, Vector3.Reflect(newStartVelocity, hit.normal) * (bounceAmount + 3 - currentBounces), 0.1f, travelTime);
                }
                break;
            }
            else
            {
                linePosList.Add(pos);
                posOld = pos;
            }

        }

    }

}
