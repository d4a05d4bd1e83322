/*
 * Defines encounters as a grid position plus an EncounterSpawner that places the actual content.
 * The base Encounter does nothing on Spawn, DeSpawn or Update. StaticEncounter and
 * DynamicEncounter call Spawn from their constructors, so creating one at once rolls a spawner at
 * random and spawns it at pos; DeSpawn forwards to that spawner.
 */
using UnityEngine;

[System.Serializable]
public class Encounter
{
    public Vector3 pos;
    public bool completed;
    public EncounterSpawner type;

    public Encounter(Vector3 pos)
    {
        this.pos = pos;
    }

    public virtual void Spawn()
    {

    }

    public virtual void DeSpawn()
    {

    }

    public virtual void Update()
    {

    }
}

[System.Serializable]
public class StaticEncounter : Encounter
{
    public StaticEncounter(Vector3 pos) : base(pos)
    {
        Spawn();
    }

    public override void Spawn()
    {
        base.Spawn();
        // Integer Random.Range excludes its upper bound, so 0, 1 and 2 are the only outcomes and
        // default is never taken.
        switch (Random.Range(0, 3))
        {
            case 0:
                type = new EncounterSpawnCrates();
                break;
            case 1:
                type = new EncounterSpawnContainer();
                break;
            case 2:
                type = new EncounterSpawnConflictFleets();
                break;
            default:
                break;
        }

        type.Spawn(pos);
    }

    public override void DeSpawn()
    {
        base.DeSpawn();
        type.DeSpawn();
    }
}

[System.Serializable]
public class DynamicEncounter : Encounter
{
    public DynamicEncounter(Vector3 pos) : base(pos)
    {
        Spawn();
    }

    public override void Spawn()
    {
        base.Spawn();
        // Rolls 0 or 1: a pirate fleet or a pirate hostage fleet.
        switch (Random.Range(0, 2))
        {
            case 0:
                type = new EncounterSpawnPirateFleet();
                break;
            case 1:
                type = new EncounterSpawnPirateHostageFleet();
                break;
            default:
                break;
        }

        type.Spawn(pos);
    }

    public override void DeSpawn()
    {
        base.DeSpawn();
        type.DeSpawn();
    }
}
