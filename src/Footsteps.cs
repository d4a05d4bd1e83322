/*
 * Plays a random footstep once the object's local position has moved more than distanceForStep
 * since the last step and at least minTimeStep has passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Footsteps : MonoBehaviour
{
    public AudioSource footstepSrc;
    public List<AudioClip> footstepClips;
    public float distanceForStep = 1f;
    public float minTimeStep = 0.5f;
    int lastStep, newStep;
    Vector3 oldPos, newPos;
    float stepTime;

	void Start () {
        oldPos = transform.localPosition;
	}
	
	void Update () {
        stepTime += Time.deltaTime;
        // Clamping at minTimeStep lets the exact equality test below mean that enough time has
        // passed.
        stepTime = Mathf.Clamp(stepTime, 0f, minTimeStep);

        newPos = transform.localPosition;
        if (Vector3.Distance(oldPos, newPos) > distanceForStep && stepTime == minTimeStep)
        {
            SelectClip();
            footstepSrc.PlayOneShot(footstepClips[newStep]);
            oldPos = newPos;
            stepTime = 0f;
        }
    }

    void SelectClip()
    {
        newStep = Random.Range(0, footstepClips.Count);
        // A repeat of the previous index steps to the next one and wraps; with three clips and a
        // last index of 2, a roll of 2 becomes 0.
        if (newStep == lastStep)
        {
            newStep++;
            if (newStep > footstepClips.Count-1)
                newStep = 0;
        }
        lastStep = newStep;
    }
}
