/*
 * Runs the jump between sectors as one coroutine on a single persistent instance. WarpTo saves,
 * raises the enter event and starts Warp. Warp nests LoadWarp to prepare the ship and wait for
 * fleets and the ship pool, which ends by loading the warp scene. Warp then shows the ship there
 * with effects, waits, loads the destination scene asynchronously and calls ExitWarp to place and
 * release the ship. The static inWarp flag blocks a second jump until ExitWarp clears it, while
 * warpProgress climbs from 0 through 1 to about 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WarpSequence : MonoBehaviour
{
    public static WarpSequence warpCaller;
	public ParticleSystem warpFx;
    public ParticleSystem warpFx2;
    public Transform fxPos;
    public AudioSource warpWind;
    public AudioSource warpGateIn;
    public AudioSource warpGateOut;
    private AsyncOperation loadNextSceneOperation;
    public static float warpProgress;
    public float delayTimer = 7.0f;
    public static bool inWarp;
    public bool reWarp = true;
    public static int destination;
    public static UnityEngine.Vector3 lastGateDir;
    private UnityEngine.SceneManagement.Scene current;

	void Start ()
    {
        // A second instance destroys its object, so warpCaller stays the first one.
        if(warpCaller != null)
        {
            Destroy(this.gameObject);
            return;
        }

        // DontDestroyOnLoad only applies to root objects, so the object is unparented first.
        transform.SetParent(null);
        warpCaller = this;
        DontDestroyOnLoad(warpCaller);
    }

    public void Update()
    {
    }

    public void WarpTo(int destinationScene, Vector3 pos, Ship ship, Transform t, Vector3 dir)
    {
        // Calls made during a running warp are dropped, not queued.
        if (inWarp)
        {
            return;
        }

        lastGateDir = dir;
        SaveLoadGame.instance.WarpSave();
        inWarp = true;
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnWarpEnter);
        destination = destinationScene;
        StartCoroutine(Warp(destinationScene, pos, ship, dir, t));
    }

    /// <summary>
    /// Freezes the player ship and fades the screen, then waits in stages, raising warpProgress
    /// after each.
    /// </summary>
    public IEnumerator LoadWarp(Ship ship)
    {
        if(ship != null)
        {
            ship.ResetDrones();
            ship.stunned = true;
            PlayerData.player.currentMode = InputObject.ShipMode.Default;
        }

        PlayerData.player.playerUIManager.Fade(true, "");

        Debug.Log("Warp Start 1");
        warpProgress = 0.1f;
        yield return new WaitForSeconds(3.0f);
        warpWind.Play();

        if(FleetManager.Instance != null)
        {
            FleetManager.Instance.OnPlayerWarp();
            while (FleetManager.Instance.fleetsSpawning())
            {
                // Time spent waiting for fleets is taken off delayTimer and Warp later clamps it,
                // so 8 seconds of spawning turns 7 into -1 and then into a 1-second wait.
                delayTimer -= Time.deltaTime;
                yield return null;
                FleetManager.Instance.OnPlayerWarp();
            }
        }

        Debug.Log("Warp Start 2");
        warpProgress = 0.25f;

        while (ShipPool.loading)
        {
            yield return null;
        }

        Debug.Log("Warp Start 3");
        warpProgress = 0.5f;

        // Single mode unloads the current scene. This object survives through DontDestroyOnLoad,
        // and the ship and transform passed along must also outlive it.
        SceneManager.LoadScene("warpScene", LoadSceneMode.Single);

        warpProgress = 1;

        Debug.Log("Warp Start 4");
    }

    void LoadNextScene(Ship ship, Transform t, Vector3 dir, Vector3 pos)
    {
        t.position = pos;
        t.rotation = Quaternion.LookRotation(dir);

        if (ship != null)
        {
            ship.physicsShip.rigid.velocity = Vector3.zero;
            ship.physicsShip.rigid.angularVelocity = Vector3.zero;
        }

        fxPos.position = t.position;
        fxPos.rotation = Quaternion.LookRotation(dir);

        warpFx.Play();
        warpFx2.Play();


        PlayerData.player.playerUIManager.Fade(false, "");
    }

    void ExitWarp(Ship ship, Transform t, Vector3 dir, Vector3 pos)
    {
        if(ship == null)
        {
            t.position = pos;
        }
        else
        {
            // Places the ship again in the newly loaded scene, launches it along the gate
            // direction at 60 units per second and stores that spot as the checkpoint.
            ship.physicsShip.transform.position = pos;
            ship.stunned = false;
            ship.physicsShip.rigid.velocity = dir * 60;
            PlayerData.shipCheckpoint = ship.physicsShip.transform.position;
            PlayerData.shipCheckpointRot = ship.physicsShip.transform.eulerAngles.y;
        }

        if (warpFx != null)
        {
            warpFx.Stop();
            warpFx2.Stop();
        }

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnWarpExit);
        warpWind.Stop();
        warpGateOut.Play();

        inWarp = false;
    }

    public IEnumerator Warp(int destinationScene, Vector3 pos, Ship ship, Vector3 dir, Transform t)
    {
        warpProgress = 0;

        Debug.Log("warp start to " + (destinationScene - 2) + " from " + PlayerData.SectorID);

        warpGateIn.Play();

        LoadAssets.somthingIsLoading.Add("Warp");
        yield return LoadWarp(ship);

        loadNextSceneOperation = null;

        Debug.Log("warp 0");

        // LoadScene completes on the following frame, so this yield lets the warp scene load
        // before the ship is positioned in it.
        yield return null;

        Debug.Log("warp 1");

        LoadNextScene(ship, t, dir, pos);

        Debug.Log("warp 2");

        delayTimer = Mathf.Clamp(delayTimer, 1.0f, 100f);

        Debug.Log("warp 4");
        yield return new WaitForSeconds(delayTimer);
        // Restores the default for the next warp.
        delayTimer = 7.0f;

        Debug.Log("warp 5");
        loadNextSceneOperation = SceneManager.LoadSceneAsync(destinationScene, LoadSceneMode.Single);
        loadNextSceneOperation.priority = 8;

        loadNextSceneOperation.allowSceneActivation = true;

        while (!loadNextSceneOperation.isDone)
        {
            // AsyncOperation progress runs from 0 to 1, so this value moves from 1 to 2 during the
            // load.
            warpProgress = loadNextSceneOperation.progress + 1;
            yield return null;
        }

        Debug.Log("warp 6");

        // destinationScene was given as star id plus one, so this stores the star id.
        PlayerData.SectorID = destinationScene - 1;

        ExitWarp(ship, t, dir, pos);

        PlayerData.customDestination.ResetPath(PlayerData.SectorID, PlayerData.player.character);
        PlayerData.questDestination.ResetPath(PlayerData.SectorID, PlayerData.player.character);

        GameData.ActivateEventTriggers();

        reWarp = true;
        // Pairs with the Add at the start of Warp.
        LoadAssets.somthingIsLoading.Remove("Warp");
        Debug.Log("warp Stop");
    }
}
