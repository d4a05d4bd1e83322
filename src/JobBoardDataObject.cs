using UnityEngine;

/// <summary>
/// Data type that JobBoard casts its npcDataObject to; it adds no members to NPCScriptableObject.
/// </summary>
public class JobBoardDataObject : NPCScriptableObject
{

}
