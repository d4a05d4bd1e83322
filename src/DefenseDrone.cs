/*
 * Drives a drone that hovers over the ship of its mission, aims at the nearest target that ship is
 * tracking, and fires its laser on a timer. It stops firing when its charge runs out, the target
 * list empties, the player leaves combat mode or the drone breaks. Deploy starts the base
 * deployment, then after one second the firing loop, while Update keeps the target list, aim and
 * hover point current each frame. Both Update and the firing loop can send the drone home, and the
 * returningHome flag keeps ReturnHome from starting twice until Deploy or OnDisable clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DefenseDrone : Drone {

	/// <summary>
	/// Half-width of the random x and z hover offset around the defended ship.
	/// </summary>
	public float maxMovementRange;
	public float TimeBetweenFire;
	public float maxCharge;
	public float consumption;
	/// <summary>
	/// Filled to maxCharge in Start and lowered by consumption per shot. With maxCharge 10 and
	/// consumption 2 the drone fires five times, since 10, 8, 6, 4 and 2 are all above zero.
	/// </summary>
	public float currentCharge;
	public Laser laser;

	/// <summary>
	/// Rebuilt every frame from the defended ship's targets and sorted nearest first.
	/// </summary>
	List<ShipTarget> targets = new List<ShipTarget>();
	bool returningHome;
	/// <summary>
	/// Offset added to the hover point; DefendShip picks a new one before each shot.
	/// </summary>
	Vector3 randomPos;
    Ship shipToDefend;

	public override void Start() {
		currentCharge = maxCharge;
		base.Start();
	}

	public override void Update() {
		if (currentMission != null && currentMission.missionObject != null) {
            if (shipToDefend != null) {
                // Entries whose ship is gone are skipped, as are duplicates, so targets[0] is a
                // live ship whenever the list is non-empty.
                targets.Clear();
                for (int i = 0; i < shipToDefend.targets.Count; i++) {
                    if (shipToDefend.targets[i].ship != null && !targets.Contains(shipToDefend.targets[i])) {
                        targets.Add(shipToDefend.targets[i]);
                    }
                }
                targets.Sort((a, b) => a.distance.CompareTo(b.distance));
                if (targets.Count > 0) {
                    targetRotationPosition = targets[0].ship.physicsShip.transform.position;
                    // The aim point's height is fixed at 1.5, whatever the target's own height.
                    targetRotationPosition.y = 1.5f;
                }
                else {
                    // Starts ReturnHome once while there are no targets.
                    if (!returningHome) {
                        returningHome = true;
                        StartCoroutine(ReturnHome());
                    }
                }
				// Hovers 5 units above the defended ship, plus the current random offset.
				targetPosition = shipToDefend.transform.position + Vector3.up * 5 + randomPos;
            }
            else {
                // On the first frame of a mission only the ship is looked up; targets are
                // collected from the next frame on.
                shipToDefend = currentMission.missionObject.GetComponent<Ship>();
            }
		}
		base.Update();
	}

	IEnumerator DefendShip (DroneMission mission) {
        shipToDefend = mission.missionObject.GetComponent<Ship>();
		// All four conditions are checked before each shot, so losing targets or leaving combat
		// stops firing after at most one TimeBetweenFire wait.
		while (currentCharge > 0 && targets.Count > 0 && PlayerData.player.currentMode == InputObject.ShipMode.Combat && !droneHealth.broken) {
			randomPos = new Vector3 (Random.Range (-maxMovementRange, maxMovementRange), 0, Random.Range (-maxMovementRange, maxMovementRange));
			laser.fireCharge ();
			currentCharge -= consumption;
			yield return new WaitForSeconds (TimeBetweenFire);
		}
        // A broken drone is not sent home from here, and the flag prevents a second ReturnHome if
        // Update already started one.
        if (!droneHealth.broken && !returningHome) {
            returningHome = true;
            StartCoroutine(ReturnHome());
        }
	}

	public override IEnumerator ReturnHome () {
		// Reparenting to the clamp first lets the glide work in the clamp's local space, toward
		// its origin.
		transform.parent = clamp;
		while (!atHome) {
			// Each frame covers a Time.deltaTime fraction of the remaining gap, so the glide slows
			// as it nears. The 0.2 threshold snaps the drone into place instead of letting it
			// approach forever.
			transform.localPosition = Vector3.Lerp (transform.localPosition, Vector3.zero, Time.deltaTime);
			transform.localRotation = Quaternion.Lerp (transform.localRotation, Quaternion.Euler (Vector3.zero), Time.deltaTime);
			if (Vector3.Distance (transform.localPosition, Vector3.zero) < 0.2f) {
				transform.position = clamp.transform.position;
				transform.rotation = clamp.transform.rotation;
				atHome = true;
				thrusterFx.Stop ();
				trailFx.enabled = false;
			}
			yield return new WaitForEndOfFrame ();
		}
		// Runs only after arrival, so the mission stays set while the drone is still flying home.
		currentMission = null;
		deployed = false;
	}

	// Deactivating stops ReturnHome, so Update may start it again.
	void OnDisable() {
		returningHome = false;
	}

	public override IEnumerator Deploy (DroneMission mission) {
		// Cleared here so that a fresh deployment can return home again.
		returningHome = false;
		StartCoroutine (base.Deploy (mission));
		// DefendShip checks targets only before each shot. If Update has found none by the end of
		// this wait, the loop stops at once and the drone goes home.
		yield return new WaitForSeconds (1);
		StartCoroutine (DefendShip (mission));
	}
}
