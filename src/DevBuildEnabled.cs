using UnityEngine;

public class DevBuildEnabled : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        // Hides this object in non-debug builds.
        this.gameObject.SetActive(Debug.isDebugBuild);
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
