/*
 * Button that flips a stored on/off state and starts or stops every listed fire controller to
 * match; with toggleOnce set, only the first press acts and later presses play the denied sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireOnOffButton : InteractableButton
{
    public List<EnvironmentFireController> fires = new List<EnvironmentFireController>();
    public bool startOn = true;
    private bool triggered;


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

        // startOn holds the current state from here on, so with its default of true the first
        // press stops the fires.
        startOn = !startOn;
        SwitchFire(startOn);
        triggered = toggleOnce;
    }

    void SwitchFire (bool onOff)
    {
        foreach (EnvironmentFireController fire in fires)
        {
            if (onOff)
            {
                fire.FireStart();
            }
            else
            {
                fire.FireStop();
            }
        }
    }
}
