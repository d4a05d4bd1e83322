/*
 * Plays one clip picked at random from the list each time playClip is called, using the
 * AudioSource on the same object when none is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayRandomSingleClip : MonoBehaviour {

    public AudioSource audioSrc;
    public List<AudioClip> clips;


    void Start ()
    {
        if (!audioSrc)
        {
            audioSrc = GetComponent<AudioSource>();
        }
    }
	
	// Update is called once per frame
	void Update () {

    }

    public void playClip()
    {
        audioSrc.PlayOneShot(clips[Random.Range(0, clips.Count)]);
    }
}
