/*
 * Single-use trigger volume: SetTrigger configures the layer, collider shape and callback, and
 * OnTriggerEnter fires the callback once when the player arrives, then destroys the object. In
 * ship mode it reacts to a PhysicsShip on the collider's root whose ship is player-driven;
 * otherwise it reacts to a Character on the collider's own transform with player input.
 */
using UnityEngine;

public class Trigger : MonoBehaviour {

    public delegate void TriggerDelegate();   

    public SphereCollider sphereCollider;
    public BoxCollider boxCollider;
    public TriggerDelegate trigger;

    bool isShipTrigger = false;

    bool triggerd = false;

    /// <summary>
    /// Only one of the two colliders is enabled here; the other keeps whatever state it already
    /// has.
    /// </summary>
    public void SetTrigger(bool isSpehere, bool isShipTrigger, float radius, Vector3 bounds, TriggerDelegate trigger)
    {
        this.trigger = trigger;
        this.isShipTrigger = isShipTrigger;

        if(isShipTrigger)
            gameObject.layer = 21;
        else
            gameObject.layer = 10;

        if (isSpehere)
        {
            sphereCollider.radius = radius;
            sphereCollider.enabled = true;
        }
        else
        {
            boxCollider.size = bounds;
            boxCollider.enabled = true;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other != null && triggerd == false)
        {
            if (isShipTrigger)
            {
                if (other.transform.root != null)
                {
                    PhysicsShip ship = other.transform.root.GetComponent<PhysicsShip>();
                    if (ship != null)
                    {
                        if (ship.ship.input != null && ship.ship.input.GetType() == typeof(InputPlayer))
                        {
                            // The flag blocks further calls before removal, since Destroy only
                            // takes effect after the current update loop.
                            triggerd = true;
                            trigger();
                            Destroy(gameObject);
                        }
                    }
                }
            }
            else
            {
                Character c = other.transform.GetComponent<Character>();
                if (c != null)
                {
                    if (c.CharacterInput.GetType() == typeof(InputPlayer))
                    {
                        triggerd = true;
                        trigger();
                        Destroy(gameObject);
                    }
                }
            }
        }
    }
}
