/*
 * Firearm item that fires one projectile per activation once its cooldown has refilled.
 * fireCooldown counts up to rateOfFire in Update and is zeroed by each shot. The muzzle light
 * stays on for flashOnTime after a shot, and an activation with no ammo starts the reload
 * coroutine instead of firing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SMG : CharacterItem {
    public float rateOfFire;
    float fireCooldown;
    public float reloadTime;
    float reloadCooldown;
    public int clipSize;
    public int clips;
    bool lightFlashOn;
    float flashTimer;
    public float flashOnTime;
    public float audioPitchVariation = 0.1f;
    public ParticleSystem muzzleFlashFX;
    public ParticleSystem shellEject;
    public Light muzzleFlashLight;
    public AudioSource shotSound;

    void Start() {
        // Starting full lets the first shot fire at once.
        fireCooldown = rateOfFire;
    }

    void Update() {
        if(parentCharacter) {
            parentCharacter.CheckForWall();
        }

        if (fireCooldown < rateOfFire) {
            fireCooldown += Time.deltaTime;
            // The clamp stops the counter at rateOfFire, so it does not keep growing while idle.
            fireCooldown = Mathf.Clamp(fireCooldown, 0, rateOfFire);
        }

        if (lightFlashOn) {
            muzzleFlashLight.enabled = true;
            flashTimer += Time.deltaTime;
            flashTimer = Mathf.Clamp(flashTimer, 0, flashOnTime);
            if (flashTimer >= flashOnTime) {
                lightFlashOn = false;
                flashTimer = 0;
            }
        } else {
            muzzleFlashLight.enabled = false;
        }
    }

    public override void ActivatItem() {
        // start reloading if out of ammo and not already reloading
        if (ammo <= 0 && !reloading) {
            StartCoroutine(ReloadWeapon());
        } else {
            if (!reloading) {
                if (fireCooldown >= rateOfFire && !parentCharacter.FacingWall) {
                    muzzleFlashFX.Play();
                    shellEject.Play();
                    // With the default variation of 0.1, the pitch falls between 0.9 and 1.1.
                    shotSound.pitch = 1 + Random.Range(-audioPitchVariation, audioPitchVariation);
                    shotSound.Play();
                    lightFlashOn = true;
                    parentCharacter.ActivetItemAnim();
                    fireCooldown = 0;
                    FireProjectile(muzzlePoint.rotation, muzzlePoint.position);
                    SoundTrigger();
                    ammo--;
                }
            }
        }
    }

    public override void Reload() {
        if (!reloading) {
            StartCoroutine(ReloadWeapon());
        }
    }

    IEnumerator ReloadWeapon() {
        // The reload animation and reloading flag are set only if this item is the one in hand;
        // the clip is refilled after reloadTime either way.
        if (parentCharacter.currentItemIndex == (int)slotIndex) {
            parentCharacter.anim.SetTrigger("ReloadTrigger");
            reloading = true;
        }
        yield return new WaitForSeconds(reloadTime);
        ammo = clipSize;
        reloading = false;
    }
}
