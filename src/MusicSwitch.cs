/*
 * Debug jukebox where F10 steps to the next clip in the list and F9 to the previous one, wrapping
 * at both ends; each change restarts the audio source with the new clip.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicSwitch : MonoBehaviour {

	public List<AudioClip> audioClips;
	public AudioSource audioSource;
	private int i;
	private bool clipSwitch;

	void Start () {
		i = 0;
		// Set so that the first Update plays clip 0 without any key press.
		clipSwitch = true;
	}


	// Update is called once per frame
	void Update () {

		int count = audioClips.Count;
		
		if(Input.GetKeyDown(KeyCode.F10))
		{
			i++;
			clipSwitch = true;
		}

		if(Input.GetKeyDown(KeyCode.F9))
		{	
			i--;
			clipSwitch = true;
		}

		// Wraps the index: with three clips, stepping past index 2 gives 0 and stepping below 0
		// gives 2.
		if(i > count - 1)
		{
			i = 0;
		}
		
		if(i < 0)
		{
			i = count-1;
		}

		if(clipSwitch)
		{
			audioSource.clip = audioClips[i];
			audioSource.Play();
			Debug.Log("Now Playing: " + audioClips[i].name);
			clipSwitch = false;
		}

	}
}
