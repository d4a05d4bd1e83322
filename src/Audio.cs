using UnityEngine;

/// <summary>
/// Has no behavior.
/// </summary>
public class Audio : MonoBehaviour {

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
