/*
 * Keeps a ship's fire and smoke particles in step with its health's burning state, showing them
 * only while the roof is active.
 */
using UnityEngine;

public class ShipFire : MonoBehaviour {
    public ShipHealth shipHealth;
    public ParticleSystem fireParticles;
    public ParticleSystem SmokeParticles;

    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Checking isStopped and isPlaying avoids restarting or re-stopping the effects every
        // frame.
        if (shipHealth.ship.roofActive && shipHealth.onFire && fireParticles.isStopped) {
            fireParticles.Play();
            SmokeParticles.Play();
        }

        if (!shipHealth.ship.roofActive || !shipHealth.onFire) {
            if (fireParticles.isPlaying) {
                fireParticles.Stop();
                SmokeParticles.Stop();
            }
        }
    }
}
