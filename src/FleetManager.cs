/*
 * Singleton MonoBehaviour that owns every fleet, ticks them each frame, seeds trade fleets once
 * loading finishes, tops up patrol fleets and spreads AI behaviour updates across frames. Init
 * waits for the player's sector, asset loading and pending loads, then enables patrol spawning and
 * adds 45 trade fleets, four frames apart. Update also acts as a watchdog, restarting the AI
 * coroutine if its loop has not run for 10 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class FleetManager : MonoBehaviour
{
    public static FleetManager instance;

    public List<Fleet> fleets = new List<Fleet>();
    public List<InputAI> ais = new List<InputAI>();
    /// <summary>
    /// AIUpdate yields after each index divisible by this value, so it must be positive.
    /// </summary>
    public int amountOfAisPerTick = 2;
    public bool spawnPatrollShips = false;
    public Coroutine aiUpdate;
    /// <summary>
    /// Reset on each pass of AIUpdate's outer loop; Update restarts the coroutine once it exceeds
    /// 10 seconds.
    /// </summary>
    float backUpTimer = 0;
    public int amountOfDelayTicks = 0;

    /// <summary>
    /// Logs an error when no instance exists but still returns null.
    /// </summary>
    public static FleetManager Instance
    {
        get
        {
            if (instance == null)
                Debug.LogError("The Fleet Manager is Offline!!!");
            return instance;
        }
    }
    /// <summary>
    /// The first instance to start becomes the singleton; later ones do nothing.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            StartCoroutine(Init());
        }
    }

    public IEnumerator Init()
    {
        while (PlayerData.SectorID < 0)
        {
            yield return null;
        }
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }
        while (LoadAssets.somthingIsLoading.Count > 0)
        {
            yield return null;
        }
        spawnPatrollShips = true;

        yield return new WaitForSeconds(2);

        for (int i = 0; i < 20; i++)
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            fleets.Add(new TradeFleet( 2));
        }

        for (int i = 0; i < 20; i++)
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            fleets.Add(new TradeFleet( 5));
        }

        for (int i = 0; i < 5; i++)
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            fleets.Add(new TradeFleet( 9));
        }
    }

    /// <summary>
    /// True if some fleet in starID belongs to a faction the player rates with the given status.
    /// </summary>
    public bool IsFleetInSystem(int starID, Faction.Status faction)
    {
        for (int i = 0; i < fleets.Count; i++)
        {
            if (fleets[i].currentStar == starID)
            {
                if (PlayerData.faction.GetFactionStatus(fleets[i].faction.factionID) == faction)
                    return true;
            }
        }
        return false;
    }

    public void ReturnAllShipsToPool()
    {
        for (int i = 0; i < fleets.Count; i++)
        {
            fleets[i].DespawnFleet();
        }
    }

    public void OnPlayerWarp()
    {
        // Static active-fleet counters are reset before each fleet handles the warp.
        TradeFleet.currentActiveFleets = 0;
        PatrollFleet.currentActiveFleets = 0;
        for (int i = 0; i < fleets.Count; i++)
        {
            fleets[i].OnPlayerWarp();
        }
    }
    private void Update()
    {
        if (aiUpdate == null)
        {
            aiUpdate = StartCoroutine(AIUpdate());
            Debug.Log("Starting AI update!");
        }

        // Watchdog: AIUpdate zeroes the timer each pass, so exceeding 10 seconds means the loop
        // has stalled or stopped.
        backUpTimer += Time.deltaTime;

        if (backUpTimer > 10)
        {
            if (aiUpdate != null)
                StopCoroutine(aiUpdate);

            aiUpdate = StartCoroutine(AIUpdate());
            Debug.Log("Restarting AI update!");
        }

        UpdateFleets();
        UpdatePatrollFleets();
    }

    /// <summary>
    /// Endless round-robin: prunes AIs without a ship or whose ship has a parent, updates each, and
    /// yields after every amountOfAisPerTick-th index. E.g. with 2 and five AIs, it yields after
    /// indices 0, 2 and 4.
    /// </summary>
    public IEnumerator AIUpdate()
    {
        while (true)
        {
            backUpTimer = 0;
            ais.RemoveAll(item => item.ship == null);
            ais.RemoveAll(item => item.ship.transform.parent != null);
            for (int i = 0; i < ais.Count; i++)
            {
                if (ais[i] != null && ais[i].ship != null && ais[i].ship.input != null)
                    ais[i].UpdateCurrentBehavior();

                if (i % amountOfAisPerTick == 0)
                {
                    yield return null;
                }
                for (int j = 0; j < amountOfDelayTicks; j++)
                {
                    yield return null;
                }
            }
            // With no AIs, a yield keeps the loop from spinning within one frame.
            if (ais.Count == 0)
                yield return null;
        }
    }

    public bool fleetsSpawning()
    {
        for (int i = 0; i < fleets.Count; i++)
        {
            if (fleets[i].shipsLoading==true)
            {
                UnityEngine.Debug.Log(fleets[i].name);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs only while a player exists; fleets flagged destroy are removed, the rest get their
    /// per-frame update.
    /// </summary>
    public void UpdateFleets()
    {
        if (PlayerData.player != null)
        {
            for (int i = 0; i < fleets.Count; i++)
            {
                if (fleets[i].destroy)
                {
                    fleets.RemoveAt(i);
                    continue;
                }
                fleets[i].UpdateFleet();
            }
        }
    }

    /// <summary>
    /// While not loading, assets are loaded, spawning is enabled, the player isn't warping and
    /// exists, adds one patrol fleet per frame as long as PatrollFleet.amount is below 10.
    /// </summary>
    [ShowIf("spawnPatrollShips")]
    public void UpdatePatrollFleets()
    {
        if (SaveLoadGame.loading == false)
        {
            if (LoadAssets.Loaded)
            {
                if (spawnPatrollShips)
                {
                    if (WarpSequence.inWarp == false && PlayerData.player != null)
                    {
                        if (PatrollFleet.amount < 10)
                        {
                            PatrollFleet newFleet = new PatrollFleet();
                            fleets.Add(newFleet);
                        }
                    }
                }
            }
        }
    }
}
