/*
 * Moves a crate between two states. Parked in a container, it is kinematic, parented and removed
 * from CratePool.instance.cratesInScene. Loose in the world, it uses physics, survives scene
 * loads, is registered in cratesInScene under persistendID and runs a despawn timer that sends it
 * back to the pool. The despawn field holds the one running timer, so every path stops it before
 * starting a new one or parking the crate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crate : MonoBehaviour
{
    protected IEnumerator despawn;
	private bool notPickAble = false;

    public int ID;
    public CrateType type;
    public Rigidbody rigid;
    public IndicateCrate indicateCrate;
	protected Vector3 boundsMin, boundsMax;
	protected Vector3 shipSize;

    public bool persisten;
    public int persistendID = -1;
    
    public bool NotPickAble
    {
        get
        {
            return notPickAble;
        }

        set
        {
            notPickAble = value;
            // The indicator is enabled exactly when the crate can be picked up.
            indicateCrate.enabled = (value == false) ? true : false;
        }
    }

    public virtual void OnEnable()
    {
        // Runs on every enable, so a crate reused from the pool links its indicator again.
        indicateCrate.crate = this;
    }

    public virtual void Init() { }

    public virtual void SetLayer()
    {
        gameObject.layer = 20;
    }

    public virtual void SetInContainer(Transform parent, Vector3 offset)
    {
        if (despawn != null) StopCoroutine(despawn); //Stop despawn
        CratePool.instance.cratesInScene.Remove(persistendID); //Stop save event
        
        if (rigid != null)
        {
            // Kinematic keeps physics from moving the crate away from its container slot while it
            // is parented.
            rigid.isKinematic = true;
            rigid.interpolation = RigidbodyInterpolation.None;
        }

        SetLayer();

        transform.SetParent(parent);
        transform.localPosition = offset;
        transform.localRotation = Quaternion.identity;
    }

    public virtual void SetInContainer(Transform parent)
    {
        if (despawn != null) StopCoroutine(despawn); //Stop despawn
        CratePool.instance.cratesInScene.Remove(persistendID); //Stop save crate

        if (rigid != null)
        {
            rigid.isKinematic = true;
            rigid.interpolation = RigidbodyInterpolation.None;
        }

        SetLayer();

        transform.SetParent(parent);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
    }

    public void EjectSequenceSelf()
    {
        StartCoroutine(EjectSequence());

        if (despawn != null) StopCoroutine(despawn);
        despawn = Despawn();
        StartCoroutine(despawn);
    }

    /// <summary>
    /// Unlike EjectSequence, this places the crate at once and hands it straight to physics, with
    /// optional scatter, push and spin.
    /// </summary>
    public void EjectSequenceSelf(Vector3 position, bool randomOffset, bool randomRot, bool force)
    {
        transform.position = position;
        transform.SetParent (null);
        DontDestroyOnLoad (gameObject);
        
        NotPickAble = false;

        // The ContainsKey check keeps an already registered crate from being added a second time.
        if (!CratePool.instance.cratesInScene.ContainsKey(persistendID))
        {
            CratePool.instance.cratesInScene.Add(persistendID, this);
        }

        gameObject.layer = 22;

        if (rigid != null)
        {
            rigid.interpolation = RigidbodyInterpolation.Interpolate;
            rigid.isKinematic = false;
        }

        if (randomOffset)
        {
            // Integer Random.Range excludes its upper bound, so each axis shifts by a whole number
            // from -10 to 9.
            transform.position += new Vector3(UnityEngine.Random.Range(-10, 10), 0, UnityEngine.Random.Range(-10, 10));
        }

        if (force)
        {
            // The push points from the spawn position to the scattered one. Without randomOffset
            // that difference is zero, normalizing gives a zero vector, and the crate starts at
            // rest. Each angular component is -1 or 0, because the integer range excludes 1.
            rigid.velocity = (transform.position - position).normalized * 10;
            rigid.angularVelocity = new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1));
        }

        if (randomRot)
        {
            transform.eulerAngles += new Vector3(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));
        }

        if (despawn != null) StopCoroutine(despawn);
        despawn = Despawn();
        StartCoroutine(despawn);
    }

    public IEnumerator Despawn()
    {
        // Persistent crates end the timer at once and are never pooled by it; others return to the
        // pool after 400 seconds.
        if (persisten) yield break;

        yield return new WaitForSeconds(400);

        CratePool.instance.AddToPool (this);
    }

    public virtual IEnumerator EjectSequence (Ship ship = null)
	{
		transform.position += Vector3.up * 3.5f;
        transform.SetParent (null);
        DontDestroyOnLoad (gameObject);
        NotPickAble = false;

        if (!CratePool.instance.cratesInScene.ContainsKey(persistendID))
        {
            CratePool.instance.cratesInScene.Add(persistendID, this);
        }

        while (transform.position.y < 15)
		{
			// The target is 16 rather than 15 so the rise crosses the threshold in finite time;
			// each frame covers 2 * deltaTime of the remaining gap.
			transform.position = Vector3.Lerp (transform.position, new Vector3(transform.position.x, 16, transform.position.z), 2 * Time.deltaTime);
			yield return null;
		}

		gameObject.layer = 22;

		if (rigid != null)
		{
			rigid.interpolation = RigidbodyInterpolation.Interpolate;
			rigid.isKinematic = false;
		}

		if (ship != null) {
            // The half extents are scaled by 3, so a ship size of (4, 6) gives a box of ±6 on x
            // and ±9 on z around the physics ship. The box moves with the ship each frame.
            shipSize = new Vector3(ship.shipSize.x / 2, 0, ship.shipSize.y / 2) * 3; }

        while (transform.position.y > 0)
		{
			if (ship != null) { boundsMin = ship.physicsShip.transform.position - shipSize; boundsMax = ship.physicsShip.transform.position + shipSize; }

			//Eject
			if (ship == null || transform.position.x < boundsMin.x || (transform.position.x > boundsMax.x || (transform.position.z < boundsMin.z || transform.position.z > boundsMax.z)))
			{ transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, -1, transform.position.z), Time.deltaTime); }

            yield return null;
		}
	}
}
