/*
 * Computes Animator hashes of full state paths, layer name plus state name, once per instance, so
 * state checks compare integers rather than strings.
 */
using UnityEngine;
using System;

[Serializable]
public class CharacterAnimationHashes
{
    public int HoldRifle;
    public int HoldPistol;
    public int HoldGranede;
    public int HoldUtil;
    public int HoldMelee;
    public int Hands;
    public int SwingMelee;
    public int Dashing;
    public CharacterAnimationHashes()
    {
        HoldRifle = Animator.StringToHash("Tools.HoldRifle");
        HoldPistol = Animator.StringToHash("Tools.HoldPistol");
        HoldGranede = Animator.StringToHash("Tools.HoldGranede");
        HoldUtil = Animator.StringToHash("Tools.HoldUtil");
        HoldMelee = Animator.StringToHash("Tools.HoldMelee");
        Hands = Animator.StringToHash("Tools.Hands");
        SwingMelee = Animator.StringToHash("Tools.SwingMelee");
        Dashing = Animator.StringToHash("Movement.Dash");
    }
    /// <summary>
    /// True when the current state's full path matches one of the five hold states; Hands,
    /// SwingMelee and Dashing are not checked.
    /// </summary>
    public bool IsHoldingItem(AnimatorStateInfo stateInfo)
    {
        if (stateInfo.fullPathHash == HoldRifle) return true;
        if (stateInfo.fullPathHash == HoldPistol) return true;
        if (stateInfo.fullPathHash == HoldGranede) return true;
        if (stateInfo.fullPathHash == HoldUtil) return true;
        if (stateInfo.fullPathHash == HoldMelee) return true;
        return false;
    }
}
