/*
 * Base input source that holds the ship, character, ship object and UI manager it controls, plus
 * its current ShipMode. Every lifecycle and switch method is an empty virtual for subclasses such
 * as InputAI to override.
 */
using UnityEngine;

[System.Serializable]
public class InputObject
{
    public Ship ship;
    public Character character;
    public ShipObjectPlaceable controllable;
    public PlayerUIManager playerUIManager;
    public ShipMode currentMode;

    public virtual void Start() { }
    public virtual void Update() { }
    public virtual void FixedUpdate() { }
    public virtual void LateUpdate() { }

    public virtual void SwitchTo(Ship newShip) { }
    public virtual void SwitchTo(ShipObjectPlaceable newShipObject) { }
    public virtual void SwitchToCharacter() { }
    public virtual void SwitchToCharacter(Character newCharacter) { }

    public enum ShipMode
    {
        Default,
        Combat,
        Cruise,
        Docking,
        CruiseCharge,
        Coms
    }
}
