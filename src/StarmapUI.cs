/*
 * Drives the star map screen. It shows the focused sector's name, description and structure list.
 * Each frame it keeps one indicator per sector, the player marker and the sub-menu placed over the
 * starmap camera's view. It also draws the custom route and the quest route as line renderers that
 * start at the player's current sector. StarmapButton clicks call focus or openSubMenu.
 * OpenLocalMap and setWaypoint then act on the sector stored in subMenuFocusId.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class StarmapUI : MonoBehaviour
{
    public Vector3 starSelectPos;
    public Vector3 playerPos;
    public Vector3 subMenuPos;

    public RectTransform subMenu;
    public RectTransform playerPosInd;
    public Text playerPosStarNameText;

    public RectTransform starIndicators;
    public GameObject starInd;
    public Camera cam;
    public Material lineRenMat;

    public StarSystem starSystem;

    public GameObject prefab;
    public Transform content;
    private int fleetCount;

    public RectTransform discriptionRoot;
    public Text discription;


    public List<StarMapIndicator> starInds = new List<StarMapIndicator>();
    public List<FleetInfoUI> fleetInfos = new List<FleetInfoUI>();

    public LocalMap localMap;
    public GameObject localMapObject;

    /// <summary>
    /// Unity calls OnEnable before Start, so starSystem is still null at the first OnEnable and the
    /// initial refresh happens here instead. The starmap camera cached here is used for every
    /// world-to-screen conversion.
    /// </summary>
    void Start()
    {
        starSystem = StarSystem.starsystem;

        (starSystem as StarSystem).UIcanvas = this;

        cam = StarSystem.starsystem.starmapCamera.GetComponent<Camera>();

        UpdateCurrentSelection();
    }

    public void OnEnable()
    {
        if (starSystem != null)
        {
            UpdateCurrentSelection();
        }

        // The local map is closed each time the star map is shown.
        localMapObject.SetActive(false);
    }

    //--------------------------------------------------------- Methods

    public void UpdateCurrentSelection()
    {
        SetStarInfo();
        UpdateMapIndicators();
    }


    /// <summary>
    /// Update and UpdateMapIndicators treat list position i as sector i, so indicators must be
    /// created in ascending id order starting at 0. SetParent with false keeps the prefab's local
    /// layout under starIndicators.
    /// </summary>
    public void CreateButton(int id)
    {
        StarMapIndicator controller = Instantiate(starInd).GetComponent<StarMapIndicator>();
        controller.transform.SetParent(starIndicators, false);

        controller.Init(this, id, GameData.universeData.sectors[id].sectorName);

        starInds.Add(controller);
    }

    /// <summary>
    /// Grows fleetInfos to at least value panels from the prefab and never removes any.
    /// </summary>
    private void SetInfoSize(int value)
    {
        while (fleetInfos.Count < value)
        {
            FleetInfoUI info = (Instantiate(prefab, content) as GameObject).GetComponent<FleetInfoUI>();
            fleetInfos.Add(info);
        }
    }

    private void SetStarInfo()
    {
        // A sector with a name gets a description looked up by "SECTOR_" plus its id in the
        // SECTOR_DESCRIPTIONS table; for example, focus 7 gives "SECTOR_7". An empty name shows
        // "Unnamed star" with no description.
        if (GameData.universeData.sectors[starSystem.focusId].sectorName.Length > 0)
        {
            starNameText.text = GameData.universeData.sectors[starSystem.focusId].sectorName;
            discription.text = Language.Get("SECTOR_" + starSystem.focusId, "SECTOR_DESCRIPTIONS");
        }
        else
        {
            starNameText.text = "Unnamed star";
            discription.text = string.Empty;
        }

        // Makes sure at least one panel exists before it is indexed.
        SetInfoSize(1);

        fleetInfos[fleetCount].SetGenericInfo(GameData.universeData.sectors[starSystem.focusId]);
        fleetInfos[fleetCount].gameObject.SetActive(true);
    }

    /// <summary>
    /// Stores the focus on the shared StarSystem and refreshes only the info panel; the indicators
    /// are refreshed every frame anyway.
    /// </summary>
    public void focus(int value)
    {
        starSystem.focusId = value;
        SetStarInfo();
    }

    public int subMenuFocusId;
    /// <summary>
    /// -1 closes the sub-menu. Any other id opens it and anchors it to that sector's world
    /// position, which Update converts to screen space each frame.
    /// </summary>
    public void openSubMenu(int value)
    {
        if (value != -1)
        {
            subMenuFocusId = value;
            subMenu.gameObject.SetActive(true);
            subMenuPos = GameData.universeData.sectors[value].position;
        }
        else
        {
            subMenu.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Uses subMenuFocusId, so it relies on openSubMenu having run with a sector id.
    /// </summary>
    public void OpenLocalMap()
    {
        localMapObject.SetActive(true);
        localMap.SetMapID(subMenuFocusId);
    }

    /// <summary>
    /// Requests a path from the player's current sector to the sub-menu sector. The route drawn
    /// each frame is read from customDestination.completePath.
    /// </summary>
    public void setWaypoint()
    {
        Destination dest = new Destination();
        dest.destinationSector = subMenuFocusId;
        dest.hasDestination = true;

        PlayerData.customDestination.GetPath(dest, PlayerData.SectorID, PlayerData.player.character);
    }

    /// <summary>
    /// Same as the overload above, but for an explicit sector id.
    /// </summary>
    public void setWaypoint(int id)
    {
        Destination dest = new Destination();
        dest.destinationSector = id;
        dest.hasDestination = true;

        PlayerData.customDestination.GetPath(dest, PlayerData.SectorID, PlayerData.player.character);
    }

    public Text starNameText;

    public Sector sector;

    void Update()
    {
        DrawLineCustom(PlayerData.customDestination.completePath);
        DrawLineQuest(PlayerData.questDestination.completePath);

        // Runs even while the sub-menu is hidden, so it shows at the right spot when opened.
        subMenu.position = cam.WorldToScreenPoint(subMenuPos);

        Vector2 pos = cam.WorldToScreenPoint(playerPos);
        playerPosInd.position = pos;
        playerPosStarNameText.text = GameData.universeData.sectors[PlayerData.SectorID].sectorName;

        // Indicator visibility is refreshed before the indicators are moved.
        UpdateMapIndicators();

        for (int i = 0; i < starInds.Count; i++)
        {
            pos = cam.WorldToScreenPoint(GameData.universeData.sectors[i].position);
            starInds[i].transform.position = pos;
        }
    }

    /// <summary>
    /// Only sectors that are visible, or all sectors in debug mode, update their icon. Icon 0 shows
    /// when the sector has at least one station object. Other sectors keep whatever state they last
    /// had.
    /// </summary>
    public void UpdateMapIndicators()
    {
        for (int i = 0; i < starInds.Count; i++)
        {
            sector = GameData.universeData.sectors[i];

            if (sector.Visible || DebugConsole.debugMode)
            {
                starInds[i].icons[0].color = GameData.uiColor.structure;
                starInds[i].icons[0].gameObject.SetActive(sector.GetSceneObject(SceneObject.Types.Stations).Count > 0);
            }
        }
    }

    public LineRenderer lrQuest;
    public LineRenderer lrCustom;

    /// <summary>
    /// Scratch colour shared by both route-drawing methods.
    /// </summary>
    Color c;
    /// <summary>
    /// Creates the renderer as a child of this object on first use, with width 4 and lineRenMat.
    /// Reading Renderer.material gives each renderer its own copy of the material, so the two
    /// routes' colours stay separate.
    /// </summary>
    private void DrawLineQuest(List<GlobalPathFinder.Path> path)
    {
        if (lrQuest == null)
        {
            GameObject o = new GameObject();

            o.transform.SetParent(transform, false);
            o.transform.localPosition = Vector3.zero;

            lrQuest = o.AddComponent<LineRenderer>();

            lrQuest.startWidth = 4;
            lrQuest.endWidth = 4;

            lrQuest.material = lineRenMat;
        }

        c = GameData.uiColor.WaypointMission;
        // Routes are drawn at 30% opacity.
        c.a = 0.3f;

        lrQuest.material.color = c;

        List<Vector3> points = new List<Vector3>();

        // The line starts at the player's sector, then follows each path step's sector. For
        // example, steps at sectors 4 and 9 give three points. An empty path leaves a single
        // point, so no segment is drawn.
        points.Add(GameData.universeData.sectors[PlayerData.SectorID].position);

        for (int i = 0; i < path.Count; i++)
        {
            points.Add(GameData.universeData.sectors[path[i].sector].position);
        }

        lrQuest.positionCount = points.Count;
        lrQuest.SetPositions(points.ToArray());
    }

    /// <summary>
    /// Same as DrawLineQuest, but for the player's own route in the WaypointPlayer colour.
    /// </summary>
    private void DrawLineCustom(List<GlobalPathFinder.Path> path)
    {
        if (lrCustom == null)
        {
            GameObject o = new GameObject();

            o.transform.SetParent(transform, false);
            o.transform.localPosition = Vector3.zero;

            lrCustom = o.AddComponent<LineRenderer>();

            lrCustom.startWidth = 4;
            lrCustom.endWidth = 4;

            lrCustom.material = lineRenMat;
        }

        c = GameData.uiColor.WaypointPlayer;
        c.a = 0.3f;

        lrCustom.material.color = c;

        List<Vector3> points = new List<Vector3>();

        points.Add(GameData.universeData.sectors[PlayerData.SectorID].position);

        for (int i = 0; i < path.Count; i++)
        {
            points.Add(GameData.universeData.sectors[path[i].sector].position);
        }

        lrCustom.positionCount = points.Count;
        lrCustom.SetPositions(points.ToArray());
    }
}
