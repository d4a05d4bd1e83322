/*
 * Button that alternates the disabled flag on each listed turret weapon: the first press disables
 * them and the next enables them again; with toggleOnce set, only the first press counts.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurretButton : InteractableButton
{
    public List<TurretWeapon> turrets = new List<TurretWeapon>();
    private bool triggered;
    private bool toggle;


    public override void Trigger(InputObject input)
    {
        if (triggered)
        {
            if (buttonSoundDenied != null)
            {
                buttonSoundDenied.Play();
            }

            return;
        }

        if (buttonSoundActive != null)
        {
            buttonSoundActive.Play();
        }

        toggle = !toggle;

        foreach (TurretWeapon turret in turrets)
        {
            turret.disabled = toggle;
        }

        triggered = toggleOnce;
    }
}
