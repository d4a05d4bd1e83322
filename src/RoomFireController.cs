/*
 * Controls a room fire. Starting and stopping it toggles its colliders, sounds and light, while
 * the particle effect plays only when the fire is on and visible. The light flickers with Perlin
 * noise, and the fire goes out once extinguishing damage uses up its hit points.
 */
using UnityEngine;

public class RoomFireController : MonoBehaviour {
    public ParticleSystem insideFire;
    public Light fireLight;
    public Collider col;
    public AudioSource fireSrc;
    public AudioSource sparkSrc;
    public Collider damageCol;
    float noise = 0;
    float timer = 0;
    float random = 0;

    public bool resetOnEnable = false;
    public bool disableCull = false;
    private bool fireOn = false;

    public float minIntensity = 0.25f;
    public float maxIntensity = 0.5f;
    public float flickerSpeed = 5f;

    public float hp = 10;
    public float maxHp = 10;

    void OnEnable() {
        hp = maxHp;
        // A per-instance offset into the noise field keeps neighbouring fires from flickering in
        // step.
        random = Random.Range(0f, 65535.0f);
        if (resetOnEnable) {
            FireStop();
            FireStart();
        }
    }

    void Update() {
        if (disableCull) {
            ToggleVisible(true);
        }

        if (fireLight != null && fireLight.enabled) {
            timer += Time.deltaTime * flickerSpeed;
            noise = Mathf.PerlinNoise(random, timer);
            // Noise of 0.5 with the default range gives 0.25 + 0.5 × 0.25 = 0.375.
            fireLight.intensity = Mathf.Lerp(minIntensity, maxIntensity, noise);
        }
    }

    public void ToggleVisible(bool value) {
        if (value && fireOn && !insideFire.isPlaying) {
            insideFire.Play();
        }else if (!value || !fireOn) {
            if (insideFire.isPlaying) {
                insideFire.Stop();
            }
        }
    }

    public void Extinguish(float value) {
        hp -= value;
        // With maxHp 10, three calls of 4 leave hp at -2 and stop the fire.
        if (hp <= 0f) {
            FireStop();
        }
    }

    public void FireStart() {
        fireOn = true;
        if (fireLight != null) {
            fireLight.enabled = true;
        }
        col.enabled = true;
        damageCol.enabled = true;
        fireSrc.Play();
        sparkSrc.Play();
    }

    public void FireStop() {
        fireOn = false;
        col.enabled = false;
        damageCol.enabled = false;
        fireSrc.Stop();
        sparkSrc.Stop();
        if (fireLight != null) {
            fireLight.enabled = false;
        }
    }
}
