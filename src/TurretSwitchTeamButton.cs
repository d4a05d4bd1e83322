/*
 * Button that plays the accepted or denied sound and flips a private toggle on each accepted
 * press; with toggleOnce set, only the first press is accepted.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurretSwitchTeamButton : InteractableButton
{
    public FactionInstance factionA;
    public FactionInstance factionB;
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

        triggered = toggleOnce;
    }
}
