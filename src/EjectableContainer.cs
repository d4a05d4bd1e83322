/*
 * Handles a cargo container that rides in a ship's clamp, can be ejected into space as a physics
 * body, and can burst open to scatter its contents. SetContainer attaches it kinematically and
 * removes it from the pool's registry of loose containers. EjectContainer reverses this: it
 * registers the container under persistendID, pushes it sideways and starts SwitchLayer, which
 * moves it to its free-floating layer once clear of nearby layer-21 colliders and, unless
 * persistent, returns it to the pool after 400 seconds. GoPinata plays the destruction effects,
 * drops a random share of the inventory as crates and hands the container back to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EjectableContainer : Container {

	public Rigidbody rigid;
	public ParticleSystem[] fx;
	public float ejectForce;
	public float rotEjectForce;
	public MeshRenderer ren;
	public ParticleSystem destroyFX;
	public AudioSource explosionAudio;
	public Collider col;
	public bool ejectRight;
	public bool persisten;
	public int persistendID = -1;
	public ContainerClampObject parentClamp;
	public IndicatorContainer indicator;
	/// <summary>
	/// Percent chance for each inventory entry to drop in GoPinata. Random.Range(0, 100) yields 0
	/// to 99, so 25 passes for 25 of 100 values.
	/// </summary>
	public float chance = 25;

	public IEnumerator GoPinata () {
		indicator.enabled = false;
		col.enabled = false;
		destroyFX.Play ();
		explosionAudio.Play ();
		// The renderer hides a tenth of a second after the effects start, so the burst covers the
		// disappearance.
		yield return new WaitForSeconds (0.1f);
		ren.enabled = false;
		// One offset, up to 5 units out on x and z, is drawn once and shared by every dropped
		// crate, so they all spawn at the same point.
		Vector2 newRandom = Random.insideUnitCircle * 5;
		for (int i = 0; i < inventory.Count; i++) {
			if (Random.Range (0, 100) < chance) {
				CratePool.instance.GetFromPool (GameData.itemData.GetItemData (inventory [i]), new Vector3 (transform.position.x + newRandom.x, transform.position.y, transform.position.z + newRandom.y), true, true, true, persisten);
			}
		}
		GameEvents.InvokeGameEvent (GameEvents.EventType.OnDestroyContainer);
		yield return new WaitForSeconds (1);
		// After the return to the pool, the renderer and collider are turned back on so a reused
		// container is visible and solid again.
		CratePool.instance.setInPool (this, true);
		ren.enabled = true;
		col.enabled = true;
		GameEvents.InvokeGameEvent (GameEvents.EventType.OnContainerPinata);
	}

	public override void FillInventory (int lvl) {
		// A single item ID is drawn once, so every filled slot holds the same item.
		int itemID = GameData.lootTable.GetItemLoot (1, 100, lvl);
		for (int i = 0; i < inventorySize; i++) {
			// Values 71 to 99 pass, a 29 in 100 chance per slot, so an inventory size of 10 gives
			// about three items on average.
			if (Random.Range (0, 100) > 70) {
				AddItem (itemID);
			}
		}
	}

	public void SetContainer (Transform parent, bool ejectRight, ContainerClampObject parentClamp) {
		// A clamped container is taken out of the loose-container registry; EjectContainer adds it
		// back.
		CratePool.instance.containersInScene.Remove (persistendID);
		this.parentClamp = parentClamp;
		transform.SetParent (parent);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		rigid.isKinematic = true;
		rigid.interpolation = RigidbodyInterpolation.None;
		// The container uses layer 25 while clamped, and SwitchLayer later moves it to 22 after
		// ejection.
		gameObject.layer = 25;
		gameObject.SetActive (true);
		indicator.enabled = false;
		this.ejectRight = ejectRight;
	}
		
	public void EjectContainer () {
		// Registering only when the key is absent keeps one entry per persistendID.
		if (!CratePool.instance.containersInScene.ContainsKey (persistendID)) {
			CratePool.instance.containersInScene.Add (persistendID, this);
		}
		indicator.enabled = true;
		if (parentClamp != null) {
			// The container inherits the ship's velocity so it starts moving with the ship, and is
			// then detached from the ship's list and the clamp.
			rigid.velocity = parentClamp.parentShip.rigid.velocity;
			((Ship)parentClamp.parentShip).containers.Remove (this);
			parentClamp.container = null;
		}
		rigid.isKinematic = false;
		transform.SetParent (null);
		gameObject.SetActive (true);
		// Adds a random spin of up to rotEjectForce on each axis.
		rigid.AddTorque (Random.Range (-rotEjectForce, rotEjectForce), Random.Range (-rotEjectForce, rotEjectForce), Random.Range (-rotEjectForce, rotEjectForce), ForceMode.Impulse);
		// The sideways push applies only to containers leaving a clamp, going to the container's
		// right or left as ejectRight says.
		if (parentClamp != null) {
			if (ejectRight) {
				rigid.AddForce (transform.right * ejectForce, ForceMode.Impulse);
			} else {
				rigid.AddForce (-transform.right * ejectForce, ForceMode.Impulse);
			}
		}
		rigid.interpolation = RigidbodyInterpolation.Interpolate;
		StartCoroutine (SwitchLayer ());
		if (fx != null) {
			foreach (ParticleSystem f in fx) {
				f.Play ();
			}
		}
	}

	IEnumerator SwitchLayer () {
		// Waits until no layer-21 collider overlaps a box of half-extents 6, 5 and 12 around the
		// container, oriented with it, before changing layer.
		yield return new WaitUntil (() => !Physics.CheckBox (transform.position, new Vector3 (6, 5, 12), transform.rotation, 1 << 21));
		rigid.interpolation = RigidbodyInterpolation.Interpolate;
		gameObject.layer = 22;
		// Persistent containers stay in the scene; others go back to the pool 400 seconds after
		// switching layer.
		if (persisten) {
			yield break;
		}
		yield return new WaitForSeconds (400);
		CratePool.instance.setInPool (this, true);
	}
}
