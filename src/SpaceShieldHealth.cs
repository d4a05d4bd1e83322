/*
 * Shield health that regenerates toward its starting hp each frame and collapses, spawning an
 * effect and destroying itself, when damage empties it or when its assigned power source object is
 * destroyed.
 */
using UnityEngine;

public class SpaceShieldHealth : Health
{
    public Transform explosionEffect;
    private float startHp;
    public bool scaleEffect = true;
    public float hpRegen = 1;
    public GameObject PoweredBy;
    private bool powered;

    public override void Start()
    {
        
        // Only a shield given a source at start tracks it; a destroyed Unity object compares equal
        // to null, which Update detects.
        if (PoweredBy != null)
        {
            powered = true;
        }
        startHp = hp;
    }

    public override void Update()
    {
        hp += hpRegen * Time.deltaTime;

        if (powered)
        {
            if (PoweredBy == null)
            {
                hp = 0;
                Collapse();
            }
        }
        // startHp caps regeneration, so the inspector hp is also the maximum.
        hp = Mathf.Clamp(hp, 0, startHp);
    }

    public override void ApplyDamage(Damage damage)
    {
        hp -= damage.CalculateDamage(surfaceType, this);

        if (hp <= 0)
        {
            Collapse();
        }
    }

    void Collapse()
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
