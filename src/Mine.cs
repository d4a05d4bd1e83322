/*
 * Drives a mine that first rises, then settles to a hover height and arms, and afterwards explodes
 * when anything on the projectile's layer mask enters its trigger radius. OnEnable starts the Arm
 * coroutine, which is the only place armed becomes true, and Update does nothing until then. Once
 * armed, Update polls two overlap spheres each frame. It can drift toward the first object found
 * in the homing radius while the Flash coroutine blinks the light. Explode reuses the inherited
 * Damage object and Impact effect, then retires the mine through the inherited ToggleActive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Mine : Projectile
{
    public bool armed;
    public bool homing;

    [Tooltip("The radius of trigger area to make the mine explode.")]
    [Header("Mine settings")]
    public float explodeRange;
    [Tooltip("If homing is true, this will be the range of the mine to detect an object to home towards.")]
    public float detectRange;
    [Header("Objects the mine would move towards (if homing is true).")]
    public LayerMask homingLayer;
    public float acceleration;
    public float maxSpeed;
    Collider[] hits;
    Collider[] nearby;
    public float homeSpeed;
    public Vector3 tempPos;
    Light lightsource;
    bool flashing;

    RaycastHit checkHit;
    Vector3 pos;

    void OnEnable()
    {
        // Re-shows the mesh and clears armed on every enable, so a reused mine starts each use
        // unarmed and waiting for Arm.
        GetComponent<MeshRenderer>().enabled = true;
        armed = false;
        lightsource = GetComponent<Light>();
        StartCoroutine(Arm());
    }

    void Update()
    {
        if (armed)
        {
            hits = Physics.OverlapSphere(transform.position, explodeRange, layer);
            nearby = Physics.OverlapSphere(transform.position, detectRange, homingLayer);

            if (hits.Length > 0)
            {
                Explode();
            }

            if (homing)
            {
                // Clamping before this frame's change stops the speed from staying below zero
                // across frames, and Vector3.Lerp also clamps its factor to 0..1.
                homeSpeed = Mathf.Clamp(homeSpeed, 0, maxSpeed);                
                if (nearby.Length > 0)
                {
                    // Targets the first collider returned, held at the same 1.5 hover height that
                    // Arm settles to, so homing does not pull the mine off that height.
                    tempPos = new Vector3(nearby[0].transform.position.x, 1.5f, nearby[0].transform.position.z);
                    homeSpeed += acceleration * Time.deltaTime;
                    if (!flashing)
                    {
                        StartCoroutine(Flash());
                    }
                }
                else
                {
                    // With nothing in range, the speed decays but the mine keeps easing toward the
                    // last stored target.
                    homeSpeed -= acceleration * Time.deltaTime;
                }
                transform.position = Vector3.Lerp(transform.position, tempPos, homeSpeed * Time.deltaTime);                
            }
        }
    }

    /// <summary>
    /// The light is on for 0.5 s and then off for 1 s. The flashing flag keeps Update from starting
    /// an overlapping cycle, so blinks repeat at most every 1.5 s while a target stays in range.
    /// </summary>
    IEnumerator Flash()
    {
        flashing = true;
        lightsource.enabled = true;
        yield return new WaitForSeconds(0.5f);
        lightsource.enabled = false;
        yield return new WaitForSeconds(1);
        flashing = false;
    }

    IEnumerator Arm()
    {
        // Rises toward y = 10, covering 2·deltaTime of the remaining gap each frame (about 1/30 at
        // 60 fps). Stopping at 4.9 rather than 10 lets the loop end even though the ease never
        // quite reaches its goal.
        while (transform.position.y < 4.9f)
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, 10f, transform.position.z), 2f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
        while (!armed)
        {
            // Descent is held while anything on layer 21 lies directly below. Arming needs y under
            // 1.6 because the ease toward 1.5 only approaches it.
            if (!Physics.Raycast(transform.position, Vector3.down, Mathf.Infinity, 1 << 21))
            {
                transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, 1.5f, transform.position.z), 1f * Time.deltaTime);
                if (transform.position.y < 1.6f)
                {
                    armed = true;
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    void Explode()
    {
        // The Transform overload of Impact places its effect at lastHitPos and orients it by
        // lastHitNormal, so both are set first.
        lastHitPos = transform.position;
        lastHitNormal = Vector3.up;

        Collider[] allIn = Physics.OverlapSphere(transform.position, explodeRange, layer);

        if (allIn.Length > 0)
        {
            Impact(SurfaceType.Armor, allIn[0].transform);
        }
		else
		{
			Impact(SurfaceType.Armor, (Transform)null);
		}

        pos = transform.position;
        pos.y = 0;
        for (int i = 0; i < allIn.Length; i++)
        {
            // Rays start from the mine's position flattened to y = 0. Damage is applied only when
            // the first thing hit is the overlapped collider itself, so a collider shadowed by
            // another takes none.
            if (Physics.Raycast(pos, (allIn[i].transform.position - pos).normalized, out checkHit, explodeRange, layer))
            {
                Debug.DrawRay(pos, (allIn[i].transform.position - pos).normalized * explodeRange, Color.red, 2f);
                if (damageObject == null)
                {
                    damageObject = new Damage(transform.position, damage, checkHit, damageType, impactScale, this);
                }
                else
                {
                    damageObject.SetDamage(transform.position, damage, checkHit, damageType, impactScale, this);
                    // The reused Damage object has its hasDamagedMainHull flag cleared for each
                    // target.
                    damageObject.hasDamagedMainHull = false;
                }
                if (allIn[i].transform == checkHit.collider.transform)
                {
                    lastHitRoom = checkHit.collider.GetComponent<Health>();
                    if (lastHitRoom)
                    {
                        lastHitRoom.ApplyDamage(damageObject);
                    }
                }
            }
        }
        // Because the mine is enabled, ToggleActive takes its retire branch. It turns the
        // component off before its first yield, so Update cannot explode again.
        StartCoroutine(ToggleActive(null, transform, Vector3.zero));
    }
}
