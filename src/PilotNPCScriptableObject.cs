using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
public class PilotNPCScriptableObject : ScriptableObject {

    public string pilotName;
    public Sprite portrait;

    public int persistentID;

    [HideInInspector]
    public string folderName;
}
