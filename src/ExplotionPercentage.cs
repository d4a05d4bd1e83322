/*
 * Acts as a stationary area hazard. From Start it loops forever, and every 2 seconds it finds
 * colliders within detectionRadius. It casts a ray toward each one and damages whatever Health
 * that ray hits first within areaOfEffect. The Damage is built with no projectile, so
 * CalculateDamage plays no impact and the source fields are never filled.
 */
using UnityEngine;

public class ExplotionPercentage : Projectile
{

    public float detectionRadius;
    public float areaOfEffect;


    /// <summary>
    /// One cached wait object serves every pass of the loop.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(2f);

    private void Start()
    {
        StartCoroutine(ArmAndExplode());
    }

    public System.Collections.IEnumerator ArmAndExplode()
    {
        while(true)
        {

            Collider[] hits = Physics.OverlapSphere(transform.position, detectionRadius, (int)layer);

            for (int i = 0; i < hits.Length; i++)
            {
                Vector3 forward = -(transform.position - hits[i].transform.position).normalized;
                RaycastHit hit;
                // The ray starts one unit back from the hazard, away from the target.
                if (Physics.Raycast(transform.position - forward, forward, out hit, areaOfEffect, (int)layer))
                {
                    // Only the debug ray's color depends on the layer; damage is applied the same
                    // way either way.
                    if(hit.collider.gameObject.layer == 18)
                    {
                        Debug.DrawRay(transform.position - forward, forward * areaOfEffect, Color.blue, 1f);
                    }
                    else { Debug.DrawRay(transform.position - forward, forward * areaOfEffect, Color.red, 1f); }
                    
                    

                    if (damageObject == null)
                    { damageObject = new Damage(hit.point, damage, hit, damageType, 1f, null); }

                    else
                    {
                        damageObject.SetDamage(hit.point, damage, hit, damageType, 1f, null);
                        damageObject.hasDamagedMainHull = false;
                    }


                    lastHitRoom = hit.collider.GetComponent<Health>();
                    if (lastHitRoom) lastHitRoom.ApplyDamage(damageObject);
                }

            }
            yield return wait;
        }
    }
    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
