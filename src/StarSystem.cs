/*
 * Drives the star map. On start it keeps the map's root object across scene loads, registers
 * itself in a static field and hides the map. A coroutine then waits for the UI canvas, creates
 * one star object and one button per sector, and draws the gate network. Each later enable
 * recentres the map on the player's sector and redraws the network, or starts loading if the stars
 * are not loaded yet. Each frame it passes the focused and player sector positions and the
 * distance between them to the UI and camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

public class StarSystem : MonoBehaviour {
    public static StarSystem starsystem;

    public GameObject map;
    public GameObject starPrefab;
    public Transform starSystemParent;
    public Material warpLine;
    public Vector3 starPos;
    public int focusId;
    public float scanRadius;

    public StarmapUI UIcanvas;
    public Starmap_Camera starmapCamera;
    public StarMapPathFinder pathFinder;
    public enum warpNetwork
    {
        None,
        Alpha,
        Beta,
        Zetha
    }

    public float distance;

    public bool starsLoaded;
    void Start ()
    {
        map = transform.root.gameObject;
        // The whole root object survives scene loads. It is hidden at the end of Start, and
        // enabling it again later runs OnEnable.
        DontDestroyOnLoad(map);
        starsystem = this;
        StartCoroutine(loadStars());
        map.SetActive(false);
    }

    IEnumerator loadStars ()
    {
        // The lambda relies on Unity's object-to-bool conversion, so the coroutine resumes once
        // UIcanvas is assigned and not destroyed.
        yield return new WaitUntil(() => UIcanvas);
        // starsLoaded stops duplicate stars from being created when both Start and OnEnable start
        // this coroutine.
        if (!starsLoaded)
        {
            for (int i = 0; i < GameData.universeData.sectors.Count; i++)
            {
                GameObject g = Instantiate(starPrefab) as GameObject;
                g.transform.position = GameData.universeData.sectors[i].position;
                // Each sector keeps its star's LineRenderer, which DrawGateNetwork later fills
                // with gate lines.
                GameData.universeData.sectors[i].lineRender = g.GetComponent<LineRenderer>();
                g.transform.SetParent(starSystemParent);
                // The star is placed using the list index, but its button is created using the
                // sector's id.
                UIcanvas.CreateButton(GameData.universeData.sectors[i].id);
            }
            starsLoaded = true;
        }

        
        DrawGateNetwork();
        // PlayerData.SectorID is used directly as an index into the sectors list, here and in
        // OnEnable and Update.
        focusId = PlayerData.SectorID;
        starPos = GameData.universeData.sectors[focusId].position;
    }
    void OnEnable()
    {
        // Moves the map root back to the origin each time it is shown.
        map.transform.position = Vector3.zero;
        if (starsLoaded)
        {
            focusId = PlayerData.SectorID;
            starPos = GameData.universeData.sectors[PlayerData.SectorID].position;
            UIcanvas.starNameText.text = GameData.universeData.sectors[PlayerData.SectorID].sectorName;
            starmapCamera.transform.position = starPos;
            DrawGateNetwork();
        }
        else
        {
            StartCoroutine(loadStars());
        }

    }
    void Update()
    {
        // This block runs only after loading and only while focusId is a valid index into the
        // sectors list.
        if (starsLoaded && focusId < GameData.universeData.sectors.Count)
        {
            starPos = GameData.universeData.sectors[focusId].position;
            UIcanvas.starSelectPos = starPos;
            UIcanvas.playerPos = GameData.universeData.sectors[PlayerData.SectorID].position;
            distance = Vector3.Distance(starPos, GameData.universeData.sectors[PlayerData.SectorID].position);

            if (Input.GetKeyDown(KeyCode.F))
            {
                // F puts the focus back on the player's sector, and starPos follows on the next
                // frame.
                focusId = PlayerData.SectorID;
            }
        }
    }

    public List<int> findPathToStar (int start, int end)
    {
        if (pathFinder == null)
        {
            // A path finder is created on the first request if none has been assigned.
            pathFinder = new StarMapPathFinder();
        }
        return pathFinder.FindPath(start, end);
    }

    void scan(Vector3 center, float radius)
    {
        // Each collider's name is parsed as an index into starInds and that indicator is switched
        // on. int.Parse throws on any name that is not an integer.
        Collider[] hitColliders = Physics.OverlapSphere(center, radius);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            Debug.Log(int.Parse(hitColliders[i].transform.name));
            UIcanvas.starInds[int.Parse(hitColliders[i].transform.name)].gameObject.SetActive(true);
        }
    }

    void DrawGateNetwork()
    {
        // For each sector, builds line points for its gates and shows its star indicator and line.
        // Both are hidden when the sector has no gates, or when it is hidden and debug mode is
        // off.
        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            List<Vector3> linePoints = new List<Vector3>();
            // Each GetSceneObject call purges nulls from all of that sector's lists.
            if (GameData.universeData.sectors[i].GetSceneObject(SceneObject.Types.Gates).Count > 0)
            {
                if (GameData.universeData.sectors[i].Visible || DebugConsole.debugMode)
                {
                    foreach (SceneObjectData j in GameData.universeData.sectors[i].GetSceneObject(SceneObject.Types.Gates))
                    {
                        // A gate to a visible sector, or any gate in debug mode, draws the full
                        // segment to the destination star.
                        if (GameData.universeData.sectors[j.destinationStarId].Visible || DebugConsole.debugMode)
                        {
                            linePoints.Add(GameData.universeData.sectors[i].position);
                            linePoints.Add(GameData.universeData.sectors[j.destinationStarId].position);
                        }
                        else
                        {
                            linePoints.Add(GameData.universeData.sectors[i].position);
                            // A gate to a hidden sector draws only the first half. For example,
                            // from (0,0,0) to (10,0,4) the line ends at (5,0,2).
                            linePoints.Add(GameData.universeData.sectors[i].position + ((GameData.universeData.sectors[j.destinationStarId].position - GameData.universeData.sectors[i].position) * 0.5f));
                        }
                    }
                    // The LineRenderer draws one polyline, so the points form a path that returns
                    // to this sector's position before each gate segment.
                    GameData.universeData.sectors[i].lineRender.positionCount = linePoints.Count;
                    GameData.universeData.sectors[i].lineRender.SetPositions(linePoints.ToArray());
                    // starInds is indexed by sector id, while the sector itself is reached by its
                    // list index.
                    UIcanvas.starInds[GameData.universeData.sectors[i].id].gameObject.SetActive(true);
                    GameData.universeData.sectors[i].lineRender.gameObject.SetActive(true);
                }
                else
                {
                    GameData.universeData.sectors[i].lineRender.positionCount = 0;
                    UIcanvas.starInds[GameData.universeData.sectors[i].id].gameObject.SetActive(false);
                    GameData.universeData.sectors[i].lineRender.gameObject.SetActive(false);
                }
            }
            else
            {
                GameData.universeData.sectors[i].lineRender.positionCount = 0;
                UIcanvas.starInds[GameData.universeData.sectors[i].id].gameObject.SetActive(false);
                GameData.universeData.sectors[i].lineRender.gameObject.SetActive(false);
            }
        }
    }

}
