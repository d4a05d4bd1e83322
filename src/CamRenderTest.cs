/*
 * Debug switch where F1 sets the main camera to deferred shading and F2 to forward rendering,
 * logging the rendering path before and after each change.
 */
using UnityEngine;

public class CamRenderTest : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.F1))
		{
			SetDeffered();
		}
		if(Input.GetKeyDown(KeyCode.F2))
		{
			SetForward();
		}
	}

	public void SetDeffered()
	{		
		// The path is logged before and after the assignment, so the console shows whether the
		// change took effect.
		Debug.Log("Path: " + Camera.main.renderingPath);
		Camera.main.renderingPath = RenderingPath.DeferredShading;

		Debug.Log ("Should now be deffered! Path: " + Camera.main.renderingPath);

	}
	public void SetForward()
	{
		Debug.Log("Path: " + Camera.main.renderingPath);
		Camera.main.renderingPath = RenderingPath.Forward;
		Debug.Log ("Should now be forward! Path: " + Camera.main.renderingPath);
	}
}
