/*
 * Plays a walk, crouch or slide clip picked at random from per-surface lists, with the surface
 * chosen by this GameObject's tag. In FixedUpdate, a set sliding flag plays one slide clip
 * straight away and is then cleared. Otherwise a step sounds once minTimeInterval seconds have
 * passed and the object has moved more than maxDistanceToStep since the last step.
 */
using UnityEngine;
using System.Collections.Generic;

public class FootStepSound : MonoBehaviour
{

    public List<AudioClip> walkSounds_MetalPlates;
    public List<AudioClip> walkSounds_MetalGrill;
    public List<AudioClip> walkSounds_Wood;
    public List<AudioClip> crouchSounds_MetalPlates;
    public List<AudioClip> crouchSounds_MetalGrill;
    public List<AudioClip> crouchSounds_Wood;
    public List<AudioClip> slideSound_MetalPlates;
    public List<AudioClip> slideSound_MetalGrill;
    public List<AudioClip> slideSound_Wood;

    public AudioSource audioSource;

    /// <summary>
    /// Seconds since the last step; it keeps growing while standing still, so the first step after
    /// a pause sounds as soon as the distance is covered.
    /// </summary>
    private float timer;
    private Vector3 lastPos;

    public float maxDistanceToStep = 1f;
    public float minTimeInterval = 1.5f;
    public bool crouching;
    public bool sliding;

    private AudioClip lastClip;

    // Use this for initialization
    void Start()
    {

        lastPos = transform.position;

    }

    void FixedUpdate()
    {
        timer += Time.fixedDeltaTime;
        if (sliding)
        {
            // With a tag other than these three, the previous clip plays again; an empty list for
            // the matching surface makes Random.Range return 0, and the index then throws.
            if (tag == "MetalPlates")
            {
                audioSource.clip = slideSound_MetalPlates[Random.Range(0, slideSound_MetalPlates.Count)];
            }
            if (tag == "MetalGrill")
            {
                audioSource.clip = slideSound_MetalGrill[Random.Range(0, slideSound_MetalGrill.Count)];
            }
            if (tag == "Wood")
            {
                audioSource.clip = slideSound_Wood[Random.Range(0, slideSound_Wood.Count)];
            }
            audioSource.Play();
            sliding = false;
        }
        else if (timer > minTimeInterval)
        {
            if (Vector3.Distance(transform.position, lastPos) > maxDistanceToStep)
            {
                SelectClip();
                // A single reroll to avoid repeating the last clip; the same clip can still come
                // up again.
                if (audioSource.clip == lastClip)
                {
                    SelectClip();
                }
                audioSource.Play();
                lastClip = audioSource.clip;
                lastPos = transform.position;
                timer = 0;
            }
        }
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so every drawn index is valid for
    /// a non-empty list.
    /// </summary>
    private void SelectClip()
    {
        if (crouching)
        {
            if (tag == "MetalPlates")
            {
                audioSource.clip = crouchSounds_MetalPlates[Random.Range(0, crouchSounds_MetalPlates.Count)];
            }
            if (tag == "MetalGrill")
            {
                audioSource.clip = crouchSounds_MetalGrill[Random.Range(0, crouchSounds_MetalGrill.Count)];
            }
            if (tag == "Wood")
            {
                audioSource.clip = crouchSounds_Wood[Random.Range(0, crouchSounds_Wood.Count)];
            }
        }
        else
        {
            if (tag == "MetalPlates")
            {
                audioSource.clip = walkSounds_MetalPlates[Random.Range(0, walkSounds_MetalPlates.Count)];
            }
            if (tag == "MetalGrill")
            {
                audioSource.clip = walkSounds_MetalGrill[Random.Range(0, walkSounds_MetalGrill.Count)];
            }
            if (tag == "Wood")
            {
                audioSource.clip = walkSounds_Wood[Random.Range(0, walkSounds_Wood.Count)];
            }
        }
    }
}
