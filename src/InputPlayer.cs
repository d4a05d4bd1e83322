/*
 * Turns one Rewired player's input into actions for whatever the player currently controls: ship
 * flight and combat, on-foot movement, dialogs, menus, shop and builder screens, or an arcade
 * machine. Update is the per-frame entry point. It handles Escape and the menu hotkeys, detects
 * when the ship mode has just changed, then branches on playerUIManager.currentUI. In ship control
 * it picks throttle, steering, turbo, combat or cargo-scoop helpers from currentMode. After that
 * branch it always refreshes the custom and quest destination aim points and the nearest-lane
 * sensor target, which AutoPilot and the ship sensor read. Start must run first so that player and
 * PlayerData exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;
using System;
using System.Xml.Schema;
using Rewired;
using UnityEngine.Networking;

[Serializable()]
public class InputPlayer : InputObject
{
    /// <summary>
    /// True while a dialog, builder, shop, inventory or arcade UI is active. InputMotion then
    /// passes zero motion, and LateUpdate keeps the torso aimed at the last stored mouse position
    /// instead of the live one.
    /// </summary>
    public bool paused;
    /// <summary>
    /// Index passed to ReInput.players.GetPlayer in Start.
    /// </summary>
    public int PlayerId;
    /// <summary>
    /// Resolved in Start. Update logs an error and does nothing else while this is null.
    /// </summary>
    Rewired.Player player;
    /// <summary>
    /// Colliders from the last box selection. It is reset to an empty array when Mouse0 is pressed
    /// and refilled by SelectInBox on release.
    /// </summary>
    Collider[] selectedItems;

    public Ship ownedShip;
    public ArcadeGame_Main currentMachine;
    public PlayerData playerData;
    /// <summary>
    /// Cooldown for the Use button. Using sets it to 1, and Update subtracts deltaTime and clamps
    /// it to 0..1. Use only fires again once it is back at exactly 0, so about once per second at
    /// most.
    /// </summary>
    float lastUse = 0;

    /// <summary>
    /// Whether the star map object is active. Within this class only SwitchMap writes it, which
    /// keeps the flag and the map object in step.
    /// </summary>
    public bool in_map = false;
    /// <summary>
    /// Whether the in-game menu is open. While true, Use and SwitchMode are skipped, and combat
    /// mode is forced back to Default.
    /// </summary>
    bool in_Menu;
    /// <summary>
    /// Static flags set outside this class. Here, inDialog blocks Escape; inDialog or inSaveMenu
    /// blocks Use and the menu hotkeys; inShop makes CloseMenu close rather than open.
    /// </summary>
    public static bool inShop, inDialog, inSaveMenu;

    /// <summary>
    /// Seconds Mouse0 has been held. Above 0.2 the press counts as a box selection instead of a
    /// click.
    /// </summary>
    float selectDelayTime;

    /// <summary>
    /// While autoPilot is true, every manual ship-control helper returns at once and AutoPilot
    /// drives the ship. mouseAim lets the PID steer toward the mouse whenever the steering axis is
    /// zero.
    /// </summary>
    public bool autoPilot, mouseAim;
    /// <summary>
    /// Cruise control: holds thrust at top speed until a nonzero throttle, KillEngine, docking or
    /// the MaxSpeed toggle clears it.
    /// </summary>
    public bool cruiseControlle;

    Vector3 steerDir;
    float weight;
    /// <summary>
    /// True between ShipFireSide press and release. It is also cleared when Update sees the mode
    /// leave Combat.
    /// </summary>
    bool down;

    /// <summary>
    /// Zero-based index of the weapon group last toggled with a WeaponGroup key. Combat mode
    /// re-activates it every frame while that index is still in range.
    /// </summary>
    int lastSelectedWeaponGroup;

    /// <summary>
    /// The currentMode seen on the previous Update, compared against currentMode to detect a
    /// transition.
    /// </summary>
    ShipMode lastMode;

    /// <summary>
    /// Passed to ToggleCanvas on each F2 press. Because it starts true, the first press passes
    /// false.
    /// </summary>
    private bool toggleUIDisabled = true;

    //autopilot stuff
    private PID rotPid = new PID(1, 2, 2, 0.1f);

    [HideInInspector]
    public Vector3 missionTargetPos;
    [HideInInspector]
    public Vector3 customTargetPos;

    /// <summary>
    /// True when waypoint index 1 of the current sector path is a TransportLane. AutoPilot leaves
    /// the accalerate flag alone only in that case.
    /// </summary>
    bool isNextWaypointTradelane;
    /// <summary>
    /// Sensor target created lazily by UpdateNearestLane. Its position is moved to the closest lane
    /// each frame.
    /// </summary>
    public ShipTarget nearestLane;
    /// <summary>
    /// Replaced on every UpdateNearestLane call with the lanes of the player's current sector.
    /// </summary>
    static List<SceneObjectData> allTransportLanes = new List<SceneObjectData>();

    /// <summary>
    /// Creates fresh PlayerData, resolves the Rewired player from PlayerId, and publishes this
    /// instance as PlayerData.player. The destination and lane updates later read the ship and
    /// character back through that static.
    /// </summary>
    public override void Start()
    {
       
        playerData = new PlayerData();
        playerData.Init();
        player = ReInput.players.GetPlayer(PlayerId);
        PlayerData.player = this;
    }


    /// <summary>
    /// Builds a relative path stamped to the second, so two screenshots taken in the same second
    /// produce the same name.
    /// </summary>
    public static string ScreenShotName()
    {
        return string.Format("ScreenShots/screen_{0}.png", System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    /// <summary>
    /// Maps the Throttle and Strafe axes onto ship thrust. Later checks in the method override
    /// earlier ones in the same frame: KillEngine or docking zeroes thrust after the axis has set
    /// it, and the MaxSpeed toggle runs last.
    /// </summary>
    void ShipThrottleControls()
    {
        float axis = player.GetAxisRaw("Throttle");

        // This runs before the autopilot early return, so full reverse or KillEngine always gives
        // control back to the player.
        if (axis == -1 || player.GetButtonDown("KillEngine"))
        {
            autoPilot = false;
        }

        if (autoPilot)
            return;

        if (!ship.boost)
        {
            // With cruise control on and the stick centred, thrust is left at whatever it was. Any
            // nonzero axis cancels cruise control and scales top speed; for example, axis 0.5 with
            // topSpeed 40 gives thrust 20.
            if(axis != 0 || !cruiseControlle)
            {
                cruiseControlle = false;
                ship.thrust = axis * ship.stats.topSpeed;
            }

           
        }
        // Full reverse also clears the accalerate flag, as AutoPilot does when the next waypoint
        // is not a lane.
        if(axis == -1)
        {
            ship.physicsShip.accalerate = false;
        }
        // A pulse boost suppresses strafing. Otherwise the Strafe axis is scaled by sideTopSpeed,
        // the same way throttle is scaled by topSpeed.
        if(ship.boost&& ship.boostType == EngineObject.BoostType.Pulse)
        {
            ship.sideThrust = 0;
        }
        else
        ship.sideThrust = player.GetAxisRaw("Strafe") * ship.stats.sideTopSpeed;

        // Placed after the axis handling so that stopping wins over any thrust set above in this
        // frame.
        if (player.GetButtonDown("KillEngine") || ship.docked)
        {
            ship.thrust = 0;
            ship.physicsShip.accalerate = false;
            cruiseControlle = false;
            autoPilot = false;
        }

        // Because this runs after the axis block, turning cruise control on always leaves thrust
        // at top speed for that frame.
        if (player.GetButtonDown("MaxSpeed"))
        {
            cruiseControlle = !cruiseControlle;
            if (cruiseControlle)
                ship.thrust = ship.stats.topSpeed;
            else
                ship.thrust = 0;
        }
        if (player.GetButtonDown("InertiaDampeners"))
        {
            ship.inertiaDampeners = !ship.inertiaDampeners;
        }
    }

    /// <summary>
    /// On press, every boost type calls Boost(false). For Normal engines, holding keeps calling
    /// Boost(false) every frame. Release calls Boost(true), the same call the cruise modes make
    /// while ship.boost is set, and clears the selection drawing.
    /// </summary>
    void ShipTurboControls()
    {
        if (autoPilot)
            return;

        if (player.GetButtonDown("Turbo"))
        {
            ship.Boost(false);
        }
        if (ship.boostType == EngineObject.BoostType.Normal)
        {
            if (player.GetButton("Turbo"))
            {
                ship.Boost(false);
            }      
            if (player.GetButtonUp("Turbo"))
            {
                ship.Boost(true);
               
                playerUIManager.shipUI.StopDrawing();
            }
        }
    }

    /// <summary>
    /// When a custom destination is active, the ship steers toward customTargetPos and sets
    /// steerOverride. Update clears steerOverride at the start of each ship frame, so the override
    /// lasts only while autopilot keeps running. In debug mode with no destination, a random path
    /// is requested and followed on later frames. With neither, autopilot switches itself off.
    /// AvoidObject runs in every branch.
    /// </summary>
    void AutoPilot()
    {
        if (PlayerData.customDestination != null && PlayerData.customDestination.CurrentDestination != null)
        {
            AIShipModules.SteerPhysicsShip((customTargetPos - ship.transform.position).normalized, 0, ship.physicsShip);

            float distToTarget = Vector3.Distance(customTargetPos, ship.transform.position);
            ship.physicsShip.steerOverride = true;
           
            // Beyond 1000 units cruise mode charges; closer in, cruise is reset and the ship flies
            // at top speed. A target 1500 away therefore charges, and one 800 away uses normal
            // thrust.
            if (distToTarget > 1000)
            {
                ship.ChargeCruiseMode();
            }
            else
            {
                ship.ResetCruiseMode();
                ship.thrust = ship.stats.topSpeed;
            }


            // Acceleration is only left on when the next waypoint is a transport lane.
            if (!isNextWaypointTradelane)
            {
                ship.physicsShip.accalerate = false;
            }
        }
        else if (DebugConsole.debugMode)
        {
            // The integer overload of Random.Range excludes its upper bound, so x and z fall in
            // -10000..9999 on the sector plane.
            Vector3 randomPos= new Vector3(UnityEngine.Random.Range(-10000 ,  10000) , 0,UnityEngine.Random.Range(-10000, 10000));
            
            Destination newDestination = new Destination();

            newDestination.destination = randomPos;
            // The upper bound is exclusive here too, so the index always falls within tradeHubs.
            newDestination.destinationSector = GameData.universeData.tradeHubs[UnityEngine.Random.Range(0, GameData.universeData.tradeHubs.Count)].starID;
            newDestination.hasDestination = true;
            newDestination.inStation = false;
         
            PlayerData.customDestination.GetPath(newDestination, PlayerData.SectorID, PlayerData.player.character);
        }
        else
        {
            currentMode = ShipMode.Default;
            autoPilot = false;
        }
       
        AvoidObject();
    }

    /// <summary>
    /// Runs the obstacle raycast sweep except while the ship is inside a transport lane.
    /// </summary>
    void AvoidObject()
    {
        if (ship.physicsShip.inTransportLane)
            return;
        AIShipModules.RaycastSweep(ship);
     
    }

    /// <summary>
    /// Torque comes from the steering axis, or is zeroed during a pulse boost. Mouse aim only adds
    /// PID torque when the player is not steering by hand.
    /// </summary>
    void ShipMovementControls()
    {
        if (autoPilot)
            return;

        if(ship.boost&& ship.boostType == EngineObject.BoostType.Pulse)
        {
            ship.torque = 0;
        }
        else
        ship.torque = player.GetAxisRaw("Stearing");

        if (mouseAim)
        {
            // heading points from the mouse toward the ship. Its dot product with the ship's right
            // vector lies in -1..1. For example, a mouse directly to the ship's right gives
            // heading along -right and a dot of -1; a mouse straight ahead or behind gives 0.
            Vector3 heading = ship.transform.position - mousePos;

            heading.Normalize();

            float signedAngle = Vector3.Dot(ship.transform.right, heading); ;

            // The PID is asked to drive that sideways measure toward 0.
            if(ship.torque == 0)
                ship.torque = rotPid.calcPID(signedAngle, 0);

        }

    }

    /// <summary>
    /// All firing is skipped while the mouse is over any UI button. Holding ShipFireSide aims one
    /// broadside at the mouse; releasing it fires once more; ShipFireAll fires with the all flag
    /// every frame it is held.
    /// </summary>
    void ShipCombatControls()
    {
        if (autoPilot)
            return;

        if (!ConvoyUIEvents.mouseOverAnyButton)
        {
            if (player.GetButtonDown("ShipFireSide"))
            {
                down = true;
            }

            if (down)
            {
                // The aim vector is flattened to the XZ plane, then rotated by the negative ship
                // yaw so that it is expressed relative to the ship's heading.
                aimDir = (mousePos - ship.transform.position);
                aimDir.y = 0;
                aimDir.Normalize();

                aimDir = Quaternion.AngleAxis(-ship.transform.eulerAngles.y, Vector3.up) * aimDir;
                // Local yaw is sorted into 90-degree sectors centred on each side, tested in
                // order. Mouse dead ahead gives yaw 0 (Forward); directly right gives 90 (Right).
                // A boundary value such as 45 matches the first test that accepts it, so it goes
                // to Forward.
                y = Quaternion.LookRotation(aimDir).eulerAngles.y;
                if (y >= 315 || y <= 45)
                {
                    side = ShipBasic.ShipGunsSide.Forward;
                }
                else if (y >= 45 && y <= 135)
                {
                    side = ShipBasic.ShipGunsSide.Right;
                }
                else if (y >= 135 && y <= 225)
                {
                    side = ShipBasic.ShipGunsSide.Back;
                }
                else if (y >= 225 && y <= 315)
                {
                    side = ShipBasic.ShipGunsSide.Left;
                }
                else
                {
                    side = ShipBasic.ShipGunsSide.None;
                }

                ship.SetWeaponAimPos(mousePos, side);

                //fire side =fire first found weapon group?
                for (int i = 0; i < ship.shipGrid.weaponGroups.Count; i++)
                {

                    if (ship.shipGrid.weaponGroups[i].active)
                    {
                        if (ship.shipGrid.weaponGroups[i].weapons[0].weapontype == WeaponType.Ammo)
                        {
                            ship.FireWeapons(CameraController.mousePos, false);
                            break;
                        }
                    }

                }
            }
            else
            {
                // Without side fire held, guns track the mouse in all directions.
                ship.SetWeaponAimPos(mousePos, ShipBasic.ShipGunsSide.Omni);
            }

            // Release fires again and ends the held state, even if the press began while the mouse
            // was over a button.
            if (player.GetButtonUp("ShipFireSide"))
            {
                ship.FireWeapons(CameraController.mousePos, false);
                down = false;
            }

            if (player.GetButton("ShipFireAll"))
            {
                ship.FireWeapons(CameraController.mousePos, true);
            }

        }
    }

    /// <summary>
    /// Box-selects cargo with Mouse0. Press stores the world start point; hold accumulates time and
    /// draws the rectangle once past 0.2 s; release stops drawing and selects only if the hold
    /// exceeded 0.2 s. A quick click therefore selects nothing here.
    /// </summary>
    void ShipCargoScoopControls()
    {
        if (autoPilot)
            return;

        if (player.GetButtonDown("Mouse0"))
        {
            selectDelayTime = 0;
            startSelectPos = CameraController.GetRayMouseToWorld();
            selectedItems = new Collider[0];
        }
        if (player.GetButton("Mouse0"))
        {
            selectDelayTime += Time.deltaTime;

            if (selectDelayTime > 0.2f)
            {
                playerUIManager.shipUI.DrawSelection(player.controllers.Mouse.screenPosition);
            }

            // Called every held frame with the start point projected to the screen again, so the
            // rectangle's anchor stays on the same world spot while the camera moves.
            playerUIManager.shipUI.StartDrawSelection(CameraController.cam.WorldToScreenPoint(startSelectPos));

        }

        if (player.GetButtonUp("Mouse0"))
        {

            playerUIManager.shipUI.StopDrawing();

            if (selectDelayTime > 0.2f)
                SelectItems();

            // Reset on release so the next press starts from zero even if the press handler is
            // missed.
            selectDelayTime = 0;
        }

    }

    /// <summary>
    /// Called every ship frame from Update unless a menu is open or the mode is Coms. It handles
    /// mode switching and the side effects of being in a mode. Among CombatMode press, CruiseMode
    /// hold and DockingMode press, only one acts per frame, in that order. CruiseMode release is
    /// checked separately.
    /// </summary>
    public void SwitchMode()
    {
        // Cleared first, so the charge text only stays visible while CruiseMode is held and the
        // speed requirement is met.
        playerUIManager.shipUI.CruiseLoadText.text = string.Empty;
        // Switching out of Docking while still docked releases the docking lock and turns the
        // light off.
        if (currentMode != ShipMode.Docking && ship.docked)
        {
            ship.UnLockDocking(false);
            ship.ChangeDockingLight(Color.clear, false);
        }
        // This runs every frame outside Combat, so weapon groups toggled in other modes are
        // switched off again on the next frame. Combat's re-activation in Update only holds while
        // in Combat.
        if (currentMode != ShipMode.Combat)
        {
            for (int i = 0; i < ship.shipGrid.weaponGroups.Count; i++)
            {
                ship.shipGrid.weaponGroups[i].active = false;
            }
        }

        // Speed colour priority is boost, then cruise, then standard.
        if (ship.boost)
        {
            playerUIManager.shipUI.currentColor = playerUIManager.shipUI.boostingSpeedColor;
        }
        else if (currentMode == ShipMode.Cruise)
        {
            playerUIManager.shipUI.currentColor = playerUIManager.shipUI.cruiseSpeedColor;
        }
        else
        {
            playerUIManager.shipUI.currentColor = playerUIManager.shipUI.standardSpeedColor;
        }

        if (player.GetButtonUp("CruiseMode"))
        {
            ship.ResetCruiseMode();
            autoPilot = false;
        }
       
        if (player.GetButtonDown("CombatMode"))
        {
            if (currentMode != ShipMode.Combat)
            {
                currentMode = ShipMode.Combat;
                playerUIManager.shipUI.StopDrawing();
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnCombatMode);
                ConvoyUIEvents.mouseOverAnyButton = false;
            }
            else
            {
                currentMode = ShipMode.Default;
            }

            autoPilot = false;
        }
        else if (player.GetButton("CruiseMode"))
        {
            ship.thrust = ship.stats.topSpeed;
            // Speed is rounded to two decimals before the comparison. ChargeCruiseMode is only
            // called, and charge only advances, once that minimum is reached.
            if (Math.Round(ship.rigid.velocity.magnitude, 2) >= ship.stats.cruiseModeSpeedMin)
            {
                // The returned charge is rounded for display; for example 47.6 shows as "Cruise
                // Charge: 48 %".
                playerUIManager.shipUI.CruiseLoadText.text = "Cruise Charge: " + Mathf.Round(ship.ChargeCruiseMode()) + " %";
            }

            autoPilot = false;
            ship.inertiaDampeners = true;
        }
        else if (player.GetButtonDown("DockingMode"))
        {
            if (currentMode != ShipMode.Docking)
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnDockingMode);
                currentMode = ShipMode.Docking;
            }
            else
            {
                currentMode = ShipMode.Default;
                ship.ChangeDockingLight(Color.clear, false);
            }
            autoPilot = false;
            ship.inertiaDampeners = true;
        }

    }

    /// <summary>
    /// Toggles rather than only closing. If a menu or shop is open, it closes the map too and then
    /// closes the menu; otherwise it opens the menu. Escape calls it once no popup is left to
    /// close.
    /// </summary>
    public void CloseMenu()
    {
        if (in_Menu || inShop)
        {
            if (in_map)
                SwitchMap(false);

            in_Menu = false;
            playerUIManager.OpenMenu(in_Menu);
        }
        else
        {
            in_Menu = true;
            playerUIManager.OpenMenu(in_Menu);
        }
    }

    /// <summary>
    /// Refreshes the on-foot path first, even without a ship. With a ship, it derives
    /// customTargetPos from the current sector path and clears the custom destination once the
    /// character reaches it.
    /// </summary>
    void UpdateCustomDestination()
    {
        PlayerData.customDestination.UpdateCurrentSectorPath(character, character.navAgentCustom, character.inRamp);

        if (PlayerData.player.ownedShip == null)
            return;

        if (PlayerData.customDestination != null)
        {
            if (PlayerData.customDestination.CurrentDestination != null)
            {
                if (PlayerData.customDestination.completePath.Count > 0 && PlayerData.customDestination.completePath[0].waypoints.Count > 1)
                {
                    Vector3 currentResultPos = Vector3.zero;
                    Vector3 currentPos = Vector3.zero;

                    int previousWaypointsCount = 0;

                    // Mathf.Clamp(count, 0, 3) caps the loop so it never reads beyond index 2.
                    for (int i = 1; i < Mathf.Clamp(PlayerData.customDestination.completePath[0].waypoints.Count, 0, 3); i++)
                    {
                        // A waypoint that has a successor resolves its point through GetPosition
                        // with the next waypoint's position; the last one uses its raw position.
                        if (PlayerData.customDestination.completePath[0].waypoints.Count > i + 1)
                        {
                            currentResultPos = PlayerData.customDestination.completePath[0].waypoints[i].GetPosition(PlayerData.customDestination.completePath[0].waypoints[i + 1].position);
                        }
                        else
                        {
                            currentResultPos = PlayerData.customDestination.completePath[0].waypoints[i].position;
                        }


                        // With exactly two waypoints, the single candidate always counts.
                        // Otherwise waypoints within 300 units of the ship are left out of the
                        // average.
                        if (PlayerData.customDestination.completePath[0].waypoints.Count == 2 || Vector3.Distance(currentResultPos, ownedShip.transform.position) > 300)
                        {
                            currentPos += currentResultPos;
                            previousWaypointsCount++;
                        }
                    }

                    // This is the average of the qualifying waypoints among indices 1 and 2, so
                    // the autopilot aims between the next two waypoints instead of at one corner.
                    // For example, waypoints at (0,0,1000) and (1000,0,1000) give a target of
                    // (500,0,1000). If both are within 300 units, it aims at the last one.
                    customTargetPos = previousWaypointsCount > 0 ? currentPos / previousWaypointsCount : currentResultPos;

                    // Read by AutoPilot to decide whether to clear the accalerate flag.
                    if (PlayerData.customDestination.completePath[0].waypoints.Count > 1 && PlayerData.customDestination.completePath[0].waypoints[1].type == SceneObject.Types.TransportLane)
                    {
                        isNextWaypointTradelane = true;
                    }
                    else
                    {
                        isNextWaypointTradelane = false;

                    }

                }
                else
                {
                    customTargetPos = Vector3.zero;
                }





                // Arrival is checked only in the destination's own sector.
                if (PlayerData.customDestination.CurrentDestination.destinationSector == PlayerData.SectorID)
                {
                    if (!PlayerData.customDestination.CurrentDestination.inStation)
                    {
                        // Open-space destinations count as reached within 100 units of the
                        // character.
                        if (Vector3.Distance(PlayerData.customDestination.CurrentDestination.destination, character.transform.position) < 100)
                        {
                            Notifications.instance.CreateNewNotification("Custom Destination Reached", null, "Custom destination reached", 10f);

                            PlayerData.customDestination.Clear();

                        }
                    }
                    else
                    {

                        // Station destinations are stored relative to the station, so the station
                        // position is added, and a tighter 20-unit radius applies. Nothing is
                        // checked while currentStation is null.
                        if (PlayerData.currentStation != null)
                            if (Vector3.Distance(PlayerData.customDestination.CurrentDestination.destination + PlayerData.currentStation.position, character.transform.position) < 20)
                            {
                                Notifications.instance.CreateNewNotification("Custom Destination Reached", null, "Custom destination reached", 10f);

                                PlayerData.customDestination.Clear();

                            }
                    }
                }
              
            }
            else
            {
                customTargetPos = Vector3.zero;
            }
        }
    }


   
    /// <summary>
    /// Works the same way as UpdateCustomDestination but writes missionTargetPos and does not track
    /// transport lanes. Arrival uses each destination's own onDestinationRange in place of the
    /// fixed 100 and 20 units, and then invokes its callback.
    /// </summary>
    void UpdateQuestDestination()
    {
       
        PlayerData.questDestination.UpdateCurrentSectorPath(character, character.navAgentQuest, character.inRamp);

        if (PlayerData.player.ownedShip == null)
            return;

        if (PlayerData.questDestination != null)
        {
            if (PlayerData.questDestination.CurrentDestination != null)
            {
                if (PlayerData.questDestination.completePath.Count > 0 && PlayerData.questDestination.completePath[0].waypoints.Count > 1)
                {
                    Vector3 currentResultPos = Vector3.zero;
                    Vector3 currentPos = Vector3.zero;

                    int previousWaypointsCount = 0;

                    for (int i = 1; i < Mathf.Clamp(PlayerData.questDestination.completePath[0].waypoints.Count, 0, 3); i++)
                    {
                        if (PlayerData.questDestination.completePath[0].waypoints.Count > i + 1)
                        {
                            currentResultPos = PlayerData.questDestination.completePath[0].waypoints[i].GetPosition(PlayerData.questDestination.completePath[0].waypoints[i + 1].position);
                        }
                        else
                        {
                            currentResultPos = PlayerData.questDestination.completePath[0].waypoints[i].position;
                        }

                        if (PlayerData.questDestination.completePath[0].waypoints.Count == 2 || Vector3.Distance(currentResultPos, ownedShip.transform.position) > 300)
                        {
                            currentPos += currentResultPos;
                            previousWaypointsCount++;
                        }
                    }

                    missionTargetPos = previousWaypointsCount > 0 ? currentPos / previousWaypointsCount : currentResultPos;
                }
                else
                {
                    missionTargetPos = Vector3.zero;
                }


                if (PlayerData.questDestination.CurrentDestination.destinationSector == PlayerData.SectorID)
                {
                    if (!PlayerData.questDestination.CurrentDestination.inStation)
                    {
                        if (Vector3.Distance(PlayerData.questDestination.CurrentDestination.destination, character.transform.position) < PlayerData.questDestination.CurrentDestination.onDestinationRange)
                        {
                            // The destination is kept in a local before Clear so its callback can
                            // still run afterward. Because the callback runs after clearing, any
                            // new quest destination it sets is not wiped by this Clear.
                            Destination tempDest = PlayerData.questDestination.CurrentDestination;
                            PlayerData.questDestination.Clear();
                            if (tempDest.onDestinationReached != null)
                                tempDest.onDestinationReached();
                        }
                    }
                    else
                    {
                        if (PlayerData.currentStation != null)
                            if (Vector3.Distance(PlayerData.questDestination.CurrentDestination.destination + PlayerData.currentStation.position, character.transform.position) < PlayerData.questDestination.CurrentDestination.onDestinationRange)
                            {
                                Destination tempDest = PlayerData.questDestination.CurrentDestination;
                                PlayerData.questDestination.Clear();
                                if (tempDest.onDestinationReached != null)
                                    tempDest.onDestinationReached();
                            }
                    }
                }
            }
            else
            {
                missionTargetPos = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Finds the transport lane in the current sector that is nearest the owned ship, points the
    /// nearestLane sensor target at it, and adds it to the sensor. If the sector has none, it asks
    /// the sensor to remove target 1.
    /// </summary>
    void UpdateNearestLane()
    {
      
        if (PlayerData.player == null || PlayerData.player.ownedShip == null)
            return;

        if (nearestLane == null)
        {
            nearestLane = new ShipTarget("Nearest Transport Lane", Vector3.zero, 1,false,Color.white, false);
        }
        allTransportLanes = GameData.universeData.sectors[PlayerData.SectorID].GetSceneObject(SceneObject.Types.TransportLane);

        // A sentinel distance. Any lane closer than it replaces the target; for lanes 500 and 2000
        // away, the 500 one wins. If no lane beats it, including an empty list, the sentinel
        // survives and the removal branch runs.
        float currentDistance = 9999999f;
        for (int i = 0; i < allTransportLanes.Count; i++)
        {
            float dist = Vector3.Distance(allTransportLanes[i].position, PlayerData.player.ownedShip.transform.position);
            if (dist < currentDistance)
            {
                nearestLane.position = allTransportLanes[i].position;
                currentDistance = dist;
            }
        }

        if (currentDistance < 9999999f)
        {
            PlayerData.player.ownedShip.sensor.AddCustomtarget(nearestLane);
        }
        else if (currentDistance == 9999999f)
        {
            PlayerData.player.ownedShip.sensor.RemoveCustomTarget(1);
        }
    }

    /// <summary>
    /// Runs only in debug mode. Time-scale keys, canvas toggle and cinematic-camera keys all act on
    /// key-down of this frame, except F7, which is a hold.
    /// </summary>
    public void CinematicControlles()
    {
        
        if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Steps are 0.1 and clamped to 0..1, so these keys can slow time but never speed it
            // past normal; for example 1.0 minus one step gives 0.9.
            Time.timeScale += 0.1f;
            Time.timeScale = Mathf.Clamp01(Time.timeScale);
        }

        if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            Time.timeScale -= 0.1f;
            Time.timeScale = Mathf.Clamp01(Time.timeScale);
        }

        if (Input.GetKeyDown(KeyCode.F2))
        {
           
            toggleUIDisabled = !toggleUIDisabled;
            PlayerUIManager.playerUIManager.ToggleCanvas(toggleUIDisabled);
        }

        if (Input.GetKeyDown(KeyCode.F3))
        {
            CinematicCamController.instance.Toggle(!CinematicCamController.instance.gameObject.activeSelf, player);
        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            if (CinematicCamController.instance.transform.parent != PlayerData.player.character.transform)
            {
                CinematicCamController.instance.transform.SetParent(PlayerData.player.character.transform);
            }
            else
            {
               
                CinematicCamController.instance.transform.SetParent(null);
            }
           
        }

        if (Input.GetKeyDown(KeyCode.F5))
        {
            CinematicCamController.instance.dampedMovement = !CinematicCamController.instance.dampedMovement;
           
        }

        if (Input.GetKeyDown(KeyCode.F6))
        {
            CinematicCamController.instance.ToggleOrbitMode();
          
        }

        // Holding F7 pins time scale at 0.2 each frame; release restores 1, whatever the scale was
        // before.
        if (Input.GetKey(KeyCode.F7))
        {
            Time.timeScale = 0.2f;

           
        }

        if(Input.GetKeyUp(KeyCode.F7))
            Time.timeScale = 1f;

        if (Input.GetKeyDown(KeyCode.F8))
        {
            // Acts as a pause toggle: any scale of 0.1 or more becomes 0, and anything lower
            // becomes 1.
            if (Time.timeScale >= 0.1f)
            {
                Time.timeScale = 0f;

            }
            else
            {
                Time.timeScale = 1f;
            }
        }

    }
    public override void Update()
    {
        // Without a resolved Rewired player, nothing else runs, and the error repeats every frame.
        if (player == null)
        {
            Debug.LogError("No Input!!");
            return;
        }

        // All input is ignored during a save load.
        if (SaveLoadGame.loading)
            return;

        if (!inDialog && player.GetButtonDown("Escape"))
        {
            // Closes the first active popup in array order and returns from the whole Update, so
            // one Escape press closes one popup and skips the rest of that frame's input.
            for (int i = 0; i < playerUIManager.popupWindows.Length; i++)
            {
                if (playerUIManager.popupWindows[i].activeSelf)
                {
                    playerUIManager.popupWindows[i].SetActive(false);
                    return;
                }
            }
            CloseMenu();
        }

        if (!inSaveMenu && !inDialog)
        {
            // Use needs the cooldown back at 0 and no map or menu open.
            if (player.GetButtonDown("Use") && lastUse == 0 && !in_map && !in_Menu)
            {
                lastUse = 1;
                character.UseObject(this);
            }

            // Menu hotkeys share one pattern, each with its tab number: close the map, then open
            // the menu on that tab if it is closed, switch to it if another tab is showing, or
            // close the menu if that tab is already showing.
            if (player.GetButtonDown("OpenInventory"))
            {
                if (in_map)
                    SwitchMap(false);

                if (!in_Menu)
                {
                    in_Menu = true;
                    playerUIManager.OpenMenu(in_Menu, 1);
                }
                else
                {
                    if (playerUIManager.ingameMenu.openTab != 1)
                    {
                        in_Menu = true;
                        playerUIManager.OpenMenu(in_Menu, 1);
                    }
                    else
                    {
                        in_Menu = false;
                        playerUIManager.OpenMenu(in_Menu, 1);
                    }

                }
            }

            // Design hotkey, tab 2, same pattern as inventory.
            if (player.GetButtonDown("OpenDesign"))
            {
                if (in_map)
                    SwitchMap(false);

                if (!in_Menu)
                {
                    in_Menu = true;
                    playerUIManager.OpenMenu(in_Menu, 2);
                }
                else
                {

                    if (playerUIManager.ingameMenu.openTab != 2)
                    {
                        in_Menu = true;
                        playerUIManager.OpenMenu(in_Menu, 2);
                    }
                    else
                    {
                        in_Menu = false;
                        playerUIManager.OpenMenu(in_Menu, 2);
                    }

                }
            }

            // Map hotkey, tab 3. The Dash handler below uses this tab to reach the full star map.
            if (player.GetButtonDown("OpenMap"))
            {
                if (in_map)
                    SwitchMap(false);

                if (!in_Menu)
                {
                    in_Menu = true;
                    playerUIManager.OpenMenu(in_Menu, 3);
                }
                else
                {
                    if (playerUIManager.ingameMenu.openTab != 3)
                    {
                        in_Menu = true;
                        playerUIManager.OpenMenu(in_Menu, 3);
                    }
                    else
                    {
                        in_Menu = false;
                        playerUIManager.OpenMenu(in_Menu, 3);
                    }

                }
            }

            if (player.GetButtonDown("OpenJournal"))
            {
                if (in_map)
                    SwitchMap(false);

                if (!in_Menu)
                {
                    in_Menu = true;
                    playerUIManager.OpenMenu(in_Menu, 4);
                }
                else
                {
                    if (playerUIManager.ingameMenu.openTab != 4)
                    {
                        in_Menu = true;
                        playerUIManager.OpenMenu(in_Menu, 4);
                    }
                    else
                    {
                        in_Menu = false;
                        playerUIManager.OpenMenu(in_Menu, 4);
                    }

                }
            }

            // With the menu on tab 3, Dash swaps between that menu tab and the full star map,
            // switching the active UI to match.
            if (player.GetButtonDown("Dash"))
            {
                if (in_Menu)
                {
                    if (playerUIManager.ingameMenu.openTab == 3)
                    {
                        if (!in_map)
                        {
                            playerUIManager.OpenMenu(false, 3, true);
                            SwitchMap(true);
                            playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.Starmap);
                        }
                        else
                        {
                            playerUIManager.OpenMenu(true, 3);
                            SwitchMap(false);
                            playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.Menu);
                        }
                    }
                }
            }
        }

        // Keeps the cursor inside the window only while the application has focus.
        if (Application.isFocused)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
            Cursor.lockState = CursorLockMode.None;
    
        if (DebugConsole.debugMode)
        {
            CinematicControlles();
        }

                #region Ship/Combat Controlls
       

        // Runs once per mode change. Leaving Combat returns every weapon to its idle pose, resets
        // aiming to all directions and clears the held side-fire state. Every change also resets
        // the UI event state.
        if (lastMode != currentMode)
        {
            if (lastMode == ShipMode.Combat)
            {
                if (ship != null)
                {
                    for (int i = 0; i < ship.shipGrid.rooms.Count; i++)
                    {
                        if (ship.shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Weapons))
                        {
                            for (int j = 0; j < ship.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons).Count; j++)
                            {
                                WeaponObject t = (WeaponObject)ship.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons)[j];
                                t.activated = false;
                                t.setIdlePos();
                            }
                        }
                    }

                    ship.SetWeaponAimPos(mousePos, ShipBasic.ShipGunsSide.Omni);
                }
                down = false;
            }

            playerUIManager.OnUIEvent(ConvoyUIEvents.EventType.None);

            lastMode = currentMode;
        }
     

        if (ship != null)
        {
            if (Notifications.ship != ship)
            {
                Notifications.ship = ship;
            }
        }

        // Cooldown decay for Use. The clamp stops it going below 0, so the equality check above
        // can succeed.
        lastUse -= Time.deltaTime;
        lastUse = Mathf.Clamp01(lastUse);

        if (in_map )
        {
            // While the map is open, any mouse button not over UI closes the open star-system
            // submenu.
            if (((Rewired.Controller)player.controllers.Mouse).GetAnyButton() && !CameraController.MouseIsOverUI)
            {
                StarSystem.starsystem.UIcanvas.openSubMenu(-1);
            }
        }

        // Perspective-corrected mouse point shared by ship aiming and mouse steering. InputMotion
        // overwrites it with CameraController.mousePos in the on-foot modes.
        mousePos = CameraController.lateMousePos + CameraController.PerspectiveCorrection(1.5f, CameraController.lateMousePos);
        switch (playerUIManager.currentUI)
        {
            case PlayerUIManager.ActiveUI.Menu:
           
                if (CameraController.MouseIsOverUI)
                {
                    LocalMap.zoomDir = (int)player.GetAxis("Scroll");
                    StationMap.zoomDir = (int)player.GetAxis("Scroll");
                }
                
                break;
            case PlayerUIManager.ActiveUI.Starmap:
           
                if (CameraController.MouseIsOverUI)
                {
                    LocalMap.zoomDir = (int)player.GetAxis("Scroll");
                    StationMap.zoomDir = (int)player.GetAxis("Scroll");
                }

                break;
            case PlayerUIManager.ActiveUI.ShipUI:
          
                // Reset each ship frame. AutoPilot sets steerOverride again later in the same
                // frame when it is active.
                paused = false;
                ship.physicsShip.steerOverride = false;

                #region MapInput

                if (CameraController.MouseIsOverUI)
                {
                    LocalMap.zoomDir = (int)player.GetAxis("Scroll");
                    StationMap.zoomDir = (int)player.GetAxis("Scroll");
                }

                #endregion

                if (ship != null)
                {
                    if(!ship.physicsShip.inTransportLane)
                    {
                        // In Cruise mode outside a lane, thrust is fixed here before the mode
                        // switch: 300 for Cruise-type engines, 150 otherwise.
                        if (currentMode == ShipMode.Cruise)
                        {
                            if(ship.boostType == EngineObject.BoostType.Cruise)
                            ship.thrust = 300;
                            else
                                ship.thrust = 150;
                        }
                    }

                    #region NormalControls
                    // Zeroed every frame, so strafing only holds in modes that call
                    // ShipThrottleControls afterward (Coms, Default, Combat, Docking).
                    ship.sideThrust = 0;

                    if (player.GetButtonDown("MouseAim"))
                    {
                        mouseAim = !mouseAim;
                    }

                    // Turning autopilot on requires a current custom destination; otherwise it
                    // reverts at once with a notification. Cruise control is dropped either way.
                    if (player.GetButtonDown("AutoPilot"))
                    {
                        autoPilot = !autoPilot;
                        cruiseControlle = false;
                        ship.inertiaDampeners = true;

                        if(autoPilot)
                        {
                            if(PlayerData.customDestination == null || PlayerData.customDestination.CurrentDestination == null)
                            {
                                Notifications.instance.CreateNewNotification("No destination selected!",null, "No destination selected!", 6f);
                                autoPilot = false;
                            }
                        }
                    }


                    if (autoPilot)
                    {
                        AutoPilot();
                    }

                    if (currentMode == ShipMode.Cruise)
                    {
                        CameraController.noFollowMouse = false;
                    }
                    else
                    {
                        CameraController.noFollowMouse = false;
                    }

                    if (!CameraController.MouseIsOverUI)
                    {
                        CameraController.zoomDir = -(int)player.GetAxis("Scroll");

                        if (player.GetButtonDown("ZoomMinMAx"))
                        {
                            CameraController.cameraController.SetMinMaxZoom();
                        }
                    }
                    // SwitchMode is skipped while a menu is open or in Coms mode. An open menu
                    // also forces Combat back to Default.
                    if (!in_Menu)
                    {
                        if (this.currentMode != ShipMode.Coms)
                            SwitchMode();
                    }
                    else if (currentMode == ShipMode.Combat)
                        currentMode = ShipMode.Default;

                    if (player.GetButtonDown("ToggleMouseLook"))
                    {
                        CameraController.camLook = !CameraController.camLook;
                    }
                    #endregion
                   
                    
                    #region ModeControls

                    switch (currentMode)
                    {

                        case ShipMode.Coms:
                            ShipThrottleControls();
                            ShipMovementControls();


                            // Dialog keys are numbered from 1 and map to button index i-1. Only
                            // interactable, enabled buttons are clicked.
                            for (int i = 1; i < playerUIManager.shipDialogUI.currentButtons.Count + 1; i++)
                            {
                                if (player.GetButtonDown("Dialog" + i.ToString()))
                                {
                                    if (playerUIManager.shipDialogUI.currentButtons[i - 1].interactable && playerUIManager.shipDialogUI.currentButtons[i - 1].enabled)
                                    {
                                        playerUIManager.shipDialogUI.currentButtons[i - 1].onClick.Invoke();
                                    }

                                }
                            }

                            // In Coms, CombatMode clicks the power-up-weapons dialog button when
                            // it is shown, rather than switching modes.
                            if (player.GetButtonDown("CombatMode"))
                            {
                               
                                if(playerUIManager.shipDialogUI.powerUpWeaponsButton.gameObject.activeSelf)
                                {
                                    playerUIManager.shipDialogUI.powerUpWeaponsButton.onClick.Invoke();
                                }
                            }
                            break;
                        case ShipMode.Default:
                            ShipThrottleControls();
                            ShipMovementControls();
                            ShipTurboControls();
                            ShipCargoScoopControls();
                            break;
                        case ShipMode.Combat://when controlling ship

                            // Re-enables the remembered group every frame, because SwitchMode
                            // deactivates all groups whenever the ship is outside Combat.
                            if (lastSelectedWeaponGroup < ship.shipGrid.weaponGroups.Count)
                            {
                                ship.shipGrid.weaponGroups[lastSelectedWeaponGroup].active = true;
                            }
                           
                            ShipThrottleControls();
                            ShipMovementControls();
                            ShipTurboControls();
                            ShipCombatControls();
                            break;
                            #region Cruise and CruiseCharge

                        // While charging, any active boost is ended with thrust capped at top
                        // speed, and torque is zeroed so the ship cannot turn.
                        case ShipMode.CruiseCharge:
                            if (ship.boost)
                            {
                                ship.Boost(true);
                                if (ship.thrust > ship.stats.topSpeed)
                                {
                                    ship.thrust = ship.stats.topSpeed;
                                    
                                }
                              
                                playerUIManager.shipUI.StopDrawing();
                            }
                                

                            ship.torque = 0; ;
                            break;
                        // Cruise allows steering but no throttle control. Any reverse throttle or
                        // KillEngine drops back to Default with zero thrust.
                        case ShipMode.Cruise:
                            if (ship.boost)
                            {
                                ship.Boost(true);
                                if (ship.thrust > ship.stats.topSpeed)
                                {
                                    ship.thrust = ship.stats.topSpeed;
                                }
                                playerUIManager.shipUI.StopDrawing();
                            }
                               

                            ShipMovementControls();
                            if (player.GetAxisRaw("Throttle") < 0)
                            {
                                currentMode = ShipMode.Default;
                                ship.thrust = 0;
                                autoPilot = false;

                            }

                            if (player.GetButtonDown("KillEngine"))
                            {
                                currentMode = ShipMode.Default;
                                ship.thrust = 0;
                                autoPilot = false;
                                cruiseControlle = false;
                                ship.inertiaDampeners = true;
                            }

                            break;

                            #endregion

                        case ShipMode.Docking:
                            ShipThrottleControls();
                            ShipMovementControls();
                            ShipTurboControls();
                            // Until docked, the light shows red and Dock(0) is attempted every
                            // frame; once docked it turns green.
                            if(!ship.docked)
                            {
                                ship.ChangeDockingLight(Color.red, true);
                                ship.Dock(0);
                            }
                            else
                            {
                                ship.ChangeDockingLight(Color.green, true);
                            }

                            
                            break;

                    }
                    #endregion
                   
                    if (ship == null)
                        return;

                    

                    // The roof state follows camera height around 30. Below it the interior is
                    // shown; above it the exterior. At exactly 30 neither branch fires, so the
                    // state is left unchanged.
                    if(ship.roofActive)
                    {
                        if(CameraController.camTransform.position.y < 30)
                        {
                            ship.ToggleRoof(Station.StationOclusionState.CharacterInside);
                        }
                    }
                    else if(!ship.roofActive)
                    {
                        if (CameraController.camTransform.position.y > 30)
                        {
                            ship.ToggleRoof(Station.StationOclusionState.Outside);
                        }
                    }

                  
                    #region Gun Controls Controls

                    // Keys WeaponGroup1 to WeaponGroup9 toggle groups 0 to 8. Keys for groups the
                    // ship lacks are ignored.
                    for (int i = 1; i < 10; i++)
                    {
                        if (ship.shipGrid.weaponGroups.Count > i - 1)
                        {
                            if (player.GetButtonDown("WeaponGroup" + i))
                            {
                                lastSelectedWeaponGroup = i - 1;
                                ship.shipGrid.weaponGroups[i - 1].active = !ship.shipGrid.weaponGroups[i - 1].active;
                            }
                        }
                    }
                  
                    #endregion

                    #region Debug
                    if (DebugConsole.debugMode)
                    {
                        if (player.GetButtonDown("ShieldBoost"))
                        {
                            ship.shield.RegenBoost();
                            

                        }
                    }
                    #endregion

                  
                }

                break;
            // On-foot control: camera zoom, sprint, item use and switching, flashlight, debug
            // crouch and dash, then movement through InputMotion.
            case PlayerUIManager.ActiveUI.CharacterUI:

                if (!CameraController.MouseIsOverUI)
                {
                    CameraController.zoomDir = -(int)player.GetAxis("Scroll");

                    if (player.GetButtonDown("ZoomMinMAx"))
                    {
                        CameraController.cameraController.SetMinMaxZoom();
                    }
                }

                paused = false;
                CameraController.noFollowMouse = true;

                character.sprint = player.GetButton("Sprint");

                // Holding Fire calls ActivateItem every frame, and the press frame also calls
                // ActivateItemOnce. Both are skipped over UI, but release always deactivates so an
                // item is not left active.
                if (player.GetButton("Fire") && !CameraController.MouseIsOverUI)
                {
                    character.ActivateItem();
                }

                if (player.GetButtonDown("Fire") && !CameraController.MouseIsOverUI)
                {
                    character.ActivateItemOnce();
                }

                if (player.GetButtonUp("Fire"))
                {

                    character.DeActivateItem();
                }

                if (player.GetButtonDown("Hands"))
                {
                    character.SwitchToItem(-1);
                }

                // Each tool key toggles between that item slot and bare hands (-1).
                if (player.GetButtonDown("Tool 1"))
                {

                    if (character.currentItemIndex == 0)
                    {
                        character.SwitchToItem(-1);
                    }
                    else
                        character.SwitchToItem(0);
                }

                if (player.GetButtonDown("Tool 2"))
                {

                    if (character.currentItemIndex == 1)
                    {
                        character.SwitchToItem(-1);
                    }
                    else
                        character.SwitchToItem(1);
                }

                // Cycling wraps over -1, 0 and 1. Left from -1 gives 1, and right from 1 gives -1.
                if (player.GetButtonDown("Switch Tools Left"))
                {
                    int i = character.currentItemIndex - 1;
                    if (i < -1)
                    {
                        i = 1;
                    }

                    character.SwitchToItem(i);
                }
                if (player.GetButtonDown("Switch Tools Right"))
                {
                    int i = character.currentItemIndex + 1;
                    if (i > 1)
                    {
                        i = -1;
                    }

                    character.SwitchToItem(i);
                }

                if (DebugConsole.debugMode)
                {
                    if (player.GetButtonDown("Crouch"))
                    {
                        character.ToggleCrouch();
                    }
                }

                if (player.GetButtonDown("FlashLight"))
                {
                    character.flashLight.enabled = !character.flashLight.enabled;
                }

                if (DebugConsole.debugMode)
                {
                    if (player.GetButtonDown("Dash") && character.currentMotion != Vector3.zero && !character.isDashing)
                    {
                        character.Dash();
                    }
                }

                // Keeps the camera's ship reference pointed at whatever ship the character stands
                // in.
                if (character.currentShip != null && character.currentShip.transform != null && CameraController.currentShip != character.currentShip.transform)
                {
                    CameraController.currentShip = character.currentShip.transform;
                }

                InputMotion();

                character.UpdateMoveSpeed();
                break;
            // Dialog buttons follow the same numbering as in Coms mode. paused is set, so
            // InputMotion keeps the character still.
            case PlayerUIManager.ActiveUI.DialogUI:

                #region Dialog
                for (int i = 1; i < playerUIManager.dialogUI.currentButtons.Count + 1; i++)
                {
                    if (player.GetButtonDown("Dialog" + i.ToString()))
                    {
                        if (playerUIManager.dialogUI.currentButtons[i - 1].interactable && playerUIManager.dialogUI.currentButtons[i - 1].enabled)
                        {
                            playerUIManager.dialogUI.currentButtons[i - 1].onClick.Invoke();
                        }

                    }
                }

                paused = true;
                CameraController.noFollowMouse = true;

                character.UpdateMoveSpeed();

                InputMotion();

                #endregion

                break;
            case PlayerUIManager.ActiveUI.ShipBuilderUI:
               
                // Paused: the character receives zero motion while the builder is open.
                paused = true;
                CameraController.noFollowMouse = true;

                character.UpdateMoveSpeed();

                InputMotion();
                break;
            case PlayerUIManager.ActiveUI.ShopWholesaleUI:
                
                paused = true;
                CameraController.noFollowMouse = true;

                character.UpdateMoveSpeed();

                InputMotion();
                break;
            case PlayerUIManager.ActiveUI.ArcadeHelper:
                
                // Forwards raw axes and fire to the arcade machine's player while it is alive.
                // currentMachine must be set before this UI is shown.
                paused = true;

                if (!currentMachine.player.dead)
                {
                    currentMachine.player.hor = player.GetAxisRaw("Horizontal");
                    currentMachine.player.ver = player.GetAxisRaw("Vertical");

                    currentMachine.player.fire = player.GetButton("Fire");
                }
                break;
            case PlayerUIManager.ActiveUI.InventoryUI:
         
                paused = true;
                CameraController.noFollowMouse = true;

                character.UpdateMoveSpeed();

                InputMotion();
                break;
        }

        // Runs every frame after input, whatever UI is active.
        UpdateCustomDestination();
        UpdateQuestDestination();
        UpdateNearestLane();
       
                #endregion
    }

    /// <summary>
    /// Queues one drone retrieval for a crate. Free hold space for its type must exceed both the
    /// queued drone missions and currentMissions. AddMission's result is stored in NotPickAble, so
    /// an accepted crate is not requested again. A null crate is ignored.
    /// </summary>
    public void PickupItem(Crate crate)
    {
        
        if (crate != null)
        {
            if (ship.totalSpaceLeftInInventory(crate.type) > 0)
            {
                if (ship.totalSpaceLeftInInventory(crate.type) > ship.droneMissions.Count)
                {
                    if (!crate.NotPickAble && ship.totalSpaceLeftInInventory(crate.type) > ship.droneMissions.Count && ship.totalSpaceLeftInInventory(crate.type) > ship.currentMissions)
                    {

                        DroneMission newMission = new DroneMission();

                        newMission.missionObject = crate.transform;
                        newMission.crate = crate;
                        newMission.type = DroneType.retrieve;
                        // A crate already marked NotPickAble gets no second mission and no
                        // notification.
                        crate.NotPickAble = ship.AddMission(newMission);

                        Notifications.instance.CreateNewNotification("sendingdrone", Notifications.instance.shipModeIcons[4], "Deploying drone(s) for pickup...", 5f);
                    }
                }
                else
                {
                    Notifications.instance.CreateNewNotification("nospaceleft", Notifications.instance.shipModeIcons[4], "There is no space left in your hold.", 5f);
                }
            }
            else
            {
                Notifications.instance.CreateNewNotification("nospaceleft", Notifications.instance.shipModeIcons[4], "There is no space left in your hold.", 5f);
            }
        }
    }

    public void SwitchMap(bool value)
    {
        in_map = value;
        StarSystem.starsystem.map.SetActive(in_map);
    }

    /// <summary>
    /// Takes control of a ship. The first ship becomes ownedShip. A later one takes over that role:
    /// the previous owned ship loses the player-ship flag and is moved back into the active scene.
    /// The new ship and its physics object are marked DontDestroyOnLoad so they persist across
    /// scene loads, the character stops receiving input, and the ship UI is bound to the new ship.
    /// </summary>
    public override void SwitchTo(Ship newShip)
    {
        ship = newShip;
        ship.faction = PlayerData.faction;
        ship.input = this;

        if (ownedShip == null)
        {
            ownedShip = ship;
        }
        else
        {
            

            ownedShip.shipHealth.isPlayerShip = false;
            // Moving an object into a loaded scene takes it out of DontDestroyOnLoad, so the old
            // ship is unloaded with that scene.
            SceneManager.MoveGameObjectToScene(ownedShip.gameObject, SceneManager.GetActiveScene());
            SceneManager.MoveGameObjectToScene(ownedShip.physicsShip.gameObject, SceneManager.GetActiveScene());

          


            ownedShip = ship;
            ownedShip.shipHealth.isPlayerShip = true;
        }

        character.CharacterInput = null;

        UnityEngine.Object.DontDestroyOnLoad(ship.gameObject);
        UnityEngine.Object.DontDestroyOnLoad(ship.physicsShip.gameObject);

        playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ShipUI);
        playerUIManager.shipUI.currentShip = ship;
        playerUIManager.shipUI.InitCurrentShip();
        character.flashLight.enabled = false;
    }
    /// <summary>
    /// Routes input to a placeable ship object instead of the character.
    /// </summary>
    public override void SwitchTo(ShipObjectPlaceable newShipObject)
    {


        controllable = newShipObject;
        controllable.input = this;

        character.CharacterInput = null;
        character.flashLight.enabled = false;
      
    }

    /// <summary>
    /// Releases any piloted ship (returning its weapons to idle) or controlled object, clearing the
    /// references on both sides, and switches to the on-foot UI.
    /// </summary>
    public override void SwitchToCharacter(Character newCharacter)
    {
        character = newCharacter;

        if (ship != null)
        {
            for (int i = 0; i < ship.shipGrid.rooms.Count; i++)
            {
                ship.shipGrid.rooms[i].SetWeaponsIdle();
            }

            ship.input = null;
            ship = null;
        }
        if (controllable != null)
        {
            controllable.input = null;
            controllable = null;
        }

        playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
    }

    /// <summary>
    /// Reattaches this input to the current character without releasing the ship.
    /// </summary>
    public override void SwitchToCharacter()
    {
        character.CharacterInput = this;
    }

    public override void FixedUpdate()
    {
        
    }

    /// <summary>
    /// Only aims the character's torso when no ship is being piloted. When not paused it tracks the
    /// live mouse and records it; when paused it holds the last recorded point.
    /// </summary>
    public override void LateUpdate()
    {
        if (ship != null)
        {
            return;
        }
        if (!paused)
        {
            character.TorsoLookAt(CameraController.lateMousePos);
            oldMousePos = CameraController.lateMousePos;
        }
        else
        {
            character.TorsoLookAt(oldMousePos);
        }
    }


    /// <summary>
    /// Builds the character's motion each frame. With AltFire held, the character moves toward the
    /// mouse. Otherwise, the Horizontal and Vertical axes are rotated by the camera's yaw so that
    /// up means camera-forward; for example, at yaw 90 Vertical 1 becomes world (1,0,0). While
    /// paused, motion is zero.
    /// </summary>
    void InputMotion()
    {
        input = Vector3.zero;
        mousePos = CameraController.mousePos;

        targetRot = Quaternion.LookRotation(mousePos - new Vector3(character.transform.position.x, 0, character.transform.position.z));
        oldRot = targetRot;

        if (player.GetButton("AltFire"))
        {
            input = mousePos - character.transform.position;
        }
        else
        {
            input = new Vector3(player.GetAxisRaw("Horizontal"), 0, player.GetAxisRaw("Vertical"));
            input = Quaternion.Euler(0, CameraController.camTransform.eulerAngles.y, 0) * input;
        }

        // Movement input held for over one second forces sprint on, overriding the Sprint button
        // value set earlier in the frame. Stopping resets the timer.
        if (input != Vector3.zero)
        {
            timer += Time.deltaTime;
            if (timer > 1)
            {
                character.sprint = true;

            }
        }
        else
            timer = 0;

        if (!paused)
            character.CharacterMotion(input, targetRot);
        else
            character.CharacterMotion(Vector3.zero, oldRot);

    }

    /// <summary>
    /// Seconds of continuous movement input, read by InputMotion for auto-sprint.
    /// </summary>
    float timer;

    Vector3 input;
    /// <summary>
    /// World point under the mouse when the cargo selection started.
    /// </summary>
    Vector3 startSelectPos;
    Quaternion targetRot;
    Quaternion oldRot;
    Vector3 mousePos;

    Crate selected;
    DroneMission newMission;

    ShipBasic.ShipGunsSide side;
    Vector3 aimDir;

    float y;

    Vector3 oldMousePos;

    /// <summary>
    /// Queues a drone retrieval for every crate in the selection box that passes the same space
    /// checks as PickupItem. One shared notification follows if the ship has any drone missions,
    /// including ones queued earlier.
    /// </summary>
    void SelectItems()
    {
        SelectInBox();
     

        for (int i = 0; i < selectedItems.Length; i++)
        {

            selected = selectedItems[i].GetComponent<Crate>();
            if (selected)
            {
                if (ship.totalSpaceLeftInInventory(selected.type) > 0)
                {
                   // Each new mission raises droneMissions.Count, so space checks on later crates
                   // in the same selection see the missions queued before them.
                   if (ship.totalSpaceLeftInInventory(selected.type) > ship.droneMissions.Count && ship.totalSpaceLeftInInventory(selected.type) > ship.currentMissions)
                    {
                        if (!selected.NotPickAble)
                        {
                            newMission = new DroneMission();
                            newMission.type = DroneType.retrieve;
                            newMission.missionObject = selected.transform;
                            newMission.crate = selected;

                            selected.NotPickAble = ship.AddMission(newMission);
                        }
                    }
                    else
                    {
                        Notifications.instance.CreateNewNotification("nospaceleft", Notifications.instance.shipModeIcons[4], "There is no space left in your hold.", 5f);
                    }
                }
                else
                {
                    Notifications.instance.CreateNewNotification("nospaceleft", Notifications.instance.shipModeIcons[4], "There is no space left in your hold.", 5f);
                }
            }
        }
        if (ship.droneMissions.Count > 0)
            Notifications.instance.CreateNewNotification("sendingdrone", Notifications.instance.shipModeIcons[4], "Deploying drone(s) for pickup...", 5f);
    }

    Vector3 centerPoint;

    /// <summary>
    /// Builds a box spanning the drag. Its centre is the midpoint of the start and end world
    /// points, with OverlapBox half-extents taken from their offsets and a fixed half-height of 20.
    /// For example, start (0,0,0) and end (100,0,40) give centre (50,0,20) and half-extents
    /// (50,20,20).
    /// </summary>
    void SelectInBox()
    {
        centerPoint = Vector3.Lerp(startSelectPos, CameraController.GetRayMouseToWorld(), 0.5f);

        selectedItems = Physics.OverlapBox(centerPoint, new Vector3(Mathf.Abs(startSelectPos.x - centerPoint.x), 20, Mathf.Abs(startSelectPos.z - centerPoint.z)),
            Quaternion.Euler(0, CameraController.camTransform.rotation.y, 0));
    }

}
