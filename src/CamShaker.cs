/*
 * Holds the settings for a camera shake. Start sets shake when shakeOnAwake is on, and Update
 * keeps shake set whenever duration is zero or less.
 */
using UnityEngine;

public class CamShaker : MonoBehaviour {

	public float amount;
	public float delay;
    float timer;

    [Header("Shake Settings. Duration 0 = Infinite")]
    public float duration = 0.1f;

    [Header("Distance Relative Shake Settings. Range 0 = Infinite")]
    public float shakeRange;
    public bool relativeToZoom;
    public AnimationCurve falloff;
    float currentDist;

    [Header("Shake it baby!")]
    public bool shake;
    public bool shakeOnAwake = true;


    void Start () 
	{
        if (shakeOnAwake)
            shake = true;
    }

	void Update () 
	{
        if (duration <= 0)
            shake = true;
    }

    float checkDistance()
    {
        if (shakeRange <= 0 || CameraController.camPoint == null)
            return amount;

        if(relativeToZoom)
            currentDist = Vector3.Distance(transform.position, CameraController.camPoint.position);
        else
            currentDist = Vector3.Distance(transform.position, CameraController.target.position);

        if (currentDist > shakeRange)
            return 0f;

        // Example: shakeRange 10 at distance 5 gives falloff.Evaluate(0.5) times amount; beyond 10
        // the result is 0, and a range of 0 returns amount unscaled.
        return falloff.Evaluate(currentDist / shakeRange) * amount;
    }
}
