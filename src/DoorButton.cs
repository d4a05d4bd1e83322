/*
 * Button that sets triggerDoor on every listed door each time it is accepted; with toggleOnce set,
 * presses after the first only play the denied sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorButton : InteractableButton
{
    public List<Door> doors = new List<Door>();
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

        foreach (Door door in doors)
        {
            door.triggerDoor = true;
        }

        // This stays false unless toggleOnce is set, so the button keeps working.
        triggered = toggleOnce;
        
    }
}
