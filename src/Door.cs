/*
 * Drives an animated door that opens either on a manual triggerDoor request or when a box sensor
 * in front of it detects something on detectLayer. LateUpdate runs the sensor only while hasSensor
 * is set and, if poweredBy is assigned, only while that Health is at full hp; it calls ToggleDoor
 * only when the detection result changes. ToggleDoor plays the matching sound, sets the Animator's
 * Open flag and disables the listed colliders while open, or plays the locked sound instead when
 * the door is locked.
 */
using UnityEngine;

public class Door : MonoBehaviour {

	public enum TypeOfTrigger{Sensor,ToggleDoor,Both,TriggerSwitch}
	public TypeOfTrigger type = TypeOfTrigger.ToggleDoor;
	public Collider[] collidersToToggle;	
	public bool triggerDoor;	
	public bool locked;
	private Animator anim;
	public bool isOpen;
	public bool characterDetected;
	private bool charDetectChange;
	public Transform ship;
	public AudioSource audioSrc;
	public AudioClip openSound;
	public AudioClip closeSound;
	public AudioClip lockedSound;
	public Health poweredBy;
	private bool powered;	
	public WorldConditionTrigger worldConditionTrigger;
	public bool hasSensor = true;
	public Vector3 sensorPos;
	public Vector3 sensorBounds;
	public LayerMask detectLayer;
	public bool UseTempRot;

	private void Start()
	{
		anim = GetComponent<Animator>();
		if(anim == null)
		{
			anim = GetComponentInChildren<Animator>();
		}
        // The root transform is treated as the ship; while it is null the sensor is skipped, but a
        // manual triggerDoor still works because it is handled before that check.
        ship = transform.root;

		if(poweredBy != null)
		{
			// powered only records that a power source was assigned at start; LateUpdate then
			// requires poweredBy.hp to equal maxHP before sensing.
			powered = true;		
		}
	}
	
	private Vector3 offset;
	public float timer;
	private void LateUpdate()
	{          
		if(worldConditionTrigger != null)
		{
			hasSensor = worldConditionTrigger.statusOfCondition;
		}
		
		if(triggerDoor)
		{
			// triggerDoor is a one-shot request, cleared first so the door flips exactly once per
			// request.
			triggerDoor = false;
			ToggleDoor(!isOpen);
		}
		
		if(ship == null)
		{
			return;
		}
		
		timer += Time.deltaTime;
		if(!hasSensor)
		{
			return;
		}
		//perform sensor
		if(powered)
		{
			if(poweredBy.hp != poweredBy.maxHP)
			{
				return;
			}		
		}
		
		if(timer > 0.1f)
		{
			// The sensor centre is offset along the door's local right and forward axes;
			// sensorPos.y is not used.
			offset = transform.position + (transform.right * sensorPos.x) +  (transform.forward * sensorPos.z);
			
			// CheckBox takes half extents, so sensorBounds is halved; bounds (2,3,1) give a 2×3×1
			// box.
			characterDetected = Physics.CheckBox(offset,sensorBounds * 0.5f, transform.rotation,detectLayer);
		

			// When nothing changed the timer is not reset, so once 0.1 s has passed the box is
			// checked every frame until detection changes.
			if(charDetectChange == characterDetected)
			{
				return;
			}
			
			charDetectChange = characterDetected;
			ToggleDoor(characterDetected);
			timer = 0;
		}
	}

	public void ToggleDoor(bool value)
	{
		if(locked)
		{
			// A locked door with a sensor stays silent unless something is detected; without a
			// sensor every call plays the locked sound.
			if(hasSensor && !characterDetected)
			{
				return;
			}
			if(audioSrc != null)
			{
				audioSrc.clip = lockedSound;
				audioSrc.Play ();
			}
			return;
		}
		
		isOpen = value;
		if(anim != null)
		{
			anim.SetBool("Open",value);
		}
		if(audioSrc != null)
		{
			if(value)
			{
				audioSrc.clip = openSound;
			}
			else
			{
				audioSrc.clip = closeSound;
			}
			audioSrc.Play ();
		}
		
		if(value)
		{
			for(int i = 0; i < collidersToToggle.Length; i++)
			{
				collidersToToggle[i].enabled = false;
			}
		}
		else
		{
			for(int i = 0; i < collidersToToggle.Length; i++)
			{
				collidersToToggle[i].enabled = true;
			}
		}
	}

	public void OnEnable()
	{
		// Restores the stored state when re-enabled, once the ship is set.
		if(ship)
		{
			ToggleDoor(isOpen);
		}
	}
}
