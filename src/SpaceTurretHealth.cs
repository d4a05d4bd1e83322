/*
 * Turret health that regenerates up to its starting hp, which Start copies into maxHP, and spawns
 * an optional explosion effect before destroying itself when damage brings hp to zero or below.
 */
using UnityEngine;

public class SpaceTurretHealth : Health
{
    public Transform explosionEffect;
    public bool scaleEffect = true;
    public float hpRegen = 1;
    public GameObject PoweredBy;
    private bool powered;

    public override void Start()
    {
        if (PoweredBy != null)
        {
            powered = true;
        }
        maxHP = hp;
    }

    public override void Update()
    {
        // Regeneration runs every frame, including right after a hit.
        hp += hpRegen * Time.deltaTime;
        hp = Mathf.Clamp(hp, 0, maxHP);
    }

    public override void ApplyDamage(Damage damage)
    {
        hp -= damage.CalculateDamage(surfaceType, this);

        if (hp <= 0)
        {
            Explode();
        }
    }

    void Explode()
    {
        if (explosionEffect != null)
        {
            Transform explosion = Instantiate(explosionEffect, transform.position, transform.rotation) as Transform;

            if (scaleEffect)
            {
                explosion.localScale = transform.localScale;
            }
        }

        Destroy(gameObject);
    }
}
