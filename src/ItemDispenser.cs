/*
 * Holds one item at its pivot that a character takes by triggering it, then spawns a replacement
 * from prefab after delay seconds. Update both refills the slot and keeps the trigger collider
 * enabled only while an item is present. A fire-extinguisher dispenser also blinks a light between
 * the ShipOnFire and ShipNotOnFire events.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemDispenser : ShipObjectPlaceable {

    public GameObject prefab;
    /// <summary>
    /// The item currently offered, or null while the dispenser is empty and counting towards a
    /// refill.
    /// </summary>
    public CharacterItem slot;
    public Transform pivot;
    public float delay;
    public float timer;

    public GameEvents.EventType triggerEvent;
    public WorldConditionTrigger triggerOnPickup;

    public bool isFireExtinguisher;
    public Light fireLight;
    bool lightOn;
    float lTimer;

    public override void Start()
    {
        // Set as Update sets it, so an empty dispenser is not entered on the physics step before
        // its first Update: once its collider is off no exit comes, and it would stay in the
        // character's list.
        triggerCol.enabled = slot != null;
        if (isFireExtinguisher)
        {
            GameEvents.AddListner(GameEvents.EventType.ShipOnFire, FireLightOn);
            GameEvents.AddListner(GameEvents.EventType.ShipNotOnFire, FireLightOff);
        }
    }

    void FireLightOn()
    {
        // Resetting the timer restarts the blink cycle, so the light comes on immediately.
        lTimer = 0;
        lightOn = true;
    }

    void FireLightOff()
    {
        lightOn = false;
    }

    public override void Trigger(InputObject input)
    {
        // An empty dispenser ignores triggers. Taking an item fires triggerEvent, flips the linked
        // world condition, and removes this dispenser from the character's trigger list, since its
        // collider turns off on the next Update.
        if (slot != null)
        {
            GameEvents.InvokeGameEvent(triggerEvent);
            if (triggerOnPickup != null)
            {
                triggerOnPickup.statusOfCondition = !triggerOnPickup.statusOfCondition;
            }
            input.character.EquipItem(slot);
            input.character.shipTriggerObjects.Remove(this);
            slot = null;
        }
    }

    void LightBlink()
    {
        if (lightOn)
        {
            lTimer += Time.deltaTime;
            // Each cycle is lit for 0.8502 s and dark until lTimer passes 1.714 s, then restarts
            // at zero.
            if (lTimer < 0.8502f)
            {
                fireLight.enabled = true;
            }
            else
            {
                fireLight.enabled = false;
            }
            if (lTimer > 1.714f)
            {
                lTimer = 0;
            }
        }
        else
        {
            fireLight.enabled = false;
        }
    }

    public void Update()
    {
        if (fireLight)
        {
            LightBlink();
        }

        triggerCol.enabled = slot != null;

        if (slot == null)
        {
            // timer runs only while the slot is empty, so with delay 5 a new item appears 5
            // seconds after pickup, and the timer restarts at 0.
            timer += Time.deltaTime;
            if (timer >= delay)
            {
                timer = 0;
                slot = Instantiate(prefab, pivot).GetComponent<CharacterItem>();
                slot.transform.localPosition = Vector3.zero;
                slot.transform.rotation = pivot.rotation;
            }
        }
    }

}
