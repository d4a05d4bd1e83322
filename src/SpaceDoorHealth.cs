/*
 * Door health that spawns an explosion effect once, when hp first drops to zero or below; it does
 * not destroy or hide the door itself.
 */
using UnityEngine;

public class SpaceDoorHealth : Health
{
    public Transform explosionEffect;
    private bool exploded;
    public bool scaleEffect = true;
    public float childExplosionForce = 1;
    public bool hpRegen = false;
    private float startHp;

    public override void Start()
    {
        startHp = hp;
    }

    public override void ApplyDamage(Damage damage)
    {
        hp -= damage.CalculateDamage(surfaceType, this);

        if (hp <= 0)
        {
            if (exploded == false)
            {
                Explode();
                exploded = true;
            }
        }
        else
        {
            // With hpRegen set, any hit that does not finish the door resets hp to its Start
            // value, so only a single blow of full size can break it.
            if (hpRegen)
            {
                hp = startHp;
            }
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
    }
}
