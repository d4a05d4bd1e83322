/*
 * Ship modifications for event tree nodes, each applied through Execute to a given ship. Most take
 * a percentage field and scale the matching maximum by it (value × 0.01 × max), so 100 means full
 * and 50 means half; the others repair, change the player's inventory or move the ship.
 */
using System;
using LitJson;
using UnityEngine;

namespace EventTreeSystem
{
    public abstract class ShipMods
    {
        public abstract void Execute(Ship ship);
    }

    [Serializable]
    public class ModifyRoomHP : ShipMods
    {
        public int room;
        public int hp;
        public bool onFire;
        public bool broken;

        
        public ModifyRoomHP()
        {
        }

        public override void Execute(Ship ship)
        {
            // Only runs when room is below the room count; a larger index is ignored.
            if (ship.shipGrid.rooms.Count > room)
            {
                // Example: maxHP 200 and hp 150 gives 300, which the clamp below brings back to
                // 200.
                float health = ship.shipGrid.rooms[room].roomHealth.maxHP * (hp * 0.01f);
                ship.shipGrid.rooms[room].roomHealth.hp = health;
                ship.shipGrid.rooms[room].roomHealth.broken = broken;
                ship.shipGrid.rooms[room].roomHealth.hp = Mathf.Clamp(ship.shipGrid.rooms[room].roomHealth.hp, 0, ship.shipGrid.rooms[room].roomHealth.maxHP);
                ship.shipGrid.rooms[room].roomHealth.onFire = onFire;
            }
        }
    }

    [Serializable]
    public class ModifyShipHP : ShipMods
    {
        public int hp;

        public ModifyShipHP()
        {
        }

        public override void Execute(Ship ship)
        {
            // Unlike the room mod, the result is not clamped: hp 150 with maxHP 80 gives 120.
            float health = ship.shipHealth.maxHP * (hp * 0.01f);
            ship.shipHealth.hp = health;
        }
    }

    [Serializable]
    public class ModifyShipShield : ShipMods
    {
        public int hp;

        public ModifyShipShield()
        {
        }

        public override void Execute(Ship ship)
        {
            float health = ship.shield.maxHP * (hp * 0.01f);
            ship.shield.hp = health;
        }
    }

    [Serializable]
    public class RepairShip : ShipMods
    {
        public RepairShip()
        {
        }

        public override void Execute(Ship ship)
        {
            // Repairs the hull and then every room, each with the same Vector2 argument.
            ship.shipHealth.Repair(new Vector2(100, 100));
            for (int i = 0; i < ship.shipGrid.rooms.Count; i++)
            {
                ship.shipGrid.rooms[i].roomHealth.Repair(new Vector2(100, 100));
            }
        }
    }

    [Serializable]
    public class AdjustShipAmmo : ShipMods
    {
        public int amount;

        public AdjustShipAmmo()
        {
            
        }

        public override void Execute(Ship ship)
        {
           // Defence ammo and every Ammo-type weapon get the same percentage, and the int cast
           // truncates, so 33 percent of 10 gives 3.
           ship.defenceAmmo = (int)(ship.maxDefenceAmmo * (amount * 0.01f));

            for (int i = 0; i < ship.shipGrid.weaponGroups.Count; i++)
            {
                for (int j = 0; j < ship.shipGrid.weaponGroups[i].weapons.Count; j++)
                {
                    if (ship.shipGrid.weaponGroups[i].weapons[j].weapontype == WeaponType.Ammo)
                    {
                        ship.shipGrid.weaponGroups[i].weapons[j].ammo = (int)(ship.shipGrid.weaponGroups[i].weapons[j].maxAmmo * (amount * 0.01f));
                    }
                }
            }
        }
    }

    [Serializable]
    public class AdjustShipInventory : ShipMods
    {
        [System.Xml.Serialization.XmlType("ShipInventoryOptions")]
        public enum Options { Take, Give};
        /// <summary>
        /// Defaults to Take, so an unset option removes items.
        /// </summary>
        public Options options = Options.Take;

        public int itemID = -1;
        public int amount = 1;

        public AdjustShipInventory()
        {
        }

        public override void Execute(Ship ship)
        {
            // Acts on the player's owned ship rather than the ship argument, with one AddItem or
            // RemoveItem call per unit; an amount of zero or below does nothing.
            if (options == Options.Give)
            {
                for (int i = 0; i < amount; i++)
                {                    
                    PlayerData.player.ownedShip.AddItem(itemID);
                }
            }
            else
            {
                for (int i = 0; i < amount; i++)
                {
                    PlayerData.player.ownedShip.RemoveItem(itemID);

                }
            }
        }
    }

    [Serializable]
    public class TeleportShip : ShipMods
    {
        public UnityEngine.Vector3 pos;
        public float rot;
        public bool dock;

        public TeleportShip()
        {
        }

        public override void Execute(Ship ship)
        {
            // A docked ship first gets Dock(0) before it is moved.
            if (ship.docked)
                ship.Dock(0);

            ship.physicsShip.transform.position = pos;
            ship.physicsShip.transform.rotation = Quaternion.Euler(0, rot, 0);
            // Velocity is zeroed so the ship doesn't keep its old momentum after the jump.
            ship.physicsShip.rigid.velocity = Vector3.zero;

            if (dock)
            {
                // Docking, when requested, is started as a coroutine on the ship rather than done
                // at once.
                ship.StartCoroutine(ship.DelayedDock(6, 20));
            }
        }
    }
}
