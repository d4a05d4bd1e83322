/*
 * A free-fly and orbit camera that persists across scenes and switches places with
 * CameraController's camera. Toggle hands it a Rewired player and the current camera pose. Update
 * then either flies it from that player's axes or orbits it around the player character. All
 * motion uses unscaled time except the scroll zoom and OrbitCamera, so the camera keeps responding
 * while game time is slowed.
 */
using UnityEngine;

public class CinematicCamController : MonoBehaviour
{
	public static CinematicCamController instance;
	private Rewired.Player player;

    public bool dampedMovement;
    public bool orbitMode;

	public float cameraRotSensitivity = 10;
	public float cameraMoveSensitivity = 10;
	public float cameraRotDampSensitivity = 1;
	public float cameraMoveDampSensitivity = 1;

    public float distance = 5.0f;
    private float camSpeed = 5.0f;
    public float yMinLimit = 10f;
    public float yMaxLimit = 80f;
    public float distanceMin = 1f;
    public float distanceMax = 500f;
    private float smoothTime = 5f;

    float rotationX;
	float rotationY;
	float posX;
	float posZ;
	
	Vector3 movePos;
	Vector3 pos;
	Quaternion rotation;

    float rotationYAxis;
    float rotationXAxis;

    float velocityX;
    float velocityY;
    /// <summary>
    /// The first instance is kept, deactivated and detached so it survives scene loads; later
    /// copies are destroyed. It only becomes active through Toggle.
    /// </summary>
    void Start()
	{
		if(instance == null)
		{
			instance = this;
			gameObject.SetActive(false);
			transform.SetParent(null);
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Only one of the two cameras is active at a time. Pitch is stored negated and signed because
	/// it is applied around Vector3.left: a pitch of 350 (looking up 10°) gives DeltaAngle -10, so
	/// rotationY is 10. Turning it off frees the cursor and leaves orbit mode.
	/// </summary>
	public void Toggle(bool value, Rewired.Player player)
	{
		this.player = player;
		gameObject.SetActive(value);
		
		transform.position = CameraController.cam.transform.position;
		transform.rotation = CameraController.cam.transform.rotation;
		Vector3 startAngles = transform.localEulerAngles;
		rotationX = startAngles.y;
		rotationY = -Mathf.DeltaAngle(0f, startAngles.x);
		
		CameraController.cam.gameObject.SetActive(!value);

		if(!value)
		{
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			transform.SetParent(null);
			orbitMode = false;
        }
	}

    /// <summary>
    /// Entering orbit takes the current angles as the start and sets the distance to 20.
    /// </summary>
    public void ToggleOrbitMode()
    {
        if(orbitMode == false)
        {
            orbitMode = true;
            Vector3 angles = transform.eulerAngles;
            rotationYAxis = angles.y;
            rotationXAxis = angles.x;
            distance = 20;
        }
        else
        {
            orbitMode = false;
        }
    }

	void Update()
	{
	    if(Application.isFocused)
	    {
	        Cursor.lockState = CursorLockMode.Locked;
	    }
	    else
	    {
	        Cursor.lockState = CursorLockMode.None;
	    }

	    Cursor.visible = false;

        if(orbitMode)
        {
            OrbitCam();
        }
        else
        {
            // Pitch is clamped to ±90 so the view cannot flip over.
            rotationX += player.GetAxis("Mouse X") * cameraRotSensitivity * Time.unscaledDeltaTime;
            rotationY += player.GetAxis("Mouse Y") * cameraRotSensitivity * Time.unscaledDeltaTime;
            rotationY = Mathf.Clamp(rotationY, -90, 90);
            rotation = Quaternion.AngleAxis(rotationX, Vector3.up);
            rotation *= Quaternion.AngleAxis(rotationY, Vector3.left);
		
            movePos.x = player.GetAxis("CamHor");
            movePos.y = player.GetAxis("CamY");
            movePos.z = player.GetAxis("CamVert");

            pos = transform.position;

            // Holding right Shift moves five times faster.
            if(Input.GetKey(KeyCode.RightShift))
            {
                pos += transform.TransformDirection(movePos * Time.unscaledDeltaTime * cameraMoveSensitivity * 5);
            }
            else
            {
                pos += transform.TransformDirection(movePos * Time.unscaledDeltaTime * cameraMoveSensitivity);
            }
		
            if(dampedMovement)
            {
                // Undamped mode uses a factor of 50, which makes the lerp nearly instant.
                transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, Time.unscaledDeltaTime * cameraRotDampSensitivity);
            }
            else
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, Time.unscaledDeltaTime * cameraRotDampSensitivity * 50);
            }
		
            if(dampedMovement)
            {
                transform.position = Vector3.Lerp(transform.position, pos, Time.unscaledDeltaTime * cameraMoveDampSensitivity);
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, pos, Time.unscaledDeltaTime * cameraMoveDampSensitivity * 50);
            }
        }
	}
	
    /// <summary>
    /// The roll is zeroed first, then the camera is turned around the point and made to face it,
    /// using scaled time.
    /// </summary>
    public void OrbitCamera(Vector3 target, float y_rotate, float x_rotate)
    {
        Vector3 angles = transform.eulerAngles;
        angles.z = 0;
        transform.eulerAngles = angles;

        transform.RotateAround(target, Vector3.up, y_rotate * Time.deltaTime);
        transform.RotateAround(target, Vector3.left, x_rotate * Time.deltaTime);
        transform.LookAt(target);
    }

    void OrbitCam()
    {   
        if(dampedMovement)
        {
            camSpeed = 0.5f;
        }
        else
        {
            camSpeed = 5.0f;
        }

        // Mouse input builds up a velocity that decays toward zero each frame, so the orbit keeps
        // turning briefly after the mouse stops; damped mode takes a tenth of the input.
        velocityX += camSpeed * Input.GetAxis("Mouse X") * Time.unscaledDeltaTime;
        velocityY += camSpeed * Input.GetAxis("Mouse Y") * Time.unscaledDeltaTime;

        rotationYAxis += velocityX;
        rotationXAxis -= velocityY;

        distance -= player.GetAxis("Scroll") * 200f * Time.deltaTime;
        
        rotationXAxis = ClampAngle(rotationXAxis, yMinLimit, yMaxLimit);

        Quaternion fromRotation = Quaternion.Euler(rotationXAxis, rotationYAxis, 0);
        Quaternion rotation = fromRotation;

        Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
        // Sits distance units behind the orbit rotation, aimed at a point one unit above the
        // player character.
        Vector3 position = rotation * negDistance + PlayerData.player.character.transform.position + Vector3.up;
        
        transform.rotation = rotation;
        transform.position = position;

        velocityX = Mathf.Lerp(velocityX, 0, Time.unscaledDeltaTime * smoothTime);
        velocityY = Mathf.Lerp(velocityY, 0, Time.unscaledDeltaTime * smoothTime);
    }

    /// <summary>
    /// Wraps the angle once by 360 before clamping. Example: -370 becomes -10, which is then
    /// clamped up to min.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360f)
            angle += 360f;
        if (angle > 360f)
            angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }
}
