/*
 * Keeps scene fog anchored to a camera's height: base fog start and end distances are captured at
 * startup and again on each warp enter or exit, then each frame the camera's y position is added
 * to both.
 */
using UnityEngine;

public class CameraFogController : MonoBehaviour {

    public GameObject cam;

    float startDist;
    float endDist;

    void Start()
    {
        if(cam == null)
        {
            cam = gameObject;
        }
        UpdateFogDist();
        GameEvents.AddListner(GameEvents.EventType.OnWarpEnter, UpdateFogDist);
        GameEvents.AddListner(GameEvents.EventType.OnWarpExit, UpdateFogDist);
    }    

    void UpdateFogDist()
    {
        startDist = RenderSettings.fogStartDistance;
        endDist = RenderSettings.fogEndDistance;
    }
    void LateUpdate () {

        // Example: a base start of 50 with the camera at y 20 gives a fog start of 70.
        RenderSettings.fogStartDistance = startDist + cam.transform.position.y;
        RenderSettings.fogEndDistance = endDist + cam.transform.position.y;
    }
}
