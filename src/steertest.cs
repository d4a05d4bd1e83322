/*
 * Turns a rigidbody toward a target using torque. Update stores the direction to the target.
 * FixedUpdate turns the rotation still needed into a spring torque and subtracts a damping term
 * based on angular velocity.
 */
using UnityEngine;

public class steertest : MonoBehaviour {

    public Rigidbody rigid;
    public float alignmentSpeed;
    public float alignmentDamping;
    public float speed;
    public float forwardSpeed;

    public Transform target;
    private Vector3 lookDir;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update () {
        lookDir = (target.transform.position - transform.position).normalized;
	}

    void FixedUpdate()
    {
        Quaternion rotDir = Quaternion.LookRotation(lookDir);
       
        // Rotation from the current orientation to the wanted one, in the object's local frame;
        // TransformDirection below turns the resulting angles back into world space.
        Quaternion rotDifference = Quaternion.Inverse(transform.rotation) * rotDir;

        Vector3 relativeAngles = GetRelativeAngles(rotDifference.eulerAngles);
       
        Vector3 globalAngles = transform.TransformDirection(relativeAngles);
        rigid.AddTorque(alignmentSpeed * globalAngles - alignmentDamping * rigid.angularVelocity, ForceMode.Acceleration);

    }

    /// <summary>
    /// Maps Euler angles from 0-360 to -180-180 so the torque turns the short way: 350 becomes -10.
    /// </summary>
    Vector3 GetRelativeAngles(Vector3 angles)
    {
        Vector3 output = angles;
         
        if(output.x > 180)
        { output.x -= 360;
        }
         
        if(output.y > 180)
        { output.y -= 360; }
         
        if(output.z > 180)
        { output.z -= 360; }
     
        return output;
     
    }
}
