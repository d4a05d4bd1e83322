/*
 * Base for pooled projectiles: it holds tuning, ownership and last-hit state shared with
 * subclasses, and switches an instance between in-flight and pooled states. ToggleActive flips
 * whichever state is current, so the same call both launches and retires a projectile. readyForUse
 * becomes true only after the disableTime delay. The two Impact overloads take an effect from
 * ImpactPool and orient it along lastHitNormal.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
public class Projectile : MonoBehaviour
{
    [HideInInspector]
    public bool showFx;
    public float damage;
    public float speed;
    public float lifeTime;
    [HideInInspector]
    public float currentLifeTime;
    public GameObject trailFX;
    [HideInInspector]
    public List<ImpactPool.ImpactTypes> fxImpactsTypes = new List<ImpactPool.ImpactTypes>(4);
    public List<DamageType> damageType;
    public float disableTime;
    [HideInInspector]
    public bool readyForUse;
    [HideInInspector]
    public Character fromCharacter;
    [HideInInspector]
    public Vector3 baseVelocity;
    [HideInInspector]
    public Vector3 mouseClickPos;
    public LayerMask layer;
    public Collider colliderComponent;
    [HideInInspector]
    public ShipBase fromShip;
    [HideInInspector]
    public float fromObjectID;
    [HideInInspector]
    public FactionInstance faction;
    public float impactScale = 1;
    [HideInInspector]
    public Vector3 lastHitPos;
    [HideInInspector]
    public Vector3 lastHitNormal;
    [HideInInspector]
    public Health lastHitRoom;
    /// <summary>
    /// Subclasses create this on their first hit and then reuse it through SetDamage.
    /// </summary>
    protected Damage damageObject;
    public IndicateObject indicator;
    public float shakeTrauma;
    protected FX currentFX;
    // Use this for initialization
    void Start()
    {

    }

    public virtual IEnumerator ToggleActive(Transform parent, Transform hitTarget, Vector3 velocity)
    {
        // Retire branch: hides the trail, collider and indicator at once, then waits disableTime
        // before marking the instance reusable and detaching it.
        if (enabled)
        {
            trailFX.SetActive(false);
            enabled = false;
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
            // Launch branch: reparents, resets lifetime and inherited velocity, and shows the
            // threat indicator only when the firing ship's faction is hostile to the player's.
            if (colliderComponent != null) colliderComponent.enabled = true;
            transform.parent = parent;
            currentLifeTime = 0;
            baseVelocity = velocity;
            readyForUse = false;
            enabled = true;
            lastHitRoom = null;
            trailFX.SetActive(true);
            if (indicator != null && fromShip != null && fromShip.faction.GetFactionStatusCompared(PlayerData.faction, null) == Faction.Status.Hostile)
            {
                indicator.enabled = true;
            }
        }
        yield return null;
    }
    public virtual void Impact(SurfaceType type, RaycastHit target)
    {
        currentFX = ImpactPool.instance.GetFromPool(fxImpactsTypes[(int)type]);
        currentFX.transform.position = target.point;
        // Quaternion.LookRotation of a zero vector gives no usable rotation, so an unset normal
        // falls back to identity.
        if (lastHitNormal != Vector3.zero)
            currentFX.transform.rotation = Quaternion.LookRotation(lastHitNormal);
        else
            currentFX.transform.rotation = Quaternion.identity;
        currentFX.Impact();
    }
    public virtual void Impact(SurfaceType type, Transform target)
    {
        currentFX = ImpactPool.instance.GetFromPool(fxImpactsTypes[(int)type]);
        // Uses the stored lastHitPos rather than the target, so callers set it before calling.
        currentFX.transform.position = lastHitPos;
        if (lastHitNormal != Vector3.zero)
            currentFX.transform.rotation = Quaternion.LookRotation(lastHitNormal);
        else
            currentFX.transform.rotation = Quaternion.identity;
        currentFX.Impact();
    }
}
