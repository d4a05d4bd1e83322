using UnityEngine;

public class MuzzlePoint : MonoBehaviour {
    public AudioSource fireAudio;
    public float audioPitchVariation = 0.1f;
    public ParticleSystem[] fireFX;

    /// <summary>
    /// Plays the shot audio and particles. Nothing plays when the object is inactive or an assigned
    /// audio source is disabled.
    /// </summary>
    public void Fire() {
        if (!gameObject.activeInHierarchy || (fireAudio != null && !fireAudio.enabled)) {
            return;
        }
        //If audio source assigned play with some variable pitch for uniqueness
        if (fireAudio != null) {
            // For example, a variation of 0.1 gives a pitch between 0.9 and 1.1.
            fireAudio.pitch = 1 + Random.Range(-audioPitchVariation, audioPitchVariation);
            fireAudio.Play();
        }

        //If particles show in world
        if (fireFX != null) {
            for (int i = 0; i < fireFX.Length; ++i)
                fireFX[i].Play();
        }
    }

}
