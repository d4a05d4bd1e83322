using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out persistent IDs that are unique among the IDs currently in use. IDs start at 1, so 0
/// (a pooled ship) and -1 (unassigned) never come out of here.
/// </summary>
public static class RandomID
{
    static HashSet<int> usedIDs = new HashSet<int>();

    public static int GetRandomID()
    {
        int id = Random.Range(1, int.MaxValue);

        while (usedIDs.Contains(id))
        {
            id = Random.Range(1, int.MaxValue);
        }

        usedIDs.Add(id);
        return id;
    }

    /// <summary>
    /// Frees an ID so it can be handed out again.
    /// </summary>
    public static void RemoveID(int id)
    {
        usedIDs.Remove(id);
    }
}
