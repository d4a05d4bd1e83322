using UnityEngine;

public class ReactorExplosionCamshake : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Adds full trauma once, when the object starts.
		CameraController.AddShakeTrauma (1f);	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
