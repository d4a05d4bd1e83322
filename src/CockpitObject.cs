/*
 * Turns a ship part into the cockpit. Placing it sets the ship's hasCockpit flag and adds this
 * part's combat slots, destroying it reverses both, and CanPlace rejects the part while the flag
 * is already set. Trigger routes interaction by ship state: on a wrecked ship it toggles the
 * hack-ship UI, otherwise it toggles the player between piloting and walking. SitDown and StandUp
 * move the character to the seat or exit of the first cockpitPath entry and switch the spot light
 * on or off.
 */
using System.Collections.Generic;
using UnityEngine;

public class CockpitObject : ShipObjectPlaceable
{
    public Light spotLight;

    /// <summary>
    /// Only element 0 is read, by SitDown and StandUp, so the list needs at least one entry before
    /// the cockpit is used.
    /// </summary>
    public List<CocpitSeat> cockpitPath;

    [System.Serializable]
    public struct CocpitSeat
    {
        public InputObject input;
        public Vector3 seat;
        public Vector3 exit;
    }

    /// <summary>
    /// Added to the ship on OnPlace and subtracted on DestroyObject, so changing it between the two
    /// calls leaves the ship's total off.
    /// </summary>
    public int combatSlots;

    public bool hacked;

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);

        // CanPlace reads this flag, so after this call no further cockpit can be placed on the
        // same ship.
        parentShip.hasCockpit = true;
        ((Ship)parentShip).combatSlots = ((Ship)parentShip).combatSlots + combatSlots;

        // Stored so Trigger and DestroyObject can reach the ship later.
        this.parentShip = parentShip;
    }

    public override bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
    {
        // The base check runs first so that overlaps is assigned even when the cockpit rule
        // rejects the placement.
        bool result = base.CanPlace(out overlaps, grid);

        if (grid.parentShip.hasCockpit)
        {
            return false;
        }

        return result;
    }

    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        // The flag is cleared outright rather than counted, which allows another cockpit to be
        // placed afterwards.
        base.DestroyObject(ref shipGrid, updateWalls, givePart);

        ((Ship)parentShip).hasCockpit = false;
        ((Ship)parentShip).combatSlots = ((Ship)parentShip).combatSlots - combatSlots;
    }

    void TriggerNormal(InputObject playerInput)
    {
        // The ship is taken from the root of the hierarchy, not from parentShip.
        Ship ship = transform.root.GetComponent<Ship>();

        // A null ship on the input means the player is on foot, so this branch seats them and the
        // else branch gets them up.
        if (playerInput.ship == null)
        {
            playerInput.SwitchTo(ship);
            SitDown(playerInput.character);

            GameEvents.InvokeGameEvent(GameEvents.EventType.OnEnterCockpit);

            CameraController.cameraController.zoomWantedDist = 0.2f;
        }
        else
        {
            playerInput.character.shipTriggerObjects.Clear();

            StandUp(playerInput.character);
            playerInput.currentMode = InputObject.ShipMode.Default;
            playerInput.SwitchToCharacter();

            // Zeroing thrust, torque and turbo and enabling the dampeners leaves the ship slowing
            // to rest once the pilot is gone.
            ship.thrust = 0;
            ship.torque = 0;

            ship.SetEnginesTurbo(0);

            ship.inertiaDampeners = true;
            ship.ToggleRoof(Station.StationOclusionState.CharacterInside);
            PlayerUIManager.playerUIManager.shipUI.UpdateTargetArrows();
        }
    }

    public void TriggerWracked(InputObject playerInput)
    {
        // Acts as a toggle. If the hack UI is not open, it opens it and stores the input;
        // otherwise it closes it through that stored input.
        if (playerInput.playerUIManager.currentUI != PlayerUIManager.ActiveUI.hackShipUI)
        {
            input = playerInput;
            input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.hackShipUI);
            input.playerUIManager.hackShipUI.SetInfo((Ship)parentShip, this);
        }
        else
        {
            input.playerUIManager.hackShipUI.OnClose();
            playerInput.SwitchToCharacter();
        }
    }

    public override void Trigger(InputObject playerInput)
    {
        // A cockpit with no parent ship ignores interaction.
        if (parentShip == null) return;

        if (((Ship)parentShip).Wracked) TriggerWracked(playerInput);
        else TriggerNormal(playerInput);
    }

    public void SitDown(Character character)
    {
        character.SwitchToItem(-1);
        // The character controller stays off while seated so it does not move the character away
        // from the fixed seat position.
        character.characterController.enabled = false;
        // Offsets are summed in local space, for example seat (0,1,0) + room parent (2,0,4) +
        // cockpit (1,0,1) gives (3,1,5).
        character.transform.localPosition = cockpitPath[0].seat + ((ShipObjectPlaceable)this).parentRoom.roomObject.parent.transform.localPosition + transform.localPosition;
        character.transform.localEulerAngles = Vector3.zero;
        character.bipedIK.enabled = false;
        // Animator layer 6 is fully weighted while seated and reset to 0 in StandUp.
        character.anim.SetLayerWeight(6, 1);

        if (spotLight != null) spotLight.enabled = true;
    }

    public void StandUp(Character character)
    {
        character.transform.localPosition = cockpitPath[0].exit + ((ShipObjectPlaceable)this).parentRoom.roomObject.parent.transform.localPosition + transform.localPosition;
        // The character is turned 180 degrees about Y when leaving the seat.
        character.transform.localEulerAngles = new Vector3(0, 180, 0);
        character.characterController.enabled = true;
        character.bipedIK.enabled = true;
        character.anim.SetLayerWeight(6, 0);

        if (spotLight != null) spotLight.enabled = false;
    }
}
