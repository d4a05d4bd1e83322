/*
 * Draws a zoomable map of one sector. Each frame it scales the grid and map, places pooled icons
 * for the sector's scene objects, active encounters and quest objective destinations, and draws
 * the quest and custom paths as line renderers. World positions become map positions by taking x
 * and z and multiplying by uiScale and scaleMod; SetPath and WarpTo divide by the same factors to
 * turn the map menu's position back into world coordinates. The viewed sector can differ from the
 * player's, and this decides whether the ship icon, encounters and the in-sector move are used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using EventTreeSystem;

public class LocalMap : MonoBehaviour {

    public GameObject prefab;
    public Transform parent;
    public Image playerShip;
    public RectTransform topBar;
    public RectTransform leftBar;
    public RectTransform map;
    public RectTransform grid;
    public Text sectorName;
    public UILineRenderer lineRendererCustom;
    public UILineRenderer lineRendererQuest;
    public static int zoomDir;
    public float zoomSpeed;
    public UIGridRenderer gridRenderer;
    public float scaleMod;
    public Image mapImage;
    public RectTransform mapMenu;
    public ScrollRect scrollRect;
    public Sprite questMarker;

    public int currentSector;
    private int currentSectorIndex;

    private SceneObjectData sceneObject;

     /// <summary>
     /// Icon pool filled in order: scene objects first, then encounters, then quest destinations.
     /// </summary>
     public List<MapIcon> locations = new List<MapIcon>();

    public float uiScale = 0.01f;
    public float zoom = 0.5f;
    public float minZoom = 0.01f;
    public float maxZoom = 0.05f;
    public float minSize = 1000f;
    public float maxSize = 3000f;
    public float minLine = 0.2f;
    public float maxLine = 1f;
    int index;
    private Vector3 scale = Vector3.zero;
    List<StationMap.QuestMapData> questDestinations = new List<StationMap.QuestMapData>();
    public Color col = new Color(1, 1, 1, 0.8f);
    Color iconCol = new Color(1, 1, 1, 0.4f);
    public Sprite transportLandeIcon;

    void Start() {

    }

    /// <summary>
    /// Resets to the player's sector at half zoom and runs one Update so the sizes and ship
    /// position are current, then scrolls to the ship. With the default sizes the map is 2000
    /// across; taking positions from -1000 to 1000, a ship at x = 500 gives (500 + 1000) / 2000 =
    /// 0.75.
    /// </summary>
    void OnEnable() {
        SetMapID(PlayerData.SectorID);
        zoom = 0.5f;
        Update();

        if(scrollRect) {
            scrollRect.horizontalNormalizedPosition = (playerShip.rectTransform.anchoredPosition.x + Mathf.Lerp(minSize, maxSize, zoom) / 2) / Mathf.Lerp(minSize, maxSize, zoom);
            scrollRect.verticalNormalizedPosition = (playerShip.rectTransform.anchoredPosition.y + Mathf.Lerp(minSize, maxSize, zoom) / 2) / Mathf.Lerp(minSize, maxSize, zoom);
        }
    }

    public void SetMapID(int value) {
        currentSector = value;
    }

    /// <summary>
    /// While warping, the map is hidden and nothing else updates. The ship icon is shown only when
    /// the player's sector is viewed, and its yaw is negated so a turn in the world turns the icon
    /// the same way on screen.
    /// </summary>
    void Update() {
        if (WarpSequence.inWarp) {
            map.gameObject.SetActive(false);
            return;
        } else {
            map.gameObject.SetActive(true);

        }
        Zoom();
        UpdateIcons();
        UpdatePath(PlayerData.questDestination.completePath, lineRendererQuest);
        UpdatePath(PlayerData.customDestination.completePath, lineRendererCustom);
        if (PlayerData.player.ownedShip != null) {
            playerShip.enabled = (PlayerData.SectorID == currentSector) ? true : false;
            playerShip.color = GameData.uiColor.WaypointPlayer;
            playerShip.rectTransform.anchoredPosition = new Vector2(PlayerData.player.ownedShip.transform.position.x,
                PlayerData.player.ownedShip.transform.position.z) * uiScale * scaleMod;
            playerShip.rectTransform.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -PlayerData.player.ownedShip.transform.eulerAngles.y));
        }
        // The rulers follow the map's scroll offset, each on one axis.
        leftBar.anchoredPosition = new Vector2(0, map.anchoredPosition.y);
        topBar.anchoredPosition = new Vector2(map.anchoredPosition.x, 0);
    }

    /// <summary>
    /// Uses the path entry for the viewed sector (the last one if several match) and copies its
    /// waypoints into the line renderer as scaled x/z points; with no match, the line is emptied.
    /// The points array is reallocated only when the waypoint count changes.
    /// </summary>
    public void UpdatePath(List<GlobalPathFinder.Path> path, UILineRenderer lineRenderer) {
        currentSectorIndex = -1;
        for (int j = 0; j < path.Count; j++) {
            if (path[j].sector == currentSector) { currentSectorIndex = j; }
        }
        if (currentSectorIndex >= 0) {
            if (path[currentSectorIndex].waypoints.Count != lineRenderer.Points.Length) {
                lineRenderer.Points = new Vector2[path[currentSectorIndex].waypoints.Count];
                lineRenderer.SetAllDirty();
            }
            for (int i = 0; i < path[currentSectorIndex].waypoints.Count; i++) {
                // While the player's sector is viewed and the first waypoint is not at the
                // character, the line is marked dirty so it redraws.
                if (currentSector == PlayerData.SectorID && i == 0 && path[currentSectorIndex].waypoints[i].position != PlayerData.player.character.transform.position) {
                    lineRenderer.SetAllDirty();
                }

                Vector3 pos = Vector3.zero;

                // With more than two waypoints, every point but the last comes from GetPosition
                // toward the next waypoint.
                if(path[currentSectorIndex].waypoints.Count > 2 && i < path[currentSectorIndex].waypoints.Count - 1) {
                    pos = path[currentSectorIndex].waypoints[i].GetPosition(path[currentSectorIndex].waypoints[i + 1].position);
                } else {
                    pos = path[currentSectorIndex].waypoints[i].position;
                }

                if (i < lineRenderer.Points.Length) {
                    lineRenderer.Points[i] = (new Vector2(pos.x, pos.z)) * uiScale * scaleMod;
                }
            }
        } else {
            if (lineRenderer.Points.Length > 0) {
                lineRenderer.Points = new Vector2[0];
            }
        }
        
    }

    /// <summary>
    /// Example: a menu position of 100 with uiScale 0.03 and scaleMod 1 gives world 3333.3. The
    /// custom destination is then routed there from the player's sector.
    /// </summary>
    public void SetPath() {
        Destination dest = new Destination();
        dest.destination.x = mapMenu.anchoredPosition.x / uiScale / scaleMod;
        dest.destination.z = mapMenu.anchoredPosition.y / uiScale / scaleMod;
        dest.destination.y = 0;
        dest.hasDestination = true;
        dest.destinationSector = currentSector;
        PlayerData.customDestination.GetPath(dest, PlayerData.SectorID, PlayerData.player.character);
    }

    /// <summary>
    /// In the player's own sector the physics ship is moved directly; for another sector a warp
    /// starts with currentSector + 1 and the menu closes. Without an owned ship, nothing happens.
    /// </summary>
    public void WarpTo() {
        if (currentSector == PlayerData.SectorID && PlayerData.player.ownedShip != null) {
            PlayerData.player.ownedShip.physicsShip.transform.position = new Vector3(mapMenu.anchoredPosition.x / uiScale / scaleMod, 0, mapMenu.anchoredPosition.y / uiScale / scaleMod);
        } else if (PlayerData.player.ownedShip != null) {
            WarpSequence.warpCaller.WarpTo(currentSector + 1, new Vector3(mapMenu.anchoredPosition.x / uiScale / scaleMod, 0, mapMenu.anchoredPosition.y / uiScale / scaleMod), 
                PlayerData.player.ownedShip, PlayerData.player.ownedShip.transform, PlayerData.player.ownedShip.transform.forward);
            PlayerData.player.CloseMenu();
        }
    }
    
    /// <summary>
    /// zoom is clamped to 0..1 and linearly drives uiScale, map size and grid line width; at the
    /// default 0.5 these are 0.03, 2000 and 0.6.
    /// </summary>
    void Zoom() {
        // Path points depend on uiScale, so the lines are redrawn while zooming.
        if (zoomDir != 0) {
            lineRendererCustom.SetAllDirty();
            lineRendererQuest.SetAllDirty();
        }
        zoom += zoomDir * Time.deltaTime * zoomSpeed;
        zoom = Mathf.Clamp01(zoom);

        uiScale = Mathf.Lerp(minZoom, maxZoom, zoom);

        scale.x = uiScale;
        scale.y = uiScale;
        scale.z = 1;
        grid.localScale = scale;
        leftBar.localScale = scale;
        topBar.localScale = scale;
        if(mapImage != null) {
            mapImage.rectTransform.parent.localScale = scale;
        }

        map.SetWidth(Mathf.Lerp(minSize, maxSize, zoom));
        map.SetHeight(Mathf.Lerp(minSize, maxSize, zoom));
        gridRenderer.LineThickness = Mathf.Lerp(minLine, maxLine, zoom);
    }

    public void UpdateIcons() {

        // A sector without a map sprite is shown black.
        mapImage.sprite = GameData.universeData.sectors[currentSector].sectorMap;
        if(mapImage.sprite == null) {
            mapImage.color = Color.black;
        } else {
            mapImage.color = col;
        }

        // Collects every active quest's objectives whose destination lies outside a station in the
        // viewed sector.
        questDestinations.Clear();
        foreach (KeyValuePair<int, Quest> quest in PlayerData.activeQuests) {
            for(int i = 0; i < quest.Value.objectives.Count; i++) {
                if(quest.Value.objectives[i].destiantion != null && !quest.Value.objectives[i].destiantion.inStation && quest.Value.objectives[i].destiantion.destinationSector == currentSector) {
                    questDestinations.Add(new StationMap.QuestMapData(quest.Value.objectives[i].destiantion.destination, quest.Value.Name + ":\n" + quest.Value.objectives[i].Name, quest.Value == Journal.TrackedQuest));
                }
            }
        }

        // The pool grows to cover all three groups and never shrinks. Every icon is disabled
        // first, and only those placed this frame are enabled.
        while (locations.Count < GameData.universeData.sectors[currentSector].GetSceneObject(SceneObject.Types.All).Count + EncounterController.staticActiveEncounters.Count + questDestinations.Count) {

            MapIcon newToggle = Instantiate(prefab).GetComponent<MapIcon>();
            newToggle.transform.SetParent(parent, false);
            locations.Add(newToggle);

        }

        for (int i = 0; i < locations.Count; i++) {
            locations[i].image.enabled = false;
        }

        sectorName.text = GameData.universeData.sectors[currentSector].sectorName;
        index = 0;

        for (int i = 0; i < GameData.universeData.sectors[currentSector].GetSceneObject(SceneObject.Types.All).Count; i++) {
            sceneObject = GameData.universeData.sectors[currentSector].GetSceneObject(SceneObject.Types.All)[i];


            // Transport lanes always get the lane icon; other objects appear only when shown in
            // sensors and visible, or in debug mode. index advances for every scene object, shown
            // or not.
            if (sceneObject.type == SceneObject.Types.TransportLane) {
                locations[i].image.rectTransform.anchoredPosition = new Vector2(sceneObject.position.x, sceneObject.position.z) * uiScale * scaleMod;
                locations[i].image.sprite = transportLandeIcon;
                locations[i].toolTip.DescriptionToShow = sceneObject.name;

                locations[i].image.enabled = true;

                locations[index].image.color = iconCol;
            } else if (sceneObject.showInSensors) {

                if (sceneObject.Visible || DebugConsole.debugMode) {
                    locations[i].image.rectTransform.anchoredPosition = new Vector2(sceneObject.position.x, sceneObject.position.z) * uiScale * scaleMod;
                    locations[i].image.sprite = sceneObject.icon;
                    locations[i].toolTip.DescriptionToShow = sceneObject.name;

                    locations[i].image.enabled = true;

                    locations[index].image.color = iconCol;
                }
            }
            index++;
        }

        for (int i = 0; i < EncounterController.staticActiveEncounters.Count; i++) {
            Encounter encounter = EncounterController.staticActiveEncounters[i];
            // Encounters are drawn only while the player's own sector is viewed, but index still
            // advances for skipped ones.
            if (encounter != null && currentSector == PlayerData.SectorID) {
                locations[index].image.rectTransform.anchoredPosition = new Vector2(encounter.type.worldPos.x, encounter.type.worldPos.z) * uiScale * scaleMod;
                locations[index].image.sprite = locations[index].intrestIcon;
                locations[index].image.enabled = true;

                locations[index].image.color = iconCol;
            }
            index++;
        }

        for (int i = 0; i < questDestinations.Count; i++) {

            locations[index].image.rectTransform.anchoredPosition = new Vector2(questDestinations[i].pos.x, questDestinations[i].pos.z) * uiScale * scaleMod;
            locations[index].image.sprite = questMarker;
            // Destinations of the tracked quest use the mission waypoint color; the others use the
            // structure color.
            if (!questDestinations[i].tracked) { locations[index].image.color = GameData.uiColor.structure; }
            else { locations[index].image.color = GameData.uiColor.WaypointMission; }

            locations[index].toolTip.DescriptionToShow = questDestinations[i].name;

            locations[index].image.enabled = true;
            index++;
        }
    }
}
