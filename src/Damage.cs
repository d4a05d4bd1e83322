/*
 * Carries one hit's payload from a projectile to the Health it strikes. It holds the amount, the
 * impact point, the raycast hit and the list of damage types, plus the firing character, object ID
 * and faction copied from the projectile. Projectiles keep one instance and refill it with
 * SetDamage for later hits. CalculateDamage, given the struck surface, first plays the
 * projectile's impact and then adds one contribution per entry in types, so a list holding a type
 * twice counts it twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class Damage
{
    public float amount;
    public float impactScale;
    public Character fromCharacter;
    public float fromObjectID;
    public FactionInstance faction;
    public RaycastHit target;
    public Transform targetTransform;
    public Vector3 point;
    public List<DamageType> types;
    public Projectile projectile;

    /// <summary>
    /// Neither the constructor nor SetDamage touches this flag; callers clear it themselves when
    /// they reuse the instance or retire the projectile.
    /// </summary>
    public bool hasDamagedMainHull;

    public float shakeTrauma;

    public Damage(Vector3 impactPoint, float damage, RaycastHit targetHit, List<DamageType> damageType, float impactScale, Projectile projectile)
    {
        this.point = impactPoint;
        this.amount = damage;
        if (projectile != null)
        {
            this.shakeTrauma = projectile.shakeTrauma;
            this.fromCharacter = projectile.fromCharacter;
            this.fromObjectID = projectile.fromObjectID;
            this.faction = projectile.faction;
        }
        this.target = targetHit;
        this.types = damageType;
        this.impactScale = impactScale;
        this.projectile = projectile;
    }

    /// <summary>
    /// Matches the constructor except that shakeTrauma is not copied, so a reused instance keeps
    /// the value from the projectile that created it; with a null projectile the source fields keep
    /// their previous values.
    /// </summary>
    public void SetDamage(Vector3 impactPoint, float damage, RaycastHit targetHit, List<DamageType> damageType, float impactScale, Projectile projectile)
    {
        this.point = impactPoint;
        this.amount = damage;
        if (projectile != null)
        {
            this.fromCharacter = projectile.fromCharacter;
            this.fromObjectID = projectile.fromObjectID;
            this.faction = projectile.faction;
        }
        this.target = targetHit;
        this.types = damageType;
        this.impactScale = impactScale;
        this.projectile = projectile;
    }

    /// <summary>
    /// Returns the sum over all entries in types; health is read only by the stun and Percentage
    /// cases, and the Percentage case needs it to be non-null.
    /// </summary>
    public float CalculateDamage(SurfaceType surfaceType, Health health)
    {
        float total = 0f;

        if (projectile != null)
        {
            // The impact plays once per call, before any type is counted, even when the total
            // comes out as zero.
            projectile.Impact(surfaceType, target);
        }
        for (int i = 0; i < this.types.Count; i++)
        {
            switch (this.types[i])
            {
                case DamageType.Ap:
                    total += this.ApDamage(surfaceType);
                    break;
                case DamageType.Frag:
                    total += this.FragDamage(surfaceType);
                    break;
                case DamageType.Plasma:
                    total += this.PlasmaDamage(surfaceType);
                    break;
                case DamageType.StunShort:
                    total += this.Stun(surfaceType, health, 1f);
                    break;
                case DamageType.StunMedium:
                    total += this.Stun(surfaceType, health, 5f);
                    break;
                case DamageType.StunLong:
                    total += this.Stun(surfaceType, health, 10f);
                    break;
                // amount is read as a percent of maxHP here: amount 25 against maxHP 400 adds 100.
                case DamageType.Percentage:
                    total += health.maxHP * (this.amount * 0.01f);
                    break;
            }
        }
        return total;
    }

    /// <summary>
    /// Stuns only living Flesh or Armor targets for time seconds and adds no damage.
    /// </summary>
    private int Stun(SurfaceType surfaceType, Health health, float time)
    {
        switch (surfaceType)
        {
            case SurfaceType.Flesh:
            case SurfaceType.Armor:
                if (health == null || health.hp <= 0f)
                {
                    return 0;
                }
                health.Stun(this.point, time);
                return 0;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Ap, Frag and Plasma each return amount unchanged on Flesh, Shield, Armor and Rock and 0 on
    /// any other surface, so a type entry only changes the total by surface.
    /// </summary>
    private float ApDamage(SurfaceType surfaceType)
    {
        switch (surfaceType)
        {
            case SurfaceType.Flesh:
                return this.amount;
            case SurfaceType.Shield:
                return this.amount;
            case SurfaceType.Armor:
                return this.amount;
            case SurfaceType.Rock:
                return this.amount;
            default:
                return 0f;
        }
    }

    private float FragDamage(SurfaceType surfaceType)
    {
        switch (surfaceType)
        {
            case SurfaceType.Flesh:
                return this.amount;
            case SurfaceType.Shield:
                return this.amount;
            case SurfaceType.Armor:
                return this.amount;
            case SurfaceType.Rock:
                return this.amount;
            default:
                return 0f;
        }
    }

    private float PlasmaDamage(SurfaceType surfaceType)
    {
        switch (surfaceType)
        {
            case SurfaceType.Flesh:
                return this.amount;
            case SurfaceType.Shield:
                return this.amount;
            case SurfaceType.Armor:
                return this.amount;
            case SurfaceType.Rock:
                return this.amount;
            default:
                return 0f;
        }
    }

}
