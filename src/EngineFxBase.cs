/*
 * Drives one engine's visual and audio feedback from its EngineObject. Each FXUpdate call reads
 * forward, side and reverse thrust, boost, cruise state and ship torque, and turns them into 0–1
 * levels. It then eases particle start speeds, light intensities and audio volumes toward targets
 * scaled from those levels. Start must run first so the cached audio flags match the assigned
 * AudioSources. The protected levels stay on the instance after the call, so subclasses can read
 * them after base.FXUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
public class EngineFxBase : MonoBehaviour {
	/// <summary>
	/// Source of every input level; FXUpdate dereferences it and its parentShip with no null
	/// checks.
	/// </summary>
	public EngineObject engineObject;

    [Tooltip("Determines the speed at which engine FX change")]
    public float lerpSpeed = 2f;

	[Header("Particles")]
	public ParticleSystem[] thrustEffects;
	public ParticleSystem[] thrustBoostEffects;
	public ParticleSystem[] sideThrustEffects;
	public ParticleSystem[] reverseThrustEffects;
	/// <summary>
	/// Start speed reached at full level; each group's target is its 0–1 level times its own cap.
	/// </summary>
	public float thrstrFxMaxSpd = 100f;
	public float thrstrBstFxMaxSpd = 100f;
	public float sideThrstrFxMaxSpd = 100f;
	public float reverseThrstrFxMaxSpd = 100f;

	[Header("Audio")]
	public AudioSource engineAudioExt;
	public AudioSource engineAudioBoost;
	public AudioSource engineAudioSpeedRelative;
	/// <summary>
	/// Volume reached at full thrust or full boost respectively.
	/// </summary>
	public float extVolumeCap = 1f;
	public float boostVolumeCap = 1f;

	[Header("Lights")]
	public Light[] sideEngineLights;
	public Light[] reverseEngineLights;
	public Light[] engineLights;
	/// <summary>
	/// Lit engine lights aim for min plus level times (max − min), so any level above the dead zone
	/// targets at least the minimum.
	/// </summary>
	public float maxLightIntensity = 8f;
	public float minLightIntensity = 4f;

	[Header("CruiseTrail")]
	public List<TrailRenderer> cruiseTrail;

	[Header("Cam Shake")]
	public float boostShake = 0.2f;
	public float cruiseShake = 0.3f;

	/// <summary>
	/// Levels from the latest FXUpdate, each clamped to 0–1; currentThrust is forward only and is
	/// read by subclasses.
	/// </summary>
	protected float currentThrust;
	protected float currentSideThrust;
	protected float currentReverseThrust;
	/// <summary>
	/// 1 while cruising, in a transport lane or in warp, else 0; it adds to the boost target and
	/// switches the cruise trails.
	/// </summary>
	protected int cruiseMult;

	/// <summary>
	/// Set in Start from Unity's object truthiness, so a source missing at Start is skipped without
	/// a null check each frame.
	/// </summary>
	protected bool audioExt;
	protected bool audioBoost;
	protected bool audioSpeedRelative;

    /// <summary>
    /// Module structs write through to their particle system, so one field reused across the loops
    /// still changes each system directly.
    /// </summary>
    private ParticleSystem.MainModule pm;

    public virtual void Start() {
		audioExt = engineAudioExt;
		audioBoost = engineAudioBoost;
		audioSpeedRelative = engineAudioSpeedRelative;
	}

	/// <summary>
	/// Not a Unity message, so it runs only when called; each call advances the easing by one
	/// frame's Time.deltaTime.
	/// </summary>
	public virtual void FXUpdate() {
		if (engineObject.parentShip.shipHealth.isPlayerShip) {
			if (audioExt) { engineAudioExt.spread = 180f; }
			if (audioBoost) { engineAudioBoost.spread = 180f; }
			if (audioSpeedRelative) { engineAudioSpeedRelative.spread = 180f; }
		}

		float torque = engineObject.parentShip.torque;

		// True when this engine plus its parent sit on the positive local z side; it flips which
		// torque sign fires the side thrusters.
		bool notLeftSide = (transform.localPosition.z + transform.parent.localPosition.z) > 0;

		currentThrust = Mathf.Clamp01(engineObject.currentThrust);

		float currentEngThrust = 0f;
		// Dead zone: levels up to 0.05 count as zero for particles and lights, while the exterior
		// audio still uses the raw level.
		if (currentThrust > 0.05f) {
			currentEngThrust = currentThrust;
		}

		if (engineObject.cruise) {
			cruiseMult = 1;
		} else if (engineObject.parentShip.physicsShip.inTransportLane || WarpSequence.inWarp) {
			cruiseMult = 1;
			currentEngThrust = 1;
		} else {
			cruiseMult = 0;
		}

		#region Side thrust
		// Right engines read the side input negated. A strong turn (|torque| > 0.5) then adds 1
		// when it needs this thruster and subtracts 1 when it opposes it. E.g. on the positive-z
		// side with input 0, torque −0.8 gives 1, and torque 0.8 gives −1, which is clamped to 0
		// below.
		if (engineObject.side == ShipBasic.ShipGunsSide.Right) {
			currentSideThrust = -engineObject.currentSideThrust;
			currentSideThrust = Mathf.Clamp01(currentSideThrust);
			if ((notLeftSide && torque < -0.5f) || (!notLeftSide && torque > 0.5f)) {
				currentSideThrust += 1; ;
			}
			if ((!notLeftSide && torque < -0.5f) || (notLeftSide && torque > 0.5f)) {
				currentSideThrust -= 1;
			}
		}

		// Mirror of the Right case with the torque tests swapped; an engine on neither side keeps
		// the previous call's value.
		if (engineObject.side == ShipBasic.ShipGunsSide.Left) {
			currentSideThrust = engineObject.currentSideThrust;
			currentSideThrust = Mathf.Clamp01(currentSideThrust);
			if ((notLeftSide && torque > 0.5f) || (!notLeftSide && torque < -0.5f)) {
				currentSideThrust += 1;
			}
			if ((!notLeftSide && torque > 0.5f) || (notLeftSide && torque < -0.5f)) {
				currentSideThrust -= 1;
			}
		}

		currentSideThrust = Mathf.Clamp01(currentSideThrust);

		float currentEngSideThrust = 0f;
		if (currentSideThrust > 0.05f) {
			currentEngSideThrust = currentSideThrust;
		}
		#endregion
		#region Reverse thrust
		// Only negative raw thrust counts, taken as a magnitude; the forward level was already
		// clamped to 0 for it, so reversing leaves forward effects at 0 unless a lane or warp
		// forces them.
		currentReverseThrust = 0f;
		if (engineObject.currentThrust < 0f) {
			currentReverseThrust = engineObject.currentThrust;
		}
		currentReverseThrust = Mathf.Abs(currentReverseThrust);
		currentReverseThrust = Mathf.Clamp01(currentReverseThrust);

		float currentEngReverseThrust = 0f;
		if (currentReverseThrust > 0.05f) {
			currentEngReverseThrust = currentReverseThrust;
		}
		#endregion

		/////////////////////////// NORMAL THRUST ///////////////////////
		float newSpeed = 0f;
		// Only element 0 is eased from its own current value; later elements copy it, so the whole
		// group moves in step.
		for (int i = 0; i < thrustEffects.Length; i++) {
			pm = thrustEffects[i].main;
			if (i == 0) {
				float lerp = Mathf.Lerp(pm.startSpeedMultiplier, currentEngThrust * thrstrFxMaxSpd, Time.deltaTime * lerpSpeed);
				pm.startSpeedMultiplier = lerp;
				newSpeed = lerp;
			} else {
				pm.startSpeedMultiplier = newSpeed;
			}	
		}
		/////////////////////////// LIGHTS ///////////////////////
		float range = maxLightIntensity - minLightIntensity;
		if (engineLights.Length > 0) {
			for (int i = 0; i < engineLights.Length; i++) {
				if (currentEngThrust <= 0f) { engineLights[i].intensity = 0f; }
				if (currentEngThrust > 0f) {
					if (i == 0) {
						float newIntesity = Mathf.Lerp(engineLights[i].intensity, minLightIntensity + currentEngThrust * range, Time.deltaTime * lerpSpeed);
						engineLights[i].intensity = newIntesity;
						newSpeed = newIntesity;
					} else {
						engineLights[i].intensity = newSpeed;
					}
				}
			}
		}
		///////////////////////////////////////////////////////////


		/////////////////////////// BOOST THRUST ///////////////////////
		for (int i = 0; i < thrustBoostEffects.Length; i++) {
			pm = thrustBoostEffects[i].main;
			if (i == 0) {
				// The target can exceed the cap: cruise 1 plus boost 0.5 gives 1.5 times
				// thrstrBstFxMaxSpd.
				float lerp = Mathf.Lerp(pm.startSpeedMultiplier, (cruiseMult + engineObject.boost) * thrstrBstFxMaxSpd, Time.deltaTime * lerpSpeed);
				pm.startSpeedMultiplier = lerp;
				newSpeed = lerp;
			} else {
				pm.startSpeedMultiplier = newSpeed;
			}
		}
		///////////////////////////////////////////////////////////


		/////////////////////////// SIDE THRUST ///////////////////////
		for (int i = 0; i < sideThrustEffects.Length; i++) {
			// Side and reverse groups repeat the same pattern, easing the first element and
			// copying it to the rest, each with its own level and cap.
			pm = sideThrustEffects[i].main;
			if (i == 0) {
				float lerp = Mathf.Lerp(pm.startSpeedMultiplier, currentEngSideThrust * sideThrstrFxMaxSpd, Time.deltaTime * lerpSpeed);
				pm.startSpeedMultiplier = lerp;
				newSpeed = lerp;
			} else {
				pm.startSpeedMultiplier = newSpeed;
			}
		}

		/////////////////////////// LIGHTS ///////////////////////
		range = maxLightIntensity - minLightIntensity;
		if (sideEngineLights.Length > 0) {
			for (int i = 0; i < sideEngineLights.Length; i++) {
				if (currentEngSideThrust <= 0f) { sideEngineLights[i].intensity = 0f; }
				if (currentEngSideThrust > 0f) {
					if (i == 0) {
						float newIntesity = Mathf.Lerp(sideEngineLights[i].intensity, minLightIntensity + currentEngSideThrust * range, Time.deltaTime * lerpSpeed);
						sideEngineLights[i].intensity = newIntesity;
						newSpeed = newIntesity;
					} else {
						sideEngineLights[i].intensity = newSpeed;
					}
				}
			}
		}
		///////////////////////////////////////////////////////////


		/////////////////////////// REVERSE THRUST ///////////////////////
		for (int i = 0; i < reverseThrustEffects.Length; i++) {
			pm = reverseThrustEffects[i].main;
			if (i == 0) {
				float lerp = Mathf.Lerp(pm.startSpeedMultiplier, currentEngReverseThrust * reverseThrstrFxMaxSpd, Time.deltaTime * lerpSpeed);
				pm.startSpeedMultiplier = lerp;
				newSpeed = lerp;
			} else {
				pm.startSpeedMultiplier = newSpeed;
			}
		}

		/////////////////////////// LIGHTS ///////////////////////
		range = maxLightIntensity - minLightIntensity;
		if (reverseEngineLights.Length > 0) {
			for (int i = 0; i < reverseEngineLights.Length; i++) {
				if (currentEngReverseThrust <= 0f) { reverseEngineLights[i].intensity = 0f; }
				if (currentEngReverseThrust > 0f) {
					if (i == 0) {
						float newIntesity = Mathf.Lerp(reverseEngineLights[i].intensity, minLightIntensity + currentEngReverseThrust * range, Time.deltaTime * lerpSpeed);
						reverseEngineLights[i].intensity = newIntesity;
						newSpeed = newIntesity;
					} else {
						reverseEngineLights[i].intensity = newSpeed;
					}
				}
			}
		}
		///////////////////////////////////////////////////////////

		

		/////////////////////////////// AUDIO ////////////////////////
		if (audioExt) {
			// Uses the clamped raw thrust, so neither the dead zone nor the lane/warp override
			// reaches the exterior sound.
			engineAudioExt.volume = Mathf.Lerp(engineAudioExt.volume, currentThrust * extVolumeCap, Time.deltaTime * lerpSpeed);
		}
		if (audioBoost) {
			// Boost volume eases 1.5 times faster than the other effects.
			engineAudioBoost.volume = Mathf.Lerp(engineAudioBoost.volume, engineObject.boost * boostVolumeCap, Time.deltaTime * lerpSpeed * 1.5f);
		}
		if (audioSpeedRelative && engineObject.parentShip.shipHealth.isPlayerShip) {
			// Only the shortfall below the floor is passed, so trauma is raised to boostShake
			// rather than added whole on every call; cruise works the same with cruiseShake.
			if (engineObject.boost > 0 && CameraController.trauma < boostShake) {
				CameraController.AddShakeTrauma(boostShake - CameraController.trauma);
			}
			if (cruiseMult > 0 && CameraController.trauma < cruiseShake) {
				CameraController.AddShakeTrauma(cruiseShake - CameraController.trauma);
			}
			// Volume is 0.0005 per unit of speed, capped at 0.1 from 200 units/s; pitch is 0.0015
			// per unit with no cap, e.g. 1.5 at 1000.
			engineAudioSpeedRelative.volume = engineObject.parentShip.physicsShip.rigid.velocity.magnitude * 0.0005f;
			engineAudioSpeedRelative.volume = Mathf.Clamp(engineAudioSpeedRelative.volume, 0f, 0.1f);
			engineAudioSpeedRelative.pitch = engineObject.parentShip.physicsShip.rigid.velocity.magnitude * 0.0015f;
		}
		//////////////////////////// TRAIL BOOST ///////////////////////
		for (int i = 0; i < cruiseTrail.Count; i++) {
			if (cruiseMult > 0) {
				cruiseTrail[i].enabled = true;
			} else {
				cruiseTrail[i].enabled = false;
			}
		}

	}

}
