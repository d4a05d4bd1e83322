/*
 * Spawns the player's character after LoadAssets reports Loaded, and only the first spawner to
 * start does the work. It spawns either aboard shipSpawner's ship in SpawnOnShip or, with
 * spawnOnStation set, on the station found by the downward raycast in Update.
 */
using UnityEngine;
using System.Collections;

public class PlayerSpawner : MonoBehaviour
{
    public CharacterSpawner characterSpawner;
    public SpawnShip shipSpawner;
    public AudioController audioController;
    public bool spawnOnStation;
    public float camRot;
    public GameObject[] gameObjects;
    public static bool spawned = false;

    void Start()
    {
        // An existing player, or an earlier spawner having set the static flag, makes this copy
        // remove itself.
        if (PlayerData.player != null || spawned == true)
        {
            Destroy(gameObject);
            return;
        }
        spawned = true;

        shipSpawner.spawner = this;

        StartCoroutine(WaitForStartUP());
    }

    IEnumerator WaitForStartUP()
    {
        // Nothing is detached or activated until every LoadAssets step has finished.
        yield return new WaitUntil(() => LoadAssets.Loaded);

        for (int i = 0; i < gameObjects.Length; i++)
        {
            gameObjects[i].transform.SetParent(null);
            gameObjects[i].SetActive(true);
        }
        if (spawnOnStation == false)
        {
            shipSpawner.InitShip();
        }
    }

    public void SpawnOnShip()
    {
        characterSpawner.parent = shipSpawner.ship.transform;
        characterSpawner.ownedShip = shipSpawner.ship;
        characterSpawner.parentShip = shipSpawner.ship;
        shipSpawner.ship.ToggleRoof(Station.StationOclusionState.CharacterInside);
        audioController.input = characterSpawner.SpawnCharacter().CharacterInput;
        audioController.ship = false;
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnPlayerSpawn);
        CameraController.CamRotation = camRot;
        StartCoroutine(FadeDelay());
        // Disabling the component stops Update from running the station spawn as well.
        enabled = false;
    }
    void Update()
    {
        // Until a spawn path disables this component, the camera is switched off each frame;
        // nothing else happens before the camera exists.
        if (CameraController.cam != null)
        {
            CameraController.cam.enabled = false;
        }
        else
        {
            return;
        }
        if (spawnOnStation == false)
            return;

        RaycastHit hit;

        // Casts from one unit above the spawner straight down for 3 units, hitting only layer 20
        // (mask 1 << 20).
        if (Physics.Raycast(transform.position + Vector3.up, Vector3.down * 3, out hit, 3, 1 << 20))
        {
            ShipBase ship = hit.transform.root.GetComponent<ShipBase>();

            characterSpawner.parent = ship.transform;
            characterSpawner.parentShip = ship;
            ship.ToggleRoof(Station.StationOclusionState.CharacterInside);
            audioController.input = characterSpawner.SpawnCharacter().CharacterInput;
            enabled = false;
            audioController.ship = true;
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnEnterStation);
            
            CameraController.CamRotation = camRot;

            StartCoroutine(FadeDelay());
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnPlayerSpawn);
        }
        else
        {
            // With no station below, the character spawns without a parent ship.
            Character character = characterSpawner.SpawnCharacter();
            audioController.input = character.CharacterInput;
            enabled = false;
        }
    }

    IEnumerator FadeDelay()
    {
        float delay = 0f;
        // Counts about six seconds of frame time before the fade call.
        while (delay < 6)
        {
            delay += Time.deltaTime;
            yield return null;
        }
        characterSpawner.uiManager.Fade(false, string.Empty);
    }
}
