/*
 * Plays one particle effect whenever a collider whose root object carries a PhysicsShip enters
 * this trigger; all other colliders are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class GateFX : MonoBehaviour
{
    public ParticleSystem effect;

    private void OnTriggerEnter(Collider other)
    {
        if (other != null && other.transform.root != null)
        {
            PhysicsShip p = other.transform.root.GetComponent<PhysicsShip>();
            if (p != null)
            {
                effect.Play();
            }
        }
    }


}
