/*
 * Declares an empty SpawnableData class and a Spawnable component that stores one instance of it
 * behind a virtual property that subclasses can override.
 */
using UnityEngine;

namespace EventTreeSystem
{
    public class SpawnableData
    {

    }
}

public class Spawnable : MonoBehaviour
{
    protected EventTreeSystem.SpawnableData spawnableData;
    public virtual EventTreeSystem.SpawnableData SpawnableData { get { return spawnableData; } set { spawnableData = value; } }
}
