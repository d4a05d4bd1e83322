/*
 * Sweeps camObject's local Y rotation along a sine with an amplitude of distance degrees, one full
 * cycle every 2/speed seconds.
 */
using UnityEngine;

public class SecurityCam : MonoBehaviour
{
    public Transform camObject;
    float rotY;
    [SerializeField]
    float time;

    public float speed = 1;
    public float distance = 1;	
	
	void Start ()
    {
	   
	}
	
	void Update ()
    {
        time += Time.deltaTime;
        rotY = distance * Mathf.Sin(time * speed * Mathf.PI);
        camObject.localEulerAngles = new Vector3(0, rotY, 0);
    }
}
