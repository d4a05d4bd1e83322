/*
 * Switches a gate's two sides, in and out, on or off as groups of animators, emissive materials,
 * colliders and particle emitters. A caller sets gateState and then calls SetState, which maps the
 * state to one flag per side and passes it to In and Out. Those two methods apply the same flag to
 * every element in their side's four lists. Changing gateState without calling SetState leaves the
 * scene unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GateControll : MonoBehaviour
{
    public List<Animator> animationIn;
    public List<MeshRenderer> materialsIn;
    public List<Collider> collidersIn;
    public List<ParticleSystem> particlesIn;


    public List<Animator> animationOut;
    public List<MeshRenderer> materialsOut;
    public List<Collider> collidersOut;
    public List<ParticleSystem> particlesOut;

    /// <summary>
    /// Stargate reads this to decide whether a player may pass; the scene only follows it once
    /// SetState runs.
    /// </summary>
    public GateState gateState = GateState.On;
    public enum GateState
    {
        On,
        Off,
        InOff,
        OutOff,
    }

    public void SetState()
    {
        switch (gateState)
        {
            case GateState.On:
                In(true);
                Out(true);
                break;
            case GateState.Off:
                In(false);
                Out(false);
                break;
            case GateState.InOff:
                In(false);
                Out(true);
                break;
            case GateState.OutOff:
                In(true);
                Out(false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Applies value to the in side: animators pause or resume, colliders stop or start taking
    /// contacts, and particle emission stops or starts while particles already emitted play out.
    /// </summary>
    public void In(bool value)
    {
        for (int i = 0; i < animationIn.Count; i++)
        {
            animationIn[i].enabled = value;
        }

        for (int i = 0; i < materialsIn.Count; i++)
        {
            if (value)
            {
                // Renderer.materials gives this renderer its own material instances, so toggling
                // the emission keyword dims only this renderer and not others sharing the asset.
                for (int m = 0; m < materialsIn[i].materials.Length; m++)
                {
                    materialsIn[i].materials[m].EnableKeyword("_EMISSION");
                }
            }
            else
            {
                for (int m = 0; m < materialsIn[i].materials.Length; m++)
                {
                    materialsIn[i].materials[m].DisableKeyword("_EMISSION");
                }
            }
        }

        for (int i = 0; i < collidersIn.Count; i++)
        {
            collidersIn[i].enabled = value;
        }
        for (int i = 0; i < particlesIn.Count; i++)
        {
            // EmissionModule is a struct handle onto the particle system, so setting enabled
            // through the local copy still changes the system.
            ParticleSystem.EmissionModule e = particlesIn[i].emission;
            e.enabled = value;
        }
    }

    public void Out(bool value)
    {
        for (int i = 0; i < animationOut.Count; i++)
        {
            animationOut[i].enabled = value;
        }

        for (int i = 0; i < materialsOut.Count; i++)
        {
            if (value)
            {
                for (int m = 0; m < materialsOut[i].materials.Length; m++)
                {
                    materialsOut[i].materials[m].EnableKeyword("_EMISSION");
                }
            }
            else
            {
                for (int m = 0; m < materialsOut[i].materials.Length; m++)
                {
                    materialsOut[i].materials[m].DisableKeyword("_EMISSION");
                }
            }
        }

        for (int i = 0; i < collidersOut.Count; i++)
        {
            collidersOut[i].enabled = value;
        }

        for (int i = 0; i < particlesOut.Count; i++)
        {
            ParticleSystem.EmissionModule e = particlesOut[i].emission;
            e.enabled = value;
        }
    }
}
