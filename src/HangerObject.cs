/*
 * Runs the hangar's ship editor session. Entering snapshots the player's parts inventory, sends a
 * copy of the owned ship (or a fresh hull) to the ShipBuilder, and wires the menu's build and exit
 * buttons. Leaving either restores the snapshot and destroys the edited ship, or queues a shipyard
 * build. Trigger switches between the two states depending on whether the player currently
 * controls something, and the statics ShipBuilder.inBuilder, ShipBuilder.hanger and
 * ShipBuilder.currentShip carry the session to other code. Hull and room health survive a rebuild
 * because they are stored on the ship's Template before editing and copied back onto the built
 * ship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EventTreeSystem;

public class HangerObject : CockpitObject {

    public Vector2 shipSize;
    public ShipBuilder shipBuilder;
    public Transform shipSpawnPos;
    /// <summary>
    /// Snapshot of PlayerData.partsInventory taken when the editor opens. ResetInventory copies it
    /// back, so parts spent while editing are returned only when the player exits without building.
    /// </summary>
    private List<Part> partsInventory = new List<Part>();
    public GameObject tableObject;

    public Light sceneLight;
    /// <summary>
    /// Template ID stamped onto the edited and built ship grids. It is reset to 0 on every entry
    /// and replaced by the owned ship's ID when there is one.
    /// </summary>
    public int shipTemplateID;
    InputPlayer inputPlayer;
    /// <summary>
    /// True from BuildShip until BuildShipComplete. While it is set, Trigger will not reopen the
    /// editor and BuildShip ignores further clicks.
    /// </summary>
    bool building = false;
    public override void Trigger(InputObject input)
    {
        // Only InputPlayer callers are handled; for any other InputObject the cast throws and the
        // call does nothing.
        try
        {
            inputPlayer = (InputPlayer)input;
        }
        catch
        {
            return;
        }

        // With no controlled object this call opens the editor; otherwise it closes it.
        if (inputPlayer.controllable == null)
        {
            if (building == true)
            {
                return;
            }

            inputPlayer.character.SwitchToItem(-1);
            shipTemplateID = 0;
            if (sceneLight != null)
            {
                sceneLight.shadows = LightShadows.None;
            }
            OpenShipBuilder();
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnEnterShipBuilder);
            ShipBuilder.inBuilder = true;
            ShipBuilder.hanger = this;
        }
        else
        {
            if (sceneLight != null)
            {
                sceneLight.shadows = LightShadows.Soft;
            }
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnExitShipBuilder);
            ShipBuilder.inBuilder = false;
            tableObject.SetActive(false);
            shipBuilder.enabled = false;
            inputPlayer.character.shipTriggerObjects.Clear();
            inputPlayer.SwitchToCharacter();
        }
    }

    public void OpenShipBuilder()
    {
        inputPlayer.SwitchTo(this);
        shipBuilder.playerData = inputPlayer.playerData;

        // Deep copy, so later changes to PlayerData.partsInventory leave the snapshot as it was.
        // Every Part in the list must be binary-serializable or DeepClone throws.
        partsInventory = (List<Part>)DeepClone(PlayerData.partsInventory);

        // show ui
        shipBuilder.shipBuilderMenu = inputPlayer.playerUIManager.shipBuilderUI;
        shipBuilder.shipBuilderMenu.saveLoadShip.shipBuilder = shipBuilder;
        inputPlayer.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ShipBuilderUI);
        // The repair slider is zeroed while the ship loads and set to 100 by ShipLoadComplete.
        shipBuilder.shipBuilderMenu.repairUI.amount.value = 0;
        shipBuilder.shipBuilderMenu.repairUI.OnValueChange(0);

        // reset camera
        CameraController.target = null;
        CameraController.CamControleMode = CameraControleMode.BuildMode;
        CameraController.camPoint.eulerAngles = new Vector3(0, -90, 0);
        

        if (inputPlayer.ownedShip != null)
        {
            // Centers the build camera on the ship's footprint: a ship 10 by 6 tiles with a tile
            // size of 2 puts the point at (10, 0, 6).
            CameraController.camPoint.position = new Vector3(inputPlayer.ownedShip.shipSizeX * GlobalGrid.tileSize / 2, 0, inputPlayer.ownedShip.shipSizeZ * GlobalGrid.tileSize / 2);
            // Stores the current hull and room health on the template before editing, so
            // BuildShipComplete can restore it onto the rebuilt ship.
            SetShipStats(inputPlayer.ownedShip.shipGrid.TemplateID);
            // if can load - load ship
            shipTemplateID = inputPlayer.ownedShip.shipGrid.TemplateID;
            // The XML round trip gives the editor an independent copy of the grid to build from;
            // ShipLoadComplete is passed as the order's completion callback.
            string saveString = XmlParser.SerializeData(inputPlayer.ownedShip.shipGrid);
            ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderClone(XmlParser.DeSerializeData<ShipGrid>(saveString), ShipLoadComplete));
            shipBuilder.shipBuilderMenu.ownedShipValue = inputPlayer.ownedShip.stats.cost;
        }
        else if(ShipBuilder.currentShip == null)
        {
            // if not - spawn new
            StartCoroutine(InitNewShip());
            shipBuilder.shipBuilderMenu.ownedShipValue = 0;
        }
    }

    /// <summary>
    /// InitShip yields while it lays the tiles and sets ShipBuilder.currentShip only at its end, so
    /// the new ship is handed to the editor once it has finished.
    /// </summary>
    IEnumerator InitNewShip()
    {
        yield return shipBuilder.InitShip(shipSize);
        ShipLoadComplete(ShipBuilder.currentShip);
    }

    public static void SetShipStats(int id)
    {
        Template temp = PlayerData.GetTempalte(id);

        // Set Ship Stats
        if (temp != null)
        {
            if (temp.shipStats == null)
            {
                temp.shipStats = new Template.ShipHP();
            }
            // Health is read from the player's owned ship, not from a ship found by id, so the id
            // must be that ship's template ID for the stored values to match.
            temp.shipStats.hpHull = PlayerData.player.ownedShip.shipHealth.hp;
            temp.shipStats.maxHpHull = PlayerData.player.ownedShip.shipHealth.maxHP;

            // The lists are cleared and refilled so that index i always matches room i of the
            // grid; GetShipStats relies on this order.
            temp.shipStats.hpRooms.Clear();
            temp.shipStats.maxHpRooms.Clear();
            temp.shipStats.brokenRooms.Clear();

            for (int i = 0; i < PlayerData.player.ownedShip.shipGrid.rooms.Count; i++)
            {
                temp.shipStats.hpRooms.Add(PlayerData.player.ownedShip.shipGrid.rooms[i].roomHealth.hp);
                temp.shipStats.maxHpRooms.Add(PlayerData.player.ownedShip.shipGrid.rooms[i].roomHealth.maxHP);
                temp.shipStats.brokenRooms.Add(PlayerData.player.ownedShip.shipGrid.rooms[i].roomHealth.broken);
            }
        }
    }

    /// <summary>
    /// Copies hull HP and per-room HP and broken flags from the template back onto a ship, matching
    /// rooms by index. If the template holds 3 rooms and the ship has 2, the third entry is
    /// ignored. Rooms past the template's count keep their own values, and max HP values are not
    /// copied.
    /// </summary>
    public static void GetShipStats(ref Ship ship)
    {
        Template temp = PlayerData.GetTempalte(ship.shipGrid.TemplateID);

        // Set Ship Stats
        if (temp != null)
        {
            ship.shipHealth.hp = temp.shipStats.hpHull;
            for (int i = 0; i < temp.shipStats.hpRooms.Count; i++)
            {
                if (i < ship.shipGrid.rooms.Count)
                {
                    ship.shipGrid.rooms[i].roomHealth.hp = temp.shipStats.hpRooms[i];
                    ship.shipGrid.rooms[i].roomHealth.broken = temp.shipStats.brokenRooms[i];
                }
            }
        }
    }

    /// <summary>
    /// Deep copy made by a BinaryFormatter round trip through memory. The whole object graph must
    /// be serializable, and the result shares no references with the input.
    /// </summary>
    public static object DeepClone(object obj)
    {
        object objResult = null;
        using (MemoryStream ms = new MemoryStream())
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, obj);

            ms.Position = 0;
            objResult = bf.Deserialize(ms);
        }
        return objResult;
    }

    /// <summary>
    /// Completion callback for both the cloned owned ship and a fresh hull. It makes the ship the
    /// builder's current ship and binds the menus to it.
    /// </summary>
    public void ShipLoadComplete(Ship ship)
    {
        ShipBuilder.currentShip = ship;
        ship.shipGrid.TemplateID = shipTemplateID;

        shipBuilder.shipBuilderMenu.Init(ship);
        inputPlayer.playerUIManager.saveLoadShip.ship = ShipBuilder.currentShip;

        // Listeners are removed before being added, so reopening the editor does not stack several
        // BuildShip or ExitBuilder calls on one click.
        shipBuilder.shipBuilderMenu.buildShipButton.onClick.RemoveAllListeners();
        shipBuilder.shipBuilderMenu.exitButton.onClick.RemoveAllListeners();

        shipBuilder.shipBuilderMenu.buildShipButton.onClick.AddListener(BuildShip);
        shipBuilder.shipBuilderMenu.exitButton.onClick.AddListener(ExitBuilder);

        // position table
        tableObject.transform.position = new Vector3(ship.shipSizeX * GlobalGrid.tileSize / 2, 0, ship.shipSizeZ * GlobalGrid.tileSize / 2);
        tableObject.transform.localEulerAngles = new Vector3(0, 90, 0);
        tableObject.SetActive(true);
        shipBuilder.enabled = true;
        shipBuilder.shipBuilderMenu.repairUI.amount.value = 100;
        shipBuilder.shipBuilderMenu.repairUI.OnValueChange(100);
    }

    /// <summary>
    /// Restores the inventory snapshot and discards the edited ship, then calls Trigger to hand
    /// control back.
    /// </summary>
    public void ExitBuilder()
    {
        ResetInventory();
        ShipBuilder.currentShip.shipGrid.ClearShip();
        Destroy(ShipBuilder.currentShip.gameObject);
        Trigger(input);
    }

    public void ResetInventory()
    {
        PlayerData.partsInventory = (List<Part>)DeepClone(partsInventory);
    }

    public void BuildShip()
    {
        if (!building)
        {
            if (PlayerData.player.ownedShip != null)
            {
                // The current owned ship is docked before the build order is queued.
                PlayerData.player.ownedShip.Dock(0);
            }
            // building is raised before Trigger, so Trigger cannot reopen the editor. The
            // inventory is not reset here, so parts used by the design stay spent.
            building = true;
            Trigger(input);
            CameraController.highlightFX.enabled = false;
            // Builds the edited ship for the Player faction at shipSpawnPos, with
            // BuildShipComplete as the callback.
            ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderShipyard(ShipBuilder.currentShip, new FactionInstance("Player"), shipSpawnPos.transform.position, shipSpawnPos.transform.rotation, BuildShipComplete));
        }
    }

    public void BuildShipComplete(Ship ship)
    {

        // Set here and again below, so the new ship stays kinematic while it is set up and docked.
        ship.rigid.isKinematic = true;
        // set stats
        GetShipStats(ref ship);

        CameraController.highlightFX.enabled = false;
        ShipBuilder.currentShip = ship;
        ship.shipGrid.TemplateID = shipTemplateID;
        ShipBuilder.currentShip.name = ShipBuilder.currentShip.shipName;
        ShipBuilder.currentShip.rigid.isKinematic = true;
        // The coroutine's first step waits a frame, so the fields set below are in place before
        // docking.
        StartCoroutine(WaitForDock());
        ShipBuilder.currentShip.hangerObject = this;
        ShipBuilder.currentShip.ToggleRoof(Station.StationOclusionState.CharacterInside);

        // copy cargo, then destroy old ship
        if (inputPlayer.ownedShip != null)
        {
            // Cargo moves onto the new ship before the old ship and its physics counterpart are
            // destroyed.
            List<Crate> cargo = inputPlayer.ownedShip.getInventory();
            for (int i = 0; i < cargo.Count; i++)
            {
                ShipBuilder.currentShip.AddItem(cargo[i]);
            }

            Destroy(inputPlayer.ownedShip.physicsShip.gameObject);
            Destroy(inputPlayer.ownedShip.gameObject);
        }
        

        // Only now does the new ship become the player's, and clearing building lets the editor
        // open again.
        inputPlayer.ownedShip = ShipBuilder.currentShip;
        building = false;

        Notifications.instance.CreateNewNotification("shipbuildcomplete", null, "Your ship is ready in the dry dock!", 10);
    }

    /// <summary>
    /// Waits ten frames, then docks whatever ShipBuilder.currentShip is at that moment, with
    /// argument 20.
    /// </summary>
    IEnumerator WaitForDock()
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        ShipBuilder.currentShip.Dock(20);
    }
}
