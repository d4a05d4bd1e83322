/*
 * Tracks an NPC's health, registers it as a character target for Sensors, and switches it into a
 * ragdoll when hp reaches 0. Damage goes through the base clamp; at 0 hp Die only sets flags, and
 * the next Update performs the ragdoll switch, disabling the nav agent, the NPC controller and the
 * collider. The target is added to Sensors.characters in Start and removed in OnDestroy, and
 * Update refreshes its position and targetability each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class NavNPCHealth : Health
{
    public bool toggleRagdoll;
    private RagdollUtility ragdollUtility;
    public FactionInstance faction;
    private NavNPC navNPC;
    private bool dead;
    private Collider col;
    CharacterTarget characterTarget = new CharacterTarget();

    public override void Start()
    {
        navNPC = GetComponent<NavNPC>();
        col = GetComponent<Collider>();
        ragdollUtility = GetComponent<RagdollUtility>();

        Sensors.characters.Add(characterTarget);
        characterTarget.persistentID = gameObject.GetInstanceID();
    }

    public void OnDestroy()
    {
        if(Sensors.characters != null)
        {
            Sensors.characters.Remove(characterTarget);
        }
    }

    public override void ApplyDamage(Damage damage)
    {
        // Once dead, further hits are ignored, so Die runs at most once.
        if (dead)
        {
            return;
        }
        base.ApplyDamage(damage);

        if (hp <= 0)
        {
            Die();
        }
    }

    public override void Update()
    {
        characterTarget.position = transform.position;
        characterTarget.inUse = true;
        characterTarget.targetable = !dead;

        // toggleRagdoll flips the current state, so setting it while the NPC is already ragdolled
        // restores the agent, the controller and the collider.
        if (toggleRagdoll)
        {
            if (ragdollUtility.isRagdoll)
            {
                ragdollUtility.DisableRagdoll();
                navNPC.agent.enabled = true;
                navNPC.enabled = true;
                col.enabled = true;
            }
            else
            {
                ragdollUtility.EnableRagdoll();
                navNPC.agent.enabled = false;
                navNPC.enabled = false;
                col.enabled = false;
            }
            toggleRagdoll = false;
        }
        base.Update();
    }

    private void Die()
    {
        dead = true;
        toggleRagdoll = true;
    }

    IEnumerator TimedDestroy()
    {
        yield return new WaitForSeconds(20);
        Destroy(gameObject);

        yield return null;
    }
}
