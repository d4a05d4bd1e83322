/*
 * Keeps a ship upright and on the y = 0 plane each physics step, and for AI ships, ships in a
 * transport lane or with steerOverride set, turns the hull toward steerDir. Collisions turn
 * relative speed and mass into damage, applied to the Health hit by a raycast through a contact
 * point, and then play an impact sound. Trigger zones set laneForward and the accalerate flag.
 * Update then pushes the ship along the lane, brakes it, and ends lane mode once it is below 80.
 * Collisions are ignored while either ship is in lane travel.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicsShip : MonoBehaviour {

    public Ship ship;
    public float EMSignature;
    public float heatSignature;

	public Rigidbody rigid;
	public float speed;
	public float stability;
	public float ySpeed;
	public LayerMask layer;
	public List<DamageType> damageType;

	public float medColSpd = 10;
	public float hvyColSpd = 20;

	public AudioSource impactSource;
	AudioClip clip;

	public List<AudioClip> lightImpacts;
	public List<AudioClip> mediumImpacts;
	public List<AudioClip> heavyImpacts;

	public AudioSource overheatWarningSrc;
	public AudioSource overheatCooldownSrc;
	public AudioSource overheatStopSrc;

    public bool steerOverride = false; //for testing lawn darts...

    public bool ignoreTradeLanes;
    public bool IgnoreTradeLanes { get {return ignoreTradeLanes;} set {ignoreTradeLanes = value;} }

    void FixedUpdate () {
        // Rotates the current up vector ahead by the spin, scaled by stability / speed, so the
        // torque corrects where up is heading rather than where it is. For example, a spin of 0.5
        // rad/s with stability 0.3 and speed 2 looks about 4.3 degrees ahead about the spin axis.
        Vector3 predictedUp = Quaternion.AngleAxis(
            rigid.angularVelocity.magnitude * Mathf.Rad2Deg * stability / speed,
            rigid.angularVelocity
        ) * transform.up;

            // The cross product with world up is an axis whose length grows with the tilt, so
            // larger tilts get stronger righting torque, scaled by speed squared.
            Vector3 torqueVector = Vector3.Cross(predictedUp, Vector3.up);
            rigid.AddTorque(torqueVector * speed * speed, ForceMode.Acceleration);

        // Zeroing the height after the physics step keeps all motion in the horizontal plane.
        Vector3 temp = transform.position;
        temp.y = 0;
        transform.position = temp;

        if (ship.shipHealth.isPlayerShip == false || inTransportLane == true || steerOverride == true) AiSteer();
    }

    private Damage damageObject;
    private Health health;

    public float angle;
    public Vector3 locVel;

    public bool inTransportLane;
    public float inTransportLaneTimer;
    public void OnCollisionEnter(Collision collision)
    {

        if (inTransportLane == true || accalerate == true) return;
        if (collision.transform.root.GetComponent<PhysicsShip>() != null)
        {
            if (collision.transform.root.GetComponent<PhysicsShip>().inTransportLane == true || collision.transform.root.GetComponent<PhysicsShip>().accalerate == true) return;
        }

        float mass = rigid.mass;

        // Uses the other body's mass when it has a positive one, otherwise this ship's own mass.
        if(collision.rigidbody != null && collision.rigidbody.mass > 0) mass = collision.rigidbody.mass;

        // Both factors are truncated before multiplying, so a relative speed of 12.7 with mass
        // 1000 gives 12 * 5 = 60, and any mass below 200 gives zero damage.
        int damage = (int)((int)collision.relativeVelocity.magnitude * (int)(mass * 0.005f));

        for (int i = 0; i < collision.contacts.Length; i++)
        {
            RaycastHit hit;
            Vector3 norm = collision.contacts[i].normal;
            // The ray starts 2 units behind the contact and runs 6 units along the normal, so it
            // crosses the surface. Only colliders in layer count, and the break below stops after
            // the first contact that hits.
            if (Physics.Raycast(collision.contacts[i].point - norm * 2, norm, out hit, 6f, layer))
            {
                Debug.DrawRay(collision.contacts[i].point - norm * 2, norm * 6f, Color.red, 10f);
                if(damageObject == null)
                {
                    // One Damage instance is created once and then refilled on later collisions.
                    damageObject = new Damage(hit.point, damage, hit, damageType, 1, null);
                } else
                {
                    damageObject.SetDamage(hit.point, damage, hit, damageType, 1, null);
                }

                health = hit.collider.GetComponent<Health>();
                if (health)
                    health.ApplyDamage(damageObject);
                break;
            }
        }
        // The sound plays even when no ray hit anything.
        PlayClip(damage);
    }

    private void PlayClip(float f)
    {

        // Compares the damage value passed in, not a speed, against medColSpd. Below it a light
        // clip is used, otherwise a medium one.
        if (f < medColSpd) clip = lightImpacts[Random.Range(0, lightImpacts.Count - 1)];
        else clip = mediumImpacts[Random.Range(0, mediumImpacts.Count - 1)];

        // A new impact sound is skipped while one is still playing, so sounds do not stack.
        if (impactSource.isPlaying == false) impactSource.PlayOneShot(clip);
    }

	public Vector3 steerDir;

    public float force;
    public float stopforce;

	public bool accalerate;

	public void Update()
    {
        // The timer is reset by a lane start or by staying inside a TransportLane trigger, so
        // accalerate clears about 3 seconds after the ship leaves those triggers.
        if (inTransportLaneTimer > 3) accalerate = false;
        else inTransportLaneTimer += Time.deltaTime;

        // The drag of 10 set further down is reset here on the next Update, so it only acts on the
        // physics steps between two frames.
        if (rigid.drag > 2) rigid.drag = 0;

		// Velocity in local space, where z is forward speed.
		locVel = transform.InverseTransformDirection (rigid.velocity);

		if (inTransportLane == true) {
            AIShipModules.SteerPhysicsShip(laneForward, 0, this);
            steerDir = laneForward;
            if (accalerate == true && locVel.z < 800) {
                angle = Vector3.Angle(laneForward, transform.forward);
                // Thrust is applied only when the nose is within 1 degree of the lane and forward
                // speed is under 800.
                if (Vector3.Angle (laneForward, transform.forward) < 1) {
                    rigid.AddForce (laneForward * force * Time.deltaTime, ForceMode.Acceleration);
                }
			} else if (accalerate == false && locVel.z > 80) {
				rigid.AddForce (-transform.forward * stopforce * Time.deltaTime, ForceMode.Acceleration);
			} else if (accalerate == false) {
				if(rigid.velocity.magnitude > 80) {
					rigid.drag = 10;
				}
			}
			if (accalerate == false) {
				// Lane mode ends only after acceleration has stopped and total speed is below 80,
				// which hands steering back to the player.
				if (rigid.velocity.magnitude < 80) {
					inTransportLane = false;
				}
			}
		}

	}

	private Vector3 laneForward;

	public void OnTriggerEnter(Collider other) {
		if (other.tag == "TransportLaneStart") {

            // IgnoreTradeLanes only blocks entering a lane; a stop trigger still clears
            // accalerate.
            if (IgnoreTradeLanes == true) return;

            inTransportLane = true;
			accalerate = true;
			laneForward = other.transform.forward;
			inTransportLaneTimer = 0;
		}
		if (other.tag == "TransportLaneStop") {
			accalerate = false;
		}
	}

	public float alignmentSpeed = 0.25f;
	private float alignmentDamping = 2.5f;

	private void AiSteer()
    {
        // Steering is twice as fast inside a lane.
        if (inTransportLane == true) alignmentSpeed = ship.shipClass.aiSteerSpeed * 2;
        else alignmentSpeed = ship.shipClass.aiSteerSpeed;

        // A zero steerDir would give no usable LookRotation, so no torque is applied; a stunned
        // ship also gets none.
        if (steerDir == Vector3.zero || ship.stunned) return;
        var targetRot = Quaternion.LookRotation(steerDir);
        // The rotation from the current heading to the target, in local space. Its wrapped Euler
        // angles are used as a local error vector, turned into world space, and fed to a torque
        // made of error times alignmentSpeed minus angular velocity times alignmentDamping.
        var relative = Quaternion.Inverse(transform.rotation) * targetRot;

        //we compute our target angular velocity.
        var relativeAngles = GetRelativeAngles(relative.eulerAngles); // simply making sure that the angles are in the -180 +180 range.
        var globalRot = transform.TransformDirection(relativeAngles);

        Debug.DrawRay(transform.position, steerDir * 200, Color.blue);
        rigid.AddTorque(((alignmentSpeed * globalRot) - (alignmentDamping * rigid.angularVelocity)), ForceMode.Acceleration);
    }
    /// <summary>
    /// Wraps each Euler angle into the -180..180 range, for example 350 becomes -10, so the ship
    /// turns the short way.
    /// </summary>
    private Vector3 GetRelativeAngles(Vector3 angles)
    {
        var returnedAngles = angles;
        if (returnedAngles.x > 180) returnedAngles.x -= 360;
        if (returnedAngles.y > 180) returnedAngles.y -= 360;
        if (returnedAngles.z > 180) returnedAngles.z -= 360;
        return returnedAngles;
    }

	/// <summary>
	/// While the ship is accelerating, each TransportLane trigger it passes updates the lane
	/// direction and resets the timer, which keeps accalerate on.
	/// </summary>
	public void OnTriggerStay(Collider other) {
		if (inTransportLane == true) {
			if (accalerate == true) {
				if (other.tag == "TransportLane") {
					laneForward = other.transform.forward;
					inTransportLaneTimer = 0;
				}
			}
		}
	}


}
