using UnityEngine;

public class CamShakeTest : MonoBehaviour
{
	public bool testShake = false;
	public float minimalShake = 0.0f;
	public float shakeAmount = 1f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (testShake)
		{
			CameraController.AddShakeTrauma (shakeAmount);
			testShake = false;
		}

		// Tops trauma back up to minimalShake every frame, so shake never decays below that floor.
		if (CameraController.trauma < minimalShake)
		{
			CameraController.AddShakeTrauma (minimalShake - CameraController.trauma);
		}
	}
}
