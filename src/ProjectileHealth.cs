/*
 * Lets a projectile be shot down: when damage empties its hp it disables its collider, impacts as
 * armor at its own position with an upward normal, starts ToggleActive, and refills hp to maxHP.
 */
using UnityEngine;

public class ProjectileHealth : Health
{
    public Projectile projectile;

    public override void Start()
    {
        hp = maxHP;
    }

    public override void ApplyDamage(Damage damage)
    {
        base.ApplyDamage(damage);
        if (hp <= 0)
        {
            if (projectile.colliderComponent != null)
            {
                projectile.colliderComponent.enabled = false;
            }

            projectile.lastHitPos = transform.position;
            projectile.lastHitNormal = Vector3.up;
            projectile.Impact(SurfaceType.Armor, null);
            StartCoroutine(projectile.ToggleActive(null, null, Vector3.zero));
            hp = maxHP;
        }
    }
}
