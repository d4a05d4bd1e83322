/*
 * Makes this object trail a helper whose rotation eases toward the point's, moving toward five
 * units along the helper's up axis.
 */
using UnityEngine;

public class rotatetest : MonoBehaviour 
{
	public Transform point;
	public Vector3 axis;
	public float angle;

	GameObject temp;

	void Start () 
	{
		temp = new GameObject();

		RaycastHit outercircleHit;
		if (Physics.Raycast(transform.position, -(transform.position - point.transform.position).normalized, out outercircleHit,10))
		{
			Debug.DrawLine(transform.position, outercircleHit.point);
			// The helper is first aimed from the ray hit toward the point, when the ray hits
			// within 10 units.
			temp.transform.rotation = Quaternion.LookRotation((point.transform.position - outercircleHit.point).normalized);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		Debug.DrawRay (point.transform.position, point.transform.position + (point.transform.up*5));
		
		temp.transform.rotation = Quaternion.Lerp(temp.transform.rotation, point.transform.rotation, 1*Time.deltaTime);
		transform.position = Vector3.Lerp (transform.position, temp.transform.position + (temp.transform.up*5), 20*Time.deltaTime);
	}
}
