/*
 * Melee weapon that swings on activation and damages another Character its trigger hitbox touches
 * during a swing. ActivatItem starts the swing animation and a random sound. Update reads animator
 * layer 2, marking swinging once the swing state is reached and clearing all flags when the hold
 * state returns. Equipping enables the hitbox and attaches the shield to the holder's off hand.
 */
using UnityEngine;
using System.Collections.Generic;

public class Melee : CharacterItem {
    public MeshCollider meleeHitbox;
    public AudioSource swingAudio;
    public List<AudioClip> swingSounds;
    public GameObject shield;
    public int damage = 70;
    public float decalScale = 1f;
    
    /// <summary>
    /// Limits each swing to one hit; it is cleared when the swing ends and on Equip.
    /// </summary>
    bool hit;
    public bool swinging;
    public bool activeted;
    AnimatorStateInfo stateInfo;

    CharacterAnimationHashes hashes = new CharacterAnimationHashes();

    public override void ActivatItem() {
        // activeted stays true until the animation returns to the hold state, so further
        // activations during a swing are ignored.
        if (!activeted) {
            activeted = true;
            parentCharacter.ActivetItemAnim();
            // The int Random.Range excludes its maximum, so any clip in the list can be picked.
            swingAudio.clip = swingSounds[Random.Range(0, swingSounds.Count)];
            swingAudio.Play();
        }
    }

    public override void Disable() {
        gameObject.SetActive(false);
        shield.SetActive(false);
    }

    public override void Enable() {
        gameObject.SetActive(true);
        shield.SetActive(true);
    }

    public override void ActivatAlt(bool value) {
        if (parentCharacter == null) {
            return;
        }
        
        // The alternate action is forced off during a swing.
        if (swinging || activeted) {
            value = false;
        }

        parentCharacter.anim.SetBool("ActivateAltItem", value);
    }

    void Update() {
        if (parentCharacter == null) {
            return;
        }

        stateInfo = parentCharacter.anim.GetCurrentAnimatorStateInfo(2);

        // indicate if its swinging
        if (activeted && stateInfo.fullPathHash == hashes.SwingMelee) {
            swinging = true;
        }

        // deactivate and stop swinging if animation ends
        if (swinging && stateInfo.fullPathHash == hashes.HoldMelee) {
            activeted = false;
            swinging = false;
            hit = false;
        }
    }

    public override void Equip(Character player) {
        hit = false;
        base.Equip(player);
        meleeHitbox.enabled = true;
        // The shield follows the off hand, with its local position and rotation zeroed so it sits
        // exactly on that point.
        shield.transform.parent = player.gunPointOffHand;
        shield.transform.localPosition = Vector3.zero;
        shield.transform.localRotation = Quaternion.identity;
    }

    public override void UnEquip(Character player)
    {
        base.UnEquip(player);
        meleeHitbox.enabled = false;
    }

    void OnTriggerEnter(Collider other) {
        if (other.GetComponent<Character>() != null) {
            Character character = other.GetComponent<Character>();
            // Hits on the wielder, repeat hits in one swing, and contacts before the swing state
            // is reached are all ignored.
            if (!hit && parentCharacter != null && character != parentCharacter && swinging) {
                hit = true;
                Health health = character.health;

                // calculate damage
                Vector3 hitPosition = Vector3.zero;
                float dam = damage;
                RaycastHit rayHit = new RaycastHit();
                List<DamageType> types = new List<DamageType>();
                types.Add(DamageType.Ap);

                // apply damage and add blood decal to target
                health.ApplyDamage(new Damage(hitPosition, dam, rayHit, types ,decalScale, null));

                parentCharacter.anim.SetTrigger("MeleeHitTarget");
            }
        }
    }
}
