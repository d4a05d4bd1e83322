/*
 * Plays an explosion effect. Each Explode call plays the particle system and audio clip at the
 * current loop index, blinks an impact light and a wind zone for set times, and turns off the
 * travel light that Fire turned on. In multi-explode mode, Update steps loop once every
 * multiExlodeTime seconds until every particle system has played; otherwise the object is queued
 * for destruction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipExplode : MonoBehaviour {
    public List<ParticleSystem> particleSystemFX;
    public List<AudioClip> audioClips;
    public AudioSource audioSource;
    public Light impactLightSource;
    public float impactLightTime;
    public GameObject windZoneParent;
    public float windBlastTime;
    public Light travelLight;
    public bool playOnAwake = false;
    public bool multiExplode = false;
    public float multiExlodeTime;
    public float audioPitchRand = 0.1f;
    float t;
    public int loop = 0;
    public bool test = false;
    public float destroyAfterSec = 6f;

    public void Start() {
        if (playOnAwake) {
            Explode();
        }
    }

    void Update() {
        if (test) {
            Explode();
            test = false;
        }
        // loop indexes both lists, so when audioClips is not empty it needs at least as many
        // entries as there are particle systems.
        if (multiExplode && loop < particleSystemFX.Count) {
            t += Time.deltaTime;
            if (t >= multiExlodeTime) {
                Explode();
                t = 0;
                loop++;
            }
        }else {
            Destroy(this.gameObject, destroyAfterSec);
        }
    }

    public void Explode() {
        if(particleSystemFX != null) {
            particleSystemFX[loop].Play();
        }
        if(audioSource != null && audioClips.Count != 0) {
            audioSource.clip = audioClips[loop];
        }
        if (audioSource != null) {
            // With audioPitchRand 0.1 the pitch falls between 0.9 and 1.1.
            audioSource.pitch = 1f + Random.Range(-audioPitchRand, audioPitchRand);
            audioSource.Play();
        }
        if (impactLightSource != null) {
            StartCoroutine(lightBlink(impactLightTime));
        }
        if (windZoneParent != null) {
            StartCoroutine(windBlast(windBlastTime));
        }
        if(travelLight != null) {
            travelLight.enabled = false;
        }
    }

    public void Fire() {
        if (travelLight != null) {
            travelLight.enabled = true;
        }
    }

    private IEnumerator lightBlink(float time) {
        impactLightSource.enabled = true;
        yield return new WaitForSeconds(time);
        impactLightSource.enabled = false;
    }

    private IEnumerator windBlast(float time) {
        windZoneParent.SetActive(true);
        yield return new WaitForSeconds(time);
        windZoneParent.SetActive(false);
    }
}
