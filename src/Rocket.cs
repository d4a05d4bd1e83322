/*
 * Moves a pooled rocket each frame and detects hits in two ways. A swept raycast along the frame's
 * motion catches direct contact, and ArmAndExplode runs a proximity check once armTime has passed.
 * OnEnable seeds previousPosition and the parent position that the sweep measures from, and Update
 * refreshes both only when nothing was hit. Either path applies damage through the shared Damage
 * object and retires the rocket through the overridden ToggleActive. ArmAndExplode also counts
 * lifetime and retires the rocket when lifeTime runs out.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
public class Rocket : Projectile
{
    public float detectionRadius;
    public float areaOfEffect;
    public FX deathFX;
    public List<ParticleSystem> effects = new List<ParticleSystem>();
    public Renderer meshToToggle;
    protected Vector3 previousPosition;
    [HideInInspector]
    public Transform parentTransform;
    [HideInInspector]
    public Vector3 lastParentPosition;
    [HideInInspector]
    public float currentSpeed;
    public float armTime = 0.2f;
    public float launchSpeed = 100;
    Vector3 pos;
    public virtual void OnEnable()
    {
        // Starting the sweep at the spawn point keeps the first frame's ray from reaching back to
        // where the pooled instance last was.
        currentLifeTime = 0f;
        currentSpeed = launchSpeed;
        previousPosition = transform.position;
        parentTransform = transform.parent;
        if (parentTransform != null)
        {
            lastParentPosition = parentTransform.position;
        }
    }

    /// <summary>
    /// Returns a random opaque colour, used only to tell successive debug rays apart.
    /// </summary>
    public Color RandomCollor()
    {
        return new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f);
    }

    public virtual void Update()
    {
        // Speed eases from launchSpeed toward speed, closing 5·deltaTime of the gap each frame.
        currentSpeed = Mathf.Lerp(currentSpeed, speed, Time.deltaTime * 5);
        transform.position += (baseVelocity) * Time.deltaTime;
        transform.position += transform.forward * currentSpeed * Time.deltaTime;

        Vector3 direction = transform.position - previousPosition;
        float distance = direction.sqrMagnitude;
        // The ray length is the true frame distance plus 2 units. For example, a 3-unit move
        // (sqrMagnitude 9) gives a 5-unit ray.
        float addedDistance = (Mathf.Sqrt(distance) + 2);
        if (parentTransform != null)
        {
            Vector3 parentDirection = parentTransform.position - lastParentPosition;
            // Adding the parent's movement since last frame lets the sweep cover motion carried by
            // a moving parent.
            direction += parentDirection;
        }
        // Backing the start one unit along forward makes the sweep begin slightly behind the
        // rocket's previous spot.
        previousPosition -= transform.forward;

        Debug.DrawRay(previousPosition, direction, RandomCollor(), 0.5f);
        // The rocket's own collider is off during the cast so the ray cannot hit it, and colliders
        // under the firing ship's root are ignored.
        colliderComponent.enabled = false;
        RaycastHit checkHit;
        if (Physics.Raycast(previousPosition, direction, out checkHit, addedDistance, layer.value) && checkHit.collider.transform.root != fromShip.transform)
        {
            ProjectileHealth otherProj = checkHit.transform.GetComponent<ProjectileHealth>();
            // Other projectiles are hit only when their faction is hostile to this one. Anything
            // without ProjectileHealth always counts.
            if (otherProj == null || (otherProj != null && faction.GetFactionStatusCompared(otherProj.projectile.faction, null) == Faction.Status.Hostile))
            {
                if (checkHit.collider.gameObject.layer == 18) Debug.DrawRay(previousPosition, direction * addedDistance, Color.blue, 1f);
                else Debug.DrawRay(previousPosition, direction * addedDistance, Color.red, 1f);
                lastHitRoom = null;
                lastHitPos = checkHit.point;
                lastHitNormal = checkHit.normal;
                if (damageObject == null)
                {
                    damageObject = new Damage(checkHit.point, damage, checkHit, damageType, impactScale, this);
                }
                else
                {
                    damageObject.SetDamage(checkHit.point, damage, checkHit, damageType, impactScale, this);
                }
                lastHitRoom = checkHit.collider.GetComponent<Health>();
                if (lastHitRoom)
                {
                    lastHitRoom.ApplyDamage(damageObject);
                }
                // Returning here skips refreshing previousPosition and the proximity check.
                // ToggleActive disables the component before its first yield, so Update stops.
                StartCoroutine(ToggleActive(null, checkHit.transform, Vector3.zero));
                return;
            }
        }
        colliderComponent.enabled = true;
        previousPosition = transform.position;
        if (parentTransform != null)
        {
            lastParentPosition = parentTransform.position;
        }
        // Lifetime is advanced inside ArmAndExplode, so this call is what eventually expires the
        // rocket.
        ArmAndExplode();
    }
    public void ArmAndExplode()
    {
        // Proximity checks wait until armTime of lifetime has passed (0.2 s by default).
        if (currentLifeTime > armTime)
        {
            Collider[] allIn = Physics.OverlapSphere(transform.position, detectionRadius, layer);
            if (allIn.Length > 0)
            {
                // The rocket's own collider is off during the probe rays whenever anything was
                // found. It is restored afterward if no hit retired the rocket.
                colliderComponent.enabled = false;
            }
            pos = transform.position;
            pos.y = 0;
            for (int i = 0; i < allIn.Length; i++)
            {
                if (allIn[i].transform.root != fromShip.transform)
                {
                    // Unit vector from the ground-level point toward the collider. The ray starts
                    // one unit behind pos, reaches areaOfEffect and damages whatever it hits
                    // first.
                    Vector3 direction = -(pos - allIn[i].transform.position).normalized;
                    RaycastHit checkHit;
                    ProjectileHealth otherProj = allIn[i].transform.GetComponent<ProjectileHealth>();
                    if (otherProj == null || (otherProj != null && faction.GetFactionStatusCompared(otherProj.projectile.faction, null) == Faction.Status.Hostile))
                    {
                        if (Physics.Raycast(pos - direction, direction, out checkHit, areaOfEffect, layer))
                        {
                            if (checkHit.collider.gameObject.layer == 18) Debug.DrawRay(pos - direction, direction * areaOfEffect, Color.blue, 1f);
                            else Debug.DrawRay(pos - direction, direction * areaOfEffect, Color.red, 1f);
                            lastHitPos = checkHit.point;
                            lastHitNormal = checkHit.normal;
                            if (damageObject == null)
                            {
                                damageObject = new Damage(checkHit.point, damage, checkHit, damageType, impactScale, this);
                            }
                            else
                            {
                                damageObject.SetDamage(checkHit.point, damage, checkHit, damageType, impactScale, this);
                                damageObject.hasDamagedMainHull = false;
                            }
                            lastHitRoom = checkHit.collider.GetComponent<Health>();
                            if (lastHitRoom)
                            {
                                lastHitRoom.ApplyDamage(damageObject);
                            }
                            // Only the first successful hit retires the rocket, and the enabled
                            // check avoids starting a second retirement.
                            if (enabled)
                            {
                                StartCoroutine(ToggleActive(null, checkHit.transform, Vector3.zero));
                                return;
                            }
                        }
                    }
                }
            }
            if (allIn.Length > 0) colliderComponent.enabled = true;
        }
        currentLifeTime += Time.deltaTime;
        // Expiry retires the rocket with no hit target.
        if (currentLifeTime > lifeTime)
        {
            StartCoroutine(ToggleActive(null, null, Vector3.zero));
        }
    }
    /// <summary>
    /// Works as the same two-way toggle as the base. It also stops or plays the particle list,
    /// plays deathFX on every retirement including expiry, and toggles the mesh instead of trailFX.
    /// </summary>
    public override IEnumerator ToggleActive(Transform parent, Transform hitTarget, Vector3 velocity)
    {
        if (enabled)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].Stop();
            }
            deathFX.Impact();
            enabled = false;
            if (meshToToggle) meshToToggle.enabled = false;
            if (colliderComponent != null) colliderComponent.enabled = false;
            if (indicator != null)
            {
                indicator.enabled = false;
                indicator.Clear();
            }
            yield return new WaitForSeconds(disableTime);
            readyForUse = true;
            transform.parent = null;
            if (damageObject != null)
                damageObject.hasDamagedMainHull = false;
        }
        else
        {
            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].Play();
            }
            meshToToggle.enabled = true;
            if (colliderComponent != null) colliderComponent.enabled = true;
            transform.parent = parent;
            currentLifeTime = 0;
            baseVelocity = velocity;
            readyForUse = false;
            enabled = true;
            lastHitRoom = null;
            if (indicator != null && fromShip != null && fromShip.faction.GetFactionStatusCompared(PlayerData.faction, null) == Faction.Status.Hostile)
            {
                indicator.enabled = true;
            }
        }
        yield return null;
    }
}
