/*
 * Extends and retracts a docking ramp frame by frame. CheckForDockingPort raycasts forward for
 * another port and stores the target port, target ship and distance. Setting trigger makes the
 * next Update call ExtandRamp, which recomputes distance and flips the extend state. While
 * extending, Update spawns 3-unit segments, slides frontPart toward distance - 6, attaches
 * segments as it passes them and opens both doors at the end. Retracting reverses this, and Cull
 * is overridden so the port stays visible.
 */
using System.Collections.Generic;
using UnityEngine;

public class DockingPortObject : ShipObjectPlaceable
{
    public Door frontPart;

    public GameObject rampPrefab;
    public List<Transform> rampParts = new List<Transform>();

    public float speed = 2;

    public float distance;
    public bool trigger;
    /// <summary>
    /// Flipped only by ExtandRamp; Update reads it to choose between extending and retracting.
    /// </summary>
    bool extand;

    public float rayDist = 40;

    /// <summary>
    /// Counts the segments attached to frontPart. It is clamped to 0..100 at the end of each
    /// Update.
    /// </summary>
    public int rampIndex;

    public Door door;

    /// <summary>
    /// Resting position of frontPart when retracted.
    /// </summary>
    Vector3 movePos = new Vector3(0, 0, 3.3f);

    public Vector3 dockOffset;
    public Vector3 rayOffset;

    public bool isOnStation;

    public bool resetCameraAngle;
    public float cameraAngle;

    public Light indicator;

    public AudioSource audiosSrc;
    public AudioClip extend, connect;
    public GameObject dockIndicator;

    public override void Init(bool switchLayer)
    {
        base.Init(switchLayer);

        enabled = true;

        // The stored offsets are rotated in place, so every further Init call rotates them again.
        rayOffset = PathFinder.RotatePointAroundPivot(rayOffset, Vector3.zero, transform.localEulerAngles);
        dockOffset = PathFinder.RotatePointAroundPivot(dockOffset, Vector3.zero, transform.localEulerAngles);
    }

    public override void Cull(bool value)
    {
        //do not cull this object.
    }

    public void Update()
    {        
        // The dock indicator is driven only for wrecked ships or station ports, and shows while
        // the player is in Docking mode.
        if ((parentShip != null && parentShip.Wracked) || isOnStation)
        {
            if (PlayerData.player != null && dockIndicator != null)
            {
                dockIndicator.SetActive(PlayerData.player.currentMode == InputObject.ShipMode.Docking);
            }
        }

        // One-shot flag, cleared in the same frame it is handled.
        if (trigger)
        {
            trigger = false;
            ExtandRamp();

            if (audiosSrc != null) audiosSrc.PlayOneShot(extend);           
        }

        if (extand)
        {
            // The segment target is round((distance - 4.5) / 3), for example distance 19.5 gives
            // 5. One segment is spawned per frame until the target is reached.
            if (rampParts.Count < Mathf.Round((distance - 4.5f) / 3f))
            {
                CreateRampPart();
            }

            if (rampParts.Count > 0)
            {
                // Segment n is attached once the front part passes z = 6 + 3n, and is placed at -3
                // - 3n. For example, n = 2 attaches past z 12 at -9.
                if (frontPart.transform.localPosition.z - 6 > (3 * rampIndex))
                {
                    rampParts[rampIndex].SetParent(frontPart.transform);
                    rampParts[rampIndex].localPosition = new Vector3(0, 0, -3 + (-3 * rampIndex));
                    rampIndex++;
                }

                frontPart.transform.localPosition = Vector3.MoveTowards(frontPart.transform.localPosition, new Vector3(0, 0, distance - 6), Time.deltaTime * speed);
                // Exact comparison works because MoveTowards lands exactly on its target.
                if (frontPart.transform.localPosition == new Vector3(0, 0, distance - 6))
                {
                    if (door.isOpen == false)
                    {
                        door.ToggleDoor(true);
                        if (audiosSrc != null)
                        {
                            audiosSrc.Stop();                            
                            audiosSrc.PlayOneShot(connect);
                            // Camera shake happens only when the dock indicator is active in the
                            // hierarchy.
                            if (dockIndicator.activeInHierarchy == true)
                            {
                                CameraController.AddShakeTrauma(0.4f);
                            }
                        }
                    }

                    if(targetDockingPort != null && targetDockingPort.door.isOpen == false)
                    {
                        targetDockingPort.door.ToggleDoor(true);
                    }
                }
            }
        }
        else
        {
            if (frontPart != null && rampParts.Count > 0)
            {
                if(rampIndex >= 0)
                {
                    // Segments are detached below 6.31 + 3n and reparented to the port rather than
                    // destroyed, so rampParts keeps its count.
                    if (frontPart.transform.localPosition.z - 6.31f < (3 * rampIndex))
                    {
                        rampParts[rampIndex].transform.SetParent(transform);
                        rampIndex--;
                    }
                }   

                if (frontPart.transform.localPosition.z != movePos.z)
                {
                    frontPart.transform.localPosition = Vector3.MoveTowards(frontPart.transform.localPosition, movePos, Time.deltaTime * speed);

                    if(rampParts.Count == 1 && audiosSrc != null && frontPart.transform.localPosition == movePos)
                    {
                        audiosSrc.Stop(); 
                    }

                    // Both doors are closed while the front part is still moving back.
                    if(door.isOpen)
                    {
                        door.ToggleDoor(false);
                    }

                    if (targetDockingPort != null && targetDockingPort.door.isOpen)
                    {
                        targetDockingPort.door.ToggleDoor(false);
                    }
                }
            }
        }

        rampIndex = Mathf.Clamp(rampIndex, 0, 100);
    }

