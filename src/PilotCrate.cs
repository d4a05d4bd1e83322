/*
 * Controls a pilot figure that is ejected as a pickable crate, drifts up, drops into a ragdoll and
 * floats toward a fixed height, or is stored in a container. EjectSequence unparents it, keeps it
 * across scene loads, registers it in the pool's crate registry and lifts it. It then swaps the
 * hierarchy so the crate follows its rigidbody, turns the ragdoll on, restarts the despawn timer
 * and applies height-holding force from then on. SetInContainer and SetLayer undo this: they stop
 * the despawn, unregister the crate, turn the ragdoll off and put the rigidbody back under the
 * ragdoll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion;
using RootMotion.FinalIK;

public class PilotCrate : Crate {
    public RagdollUtility ragdoll;
    public bool toggleRagdoll;
    /// <summary>
    /// Controller used in EjectSequence to hold the rigidbody near a height of 1.5.
    /// </summary>
    PID pid = new PID (20.0f, 10.0f, 100, 10.0f);
    /// <summary>
    /// Scales the controller output before it is applied as acceleration.
    /// </summary>
    public float speed = 10f;

    public override void OnEnable () {
        base.OnEnable();
    }
    public override void Init () {
        // The ragdoll is started explicitly here, before SetLayer calls DisableRagdoll on it.
        ragdoll.Start ();
        SetLayer ();
        base.Init();
    }

    public override IEnumerator EjectSequence(Ship ship = null) {
        // The crate is raised 3.5 units at once, before the glide upward.
        transform.position += Vector3.up * 3.5f;
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        NotPickAble = false;
        // Registering only when the key is absent keeps one entry per persistendID.
        if (!CratePool.instance.cratesInScene.ContainsKey(persistendID)) {
            CratePool.instance.cratesInScene.Add(persistendID, this);
        }
        // The glide aims at 16 but stops once above 15. Each frame covers a 2 times deltaTime
        // fraction of the gap and so never quite reaches its target, which is why it aims past the
        // threshold: that lets the loop end.
        while (transform.position.y < 15) {
            transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, 16, transform.position.z), 2 * Time.deltaTime);
            yield return null;
        }
        rigid.transform.SetParent(null);
        // The hierarchy is swapped so the rigidbody becomes the root and the crate follows it at
        // its origin; SetLayer reverses this.
        transform.SetParent(rigid.transform);
        transform.localPosition = Vector3.zero;
        gameObject.layer = 17;
        ragdoll.EnableRagdoll ();
        // Any running despawn timer is replaced, so only one counts down.
        if (despawn != null) {
            StopCoroutine(despawn);
        }
        despawn = Despawn();
        StartCoroutine(despawn);
        if (ship != null) {
            // Half the ejecting ship's size tripled, so a 10 by 20 ship gives a 15 by 30
            // half-extent around the ship.
            shipSize = new Vector3(ship.shipSize.x / 2, 0, ship.shipSize.y / 2) * 3;
        }
        // The loop has no exit, so it lasts until the coroutine is stopped or the object is
        // deactivated.
        while (true) {
            if (ship != null) {
                // The box is re-centred on the ship every frame, so it follows the moving ship.
                boundsMin = ship.physicsShip.transform.position - shipSize;
                boundsMax = ship.physicsShip.transform.position + shipSize;
            }
            // No force is applied while the crate is inside the box around the ship. Outside it,
            // or with no ship, the controller pushes only along y, toward a height of 1.5.
            if (ship == null || (transform.position.x < boundsMin.x || transform.position.x > boundsMax.x || transform.position.z < boundsMin.z || transform.position.z > boundsMax.z)) {
                Vector3 ff = Vector3.zero;
                ff.y = pid.calcPID(rigid.transform.position.y, 1.5f);
                rigid.AddForce(ff * speed * Time.deltaTime, ForceMode.Acceleration);
            }
            yield return null;
        }
    }

    public override void SetInContainer(Transform parent, Vector3 offset) {
        // Stopping the despawn timer keeps a stored pilot from being despawned, and the crate also
        // leaves the loose-crate registry.
        if (despawn != null) {
            StopCoroutine(despawn);
        }
        CratePool.instance.cratesInScene.Remove(persistendID);
        SetLayer();
        transform.SetParent(parent);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
    }
    public override void SetInContainer(Transform parent) {
        if (despawn != null) {
            StopCoroutine(despawn);
        }
        SetLayer();
        transform.SetParent(parent);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        CratePool.instance.cratesInScene.Remove(persistendID);
    }

    void Update () {
        // One-shot inspector switch that flips the ragdoll state and then resets itself.
        if (toggleRagdoll) {
            toggleRagdoll = false;
            if (ragdoll.isRagdoll) {
                ragdoll.DisableRagdoll();
            }
            else {
                ragdoll.EnableRagdoll();
            }
        }
    }
    /// <summary>
    /// Restores the stored state: ragdoll off, layer 20, and the rigidbody re-parented under the
    /// ragdoll at its origin, undoing the swap made in EjectSequence.
    /// </summary>
    public override void SetLayer () {
        enabled = false;
        ragdoll.DisableRagdoll ();
        gameObject.layer = 20;
        transform.SetParent (null);
        rigid.transform.SetParent (ragdoll.transform);
        rigid.transform.localPosition = Vector3.zero;
        enabled = true;
    }
}
