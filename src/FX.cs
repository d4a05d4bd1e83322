/*
 * Pooled impact effect: each enable can replay its particles, animation, sphere and a random
 * sound, then hands itself back to ImpactPool.instance after destroyAfterSec. Setting test replays
 * it once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX : MonoBehaviour
{
    private WaitForSeconds wait;

    public List<AudioClip> audioClips;
    public AudioSource audioSource;
    public bool playOnAwake;

    public float destroyAfterSec = 6;

    public GameObject explosionSphere;
    public Animator explosionAnimation;
    public List<ParticleSystem> particleSystemFX = new List<ParticleSystem>();

    public bool test;

    public float audioPitchRand = 0.1f;

    public ImpactPool.ImpactTypes type;

    public void OnEnable()
    {
        if (audioSource != null)
        {
            audioSource.enabled = true;
        }

        if (playOnAwake)
            Impact();

        // A value of 0 or less turns off the automatic return.
        if(destroyAfterSec > 0)
            StartCoroutine(DelaydSetInPool());
    }

    public void OnDisable()
    {
        if (audioSource != null)
        {
            audioSource.enabled = true;
        }
    }

    private void Update()
    {
        if (test)
        {
            Impact();
            test = false;
        }
    }

    public void Impact()
    {
        for (int i = 0; i < particleSystemFX.Count; i++)
        {
            if (particleSystemFX[i] == null)
            {
                Debug.Log(name);
                continue;
            }
            // Stop before Play restarts each system from the beginning even while it is still
            // running.
            particleSystemFX[i].Stop();
            particleSystemFX[i].Play();
        }

        if (explosionAnimation != null)
            explosionAnimation.SetTrigger("Trigger");

        if (explosionSphere != null)
            explosionSphere.SetActive(true);

        if (audioSource != null && audioClips.Count != 0)
        {
            audioSource.clip = audioClips[UnityEngine.Random.Range(0, audioClips.Count)];
            // Pitch is 1 ± audioPitchRand, e.g. 0.9–1.1 by default; the int Range excludes Count,
            // so every index is valid.
            audioSource.pitch = 1 + UnityEngine.Random.Range(-audioPitchRand, audioPitchRand);
            audioSource.Play();
        }
    }

    private IEnumerator DelaydSetInPool()
    {
        // Built once per instance, so later changes to destroyAfterSec keep the first delay.
        if (wait == null)
            wait = new WaitForSeconds(destroyAfterSec);
        yield return wait;
        ImpactPool.instance.SetInPool(this);
    }

}
