/*
 * Pushes rigidbodies inside its trigger on each physics step. The push goes either toward the
 * centre or along the forward axis with a pull back to the centre line. When exit is set, it also
 * frees ships from transport-lane travel.
 */
using UnityEngine;
using UnityEngine.UI;

public class VortexForce : MonoBehaviour
{
    public float force;
    public float sideForce;
    public bool exit;
    public bool sphere;
    private void OnTriggerStay(Collider other)
    {
        if(other.attachedRigidbody != null)
        {
            if (sphere)
            {
                other.attachedRigidbody.AddForce((transform.position - other.transform.position).normalized * force, ForceMode.Impulse);
            }
            else
            {
                other.attachedRigidbody.AddForce(transform.forward * force, ForceMode.Impulse);

                // dir is the cosine between right and the offset: an object straight to the right
                // gives 1 and is pushed by sideForce along negative right, while one on the centre
                // line gets no side push.
                Vector3 pos1 = other.transform.position - transform.position;
                float dir = Vector3.Dot(transform.right, pos1.normalized);

                other.attachedRigidbody.AddForce(transform.right * -dir * sideForce, ForceMode.Impulse);
            }



            PhysicsShip p = other.transform.root.GetComponent<PhysicsShip>();
            if(p != null)
            {
                if(exit)
                {
                    p.inTransportLane = false;
                    p.accalerate = false;
                    p.inTransportLaneTimer = 10;

                    if(!p.ship.shipHealth.isPlayerShip)
                    p.transform.rotation = Quaternion.LookRotation(this.transform.forward);
                }
            }
        }
    }
}
