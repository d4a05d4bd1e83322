/*
 * Runs the player character's health. Damage plays an impact sound, pulses the blood overlay and
 * resets the regen timer, and a killing blow ragdolls the body and starts a timed respawn at the
 * stored checkpoint. Start records the spawn position as the first checkpoint; OnEnable registers
 * a faction-tagged sensor target, OnDisable and OnDestroy remove it, and Update keeps it current.
 * Die and TimedRespawn both request ragdoll changes through the toggleRagdoll flag, and the next
 * Update carries them out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class PlayerHealth : Health
{
    public bool respawn;

    public Transform ragDollRoot;
    public AudioSource impactSoundSource;
    private Animator anim;
    Character character;
    BipedIK bipedIK;
    public List<AudioClip> impactSounds = new List<AudioClip>();
    /// <summary>
    /// Seconds since the last hit; regen starts once this exceeds rechargeCooldown.
    /// </summary>
    public float lastHit;
    public bool toggleRagdoll;
    public RagdollUtility ragdollUtility;
    public bool dropItems = true;
    public float rechargeCooldown = 5;
    /// <summary>
    /// Percent of maxHP regenerated per second once regen has started.
    /// </summary>
    public float percentage = 10f;
    CharacterTarget characterTarget = new CharacterTarget();
    bool dead;

    public void OnEnable()
    {
        // Deactivating stops TimedRespawn, so a character enabled again can die again.
        dead = false;
        character = GetComponent<Character>();
        character.faction = new FactionInstance("Player");
        characterTarget.faction = character.faction;

        characterTarget.persistentID = gameObject.GetInstanceID();
        Sensors.characters.Add(characterTarget);
    }

    public void OnDisable()
    {
        if (Sensors.characters != null)
        {
            Sensors.characters.Remove(characterTarget);
        }
    }

    public void OnDestroy()
    {
        if (Sensors.characters != null)
        {
            Sensors.characters.Remove(characterTarget);
        }
    }

    public override void Start()
    {
        bipedIK = GetComponent<BipedIK>();
        anim = GetComponent<Animator>();

        PlayerData.characterCheckpoint = transform.position;
        PlayerData.characterCheckpointRot = transform.eulerAngles.y;
    }

    public override void ApplyDamage(Damage damage)
    {
        // character is set in OnEnable; without it the whole hit is ignored, including the hp
        // loss.
        if(character == null)
        {
            return;
        }
        base.ApplyDamage(damage);
        lastHit = 0;

        if(impactSoundSource != null && impactSounds.Count > 0)
        {
            impactSoundSource.clip = impactSounds[Random.Range(0, impactSounds.Count)];
            impactSoundSource.Play();
        }

        character.CharacterInput.playerUIManager.StartBloodPulse();

        // The dead flag keeps a second killing hit during the respawn delay from starting another
        // respawn.
        if (hp <= 0 && !dead)
        {
            Die();
        }
    }

    public override void Update()
    {
        characterTarget.position = transform.position;
        characterTarget.inUse = true;
        characterTarget.targetable = true;

        if (toggleRagdoll)
        {
            // The flag flips the current state: the character controller is turned off before
            // ragdolling and back on after the ragdoll is disabled.
            if (ragdollUtility.isRagdoll)
            {
                ragdollUtility.DisableRagdoll();
                character.characterController.enabled = true;
            }
            else
            {
                character.characterController.enabled = false;
                ragdollUtility.EnableRagdoll();
            }
            toggleRagdoll = false;
        }
        base.Update();

        lastHit += Time.deltaTime;

        if (lastHit > rechargeCooldown)
        {
            // With percentage 10 and maxHP 200, hp rises by 20 every second.
            hp += maxHP * (percentage * 0.01f) * Time.deltaTime;
        }
        hp = Mathf.Clamp(hp, 0, maxHP);
    }

    public override void Stun(Vector3 point, float time)
    {
        // Control stays off until StunTime restores it, and AddImpactForce applies the shove after
        // a short delay.
        character.enabled = false;
        StartCoroutine(AddImpactForce(point));
        StartCoroutine(StunTime(time));
    }

    private void Die()
    {
        dead = true;
        toggleRagdoll = true;
        character.enabled = false;
        character.inDamageZones = 0;
        Respawn();
    }

    private void Respawn()
    {
        StartCoroutine(TimedRespawn());
    }

    IEnumerator StunTime(float time)
    {
        // The stun time is waited out in two parts, checking dead after each, so a player who dies
        // while stunned does not get up; with time 8 the checks fall at 3 s and 8 s.
        yield return new WaitForSeconds(time - 5);

        if(dead)
        {
            yield break;
        }

        yield return new WaitForSeconds(5);
        if(dead)
        {
            yield break;
        }
        // Over about one second, the weight of animator layer 3 fades toward 0 before the StandUp
        // trigger fires.
        float timer = 1;
        while (timer > 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            timer -= Time.deltaTime;
            anim.SetLayerWeight(3, timer);
        }
        anim.SetTrigger("StandUp");
        if (character != null)
        {
            character.enabled = true;
            character.characterController.enabled = true;
        }
    }

    IEnumerator AddImpactForce(Vector3 point)
    {
        yield return new WaitForSeconds(0.01f);
        int i = 0;
        // Uses the first spine bone that has a Rigidbody, falling back to the second when the
        // first has none.
        Rigidbody r = bipedIK.references.spine[i].GetComponent<Rigidbody>();
        if (r == null)
        {
            i++;
            r = bipedIK.references.spine[i].GetComponent<Rigidbody>();
        }
        // The push is horizontal, away from point, with impulse 150; a hit from directly east
        // pushes the spine west.
        Vector3 dir = bipedIK.references.spine[i].position - point;
        dir.y = 0;
        dir.Normalize();
        r.AddForce((dir * 150), ForceMode.Impulse);
    }

    IEnumerator TimedRespawn()
    {
        // After 3 s the screen fades. One second later the body leaves the ragdoll and moves to
        // the checkpoint with triggers and pop-ups cleared. A final second later control returns
        // and dead clears, 5 s in all.
        yield return new WaitForSeconds(3);
        PlayerUIManager.playerUIManager.Fade(true, string.Empty);
        yield return new WaitForSeconds(1);
        toggleRagdoll = true;
        transform.position = PlayerData.characterCheckpoint;
        transform.eulerAngles = new Vector3(0, PlayerData.characterCheckpointRot, 0);
        character.buttonTriggerObjects.Clear();
        character.npcTriggerObjects.Clear();
        character.shipTriggerObjects.Clear();
        WorldPopUp.instance.ClearAllPopUPs();
        yield return new WaitForSeconds(1);
        character.enabled = true;
        dead = false;
        PlayerUIManager.playerUIManager.Fade(false, string.Empty);
    }

    IEnumerator TimedDestroy()
    {
        yield return new WaitForSeconds(20);
        Destroy(gameObject);

        yield return null;
    }
}
