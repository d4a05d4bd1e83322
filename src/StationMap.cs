/*
 * Draws a zoomable top-down map of one station's interior. It shows markers for NPCs, shops, job
 * boards, quest objectives, the player, the owned ship and a shipyard, plus the quest and custom
 * route lines. Each frame Update applies zoom, UpdateIcons resolves selectedStation from
 * currentSectorID and currentStationID and places markers, then UpdatePath draws both routes; the
 * route and player steps need selectedStation set. Every marker uses one conversion: world x and z
 * relative to the station, plus stationMapOffset, times uiScale and scaleMod. SetPath inverts it
 * to turn the map menu's position into a route target.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using EventTreeSystem;

public class StationMap : MonoBehaviour {

    /// <summary>
    /// Recomputed every frame by Zoom from minZoom and maxZoom, so the inspector value matters only
    /// until the first Update.
    /// </summary>
    public float uiScale = 0.01f;
    /// <summary>
    /// Normalized zoom, clamped to 0..1. It interpolates the scale, the map size and the grid line
    /// thickness.
    /// </summary>
    public float zoom = 0.5f;
    float zoomSpeed = 2f;
    public float minZoom = 0.01f;
    public float maxZoom = 0.05f;
    /// <summary>
    /// Map width and height at zoom 0 and at zoom 1.
    /// </summary>
    public float minSize = 1000;
    public float maxSize = 3000;
    /// <summary>
    /// Grid line thickness at zoom 0 and at zoom 1.
    /// </summary>
    public float minLine = 0.2f;
    public float maxLine = 1.0f;
    public GameObject prefab;
    public Transform parent;

    public MapIcon shipIcon;
    public MapIcon shipBuilderIcon;

    /// <summary>
    /// Pool of reusable markers. It grows to the largest count needed and is never shrunk; surplus
    /// entries are only hidden.
    /// </summary>
    public List<MapIcon> locations = new List<MapIcon>();

    public Image playerShip;

    public RectTransform topBar, leftBar, map, grid;

    public Text sectorName;

    public Image mapImage;

    public UILineRenderer lineRendererCustom, lineRendererQuest;
    Vector2 pos = Vector2.zero;

    Vector3 scale = Vector3.zero;

    /// <summary>
    /// Shared zoom input. Each frame zoom changes by zoomDir times deltaTime times zoomSpeed, and
    /// zero leaves it unchanged.
    /// </summary>
    public static int zoomDir = 0;

    public UIGridRenderer gridRenderer;

    /// <summary>
    /// Extra factor in every world-to-map conversion. SetPath divides by it as well as by uiScale.
    /// </summary>
    public float scaleMod = 0f;

    public RectTransform mapMenu;

    public int currentStationID;
    public int currentSectorID;

    public ScrollRect scrollRect;
    int currentSectorIndex;

    /// <summary>
    /// Translucent white tint (alpha 0.4) for ordinary markers.
    /// </summary>
    Color col = new Color(1f, 1f, 1f, 0.4f);

    /// <summary>
    /// World position, tooltip text and tracked flag of one quest objective that lies inside the
    /// displayed station.
    /// </summary>
    public class QuestMapData{
        public Vector3 pos;
        public string name;
        public bool tracked;

        public QuestMapData(Vector3 pos, string name, bool tracked){
            this.pos = pos;
            this.name = name;
            this.tracked = tracked;
        }
    }
    /// <summary>
    /// Rebuilt from the active quests on every UpdateIcons call.
    /// </summary>
    List<QuestMapData> questDestinations = new List<QuestMapData>();

    void Start(){
        
    }

    void OnEnable()
    {
        // Shows the station the player is in. Update runs once here so the map size and the player
        // marker are current before the scroll position is derived from them.
        SetMapID(PlayerData.currentStation.starID);
        SetStationID(PlayerData.currentStation.persistentID);
        zoom = .75f;
        Update();

        if (scrollRect)
        {
            // Maps the marker's centred coordinate onto the 0..1 scroll range by adding half the
            // map size and dividing by the size. Example: zoom 0.75 gives a size of 2500, so x =
            // 250 becomes (250 + 1250) / 2500 = 0.6.
            scrollRect.horizontalNormalizedPosition = (playerShip.rectTransform.anchoredPosition.x + Mathf.Lerp(minSize, maxSize, zoom) / 2) / Mathf.Lerp(minSize, maxSize, zoom);
            scrollRect.verticalNormalizedPosition = (playerShip.rectTransform.anchoredPosition.y + Mathf.Lerp(minSize, maxSize, zoom) / 2) / Mathf.Lerp(minSize, maxSize, zoom);
        }

    }

    public void SetMapID(int value){
        currentSectorID = value;
    }

    public void SetStationID(int value){
        currentStationID = value;
    }

    void Update()
    {
        // During a warp the map is hidden and no other refresh runs.
        if(WarpSequence.inWarp){
            map.gameObject.SetActive(false);
            return;
        }
        map.gameObject.SetActive(true);

        Zoom();

        UpdateIcons();

        UpdatePath(PlayerData.questDestination, lineRendererQuest);
        UpdatePath(PlayerData.customDestination, lineRendererCustom);
        
        // Without a resolved station there is nothing to anchor the player marker to.
        if(selectedStation == null){
            return;
        }

        // The player marker shows only when the map displays the station the player is in.
        playerShip.enabled = (PlayerData.currentStation.persistentID == currentStationID);

        playerShip.color = GameData.uiColor.WaypointPlayer;

        // Uses the character's local position directly, whereas route points and the ship subtract
        // the station's world position first. The negated yaw turns the world's rotation about Y
        // into the UI's rotation about Z.
        playerShip.rectTransform.anchoredPosition = (new Vector2(PlayerData.player.character.transform.localPosition.x, PlayerData.player.character.transform.localPosition.z) + selectedStation.stationMapOffset) * uiScale * scaleMod;
        playerShip.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, -PlayerData.player.character.transform.eulerAngles.y));

        // Each ruler copies the map's offset on one axis so it scrolls along with it.
        leftBar.anchoredPosition = new Vector2(0, map.anchoredPosition.y);
        topBar.anchoredPosition = new Vector2(map.anchoredPosition.x, 0);
    }

    /// <summary>
    /// Redraws one route line from dest.localPath when dest has an active destination and a path of
    /// at least two points. With no destination or no current station, the line is emptied; with a
    /// destination but a shorter path, the old points stay.
    /// </summary>
    public void UpdatePath(GlobalPathFinder dest, UILineRenderer lineRenderer){
        if(selectedStation == null){
            return;
        }

        if (dest.CurrentDestination != null && dest.CurrentDestination.hasDestination && PlayerData.currentStation != null)
        {
            if (dest.localPath != null && dest.localPath.Length > 1)
            {   
                // Reallocates only when the point count changes; otherwise the existing array is
                // overwritten in place.
                if (dest.localPath.Length != lineRenderer.Points.Length)
                {
                    lineRenderer.Points = new Vector2[dest.localPath.Length];
                    lineRenderer.SetAllDirty();
                }

                for(int i = 0; i < dest.localPath.Length; i ++){
                    // Path points are world positions, so they are made station-relative before
                    // the shared conversion.
                    pos.x = dest.localPath[i].x - selectedStation.position.x;
                    pos.y = dest.localPath[i].z - selectedStation.position.z;


                    lineRenderer.Points[i] = (pos + selectedStation.stationMapOffset) * uiScale * scaleMod;
                }
                // Writing elements of the existing array goes through no property setter, so the
                // line is marked dirty here to rebuild its mesh.
                lineRenderer.SetAllDirty();
            }
        }
        else
        {
            if (lineRenderer.Points.Length > 0)
            {
                lineRenderer.Points = new Vector2[0];
            }
        }
    }
    /// <summary>
    /// Turns the map menu's anchored position into a custom route target by inverting the
    /// world-to-map conversion. Example: with uiScale 0.04, scaleMod 1 and a zero offset, a menu at
    /// x = 100 gives 100 / 0.04 = 2500 station-relative units.
    /// </summary>
    public void SetPath()
    {
        Destination newDestination = new Destination();

        newDestination.destination.x = (mapMenu.anchoredPosition.x) / uiScale / scaleMod - selectedStation.stationMapOffset.x;
        newDestination.destination.z = (mapMenu.anchoredPosition.y) / uiScale / scaleMod - selectedStation.stationMapOffset.y;

        // The probe starts 100 units above the station's origin height and is cast 200 units down.
        // Only a hit sets the target and requests a path, so a miss leaves the custom destination
        // unchanged.
        newDestination.destination.y = 100;
        RaycastHit hit;
        if(Physics.Raycast(newDestination.destination + selectedStation.position, Vector3.down, out hit, 200)){
            // x and z stay relative to the station, while y takes the hit point's world height.
            newDestination.destination.y = hit.point.y;
            newDestination.hasDestination = true;
            newDestination.inStation = true;
            newDestination.stationID = currentStationID;
            newDestination.destinationSector = currentSectorID;
            PlayerData.customDestination.GetPath(newDestination, PlayerData.SectorID, PlayerData.player.character);

        }
    }


    void Zoom()
    {
        // Both route lines are marked dirty in frames where zoom input is nonzero, so they are
        // rebuilt as the scale changes.
        if (zoomDir != 0)
        {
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
        mapImage.rectTransform.parent.localScale = scale;

        map.SetWidth(Mathf.Lerp(minSize, maxSize, zoom));
        map.SetHeight(Mathf.Lerp(minSize, maxSize, zoom));

        gridRenderer.LineThickness = Mathf.Lerp(minLine, maxLine, zoom);

    }

    /// <summary>
    /// Sprites by marker kind: 0 NPC, 1 trade goods, 2 parts shop, 3 job board, 4 quest objective,
    /// 5 owned ship, 6 ship builder.
    /// </summary>
    public Sprite[] icons;
    /// <summary>
    /// Station shown on the map. UpdateIcons resolves it, and Update, UpdatePath and SetPath read
    /// it.
    /// </summary>
    public SceneObjectData selectedStation;
    public void UpdateIcons()
    {
        // currentSectorID is used directly as an index into the sector collection.
        List<SceneObjectData> sectorData = GameData.universeData.sectors[currentSectorID].GetSceneObject(SceneObject.Types.Stations);

        // The ship and ship builder markers are created on the first call and reused afterwards.
        if (!shipIcon)
        {
            shipIcon = Instantiate(prefab).GetComponent<MapIcon>();
            shipIcon.transform.SetParent(parent, false);

            shipIcon.image.rectTransform.sizeDelta = new Vector2(128, 128);

            shipIcon.toolTip.DescriptionToShow = "Your Ship";
            shipIcon.image.sprite = icons[5];
            shipIcon.image.color = col;
            shipIcon.image.enabled = true;
        }

        if (!shipBuilderIcon)
        {
            shipBuilderIcon = Instantiate(prefab).GetComponent<MapIcon>();
            shipBuilderIcon.transform.SetParent(parent, false);

            shipBuilderIcon.image.rectTransform.sizeDelta = new Vector2(64, 64);

            shipBuilderIcon.image.sprite = icons[6];
            shipBuilderIcon.toolTip.DescriptionToShow = "Ship Builder";

            shipBuilderIcon.image.color = col;
        }

        // If several stations share the ID, the last one wins. If none match, selectedStation
        // keeps its previous value, because it is never cleared here.
        for (int i = 0; i < sectorData.Count; i++)
        {
            if (sectorData[i].persistentID == currentStationID)
            {
                selectedStation = sectorData[i];
            }
        }

        if(selectedStation == null){
            return;
        }

        mapImage.sprite = selectedStation.stationMap;

        // A station without a map image shows a black background.
        if(mapImage.sprite == null){
            mapImage.color = Color.black;
        }else{
            mapImage.color = Color.white;
        }

        //Questdestinations

        questDestinations.Clear();
        foreach (KeyValuePair<int,Quest> questPair in PlayerData.activeQuests)
        {
            for (int objIndex = 0; objIndex < questPair.Value.objectives.Count; objIndex++)
            {
                // Keeps only objectives whose destination lies inside the displayed station. The
                // tracked flag marks objectives of Journal.TrackedQuest.
                if (questPair.Value.objectives[objIndex].destiantion != null && questPair.Value.objectives[objIndex].destiantion.inStation)
                {
                    if (questPair.Value.objectives[objIndex].destiantion.stationID == selectedStation.persistentID)
                    {
                        questDestinations.Add(new QuestMapData(questPair.Value.objectives[objIndex].destiantion.destination, questPair.Value.Name + ":\n" + questPair.Value.objectives[objIndex].Name, questPair.Value == Journal.TrackedQuest));
                    }
                }
            }
        }

        // Grows the pool to one marker per NPC, shop, part shop, job board and quest objective.
        while(locations.Count < selectedStation.NPCPartShops.Count + selectedStation.NPCsData.Count + selectedStation.NPCShops.Count + selectedStation.jobBoards.Count + questDestinations.Count){
            MapIcon newLoc = Instantiate(prefab).GetComponent<MapIcon>();
            newLoc.transform.SetParent(parent, false);
            locations.Add(newLoc);
        }

        // Hides every pooled marker first, so slots left over from a larger earlier layout stay
        // invisible.
        for(int i = 0; i < locations.Count; i ++){
            locations[i].image.enabled = false;
        }
        sectorName.text = selectedStation.name;

        // The five loops below share this running slot cursor and fill the pool in a fixed order:
        // NPCs, shops, part shops, job boards, quest objectives.
        index = 0;
        for (int i = 0; i < selectedStation.NPCsData.Count; i++)
        {
            locations[index].image.rectTransform.anchoredPosition = (new Vector2(selectedStation.NPCsData[i].localPositions.x, selectedStation.NPCsData[i].localPositions.z) + selectedStation.stationMapOffset) * uiScale * scaleMod;
            locations [index].image.sprite = icons[0];

            locations[index].toolTip.DescriptionToShow = selectedStation.NPCsData[i].name;
            // NPC, shop, part shop and job board markers show only when both Intractable and
            // Active are true.
            locations[index].image.enabled = selectedStation.NPCsData[i].Intractable && selectedStation.NPCsData[i].Active;
            locations[index].image.color = col;

            index++;
        }

        for (int i = 0; i < selectedStation.NPCShops.Count; i++)
        {
            locations[index].image.rectTransform.anchoredPosition = (new Vector2(selectedStation.NPCShops[i].localPositions.x, selectedStation.NPCShops[i].localPositions.z) + selectedStation.stationMapOffset) * uiScale * scaleMod;
            locations [index].image.sprite = icons[1];

            locations[index].toolTip.DescriptionToShow = "Trade Goods";
            locations[index].image.enabled = selectedStation.NPCShops[i].Intractable && selectedStation.NPCShops[i].Active;
            locations[index].image.color = col;

            index++;
        }

        for (int i = 0; i < selectedStation.NPCPartShops.Count; i++)
        {
            locations[index].image.rectTransform.anchoredPosition = (new Vector2(selectedStation.NPCPartShops[i].localPositions.x, selectedStation.NPCPartShops[i].localPositions.z) + selectedStation.stationMapOffset) * uiScale * scaleMod;
            locations [index].image.sprite = icons[2];

            locations[index].toolTip.DescriptionToShow = "Parts Shop";
            locations[index].image.enabled = selectedStation.NPCPartShops[i].Intractable && selectedStation.NPCPartShops[i].Active;
            locations[index].image.color = col;

            index++;
        }

        for (int i = 0; i < selectedStation.jobBoards.Count; i++)
        {
            locations[index].image.rectTransform.anchoredPosition = (new Vector2(selectedStation.jobBoards[i].localPositions.x, selectedStation.jobBoards[i].localPositions.z) + selectedStation.stationMapOffset) * uiScale * scaleMod;
            locations [index].image.sprite = icons[3];

            locations[index].toolTip.DescriptionToShow = "Bounty Board";
            locations[index].image.enabled = selectedStation.jobBoards[i].Intractable && selectedStation.jobBoards[i].Active;
            locations[index].image.color = col;

            index++;
        }

        for (int i = 0; i < questDestinations.Count; i++)
        {
            // Quest markers are always shown, shifted one unit down in z, and coloured by whether
            // their quest is tracked.
            locations[index].image.rectTransform.anchoredPosition = (new Vector2(questDestinations[i].pos.x, questDestinations[i].pos.z - 1) + selectedStation.stationMapOffset) * uiScale * scaleMod;
            locations[index].image.sprite = icons[4];

            if(questDestinations[i].tracked){
                locations[index].image.color = GameData.uiColor.WaypointMission;
            }
            else
            {
                locations[index].image.color = GameData.uiColor.structure;
            }

            locations [index].toolTip.DescriptionToShow = questDestinations[i].name;
            locations[index].image.enabled = true;

            index++;
        }

        // The owned ship is placed from its world position relative to the station, the same way
        // as route points.
        Vector3 shipPos = PlayerData.player.ownedShip.transform.position - selectedStation.position;

        shipIcon.image.rectTransform.anchoredPosition = (new Vector2(shipPos.x, shipPos.z) + selectedStation.stationMapOffset) * uiScale * scaleMod;
        shipIcon.image.rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, -PlayerData.player.ownedShip.transform.eulerAngles.y + 90f));

        if(selectedStation.hasShipyard){
            // shipYardPos is already a map-plane vector, so only the offset and the scale are
            // applied.
            shipBuilderIcon.image.rectTransform.anchoredPosition = (selectedStation.shipYardPos + selectedStation.stationMapOffset) * uiScale * scaleMod;
            shipBuilderIcon.image.enabled = true;
        }else{
            shipBuilderIcon.image.enabled = false;
        }
        
    }

    /// <summary>
    /// Slot cursor for the marker pool, reset to 0 on every UpdateIcons call.
    /// </summary>
    int index;
}
