/*
 * Drives the main camera rig from static shared state that other code reads and writes: target,
 * the mouse's world point, the control mode, zoom direction and shake trauma. Each Update lets
 * trauma decay, samples the mouse ray, applies any pending inspector override, then picks per mode
 * between following a target, panning in build mode, zooming only or locking to a fixed pose.
 * LateUpdate then eases the zoom value, slides the camera along the startZoom→endZoom line, sets
 * the rig's yaw for the mode and places the audio listener. Start must have run before
 * CamControleMode is assigned, since the setter loops over the cached child cameras.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;	

public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Local camera position that RestCamPos puts back.
	/// </summary>
	private static Vector3 offset = new Vector3(0, 12.5f, -5.0f);
	public static Vector3 aimAxis;
	public static CameraController cameraController;
	public static Transform target;
	public static Transform listenerTarget;
	public static Transform camTransform;
	public static Camera cam;
	static Camera[] cameras;
	public static Transform lockPosition;
	public static float zoomDir = 0;

	public static Vector3 mousePos;
	public static Vector3 lateMousePos;

	public static HighlightsFX highlightFX;
	public GameObject audioListenerObj;
	#region Camera Zoom
	public static float camLerpPos;
	public float zoomSpeedShip = 2f;
	public float zoomSpeedCharacter = 2f;
	#endregion

	private static CameraControleMode camControleMode = CameraControleMode.BuildMode;
	public CameraControleMode camControleModeOveride = CameraControleMode.BuildMode;
	public static bool camLook = false;
	public static bool noFollowMouse = false;

	public static Transform camPoint;
	private static float camRotation;

    public bool canOverideControle = false;

	/// <summary>
	/// Assigning BuildMode makes every cached child camera render only layer 27; any other mode
	/// renders everything except layer 27.
	/// </summary>
	public static CameraControleMode CamControleMode
	{
		get{ return camControleMode; }
		set
		{
			camControleMode = value;
			if(camControleMode == CameraControleMode.BuildMode)
			{
				for(int i = 0; i < cameras.Length; i++)
				{
					cameras[i].cullingMask = 1 << 27;
				}
			}
			else
			{
				for(int i = 0; i < cameras.Length; i++)
				{
					cameras[i].cullingMask = ~(1 << 27);
				}
			}
		}
	}
	
	public static float CamRotation
	{
		get{return camRotation;}
		set{camRotation = value;}
	}

	public static void RestCamPos()
	{
		camTransform.localPosition = offset;
	}

	//player direction
	public static Transform currentShip;
	public static Vector3 normalHitDir;

	private static Vector3 dirCorrectionMousePos;
	/// <summary>
	/// Unit vector pointing from the mouse's world point back toward the camera.
	/// </summary>
	public static Vector3 DirCorrectionMousePos
	{
		get
		{
			dirCorrectionMousePos = (camTransform.position - mousePos).normalized;
			return dirCorrectionMousePos;
		}
	}
	public static Vector3 DircorectionMousePos(Vector3 m)
	{
		return (camTransform.position - m).normalized;
	}
	/// <summary>
	/// The angle between the direction and its horizontal projection is the ray's elevation, so
	/// distance / sin(angle) is the length along the ray that rises by distance. Example: elevation
	/// 30°, distance 1.5 gives 1.5 / 0.5 = 3 along the ray.
	/// </summary>
	public static Vector3 PerspectiveCorrection(float distance)
	{
		float employeeToTargetAngle = Vector3.Angle(DirCorrectionMousePos, new Vector3(DirCorrectionMousePos.x, 0, DirCorrectionMousePos.z).normalized);
		float distanceToTarget = (distance / (float)Math.Sin(employeeToTargetAngle * Mathf.Deg2Rad));

		return DirCorrectionMousePos * distanceToTarget;
	}
	public static Vector3 PerspectiveCorrection(float distance, Vector3 m)
	{
		Vector3 d = DircorectionMousePos(m);
		float employeeToTargetAngle = Vector3.Angle(d, new Vector3(d.x, 0, d.z).normalized);
		float distanceToTarget = (distance / (float)Math.Sin(employeeToTargetAngle * Mathf.Deg2Rad));

		return d * distanceToTarget;
	}

	/// <summary>
	/// A second controller removes only this component. If a camera is already registered, the
	/// whole object is destroyed and setup is skipped. camPoint is the transform root, the rig that
	/// the follow and rotation code moves. GetComponentsInChildren also returns this object's own
	/// camera.
	/// </summary>
	void Start()
	{
		if(cameraController != null)
		{
			Destroy(this);
		}
		else{cameraController = this;}
		
		if(cam != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			cam = GetComponent<Camera>();
			cameras = GetComponentsInChildren<Camera>();
			camTransform = transform;
			camPoint = transform.root;		
            
			highlightFX = GetComponent<HighlightsFX>(); 
			DontDestroyOnLoad(audioListenerObj);
		}
	}
	public void FixedUpdate()
    {
    }
	Vector3 velocityAudio;
	public float dampSpeed;
	public float zoomDist;
	public float zoomWantedDist;
	public float zoomSpeed;
	/// <summary>
	/// Zoom limits are fractions of the startZoom→endZoom line that LateUpdate interpolates along,
	/// not distances in units.
	/// </summary>
	const float shipMinZoom = 0.025f;
	const float shipMaxZoom = 1f;
	const float characterMinZoom = 0.0075f;
	const float characterMaxZoom = 0.025f;
	public bool linearZoom;
	bool camRaised;
	void Update()
	{
        // The mouse point is sampled before any movement this frame; LateUpdate samples it again
        // afterward into lateMousePos.
        TraumaCooldown();
		mousePos = GetRayMouseToWorld();

        //overide rewired input controll
        if (canOverideControle)
            if (camControleModeOveride != camControleMode)
            {
                // The override writes the field directly rather than going through
                // CamControleMode, so culling masks stay as they were; the flag is cleared so the
                // override applies once.
                camControleMode = camControleModeOveride;
                canOverideControle = false;
            }

        switch (camControleMode)
		{
		case CameraControleMode.Disable:
			{
				FollowTarget(0, false, 0.05f);
				break;
			}
		case CameraControleMode.FollowShip:
			{
				// Zoom returns the camera's world height, so the follow look-ahead grows as the
				// camera rises: half that height for ships, a tenth for characters.
				FollowTarget(Zoom(shipMinZoom, shipMaxZoom, 0.01f) * 0.5f, true, 0.25f);
				break;
			}
		case CameraControleMode.BuildMode:
			{
				Editor();
				// Build mode allows zooming out only to 0.1 of the line, instead of the full ship
				// range.
				Zoom(shipMinZoom, 0.1f, 0.001f);
				break;
			}
		case CameraControleMode.FollowCharacter:
			{
				FollowTarget(Zoom(characterMinZoom, characterMaxZoom, 0.002f) * 0.1f, true, 0.05f);
				break;
			}
		case CameraControleMode.FrozenMode:
			{
				FollowTarget(0, true, 0.05f);
				break;
			}
		case CameraControleMode.LockToTarget:
			{
				LockToTarget();
				break;
			}
		case CameraControleMode.ZoomOnly:
			{
				Zoom(shipMinZoom, shipMaxZoom, 0.1f);
				camPoint.eulerAngles = Vector3.zero;
				break;
			}
		default:
			break;
		}
	}

	/// <summary>
	/// Flips the wanted zoom between the current mode's two limits; other modes leave it unchanged.
	/// </summary>
	public void SetMinMaxZoom()
	{
		switch (camControleMode)
		{
			case CameraControleMode.FollowShip:
			ZoomMinMax(shipMinZoom, shipMaxZoom);
			break;
			case CameraControleMode.FollowCharacter:
			ZoomMinMax(characterMinZoom, characterMaxZoom);
			break;
			case CameraControleMode.ZoomOnly:
			ZoomMinMax(shipMinZoom, shipMaxZoom);
			break;
			default:
			break;
		}
	}

	void LateUpdate()
	{
		// 0.02 sits just under the character maximum of 0.025, so the ship speed applies once the
		// camera is past close character range.
		if(zoomDist > 0.02f){
			zoomSpeed = zoomSpeedShip;
		}else{
			zoomSpeed = zoomSpeedCharacter;
		}

		if(linearZoom)
		{
			// Linear mode moves one step of deltaTime*zoomSpeed only while the remaining gap
			// exceeds a step, so it stops short rather than overshooting. Example: step 0.04, from
			// 0.5 toward 0.31 it stops at 0.34.
			if (zoomWantedDist < zoomDist)
			{
				if (zoomWantedDist < zoomDist - 1f * Time.deltaTime * zoomSpeed)
				{
					zoomDist -= 1f * Time.deltaTime * zoomSpeed;
				}
			}
			else if (zoomWantedDist > zoomDist)
			{
				if (zoomWantedDist > zoomDist + 1f * Time.deltaTime * zoomSpeed)
				{
					zoomDist += 1f * Time.deltaTime * zoomSpeed;
				}
			}
		}
		else
		{
			// Non-linear mode eases exponentially: each frame closes a deltaTime*zoomSpeed share
			// of the remaining gap.
			zoomDist = Mathf.Lerp(zoomDist, zoomWantedDist, Time.deltaTime * zoomSpeed);
		}

		if(camControleMode != CameraControleMode.LockToTarget)
		{
			// Lock mode is skipped here because LockToTarget sets the world pose itself. Example:
			// zoomDist 0.5 places the camera at local (0, 250, -91.5).
			transform.localPosition = Vector3.Lerp(startZoom, endZoom, zoomDist);
		}
		camLerpPos = zoomDist;

		lateMousePos = GetRayMouseToWorld();
		switch(camControleMode)
		{
		case CameraControleMode.Disable:
			break;
		case CameraControleMode.FollowShip:
			camPoint.eulerAngles = Vector3.zero;
			break;
		case CameraControleMode.BuildMode:
			break;
		case CameraControleMode.FollowCharacter:

			// While the player owns a non-kinematic ship and is at no station, the rig's yaw
			// follows the ship's heading plus camRotation; otherwise camRotation alone sets the
			// yaw.
			if(PlayerData.currentStation == null && PlayerData.player != null && PlayerData.player.ownedShip != null)
			{
				if(!PlayerData.player.ownedShip.rigid.isKinematic)
				{
					camPoint.rotation = Quaternion.Euler(0,PlayerData.player.ownedShip.transform.eulerAngles.y + camRotation, 0);
				}
				else
				{
					camPoint.rotation = Quaternion.Euler(0, camRotation, 0);
				}
			}
			else
			{
				camPoint.rotation = Quaternion.Euler(0, camRotation, 0);
			}
			break;
		case CameraControleMode.FrozenMode:
			break;

		default:
			break;
		}
		
		// The listener is attached to the player character only while it has no parent. Its yaw
		// stays zero when following a ship and otherwise matches the rig's yaw.
		if(audioListenerObj != null && listenerTarget != null)
		{
			if (PlayerData.player != null && PlayerData.player.character != null && audioListenerObj.transform.parent == null)
			{
				audioListenerObj.transform.SetParent(PlayerData.player.character.transform);
				audioListenerObj.transform.localPosition = Vector3.zero;
			}

			if (camControleMode == CameraControleMode.FollowShip) {
				audioListenerObj.transform.eulerAngles = new Vector3 (0, 0, 0);
			} else {
				audioListenerObj.transform.eulerAngles = new Vector3 (0, camPoint.transform.eulerAngles.y, 0);
			}
        }
    }
    Vector3 velocity;
	/// <summary>
	/// Every mode that calls this runs the raise check, the exit from lock mode and the reparenting
	/// before the null-target return. maxDistance caps the look-ahead offset and followSpeed is the
	/// SmoothDamp smoothing time.
	/// </summary>
	void FollowTarget(float maxDistance, bool parentToShip, float followSpeed)
	{
		if(target == currentShip)
		{
			// When the target is the ship and the camera sits below the height of forward*-100, it
			// is pushed back 100 units along its view once; camRaised is cleared whenever the
			// target changes.
			if(cam.transform.position.y < (cam.transform.forward * -100).y && !camRaised)
			{
				cam.transform.position = cam.transform.position + cam.transform.forward * -100;
				camRaised = true;
			}
		}else{camRaised = false;}

		// This is the first follow frame after lock mode: it restores the pose and near clip plane
		// that LockToTarget saved.
		if(returnOldPosition)
		{
			cam.nearClipPlane = 1;
			transform.position = oldPos;
			transform.rotation = oldRot;
			returnOldPosition = false;
		}

		if(target == null)
		{
			return;
		}
		if(cam == null)
		{
			cam = GetComponent<Camera>();
		}

		// Parenting the rig to the character's parent carries the camera along with it; the
		// listener is detached first. When parenting is off, the listener moves under the rig and
		// the rig is detached.
		if(parentToShip && PlayerData.player != null && camPoint.parent != PlayerData.player.character.transform.parent)
		{
			audioListenerObj.transform.SetParent(null);
			camPoint.SetParent(PlayerData.player.character.transform.parent);

		}else if(!parentToShip && camPoint.parent != null)
		{
			audioListenerObj.transform.SetParent(camPoint);
			camPoint.SetParent(null);
		}


		#region Mouse follow Cam
		Vector3 offset = Vector3.zero;
		float zoom = 0;
	   
		// In Cruise without camLook, the camera leads the target along its forward vector by
		// 0.8*maxDistance. With camLook it leads toward the mouse by half the mouse distance,
		// capped at maxDistance. Example: mouse 4 units away gives 2; 10 units away with cap 3
		// gives 3. Otherwise there is no lead.
		if(PlayerData.player != null && PlayerData.player.currentMode == InputObject.ShipMode.Cruise && !camLook){
			offset = target.forward;
			zoom = maxDistance * 0.8f;
		}
		else if(camLook)
		{
			offset = (mousePos - target.position).normalized;                  
			zoom = Mathf.Clamp(Vector3.Distance(mousePos, target.position) / 2.0f, 0, maxDistance);
		}

		Vector3 camTarget = target.position + (offset * zoom);

		if (noFollowMouse)
		{
			camTarget = target.position;
		}

		// velocity is kept between frames, as SmoothDamp needs.
		camPoint.position = Vector3.SmoothDamp(camPoint.position, camTarget, ref velocity, followSpeed); //Simple movement


		// Shake is added after damping, so it is not smoothed; the roll replaces the camera's
		// local z angle.
		camPoint.position += CamShakeXY();
		cam.transform.localEulerAngles = new Vector3(cam.transform.localEulerAngles.x, cam.transform.localEulerAngles.y, CamShakeRot());
        #endregion
    }
	
	bool returnOldPosition;
	Quaternion oldRot;
	Vector3 oldPos;
	/// <summary>
	/// The pose and near clip are saved only on the first locked frame, so FollowTarget can restore
	/// them later; the pose is then copied from lockPosition every frame.
	/// </summary>
	void LockToTarget()
	{
		if(!returnOldPosition)
		{
			cam.nearClipPlane = 0.01f;
			oldRot = transform.rotation;
			oldPos = transform.position;	
			returnOldPosition = true;
		}

		if(cam == null)
		{
			cam = GetComponent<Camera>();
		}

		transform.position = lockPosition.position;
		transform.rotation = lockPosition.rotation;
	}

	#region Camera Zoom
	/// EndZoom cam local Y position for zoomDist == 1
	Vector3 startZoom = new Vector3(0, 0, 0);
	Vector3 endZoom = new Vector3(0, 500, -183);
	/// Ether go from MinDist -> MaxDist or MaxDist -> MinDist
	public void ZoomMinMax(float min, float max)
	{
		if(zoomWantedDist == max)
		{
			zoomWantedDist = min;
		}
		else
		{
			zoomWantedDist = max;
		}
		zoomWantedDist = Mathf.Clamp(zoomWantedDist, min, max);
	}
	/// Linear going up or down
	public float Zoom(float min, float max, float steps)
	{
		zoomWantedDist += zoomDir * steps * Mathf.Clamp((Mathf.Clamp(zoomWantedDist, min, max) - min) * 100 / (max - min), 3.0f, 100.0f) * 0.3f;
		zoomWantedDist = Mathf.Clamp(zoomWantedDist, min, max);

		return transform.position.y;
	}
	#endregion

	/// <summary>
	/// Build-mode panning: the drag moves the rig, which is then kept inside the Vectro3Clamp box.
	/// </summary>
	void Editor()
	{
		Vector3 drag = MouseScroling();
		camPoint.position += drag;
		camPoint.position = Vectro3Clamp(camPoint.position);
	}
	
	/// <summary>
	/// Pressing the middle button records the ground hit on layer 14 as an anchor. While it is
	/// held, the rig is moved opposite to the cursor's ground offset from that anchor. Zero is
	/// returned over UI or with no hit.
	/// </summary>
	Vector3 MouseScroling()
	{
		Vector3 currentPos = Vector3.zero;
		if(Input.GetMouseButtonDown(2) && !MouseIsOverUI)
		{
			Ray mPos  = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
            if (Physics.Raycast(mPos, out hit, 100000, (1 << 14)))
            {
                lastPosition = hit.point;
			}
		}

		if(Input.GetMouseButton(2) && !MouseIsOverUI)
		{
			Ray mPos  = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
            if (Physics.Raycast(mPos, out hit, 100000, (1 << 14)))
            {
                currentPos = hit.point - lastPosition;
			}
		}
		return -currentPos;
	}

	/// <summary>
	/// Limits the rig to ±300 on x and z and to 0–200 on y.
	/// </summary>
	Vector3 Vectro3Clamp(Vector3 value)
	{
		value.x = Mathf.Clamp(value.x, -300, 300);
		value.y = Mathf.Clamp(value.y, 0, 200);
		value.z = Mathf.Clamp(value.z, -300, 300);
		return value;
	}

	private Vector3 lastPosition;

	/// <summary>
	/// False when no EventSystem exists.
	/// </summary>
	public static bool MouseIsOverUI
	{
		get
		{
			if(EventSystem.current == null)
			{
				return false;
			}

			return EventSystem.current.IsPointerOverGameObject();
		}
	}
    /// <summary>
    /// Returns Get mouse position in world space
    /// </summary>
    public static Vector3 GetRayMouseToWorld()
    {
        // On a miss the raw screen mouse position (pixels, z 0) is returned and normalHitDir keeps
        // its last value. The ray checks layers 14 and 8 out to 1000.
        if (cam == null)
        {
            cam = Camera.main;
        }

        Vector3 mousePoint = Vector3.zero;

        mousePoint = Input.mousePosition;
        int l = 1 << 14;
        int o = 1 << 8;

        Ray mPos = cam.ScreenPointToRay(new Vector3(mousePoint.x, mousePoint.y, 1000));
        RaycastHit hit;
        if (Physics.Raycast(mPos, out hit, 1000, l | o))
        {
            mousePoint = hit.point;
            normalHitDir = hit.normal;
        }

        return mousePoint;
    }

    /// <summary>
    /// Returns the object hit on layer 21 within 1000 units, or null.
    /// </summary>
    public static GameObject GetClickedObject()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        Vector3 mousePoint = Input.mousePosition;

        Ray mPos = cam.ScreenPointToRay(new Vector3(mousePoint.x, mousePoint.y, 1000));
        RaycastHit hit;
        if (Physics.Raycast(mPos, out hit, 1000, (1 << 21)))
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(lateMousePos, 0.2f);
            Gizmos.DrawSphere(lateMousePos + PerspectiveCorrection(1.5f, lateMousePos), 0.2f);
        }
    }
	#region Camera Shake Perlin noise

	public float noiseScale = 1;	   // How violent it is
	public float traumaCooldown = 1f;	// How fast it stops
	public float maxOffsetX = 1;	// Max pos x shift 
	public float maxOffsetY = 1;    // Max pos y shift    
	public float maxOffsetZ = 1;    // Max pos z shift    

	public float maxRoll = 5;		// Max cam rot z

	/// <summary>
	/// Shake offset and roll scale with trauma squared, so trauma 0.5 gives a quarter of the
	/// maximum.
	/// </summary>
	public static float trauma; // Changing this value will affect the shake.[between 0 and 1]

	float noise;

	public static void AddShakeTrauma(float amount)
	{
		trauma += amount;
		trauma = Mathf.Clamp01(trauma);
	}

	void TraumaCooldown()
	{
		// Linear decay: with traumaCooldown 1, full trauma fades out in one second.
		trauma -= Time.deltaTime * traumaCooldown;
		trauma = Mathf.Clamp01(trauma);
	}

	/// <summary>
	/// Each axis samples Perlin noise at a different time offset so the axes move independently;
	/// (0.5 - n)*2 maps the 0–1 noise to -1..1.
	/// </summary>
	Vector3 CamShakeXY()
	{
		Vector3 p;
		//x pos
		float x = Mathf.PerlinNoise((Time.time) * noiseScale, 0); //change Time.time for slow shaky camera
		x = Mathf.Clamp01(x);
		x = (0.5f - x) * 2f;

		//y pos
		float y = Mathf.PerlinNoise((Time.time + 1) * noiseScale, 0);
		y = Mathf.Clamp01(y);
		y = (0.5f - y) * 2f;

		//z pos
		float z = Mathf.PerlinNoise((Time.time + 2) * noiseScale, 0);
		z = Mathf.Clamp01(z);
		z = (0.5f - z) * 2f;

		p.x = trauma * trauma * maxOffsetX * x;
		p.y = trauma * trauma * maxOffsetY * y;
		p.z = trauma * trauma * maxOffsetZ * z;

		return p;
	}

	float CamShakeRot()
	{
		float f;
		//roll
		float roll = Mathf.PerlinNoise((Time.time + 3) * noiseScale, 0);
		roll = Mathf.Clamp01(roll);
		roll = (0.5f - roll) * 2f;
		f = trauma * trauma * maxRoll * roll;

		return f;
	}
	#endregion

}
