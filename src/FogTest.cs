using UnityEngine;

public class FogTest : MonoBehaviour
{
	// Update is called once per frame
	void Update ()
	{
		// Keeps this object on the camera point so it moves with the camera.
		if (CameraController.camPoint != null)
		{
			transform.position = CameraController.camPoint.position;
		}
	}
}
