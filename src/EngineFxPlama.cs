/*
 * Adds plasma extras after the base FX: emission rates follow the forward level, and jump effects
 * run only at full boost.
 */
using UnityEngine;
public class EngineFxPlama : EngineFxBase {

	public float addThrstrFxEmission = 100f;
	public ParticleSystem[] additionalThrustEffects;
	public ParticleSystem[] jumpBoostEffects;
    
    private ParticleSystem.EmissionModule pe;

    public override void FXUpdate() {
		base.FXUpdate();

		for (int i = 0; i < additionalThrustEffects.Length; i++) {
			pe = additionalThrustEffects[i].emission;
			pe.rateOverTimeMultiplier = currentThrust * addThrstrFxEmission;
        }

		// Boost must equal exactly 1 to play; any other value stops them, and the state checks
		// avoid restarting.
		for (int i = 0; i < jumpBoostEffects.Length; i++) {
			if (engineObject.boost == 1) {
				if (!jumpBoostEffects[i].isEmitting) {
					jumpBoostEffects[i].Play();
				}
			} else {
				if (jumpBoostEffects[i].isPlaying) {
					jumpBoostEffects[i].Stop();
				}
			}
		}
	}
}
