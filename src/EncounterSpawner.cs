/*
 * Spawners that turn a grid cell into world content. Each Spawn converts the cell to the world
 * position of its centre, stores it in worldPos, and places crates, a container or fleets there,
 * drawing ratings from the current sector's chalangeRatingFrom to chalangeRatingTo. None of these
 * subclasses overrides DeSpawn, so calling it on them runs the empty base method.
 */
using UnityEngine;

[System.Serializable]
public class EncounterSpawner
{
    public Vector3 worldPos;

    public virtual void Spawn(Vector3 pos)
    {

    }

    public virtual void DeSpawn()
    {

    }
}

[System.Serializable]
public class EncounterSpawnCrates : EncounterSpawner
{
    public override void Spawn(Vector3 pos)
    {
        // Grid to world: x = (cell - 20) * 1000 + 500 and z = (20 - cell) * 1000 - 500, so cell
        // (21, 21) gives (1500, 0, -1500).
        worldPos = new Vector3(((pos.x - 20f) * 1000f) + 500f, 0, (40 - pos.z - 20f) * 1000f - 500f);
        base.Spawn(worldPos);
        // Integer Random.Range excludes its upper bound, so one or two crates are spawned.
        CratePool.SpawnRandomCrates(worldPos, Random.Range(1,3), GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo);
    }
}

[System.Serializable]
public class EncounterSpawnContainer : EncounterSpawner
{
    public override void Spawn(Vector3 pos)
    {
        worldPos = new Vector3(((pos.x - 20f) * 1000f) + 500f, 0, (40 - pos.z - 20f) * 1000f - 500f);

        base.Spawn(worldPos);

        // The pool may return null; then no container appears, but the fleet roll below still
        // happens.
        EjectableContainer container = CratePool.instance.getFromPool(false);
        if (container != null)
        {
            container.transform.position = worldPos;
            container.FillInventory(Random.Range(GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo));
            container.EjectContainer();
            // Integer ranges give each axis -1 or 0.
            container.rigid.angularVelocity = new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1));
        }

        // Rolls of 81 to 99 pass, a 19 in 100 chance of adding a pirate fleet at the same spot;
        // Random.Range(1, 2) always gives 1 for its last argument.
        if(Random.Range(0,100) > 80)
        {
            int rand = Random.Range(GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo);
            FleetManager.Instance.fleets.Add(new EncounterFleet(worldPos, PlayerData.SectorID, new FactionInstance("Pirates"), rand, Random.Range(1, 2)));
        }
    }
}

[System.Serializable]
public class EncounterSpawnPirateFleet : EncounterSpawner
{
    public override void Spawn(Vector3 pos)
    {
        worldPos = new Vector3(((pos.x - 20f) * 1000f) + 500f, 0, (40 - pos.z - 20f) * 1000f - 500f);

        base.Spawn(worldPos);
        
        // Integer Random.Range never draws chalangeRatingTo unless it equals chalangeRatingFrom;
        // the fleet's last argument is 1 or 2.
        int rand = Random.Range(GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo);
        FleetManager.Instance.fleets.Add(new EncounterFleet(worldPos, PlayerData.SectorID, new FactionInstance("Pirates"), rand, Random.Range(1, 3)));
    }
}

[System.Serializable]
public class EncounterSpawnConflictFleets : EncounterSpawner
{
    public override void Spawn(Vector3 pos)
    {
        worldPos = new Vector3(((pos.x - 20f) * 1000f) + 500f, 0, (40 - pos.z - 20f) * 1000f - 500f);

        base.Spawn(worldPos);

        int rand = Random.Range(GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo);
        // The first fleet belongs to the sector's own faction; the second, at the same position,
        // to a random enemy of it.
        FleetManager.Instance.fleets.Add(new EncounterFleet(worldPos, PlayerData.SectorID, new FactionInstance(GameData.universeData.sectors[PlayerData.SectorID].faction.factionID), rand, Random.Range(1, 3)));

        rand = Random.Range(GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo);
        // Without a hostile faction only the sector's own fleet is spawned.
        FactionInstance enemy = GameData.universeData.sectors[PlayerData.SectorID].faction.GetRandomEnemyFaction();
        if (enemy != null)
        {
            FleetManager.Instance.fleets.Add(new EncounterFleet(worldPos, PlayerData.SectorID, enemy, rand, Random.Range(1, 3)));
        }
    }
}

[System.Serializable]
public class EncounterSpawnPirateHostageFleet : EncounterSpawner
{
    public override void Spawn(Vector3 pos)
    {
        worldPos = new Vector3(((pos.x - 20f) * 1000f) + 500f, 0, (40 - pos.z - 20f) * 1000f - 500f);

        base.Spawn(worldPos);

        int rand = Random.Range(GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingFrom, GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo);

        FleetManager.Instance.fleets.Add(new EncounterFleet(worldPos, PlayerData.SectorID, new FactionInstance("Pirates"), rand, Random.Range(1, 3)));

        // The second fleet's rating is 5 when the pirates' roll is above 5 and 2 otherwise, so it
        // never exceeds 5.
        if (rand > 5)
        {
            rand = 5;
        }
        else
        {
            rand = 2;
        }

        FleetManager.Instance.fleets.Add(new EncounterFleet(worldPos, PlayerData.SectorID, new FactionInstance("KJL"), rand, 1));
    }
}
