/*
 * On enable, turns the camera on and spawns a random prop from loadingProps as a child, replacing
 * any earlier one. Each frame the camera circles the world origin at speed degrees per second
 * while facing it. Disable turns the camera off and removes the prop; setting resetProp respawns a
 * new random pick.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingCam : MonoBehaviour
{

    public static LoadingCam instance;
	public List<LoadingProp> loadingProps;
	public Camera cam;
	public float speed = 2;

	public LoadingProp current;
	private Quaternion rot;

	[System.Serializable]
	public class LoadingProp
	{
		public GameObject prefab;
		public string text;
		public Vector3 offset;
		public bool randomRot;
	}

	public GameObject currentObject;
	public bool resetProp;

	public void OnEnable()
	{
	    if (instance == null)
	    {
	        instance = this;
	    }
        cam.enabled = true;

		if(currentObject != null)
			Destroy(currentObject);
		

		// The upper bound is exclusive, so any index can be picked; the list must not be empty.
		current = loadingProps[Random.Range(0, loadingProps.Count)];

		// randomRot gives a fully random orientation; otherwise only the yaw is random.
		if(current.randomRot)
		{
			rot = Quaternion.Euler(Random.Range(0,360),Random.Range(0,360),Random.Range(0,360));
		}else{
			rot = Quaternion.Euler(0,Random.Range(0,360),0);
		}

        currentObject = Instantiate(current.prefab, current.offset, rot, transform) as GameObject;
    }

	public void OnDisable()
	{
		cam.enabled = false;

		if(currentObject != null)
		Destroy(currentObject);
	}

    void Update()
	{
		if(resetProp)
		{
			OnEnable();
			resetProp = false;
		}

		cam.transform.RotateAround(Vector3.zero, Vector3.up, Time.deltaTime * speed);
        cam.transform.rotation = Quaternion.LookRotation((Vector3.zero - cam.transform.position).normalized);
    }
}
