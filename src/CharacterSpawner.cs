/*
 * Spawns a character prefab on a timer at this object's position, picking the female or default
 * prefab from PlayerData.isFemale. It can give the new character player or AI input, a player UI,
 * this spawner's trail object, a ship reference and starting items. Update accumulates time and
 * calls SpawnCharacter each time the interval passes, and with spawnOnce it stops after the first
 * timed spawn. SpawnCharacter creates the input object before the UI setup, because the UI manager
 * is stored on that input object. Items are created and equipped by coroutines after a short
 * delay.
 */
using UnityEngine;
using System.Collections;

public class CharacterSpawner : MonoBehaviour {

    public GameObject CharacterPrefab;

    public GameObject CharacterPrefabFemale;

    public float spawnTime;
    private float currentSpawnTime;
    public InputControleType inputType = InputControleType.None;
    public Transform uiPrefab;
    public GameObject trails;
    public bool spawnOnce;
    public bool spawnOnButton;
    private bool hasSpawned;
    public bool spawnWithWeapon;

    public GameObject[] items;
    public bool spawnOnStart = true;
    public Ship ownedShip;
    public ShipBase parentShip;
    public Transform parent;
    public PlayerUIManager uiManager;

    void Start () {
        // With spawnOnStart false, hasSpawned starts true, so a spawnOnce spawner never spawns
        // from Update; calling SpawnCharacter directly still works.
        hasSpawned = !spawnOnStart;
    }

    void Update () {
        currentSpawnTime += Time.deltaTime;
        // Time beyond the threshold is discarded by the reset below. For example, with spawnTime 2
        // a spawn happens on the first frame after 2 seconds, and counting then restarts from 0.
        if(currentSpawnTime > spawnTime)
        {
            if(spawnOnce && hasSpawned) { return;}
            hasSpawned = true;
            SpawnCharacter();
            currentSpawnTime = 0;
        }
	}

    public Character SpawnCharacter()
    {
        GameObject g = null;
        if (PlayerData.isFemale)
        {
            g = Instantiate(CharacterPrefabFemale, transform.position, transform.rotation) as GameObject;
        }
        else
        {
            g = Instantiate(CharacterPrefab, transform.position, transform.rotation) as GameObject;
        }
        g.transform.SetParent(parent);
        Character c = g.GetComponent

            <Character>();

        if (inputType != InputControleType.None)
        {
            InputObject i = null;
            switch (inputType)
            {
                case InputControleType.InputPlayer:
                    i = new InputPlayer();
                    break;
                case InputControleType.InputAI:
                    i = new InputAI();
                    break;
            }
            // Assumes the UI belongs to a player: if inputType is InputAI no player input is
            // linked to it.
            if(uiPrefab != null)
            {
               
                Transform ui = Instantiate(uiPrefab);
                i.playerUIManager = ui.GetComponentInChildren<PlayerUIManager>();
                // The new UI manager is also published through the static
                // PlayerUIManager.playerUIManager, so the latest spawn with a UI replaces any
                // earlier one there.
                PlayerUIManager.playerUIManager = i.playerUIManager;
                i.playerUIManager.characterUI.Init(c);
                i.playerUIManager.inputplayer = i as InputPlayer;
                CameraController.cam.enabled = true;
                uiManager = i.playerUIManager;
            }
            c.CharacterInput = i;
        }
        if (parentShip != null)
        {
            c.currentShip = parentShip;
        }
        // There is only one trails object, so it moves to each newly spawned character and leaves
        // the previous one.
        trails.transform.SetParent(c.transform);
        trails.transform.localPosition = Vector3.zero;
        trails.transform.localRotation = Quaternion.identity;
        if (inputType == InputControleType.InputPlayer)
        {
            CameraController.target = c.transform;
            if (ownedShip != null)
            {
                ((InputPlayer)c.CharacterInput).ownedShip = ownedShip;
            }
        }
        if (spawnWithWeapon)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    // One coroutine is started for each non-null item slot, and each equips its
                    // item after the delay.
                    StartCoroutine(SpawnWeapon(c, i));
                }
            }
        }
        return c;
    }

    IEnumerator SpawnWeapon (Character c, int index)
    {
        yield return new WaitForSeconds(0.3f);
        c.EquipItem(SpawnWeapon(index));
    }

    public CharacterItem SpawnWeapon(int index)
    {
        // The item appears at the spawner's position rather than the character's, and EquipItem
        // receives it from there.
        GameObject i = Instantiate(items[index], transform.position, Quaternion.identity) as GameObject;
        CharacterItem c = i.GetComponent<CharacterItem>();
        return c;
    }
}
