/*
 * Runs an interactive ship editor: the edited ship lives in the static currentShip, which InitShip
 * fills with a fresh ship and BuildShipComplete replaces with the result of the shipyard order
 * that LoadShip queues. Each frame, Update checks the ship against the build requirements, writes
 * pass or fail flags into shipBuilderMenu.checks and canBuild, and then hands input to one mode
 * based on the menu's selected buildable type. The three modes are dragging a rectangle of room
 * tiles (placeRoom), placing one object from a ghost preview (PlaceTileObject), and hovering and
 * right-clicking to delete objects (DestroySelection). Cursor positions come from raycasts against
 * layer 14 and are snapped to multiples of GlobalGrid.tileSize, then divided by it to get tile
 * indices. PlaceTiles edits tiles and rooms, and UpdateSurroundingWalls then refreshes walls in a
 * two-tile border around the edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;


public class ShipBuilder : MonoBehaviour
{

	public static bool inBuilder = false;
	public Transform shipPrefab;
	/// <summary>
	/// Start swaps the prefab reference for a scene instance; placeRoom moves, scales, shows and
	/// hides it as the tile preview and sets its col to green or clear.
	/// </summary>
	public SelectionBoxTile selectionBox;
	public ShipBuilderMenu shipBuilderMenu;
	public Material selectionMaterial;
	public PlayerData playerData;
	private Player player;
	[HideInInspector]
	public bool checking = true;
	/// <summary>
	/// Static and shared by every method here; Update does nothing while it or its shipGrid is
	/// null.
	/// </summary>
	public static Ship currentShip;
	public static HangerObject hanger;
	/// <summary>
	/// Set when the left button is pressed in room mode and cleared on left release or right
	/// release; while it is set, the preview spans from lastMouseRay to the current cursor ray.
	/// </summary>
	private bool mouseIsDown = false;
	private Ray lastMouseRay;
	/// <summary>
	/// The ghost instance that follows the cursor in object mode; when it is null, PlaceTileObject
	/// instantiates one for the menu's current selection.
	/// </summary>
	public ShipObjectPlaceable selectedTilePrefab;
	private bool madeToggles = false;
	public Material Outline;
	/// <summary>
	/// Hovered tile in tile indices: the hit point snapped to a multiple of tileSize and then
	/// divided by it.
	/// </summary>
	private Vector3 selectiondPos;
	/// <summary>
	/// Objects on the hovered tile, rebuilt on every DeleteTileObject call; it stays empty when the
	/// ray misses or the tile is out of bounds.
	/// </summary>
	public List<EventTreeSystem.ShipObjectData> selectedObjects;
	/// <summary>
	/// Seconds spent hovering the same tile that holds objects; the tooltip appears once it passes
	/// 0.5.
	/// </summary>
	private float time;
	/// <summary>
	/// Picks which object in the hovered tile's stack the tooltip shows; it carries over between
	/// tiles and is clamped back into range whenever the new stack is shorter.
	/// </summary>
	private int tooltipIndex;
	/// <summary>
	/// Tile from the previous frame, used to notice when the cursor moves onto a different tile.
	/// </summary>
	private Vector3 lastPos;
	/// <summary>
	/// Tint applied to the shared selectionMaterial when the ghost can be placed; cantPlace is used
	/// otherwise.
	/// </summary>
	public Color canPlace;
	public Color cantPlace;

	// Use this for initialization
	void Start ()
	{
		// Rewired player 0 supplies the "Scroll" axis in Update and the "Crouch" button in
		// PlaceTiles.
		player = ReInput.players.GetPlayer(0);
		// Later SetActive and transform calls act on this instance and never on the prefab asset.
		selectionBox = Instantiate(selectionBox);
		selectionBox.gameObject.SetActive (false);

	}

	/// <summary>
	/// Coroutine that spawns a ship of size.x by size.y tiles and paints its starting Engineering
	/// area. Worked example with size (10, 8): startPos is (5t − 1.5t, 0, 4t − 1.5t) = (3.5t, 0,
	/// 2.5t). PlaceTiles divides this by t to get (3.5, 2.5), and Mathf.Round rounds halves to
	/// even, which gives start tile (4, 2). gridSize holds tileSize on both axes, and PlaceTiles
	/// reads it as a tile count.
	/// </summary>
	public IEnumerator InitShip (Vector2 size)
	{
		Ship shipPrefab = Instantiate (this.shipPrefab).GetComponent<Ship> ();
		shipPrefab.shipSizeX = (int)size.x;
		shipPrefab.shipSizeZ = (int)size.y;

		// The ship's own InitShip coroutine must finish before its grid is touched; currentShip is
		// assigned only after it, so PlaceTiles works on a fully initialised grid.
		yield return shipPrefab.InitShip ();
		PlaceGrid placeGrid = new PlaceGrid ();
		placeGrid.startPos = new Vector3 (size.x / 2f * GlobalGrid.tileSize - GlobalGrid.tileSize * 1.5f, 0, size.y / 2f * GlobalGrid.tileSize - GlobalGrid.tileSize * 1.5f);
		placeGrid.gridDir = new Vector3 (1, 0, 1);
		placeGrid.gridSize = new Vector3 (GlobalGrid.tileSize, 0, GlobalGrid.tileSize);
		currentShip = shipPrefab;
		PlaceTiles (placeGrid, RoomBiomeType.Engineering);
	}

	public void LoadShip ()
	{
		// Queues a shipyard order that builds currentShip for a new "Player" faction at this
		// object's position and rotation, with BuildShipComplete passed as the delegate that
		// receives the finished Ship.
		ShipBuildController.buildOrders.Add (new ShipBuildController.ShipBuildOrderShipyard (currentShip, new FactionInstance ("Player"), transform.position, transform.rotation, BuildShipComplete));

	}

	/// <summary>
	/// Takes over the ship built by the shipyard order. It becomes the edited ship, is made
	/// kinematic so physics forces do not move it while it is edited, is docked and has its roof
	/// toggled. The menu is initialised last, after these changes.
	/// </summary>
	public void BuildShipComplete (Ship ship)
	{
		currentShip = ship;
		ship.name = ship.shipName;
		ship.rigid.isKinematic = true;
		ship.Dock (20);
		ship.ToggleRoof (Station.StationOclusionState.CharacterInside);

		shipBuilderMenu.Init (ship);
	}

	/// <summary>
	/// Maps menu index 0 to 3 to Trucker, HitAndRun, Brawler and Swarmer; any other value leaves
	/// pilotType unchanged.
	/// </summary>
	public void SetShipAI (int value)
	{
		switch (value) {
		case 0:
			currentShip.shipGrid.pilotType = PilotBehavior.PilotType.Trucker;
			break;
		case 1:
			currentShip.shipGrid.pilotType = PilotBehavior.PilotType.HitAndRun;
			break;
		case 2:
			currentShip.shipGrid.pilotType = PilotBehavior.PilotType.Brawler;
			break;
		case 3:
			currentShip.shipGrid.pilotType = PilotBehavior.PilotType.Swarmer;
			break;
		}
	}

	/// <summary>
	/// Index 0 selects Alpha and 1 selects Beta; other values keep the current hull type, but
	/// UpdateHullType is still called.
	/// </summary>
	public void SetShipHullType (int value)
	{
		switch (value) {
		case 0:
			currentShip.shipGrid.hullBiomeType = HullBiomeType.Alpha;
			break;
		case 1:
			currentShip.shipGrid.hullBiomeType = HullBiomeType.Beta;
			break;
		}
		currentShip.shipGrid.UpdateHullType ();
	}

	/// <summary>
	/// Turns a drag into a rectangle of tiles, from the ray at mouse-down to the current ray. A ray
	/// that misses layer 14 leaves its end at Vector3.zero. Worked example with tileSize 2, start
	/// (2,0,6) and end (8,0,2): the difference (6,0,−4) normalises to about (0.83,0,−0.55), so dir
	/// is (1,0,−1). gridSize is abs((−6,·,4)/2) + 1 = (4,·,3), giving 4 by 3 tiles that step +x and
	/// −z from the start. With no drag, dir is (0,0,0).
	/// </summary>
	private PlaceGrid PrevieuwTiles (Ray ray, Ray lastRay)
	{
		RaycastHit hit;
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;
		if (Physics.Raycast (lastRay, out hit, 100000f, 1 << 14)) {
			startPos = RoundV3 (hit.point, GlobalGrid.tileSize);
		}
		if (Physics.Raycast (ray, out hit, 100000f, 1 << 14)) {
			endPos = RoundV3 (hit.point, GlobalGrid.tileSize);
		}

		PlaceGrid place = new PlaceGrid ();
		place.startPos = startPos;
		place.endPos = endPos;
		Vector3 dir = endPos - startPos;
		dir.Normalize ();
		dir.x = RoundToOne (dir.x);
		dir.y = 0;
		dir.z = RoundToOne (dir.z);
		Vector3 gridSize = (startPos - endPos) / GlobalGrid.tileSize;
		gridSize.x = Mathf.Round (Mathf.Abs (gridSize.x));
		gridSize.z = Mathf.Round (Mathf.Abs (gridSize.z));
		gridSize += new Vector3 (1, 0, 1);
		place.gridSize = gridSize;
		place.gridDir = dir;
		return place;
	}

	/// <summary>
	/// Snaps each axis to the nearest multiple of value. With value 2, x = 4.9 gives round(2.45) =
	/// 2, so 4; x = 5 gives round(2.5), which rounds half to even to 2, so also 4.
	/// </summary>
	private Vector3 RoundV3 (Vector3 pos, int value)
	{
		return new Vector3 (Mathf.Round (pos.x / value) * value, Mathf.Round (pos.y / value) * value, Mathf.Round (pos.z / value) * value);
	}

	/// <summary>
	/// Sign of i as an int: 0.3 gives 1, −0.01 gives −1, and 0 gives 0. A zero axis is what
	/// UpdateSurroundingWalls later tests for.
	/// </summary>
	private int RoundToOne (float i)
	{
		if (i > 0)
			i = 1;
		if (i < 0)
			i = -1;
		return (int)i;
	}

	/// <summary>
	/// Relative path with a timestamp to the second, so captures made within the same second share
	/// one path.
	/// </summary>
	public static string ScreenShotName ()
	{
		string strPath = "";
		strPath = string.Format ("ScreenShots/screen_{0}.png", System.DateTime.Now.ToString ("yyyy-MM-dd_HH-mm-ss"));
		return strPath;
	}

	// Update is called once per frame
	public void Update ()
	{
		// With no ship or grid yet, no checks, input or menu stats run this frame.
		if (currentShip == null || currentShip.shipGrid == null)
			return;
		bool canBuild = false;
		if (currentShip) {
			// Null entries are removed first so that the second predicate can safely dereference
			// item. Entries whose shipObject is null or destroyed are dropped before each
			// remaining object gets its ShipBuilderUpdate.
			currentShip.shipGrid.shipObjects.RemoveAll ((EventTreeSystem.ShipObjectData item) => item == null);
			currentShip.shipGrid.shipObjects.RemoveAll ((EventTreeSystem.ShipObjectData item) => item.shipObject == null);
			for (int i = 0; i < currentShip.shipGrid.shipObjects.Count; i++) {
				currentShip.shipGrid.shipObjects [i].shipObject.ShipBuilderUpdate ();
			}
			// canBuild starts true and any failed requirement clears it. Check slots: 0 cockpit, 1
			// docking ports, 2 engine, 3 power core, 4 generic cargo, 5 power, 6 fuel, 7 combat
			// slots, 8 pilot crates. The menu reads these indices, so the two must stay in step.
			canBuild = true;
			if (currentShip.hasCockpit) {
				shipBuilderMenu.checks [0] = true;
			} else {
				shipBuilderMenu.checks [0] = false;
				canBuild = false;
			}

			if (currentShip.HasObject (Room.shipObjectType.DockingPorts)) {
				shipBuilderMenu.checks [1] = true;
			} else {
				shipBuilderMenu.checks [1] = false;
				canBuild = false;
			}

			if (currentShip.HasEngine ()) {
				shipBuilderMenu.checks [2] = true;
			} else {
				shipBuilderMenu.checks [2] = false;
				canBuild = false;
			}
			if (currentShip.hasPowerCore) {
				shipBuilderMenu.checks [3] = true;
			} else {
				shipBuilderMenu.checks [3] = false;
				canBuild = false;
			}

			// A player who has no ship yet carries no cargo to move over.
			if (PlayerData.player != null && PlayerData.player.ownedShip != null) {
				// Fails when the owned ship's generic items exceed the space left here (for
				// example 12 items against 10 free), or when this ship has no generic space at
				// all, even if there is no cargo. With no owned ship, slots 4 and 8 keep their
				// previous values and do not affect canBuild.
				if (PlayerData.player.ownedShip.GetTotalItemAmount (CrateType.Generic) > currentShip.totalSpaceLeftInInventory (CrateType.Generic) || currentShip.totalSpaceInInventory (CrateType.Generic) == 0) {
					shipBuilderMenu.checks [4] = false;
					canBuild = false;
				} else {
					shipBuilderMenu.checks [4] = true;
				}
			}
			if (PlayerData.player != null && PlayerData.player.ownedShip != null) {
				if (PlayerData.player.ownedShip.GetTotalItemAmount (CrateType.Pilot) > currentShip.totalSpaceLeftInInventory (CrateType.Pilot) || currentShip.totalSpaceInInventory (CrateType.Pilot) == 0) {
					shipBuilderMenu.checks [8] = false;
					canBuild = false;
				} else {
					shipBuilderMenu.checks [8] = true;
				}
			}

			// Only the magnitude of usedPower counts: usedPower −30 against power 25 fails just as
			// +30 would. Fuel is checked the same way, while combat slots are compared directly.
			if (Mathf.Abs (currentShip.usedPower) <= currentShip.power) {
				shipBuilderMenu.checks [5] = true;
			} else {
				shipBuilderMenu.checks [5] = false;
				canBuild = false;
			}
			if (Mathf.Abs (currentShip.usedFuel) <= currentShip.fuel) {
				shipBuilderMenu.checks [6] = true;
			} else {
				shipBuilderMenu.checks [6] = false;
				canBuild = false;
			}
			if (currentShip.usedCombatSlots <= currentShip.combatSlots) {
				shipBuilderMenu.checks [7] = true;
			} else {
				shipBuilderMenu.checks [7] = false;
				canBuild = false;
			}
		} else {
			canBuild = false;
			for (int i = 0; i < shipBuilderMenu.checks.Count; i++) {
				shipBuilderMenu.checks [i] = false;
			}
		}
		shipBuilderMenu.canBuild = canBuild;

		// GetKey is true on every frame F1 is held, so one capture is requested per frame while it
		// is down.
		if (Input.GetKey (KeyCode.F1)) {
			Application.CaptureScreenshot (ScreenShotName ());
		}

		if (!CameraController.MouseIsOverUI) {
			// The axis is truncated to an int and negated: 0.7 gives 0 and −1.0 gives 1, so only
			// full-unit scroll values change zoom.
			CameraController.zoomDir = -(int)(player.GetAxis ("Scroll"));
		}

		// None means delete mode, which also discards any ghost. Tools and Rooms both paint tiles
		// through placeRoom. The three object categories use the ghost placer, and any other type
		// does nothing this frame.
		switch (shipBuilderMenu.selectedBuildableType) {
		case BuildableTypes.None:
			DestroySelection ();
			break;
		case BuildableTypes.Tools:
			placeRoom ();
			break;
		case BuildableTypes.Rooms:
			placeRoom ();
			break;
		case BuildableTypes.Avionics:
		case BuildableTypes.Combat:
		case BuildableTypes.Auxiliary:
			PlaceTileObject ();
			break;
		}
		if (currentShip != null) {
			shipBuilderMenu.UpdateShipStats (currentShip);
			shipBuilderMenu.walletInt = PlayerData.Money;
		}

	}

	private void DeleteTileObject ()
	{
		if (selectionBox.gameObject.activeSelf)
			selectionBox.gameObject.SetActive (false);
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		// The highlight list is cleared every frame and rebuilt below, so only the currently
		// hovered tile stays outlined.
		if (CameraController.highlightFX != null)
			CameraController.highlightFX.objectRenderer.Clear ();
		if (CameraController.MouseIsOverUI)
			return;
		// Reset after the UI check so that a ray miss or an out-of-bounds tile leaves an empty
		// list and the right-click at the end deletes nothing.
		selectedObjects = new List<EventTreeSystem.ShipObjectData> ();
		RaycastHit hit;

		if (Physics.Raycast (ray, out hit, 100000f, 1 << 14)) {
			Vector3 pos = hit.point;
			// Example with tileSize 2 and a hit at (5.2,0,3.1): snapping gives (6,0,4), and
			// dividing gives tile (3,0,2).
			selectiondPos = RoundV3 (pos, GlobalGrid.tileSize) / GlobalGrid.tileSize;
			// Moving to another tile hides the tooltip and restarts the hover timer.
			if (selectiondPos != lastPos) {
				ToolTipController.instance.DisableToolTip ();
				time = 0;
			}
			lastPos = selectiondPos;
			if (currentShip.shipGrid.TileIsInBounds ((int)Mathf.Round (selectiondPos.x), (int)Mathf.Round (selectiondPos.z))) {
				selectedObjects = currentShip.shipGrid.tiles [(int)Mathf.Round (selectiondPos.x), (int)Mathf.Round (selectiondPos.z)].ShipObjects;
				if (selectedObjects.Count > 0) {
					time += Time.deltaTime;
					// After half a second on the same tile, Q and E step through the stacked
					// objects, and the index is clamped to 0 through Count − 1. The tooltip gets a
					// one-based position and the count, for example 2 of 3.
					if (time > .5f) {
						if (Input.GetKeyDown (KeyCode.Q)) {
							tooltipIndex -= 1;
						}
						if (Input.GetKeyDown (KeyCode.E)) {
							tooltipIndex += 1;
						}
						if (tooltipIndex < 0) {
							tooltipIndex = 0;
						}
						if (tooltipIndex >= selectedObjects.Count) {
							tooltipIndex = selectedObjects.Count - 1;
						}
						ToolTipController.instance.ShowToolTip ((ShipObjectPlaceable)selectedObjects [tooltipIndex].shipObject, tooltipIndex + 1, selectedObjects.Count);
					}
				} else {
					ToolTipController.instance.DisableToolTip ();
					time = 0;
				}
				//highlights what we would destroy
				for (int i = 0; i < selectedObjects.Count; i++) {
					// Every renderer that is enabled, sits on an active object and is not tagged
					// "Pointer" is outlined, marking what a right-click would remove.
					for (int j = 0; j < selectedObjects [i].shipObject.renderes.Count; j++) {
						if (selectedObjects [i].shipObject.renderes [j].enabled && selectedObjects [i].shipObject.renderes [j].gameObject.activeSelf && selectedObjects [i].shipObject.renderes [j].enabled) {
							if (selectedObjects [i].shipObject.renderes [j].gameObject.tag != "Pointer") {
								CameraController.highlightFX.objectRenderer.Add (selectedObjects [i].shipObject.renderes [j]);
								CameraController.highlightFX.enabled = true;
							}

						}
					}
				}
			} else {
				ToolTipController.instance.DisableToolTip ();
				time = 0;
			}
		} else {
			ToolTipController.instance.DisableToolTip ();
			time = 0;
		}

		// One click destroys only selectedObjects[0], the first entry in the tile's list;
		// tooltipIndex does not choose the target.
		if (Input.GetMouseButtonUp (1) && !MouseIsOverUI () && selectedObjects.Count > 0) {
			CameraController.highlightFX.objectRenderer.Clear ();
			selectedObjects [0].shipObject.DestroyObject (ref currentShip.shipGrid, true, true);
			GameEvents.InvokeGameEvent (GameEvents.EventType.BuilderGivePart);
			shipBuilderMenu.deleteFeedbackAudio.Play ();
		}
	}

	private void PlaceTileObject ()
	{
		if (selectionBox.gameObject.activeSelf)
			selectionBox.gameObject.SetActive (false);
		if (selectedTilePrefab != null) {
			// When the menu selection changes, the old ghost is destroyed and the frame ends. A
			// destroyed Unity object compares equal to null, so on the next frame the else branch
			// spawns the new ghost.
			if (selectedTilePrefab.ID != shipBuilderMenu.selectedShipObjectID) {
				Destroy (selectedTilePrefab.gameObject);
				return;
			}
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			CameraController.highlightFX.objectRenderer.Clear ();
			if (!MouseIsOverUI ()) {
				RaycastHit hit;
				List<Renderer> renderers = new List<Renderer>();
				// CanPlace runs at the ghost's position before this frame's snap to the cursor.
				// Its result tints the shared selectionMaterial, main and emission colour, which
				// every ghost renderer uses after SetSelectionShader.
				if (selectedTilePrefab.CanPlace(out renderers, currentShip.shipGrid)) {
					selectionMaterial.color = canPlace;
					selectionMaterial.SetColor("_EmissionColor", canPlace);
				} else {
					selectionMaterial.color = cantPlace;
					selectionMaterial.SetColor("_EmissionColor", cantPlace);
				}
				// On left release with a valid spot, the ghost is snapped and one part with its ID
				// is taken from the player. The real object is then created from the asset table
				// using the ghost's transform. Holding either Shift keeps the ghost for repeated
				// placement.
				if (Input.GetMouseButtonUp(0) && selectedTilePrefab.CanPlace(out renderers, currentShip.shipGrid)) {
					if (Physics.Raycast(ray, out hit, 100000f, 1 << 14)) {
						Vector3 pos = hit.point;
						selectedTilePrefab.transform.position = RoundV3(pos, GlobalGrid.tileSize);
						if (selectedTilePrefab.needsRotateFlip) {
							// A flip-capable object turned to 90° and more than one tile wide is
							// pulled back along −z by half its width; for size.x 2 that is one
							// tile.
							if ((int)selectedTilePrefab.transform.eulerAngles.y == 90 && selectedTilePrefab.size.x > 1) {
								Vector3 p = selectedTilePrefab.transform.position;
								p.z -= selectedTilePrefab.size.x / 2 * GlobalGrid.tileSize;
								selectedTilePrefab.transform.position = p;
							}
						}
					}
					PlayerData.TakePart(selectedTilePrefab.ID, 1);
					GameEvents.InvokeGameEvent(GameEvents.EventType.BuilderTakePart);
					GameEvents.InvokeGameEvent(GameEvents.EventType.OnPlaceObject);
					shipBuilderMenu.buildFeedbackAudio.Play();
					currentShip.shipGrid.CreateTileObject(Assets.shipPlacebleObjects[shipBuilderMenu.selectedPlaceableType][selectedTilePrefab.ID], selectedTilePrefab.transform, shipBuilderMenu.selectedPlaceableType);
					if (!Input.GetKey (KeyCode.LeftShift) && !Input.GetKey (KeyCode.RightShift)) {
						selectedTilePrefab.OnDeselect();
						Destroy(selectedTilePrefab.gameObject);
						shipBuilderMenu.DeselectCurrentSub();
					}
					CameraController.highlightFX.enabled = false;
				}
				else if (Physics.Raycast(ray, out hit, 100000f, 1 << 14))
				{
					Vector3 pos = hit.point;
					selectedTilePrefab.transform.position = RoundV3(pos, GlobalGrid.tileSize);
					if (selectedTilePrefab.needsRotateFlip)
					{
						if ((int)selectedTilePrefab.transform.eulerAngles.y == 90 && selectedTilePrefab.size.x > 1)
						{
							Vector3 p = selectedTilePrefab.transform.position;
							p.z -= selectedTilePrefab.size.x / 2 * GlobalGrid.tileSize;
							selectedTilePrefab.transform.position = p;
						}
					}
				}
				// The renderers reported by CanPlace are outlined each frame, replacing the list
				// cleared above.
				CameraController.highlightFX.objectRenderer.AddRange(renderers);
				CameraController.highlightFX.enabled = true;
			}




			// Right release always deselects the menu entry but destroys the ghost only when no
			// menu toggles are on.
			if (Input.GetMouseButtonUp (1) && !MouseIsOverUI ()) {
				if (!shipBuilderMenu.AnyTogglesOn ()) {
					selectedTilePrefab.OnDeselect ();
					Destroy (selectedTilePrefab.gameObject);
				}
				shipBuilderMenu.DeselectCurrentSub ();
				CameraController.highlightFX.enabled = false;
			}



			// Rotates in −90° steps until IsRoationAllowed accepts the new orientation, skipping
			// orientations that are not allowed. For example, if only 0 and 180 are allowed, one Q
			// press from 0 passes through 270 and stops at 180.
			if (Input.GetKeyDown(KeyCode.Q))
			{
				shipBuilderMenu.rotateFeedbackAudio.Play();
				bool correctAngle = false;
				while (!correctAngle)
				{
					selectedTilePrefab.transform.eulerAngles -= new Vector3(0, 90, 0);
					correctAngle = selectedTilePrefab.IsRoationAllowed();
				}
				// Flip-capable objects are mirrored on x when facing 90° and unmirrored otherwise.
				// The 1.01 magnitude matches the scale SetSelectionShader gives other ghosts.
				if (selectedTilePrefab.needsRotateFlip)
				{
					if ((int)selectedTilePrefab.transform.eulerAngles.y == 90)
					{
						selectedTilePrefab.transform.localScale = new Vector3(-1.01f, 1.01f, 1.01f);
					}
					else
					{
						selectedTilePrefab.transform.localScale = new Vector3(1.01f, 1.01f, 1.01f);
					}
				}
			}
			if (Input.GetKeyDown(KeyCode.E))
			{
				shipBuilderMenu.rotateFeedbackAudio.Play();
				bool correctAngle = false;
				while (!correctAngle)
				{
					selectedTilePrefab.transform.eulerAngles += new Vector3(0, 90, 0);
					correctAngle = selectedTilePrefab.IsRoationAllowed();
				}
				if (selectedTilePrefab.needsRotateFlip)
				{
					if ((int)selectedTilePrefab.transform.eulerAngles.y == 90)
					{
						selectedTilePrefab.transform.localScale = new Vector3(-1.01f, 1.01f, 1.01f);
					}
					else
					{
						selectedTilePrefab.transform.localScale = new Vector3(1.01f, 1.01f, 1.01f);
					}
				}
			}
		}
		else
		{
			// Spawns the ghost for the current selection, matches it to the ship's hull type and
			// calls its OnSelect hook.
			selectedTilePrefab = Instantiate (Assets.shipPlacebleObjects [shipBuilderMenu.selectedPlaceableType] [shipBuilderMenu.selectedShipObjectID]).GetComponent<ShipObjectPlaceable> ();
			selectedTilePrefab.ChangeHullType(currentShip.shipGrid.hullBiomeType);
			selectedTilePrefab.OnSelect();

			// Tries the orientations 0, 90, 180 and 270 in turn and stops at the first allowed
			// one. If none is allowed, the fourth turn brings it back to the starting angle.
			for (int i = 0; i < 4; i++)
			{
				if (selectedTilePrefab.IsRoationAllowed())
					break;
				selectedTilePrefab.transform.eulerAngles += new Vector3(0, 90, 0);
				if (selectedTilePrefab.needsRotateFlip)
				{
					if ((int)selectedTilePrefab.transform.eulerAngles.y == 90)
					{
						selectedTilePrefab.transform.localScale = new Vector3(-1.01f, 1.01f, 1.01f);
					}
					else
					{
						selectedTilePrefab.transform.localScale = new Vector3(1.01f, 1.01f, 1.01f);
					}
				}
			}

			EventTreeSystem.ShipObjectData data = selectedTilePrefab.GetComponent<ShipObject>().shipObjectData;

			SetSelectionShader(selectedTilePrefab);
		}
	}

	private void DestroySelection ()
	{
		// Delete mode runs every frame, so any ghost left over from object mode is dropped here.
		// Afterwards it compares equal to null, so OnDeselect is not called on it again.
		DeleteTileObject ();
		if (selectionBox.gameObject.activeSelf)
			selectionBox.gameObject.SetActive (false);
		if (selectedTilePrefab != null) {
			selectedTilePrefab.OnDeselect();
			Destroy (selectedTilePrefab.gameObject);
		}
	}

	private void placeRoom ()
	{



		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		// Mouse-down outside UI anchors the drag at the current cursor ray.
		if (Input.GetMouseButtonDown (0) && !MouseIsOverUI ()) {
			mouseIsDown = true;
			lastMouseRay = ray;
		}
		// Right release cancels a drag and hides the preview, whether or not the cursor is over
		// UI.
		if (Input.GetMouseButtonUp (1)) {
			mouseIsDown = false;
			if (selectionBox.gameObject.activeSelf)
				selectionBox.gameObject.SetActive (false);
			shipBuilderMenu.DeselectCurrentSub ();
			CameraController.highlightFX.enabled = false;
		}
		if (mouseIsDown) {
			PlaceGrid placeGrid = PrevieuwTiles (ray, lastMouseRay);
			if (placeGrid.gridSize.magnitude > 1) {
				if (!selectionBox.gameObject.activeSelf)
					selectionBox.gameObject.SetActive (true);
				Vector3 placeSize = placeGrid.endPos - placeGrid.startPos;
				Vector3 placePos = placeGrid.startPos + placeSize / 2;
				// The box is centred between the snapped ends and raised 1.51 units; its scale is
				// the tile count times tileSize, in world units.
				selectionBox.transform.position = placePos + Vector3.up * 1.51f;
				selectionBox.transform.localScale = new Vector3(placeGrid.gridSize.x, 1f, placeGrid.gridSize.z) * GlobalGrid.tileSize;
			}

			bool canBuild = true;
			PlaceGrid copy = placeGrid;
			// For this scan startPos becomes tile indices, meaning divided by tileSize and
			// rounded.
			copy.startPos = copy.startPos / GlobalGrid.tileSize;
			copy.startPos = new Vector3 (Mathf.Round (copy.startPos.x), 0, Mathf.Round (copy.startPos.z));
			// One tile that is out of bounds or on the outer edge rejects the whole rectangle. For
			// example, a 3 by 2 drag that touches a single outer tile is shown in clear colour and
			// will not be painted.
			for (int i = 0; i < copy.gridSize.x; i++) {
				for (int j = 0; j < copy.gridSize.z; j++) {
					Vector3 pos = new Vector3 (copy.startPos.x + copy.gridDir.x * i, 0, copy.startPos.z + copy.gridDir.z * j);
					Debug.DrawRay (pos * GlobalGrid.tileSize, Vector3.up, Color.grey);
					if (currentShip.shipGrid.TileIsInBounds (pos.x, pos.z)) {
						if (currentShip.shipGrid.IsOuterTile ((int)pos.x, (int)pos.z)) {
							canBuild = false;
						}
					} else {
						canBuild = false;
					}
				}
			}
			// When the rectangle is valid, objects on its tiles are outlined, because PlaceTiles
			// destroys every object on the tiles it paints.
			if (canBuild) {
				selectionBox.col = Color.green;
				CameraController.highlightFX.objectRenderer.Clear ();
				for (int i = 0; i < copy.gridSize.x; i++) {
					for (int j = 0; j < copy.gridSize.z; j++) {
						Vector3 pos = new Vector3 (copy.startPos.x + copy.gridDir.x * i, 0, copy.startPos.z + copy.gridDir.z * j);
						if (currentShip.shipGrid.TileIsInBounds (pos.x, pos.z)) {
							for (int k = 0; k < currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects.Count; k++) {
								for (int l = 0; l < currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.renderes.Count; l++) {
									if (currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.renderes [l].enabled && currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.renderes [l].gameObject.activeSelf && currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.renderes [l].gameObject.tag != "Pointer") {
										CameraController.highlightFX.objectRenderer.Add (currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.renderes [l]);
										CameraController.highlightFX.enabled = true;
									}
								}
							}
						}
					}
				}
			} else {
				selectionBox.col = Color.clear;
			}
			// Releasing the left button commits only a valid rectangle, but ends the drag in
			// either case.
			if (Input.GetMouseButtonUp (0) && !MouseIsOverUI ()) {
				if (selectionBox.gameObject.activeSelf)
					selectionBox.gameObject.SetActive (false);
				if (canBuild) {
					PlaceTiles (placeGrid);
					GameEvents.InvokeGameEvent (GameEvents.EventType.OnPlaceRoomTile);
				}
				mouseIsDown = false;
			}
		} else {
			// With no drag, a one-tile box follows the cursor; if the ray misses, the box sits
			// over the origin.
			if (!selectionBox.gameObject.activeSelf)
				selectionBox.gameObject.SetActive (true);
			RaycastHit hit;
			Vector3 startPos = Vector3.zero;
			if (Physics.Raycast (ray, out hit, 100000f, 1 << 14)) {
				startPos = RoundV3 (hit.point, GlobalGrid.tileSize);
			}
			selectionBox.transform.position = startPos + Vector3.up * 1.51f;
			selectionBox.transform.localScale = new Vector3 (1, 1f, 1) * GlobalGrid.tileSize;


			bool canBuild = true;
			PlaceGrid copy;
			copy = new PlaceGrid ();
			copy.startPos = startPos;
			// startPos is already a multiple of tileSize, so dividing it gives whole tile indices
			// without a further round.
			copy.startPos = copy.startPos / GlobalGrid.tileSize;
			Vector3 pos = copy.startPos;
			Debug.DrawRay (pos * GlobalGrid.tileSize, Vector3.up, Color.grey);
			if (currentShip.shipGrid.TileIsInBounds (pos.x, pos.z)) {
				if (currentShip.shipGrid.IsOuterTile ((int)pos.x, (int)pos.z)) {
					canBuild = false;
				}
			} else {
				canBuild = false;
			}
			if (canBuild) {
				selectionBox.col = Color.green;
			} else {
				selectionBox.col = Color.clear;
			}
		}

	}

	/// <summary>
	/// Paints the rectangle with the menu's selected biome. In Rooms mode the start tile decides
	/// the room: the room of a start tile with the same biome is extended, otherwise a new room
	/// numbered rooms.Count + 1 is appended. Holding Crouch always starts a new room. If the start
	/// tile is out of bounds, nothing changes. In all other modes room number 0 is used.
	/// </summary>
	private void PlaceTiles (PlaceGrid grid)
	{
		grid.startPos = grid.startPos / GlobalGrid.tileSize;
		grid.startPos = new Vector3 (Mathf.Round (grid.startPos.x), 0, Mathf.Round (grid.startPos.z));
		int roomIndex = 0;
		if (shipBuilderMenu.selectedBuildableType == BuildableTypes.Rooms) {
			if (currentShip.shipGrid.TileIsInBounds (grid.startPos)) {
				if (currentShip.shipGrid.tiles [(int)grid.startPos.x, (int)grid.startPos.z].roomNumber != 0 && currentShip.shipGrid.tiles [(int)grid.startPos.x, (int)grid.startPos.z].roomBiomeType == shipBuilderMenu.selectedBiome && !player.GetButton ("Crouch")) {
					roomIndex = currentShip.shipGrid.tiles [(int)grid.startPos.x, (int)grid.startPos.z].roomNumber;
				} else {
					roomIndex = currentShip.shipGrid.rooms.Count + 1;
					currentShip.shipGrid.rooms.Add (new Room (roomIndex));
				}
			} else {
				return;
			}
		} else if (shipBuilderMenu.selectedBuildableType == BuildableTypes.Tools) {
			roomIndex = 0;
		}
		for (int i = 0; i < grid.gridSize.x; i++) {
			for (int j = 0; j < grid.gridSize.z; j++) {
				Vector3 pos = new Vector3 (grid.startPos.x + grid.gridDir.x * i, 0, grid.startPos.z + grid.gridDir.z * j);
				if (currentShip.shipGrid.TileIsInBounds (pos.x, pos.z)) {
					// Objects that are not yet destroyed are destroyed with the refund flag set
					// and raise BuilderGivePart. Objects already marked Destroyed get false as the
					// third argument.
					for (int k = 0; k < currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects.Count; k++)
					{
						if (!currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.Destroyed)
						{
							currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.DestroyObject (ref currentShip.shipGrid, true, true);
							GameEvents.InvokeGameEvent (GameEvents.EventType.BuilderGivePart);
						}
						else
						{
							currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].ShipObjects [k].shipObject.DestroyObject (ref currentShip.shipGrid, true, false);
						}
					}
					// Room numbers are one-based while the rooms list is zero-based, so room 3 is
					// stored at rooms[2].
					currentShip.shipGrid.AddTileToRoom (roomIndex - 1, currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z]);
				}
				// The room number is clamped to 0 through 10000 before the tile is rewritten.
				roomIndex = Mathf.Clamp (roomIndex, 0, 10000);
				currentShip.shipGrid.ModifyTile ((int)pos.x, (int)pos.z, shipBuilderMenu.selectedBiome, roomIndex);
			}
		}

		// Room bookkeeping runs once after every tile is painted. Walls are then refreshed around
		// the area, using grid, whose startPos is already in tile indices.
		currentShip.shipGrid.CleanRoomsIndex ();
		currentShip.shipGrid.SplitSeperateRooms ();
		UpdateSurroundingWalls(grid);
	}
	/// <summary>
	/// Used by InitShip: paints a fixed biome, destroys no objects and skips the mode and Crouch
	/// checks. It reuses the start tile's room if the tile has one.
	/// </summary>
	private void PlaceTiles(PlaceGrid grid, RoomBiomeType roomType)
	{
		grid.startPos = grid.startPos / GlobalGrid.tileSize;
		grid.startPos = new Vector3(Mathf.Round(grid.startPos.x), 0, Mathf.Round(grid.startPos.z));
		int roomIndex = 0;
		if (currentShip.shipGrid.TileIsInBounds(grid.startPos))
		{
			if (currentShip.shipGrid.tiles[(int)grid.startPos.x, (int)grid.startPos.z].roomNumber != 0)
			{
				roomIndex = currentShip.shipGrid.tiles[(int)grid.startPos.x, (int)grid.startPos.z].roomNumber;
			}
			else
			{
				roomIndex = currentShip.shipGrid.rooms.Count + 1;
				currentShip.shipGrid.rooms.Add(new Room(roomIndex));
			}
		}
		else
		{
			return;
		}
		for (int i = 0; i < grid.gridSize.x; i++)
		{
			for (int j = 0; j < grid.gridSize.z; j++)
			{
				Vector3 pos = new Vector3(grid.startPos.x + grid.gridDir.x * i, 0, grid.startPos.z + grid.gridDir.z * j);
				if (currentShip.shipGrid.TileIsInBounds(pos.x, pos.z))
				{
					currentShip.shipGrid.AddTileToRoom(roomIndex - 1, currentShip.shipGrid.tiles[(int)pos.x, (int)pos.z]);
				}
				roomIndex = Mathf.Clamp(roomIndex, 0, 10000);
				currentShip.shipGrid.ModifyTile((int)pos.x, (int)pos.z, roomType, roomIndex);
			}
		}

		currentShip.shipGrid.CleanRoomsIndex();
		currentShip.shipGrid.SplitSeperateRooms();
		UpdateSurroundingWalls(grid);
	}

	/// <summary>
	/// Widens the painted rectangle by two tiles on every side and calls UpdateWalls on each
	/// in-bounds tile. Example with dir (1,0,−1), size (4,·,3) and start (1,3): the new start is
	/// (−1,5), and loops of 8 by 7 cover x from −1 to 6 and z from 5 down to −1.
	/// </summary>
	public void UpdateSurroundingWalls (PlaceGrid grid)
	{
		grid.startPos.x -= grid.gridDir.x * 2;
		grid.startPos.z -= grid.gridDir.z * 2;
		// A single-tile edit has no direction, so it steps back two tiles on both axes and scans
		// in +x and +z, giving a 5 by 5 block.
		if (grid.gridDir == Vector3.zero) {
			grid.startPos.x -= 2;
			grid.startPos.z -= 2;
			grid.gridDir = new Vector3 (1, 0, 1);
		} else {
			// A straight drag leaves one axis at 0. That axis borrows the other axis's sign and
			// steps back two tiles so that the border still spans both sides of the line.
			if (grid.gridDir.x == 0) {
				grid.startPos.x -= grid.gridDir.z * 2;
				grid.gridDir.x = grid.gridDir.z;
			}
			if (grid.gridDir.z == 0) {
				grid.startPos.z -= grid.gridDir.x * 2;
				grid.gridDir.z = grid.gridDir.x;
			}
		}
		for (int i = 0; i < grid.gridSize.x + 4; i++) {
			for (int j = 0; j < grid.gridSize.z + 4; j++) {
				Vector3 pos = new Vector3 (grid.startPos.x + grid.gridDir.x * i, 0, grid.startPos.z + grid.gridDir.z * j);
				if (currentShip.shipGrid.TileIsInBounds ((int)pos.x, (int)pos.z)) {
					currentShip.shipGrid.tiles [(int)pos.x, (int)pos.z].UpdateWalls ();
				}

			}
		}
	}

	private bool MouseIsOverUI ()
	{
		// Asks the current EventSystem whether the pointer is over a UI object.
		return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject ();
	}

	/// <summary>
	/// Ghost renderers not tagged "Pointer" get three slots of the shared selectionMaterial, so one
	/// tint change recolours the whole ghost. Non-flip objects get a 1.01 scale here; flip-capable
	/// objects get their scale from the rotation code.
	/// </summary>
	private void SetSelectionShader (ShipObject prefab)
	{
		if (!prefab.needsRotateFlip)
		{
			prefab.transform.localScale = new Vector3(1.01f, 1.01f, 1.01f);
		}
		Renderer[] renders = prefab.GetComponentsInChildren<Renderer> ();
		Material[] materials = new Material[3] { selectionMaterial, selectionMaterial, selectionMaterial };
		for (int i = 0; i < renders.Length; i++) {
			if (renders [i].gameObject.tag != "Pointer")
				renders [i].sharedMaterials = materials;
		}
	}

	/// <summary>
	/// Maps 0, 90, 180 and 270 degrees to diagonal grid step directions; any other angle gives
	/// Vector3.forward.
	/// </summary>
	Vector3 AngleToDir (int angle)
	{
		switch (angle) {
		case 0:
			return new Vector3 (1, 0, 1);
		case 90:
			return new Vector3 (1, 0, -1);
		case 180:
			return new Vector3 (-1, 0, -1);
		case 270:
			return new Vector3 (-1, 0, 1);
		}
		return Vector3.forward;
	}
}
