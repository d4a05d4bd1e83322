/*
 * Health for a destructible space prop. With culling on, its rigidbody is kinematic and its
 * collider off while it is off-screen, and physics returns when it becomes visible. Reaching zero
 * hp explodes it once: an optional push and impulse, an explosion effect either spawned or
 * switched on in place, and, for the prop hit first, a coroutine that explodes each linked prop in
 * turn after short random delays without chaining further.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpacePropHealth : Health
{
    public Transform explosionEffect;
    public bool instantiateEffect = true;
    public bool scaleEffect = true;
    private bool exploded;
    public bool cull = true;
    public bool hpRegen = false;
    public Rigidbody rigid;
    public Collider col;
    public bool moveObjectOnDeath;
    public float moveOffset;
    public float forceX;
    public float forceY;
    public float forceZ;
    public List<SpacePropHealth> linked;
    public bool testDeath;

    public override void Start()
    {
        // Inspector values are replaced by this object's own components, which must exist when
        // cull or moveObjectOnDeath is used.
        rigid = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
        
        if (cull)
        {
            rigid.isKinematic = true;
            rigid.interpolation = RigidbodyInterpolation.None;
            col.enabled = false;
        }
    }

    public override void Update()
    {
        // Inspector test switch: setting it forces one death, and it clears itself.
        if (testDeath == true)
        {
            testDeath = false;
            hp = 0;
            Explode(true);
        }
    }

    public void OnBecameVisible()
    {
        if (!cull)
        {
            return;
        }
        col.enabled = true;
        rigid.isKinematic = false;
        rigid.interpolation = RigidbodyInterpolation.None;
    }

    public void OnBecameInvisible()
    {
        if (!cull)
        {
            return;
        }

        rigid.interpolation = RigidbodyInterpolation.Interpolate;
        rigid.isKinematic = true;
        col.enabled = false;
        
    }

    public override void ApplyDamage(Damage damage)
    {
        hp -= damage.CalculateDamage(surfaceType, this);

        if (hp <= 0)
        {
            if (exploded == false)
            {
                Explode(true);
                exploded = true;
            }
        }
    }

    IEnumerator LinkExplode()
    {
        for (int i = 0; i < linked.Count; i++)
        {
            // Each linked prop waits a further 0.1 to 0.3 seconds, so a list of three finishes
            // within about 0.9 seconds.
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
            // false stops linked props from starting chains of their own, and the exploded check
            // skips any that already blew up.
            linked[i].Explode(false);
        }
    }

    void Explode(bool link)
    {
        if (exploded)
        {
            return;
        }

        exploded = true;

        if (link)
        {
            StartCoroutine(LinkExplode());
        }
       
        if (moveObjectOnDeath)
        {
            rigid.isKinematic = false;
            transform.position = transform.position + transform.up * moveOffset;
            rigid.AddForce(forceX, forceY, forceZ, ForceMode.Impulse);
        }

        if (explosionEffect != null)
        {
            if (instantiateEffect)
            {
                Transform explosion = Instantiate(explosionEffect, transform.position, transform.rotation) as Transform;

                if (scaleEffect)
                {
                    explosion.localScale = transform.localScale;
                }
            }
            else
            {
                explosionEffect.gameObject.SetActive(true);
            }
        }
    }
}
