/*
 * Plays random clips from a list through an AudioSource. It plays them either repeatedly, with a
 * silent gap of minTimeBetweenClips plus a random extra, or once when onePlay is set.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomClipPlayer : MonoBehaviour {

    public bool noDoubleClip = true;
    public bool onePlay;
    public AudioSource audioSrc;
    public List<AudioClip> clips;
    public float minTimeBetweenClips;
    public float randomTimeBetweenClips;
    float rT;
    public float pitchVariation;
    float t;
    int prevClipId;

    void Start ()
    {
		if (!audioSrc)
        {
            audioSrc = GetComponent<AudioSource>();
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (audioSrc.enabled)
        {
            if (!onePlay)
            {
                // The gap timer resets while a clip plays, so the gap counts from when the source
                // falls silent.
                if (audioSrc.isPlaying)
                    t = 0;
                else
                    t += Time.deltaTime;

                if (t > minTimeBetweenClips + rT)
                {
                    audioSrc.pitch = 1 + Random.Range(-pitchVariation, pitchVariation);
                    int i = Random.Range(0, clips.Count);
                    // A repeated index skips this frame without resetting t, so another roll
                    // follows on the next frame.
                    if (i == prevClipId && noDoubleClip && clips.Count>1)
                        return;

                    prevClipId = i;
                    audioSrc.PlayOneShot(clips[i]);
                    // The random extra for the next gap is drawn after each clip, in the range
                    // 0..randomTimeBetweenClips.
                    rT = Random.Range(0, randomTimeBetweenClips);
                }
            }
            else if (onePlay == true)
            {
                if(!audioSrc.isPlaying && clips.Count > 0)
                {
                    audioSrc.PlayOneShot(clips[Random.Range(0, clips.Count)]);
                }
                // One-play mode tries once, then disables the component so Update stops running.
                enabled = false;
            }
        }
    }
}
