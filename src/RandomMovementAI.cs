using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for bots that wander a box-shaped area on the XZ plane and keep out of dead zones. The
/// probes ahead, right and left sit lookAhead units from the bot; a subclass steers by asking
/// whether those points are still allowed.
/// </summary>
public class RandomMovementAI : MonoBehaviour
{
    /// <summary>
    /// Centre of the area.
    /// </summary>
    public Transform area;
    public Vector3 areaSize = new Vector3(10, 0, 10);
    public List<Transform> deadZones = new List<Transform>();
    public float deadZoneRadius = 2f;
    public float lookAhead = 1f;

    protected Vector3 right
    {
        get { return transform.position + (transform.forward + transform.right).normalized * lookAhead; }
    }

    protected Vector3 left
    {
        get { return transform.position + (transform.forward - transform.right).normalized * lookAhead; }
    }

    protected bool canGo()
    {
        Vector3 ahead = transform.position + transform.forward * lookAhead;
        return notOutOfBounds(ahead) && notInDeadZone(ahead);
    }

    protected bool notOutOfBounds(Vector3 point)
    {
        Vector3 offset = point - area.position;
        return Mathf.Abs(offset.x) <= areaSize.x / 2f && Mathf.Abs(offset.z) <= areaSize.z / 2f;
    }

    protected bool notInDeadZone(Vector3 point)
    {
        for (int i = 0; i < deadZones.Count; i++)
        {
            Vector3 offset = point - deadZones[i].position;
            offset.y = 0;

            if (offset.magnitude < deadZoneRadius)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Sets the rotation back to 0, as CleanerBot does when turning on the spot got it nowhere.
    /// </summary>
    protected void reset()
    {
        transform.rotation = Quaternion.identity;
    }
}