    void CreateRampPart()
    {
        // New segments start at local z 3 under the port, pointing straight ahead.
        Transform rampPart = Instantiate(rampPrefab, transform.position, Quaternion.identity).transform;
        rampPart.SetParent(transform);
        rampPart.localPosition = new Vector3(0, 0, 3);
        rampPart.localEulerAngles = new Vector3(0, 0, 0);

        rampParts.Add(rampPart);
    }
    public DockingPortObject targetDockingPort;
    public Ship targetShip;

    public bool CheckForDockingPort(Ship ship, int addedRange)
    {
        // The world origin is built by adding the port, parent and ray offsets to the ship's
        // position, then rotating that point about the ship's pivot by the ship's rotation.
        Vector3 rayPos = PathFinder.RotatePointAroundPivot(transform.localPosition + transform.parent.localPosition + rayOffset + ship.transform.position, ship.transform.position, ship.transform.eulerAngles);

        Ray ray = new Ray(rayPos + Vector3.up, transform.forward);
        Debug.DrawRay(rayPos + Vector3.up, transform.forward * (rayDist + addedRange), Color.red, 2);
        RaycastHit hit;

        // The ray starts one unit up and reaches rayDist + addedRange along the port's forward
        // axis.
        if (Physics.Raycast(ray, out hit, rayDist + addedRange, 51380224))
        {
            targetDockingPort = hit.transform.GetComponent<DockingPortObject>();

            // The hit collider may sit on a child of the port, so its parent is checked as well.
            if (targetDockingPort == null)
            {
                targetDockingPort = hit.transform.parent.GetComponent<DockingPortObject>();
            }

            if (targetDockingPort != null)
            {
                targetShip = hit.transform.root.GetComponent<Ship>();

                distance = Vector3.Distance(hit.transform.position, transform.position);
                return true;
            }
        }

        return false;
    }

    void ExtandRamp()
    {        
        if(targetDockingPort != null)
        {
            // Replaces the raycast distance with the distance to a point 3 units along the target
            // port's right axis.
            distance = Vector3.Distance(targetDockingPort.transform.position + targetDockingPort.transform.right * 3, transform.position);
        }
        extand = !extand;
    }



}
