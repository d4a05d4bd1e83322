/*
 * Drives a looping source and a one-shot source as a pair. Both start together and share a pitch
 * of gasPressure plus randPitch, set every frame. They either stop at once through Stop or fade
 * out together after StopSlow.
 */
using UnityEngine;

public class TwoSoundOneLoop : MonoBehaviour {

    public AudioSource loopSource;
    public AudioSource oneShot;
    public float gasPressure = 1;
    public float minimalPitch = 0.5f;
    public float maximalPitch = 1.1f;
    public float loopStartVolume = 0.6f;
    public float oneShotStartVolume = 1f;
    float startPitch;
    float randPitch;
    bool timedStop;
    float stm;
    float lVolume, osVolume;

	void Start () {
        // startPitch is the loop's pitch at start, used as the centre of the random range in
        // Play(float).
        startPitch = loopSource.pitch;
	}
	
	// Update is called once per frame
	void Update () {
        loopSource.pitch = gasPressure +randPitch;
        oneShot.pitch = gasPressure +randPitch;
        if(timedStop)
        {
            // stm is the fade rate per second; a loop starting at 0.6 with stm 0.3 reaches zero in
            // two seconds.
            lVolume -= Time.deltaTime * stm;
            osVolume -= Time.deltaTime * stm;
            lVolume = Mathf.Clamp(lVolume, 0f, loopStartVolume);
            osVolume = Mathf.Clamp(osVolume, 0f, oneShotStartVolume);
            loopSource.volume = lVolume;
            oneShot.volume = osVolume;
        }
    }

    public void Play()
    {
        // Clearing timedStop ends any fade in progress, so the start volumes set here stick.
        timedStop = false;
        loopSource.volume = loopStartVolume;
        oneShot.volume = oneShotStartVolume;
        loopSource.Play();
        oneShot.Play();
    }

    public void Play(float pitchVar)
    {
        timedStop = false;
        loopSource.volume = loopStartVolume;
        oneShot.volume = oneShotStartVolume;
        randPitch = Random.Range(startPitch - pitchVar, startPitch + pitchVar);
        loopSource.pitch = randPitch;
        oneShot.pitch = randPitch;
        loopSource.Play();
        oneShot.Play();
    }

    public void Stop()
    {
        loopSource.Stop();
        oneShot.Stop();
    }

    public void StopSlow(float stopTimeMult)
    {
        timedStop = true;
        // The fade starts from the configured start volumes, not from the sources' current
        // volumes.
        lVolume = loopStartVolume;
        osVolume = oneShotStartVolume;
        stm = stopTimeMult;

    }
}
