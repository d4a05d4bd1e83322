/*
 * Creates and clears encounters for the player's current sector. The singleton instance waits
 * until assets are loaded, then subscribes to game events: player spawn and warp exit fill the
 * static encounter list, while warp enter and game reset clear both lists. Every frame outside
 * warp, once static encounters are set up, a cooldown counts down; when it reaches zero and the
 * player faces no threat, an encounter block at the player's grid cell becomes a dynamic
 * encounter. The static list is a static field, while the dynamic list belongs to the instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EncounterController : MonoBehaviour
{
    public static EncounterController instance;

    public bool canUpdate;

    public static List<Encounter> staticActiveEncounters = new List<Encounter>();
    public List<Encounter> dynamicActiveEncounters = new List<Encounter>();

    public void ClearAllActiveEncounters()
    {
        // Each static encounter frees its grid block and despawns; dynamic ones are only dropped
        // from the list.
        for (int i = 0; i < staticActiveEncounters.Count; i++)
        {
            GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.SetBlock(staticActiveEncounters[i].pos, false);
            staticActiveEncounters[i].DeSpawn();
        }
        staticActiveEncounters.Clear();
        dynamicActiveEncounters.Clear();

        canUpdate = false;
    }

    public void InitCurrentSceneStaticEncounters()
    {
        // Vector3.zero marks that no free point is left. The loop stops then, or after the pass
        // with e equal to 5, so at most six static encounters are created.
        for (int e = 0; ; e++)
        {
            Vector3 encounterPos = GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.GetRandomEncounterPoint(true, false);
            if (encounterPos != Vector3.zero)
            {
                staticActiveEncounters.Add(new StaticEncounter(encounterPos));
		
                // Set occupaid
                GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.SetBlock(encounterPos,true);
            }
            else
            {
                break;
            }
            if(e >= 5)
            {
                break;
            }
        }

        canUpdate = true;
    }

    // Use this for initialization
    void Start ()
    {
        instance = this;
        StartCoroutine(DelaydStart());
		}

    IEnumerator DelaydStart()
    {
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }
        GameEvents.AddListner(GameEvents.EventType.onGameReset, ClearAllActiveEncounters);

        GameEvents.AddListner(GameEvents.EventType.OnPlayerSpawn, InitCurrentSceneStaticEncounters);
        GameEvents.AddListner(GameEvents.EventType.OnWarpExit, InitCurrentSceneStaticEncounters);
        GameEvents.AddListner(GameEvents.EventType.OnWarpEnter, ClearAllActiveEncounters);
    }

    public static float cooldown;

    // Update is called once per frame
    void Update ()
    {
        if (canUpdate && !WarpSequence.inWarp)
        {
            cooldown -= Time.deltaTime;
            // Clamping to 0 lets the exact equality test below succeed once the cooldown has run
            // out.
            cooldown = Mathf.Clamp(cooldown, 0, 200);
            if (PlayerData.currentThreat == 0 && cooldown == 0)
            {
                Vector3 gridPos = PlayerData.player.character.transform.position;
                // World to grid with 1000-unit cells, the inverse of the spawners' formula: a
                // player at x 1500, z -1500 maps to cell 21, 21.
                gridPos.x = Mathf.Round((gridPos.x - 500f) * 0.001f + 20f);

                gridPos.y = 0;

                gridPos.z = Mathf.Round(40 - (gridPos.z + 500f) * 0.001f - 20f);                

                Vector3 dynamicEncounterPos = GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.GetBlock(gridPos, SceneTile.Type.Encounter, false);
                if (dynamicEncounterPos != Vector3.zero)
                {
                    dynamicActiveEncounters.Add(new DynamicEncounter(dynamicEncounterPos));
                    // A new dynamic encounter blocks further ones for 200 seconds of non-warp
                    // time.
                    cooldown = 200;
                }
            }
        }
    }
}
