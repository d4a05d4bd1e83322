/*
 * Links a component to a named world condition in GameData by resolving the name to an ID and
 * mirroring the condition's value into statusOfCondition each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldConditionTrigger : MonoBehaviour
{
    public List<string> conditions = new List<string>();
    public string selectedCondition;
    public bool statusOfCondition;

    public int selectedConditionID = -1;

    public void Update()
    {
        // While the ID is negative, the name lookup is repeated every frame.
        if (selectedConditionID < 0)
        {
            selectedConditionID = StringToID.IDofName(GameData.conditionsNames, selectedCondition);
        }

        if (LoadAssets.Loaded && GameData.conditions.ContainsKey(selectedConditionID))
        {
            statusOfCondition = GameData.conditions[selectedConditionID].conditionValue;
        }
    }

    public bool GetCondition()
    {
        // Returns false before assets are loaded or when the ID is unknown; SetCondition ignores
        // the call in those cases.
        if (LoadAssets.Loaded && GameData.conditions.ContainsKey(selectedConditionID))
        {
            return GameData.conditions[selectedConditionID].conditionValue;
        }
        return false;
    }

    public void SetCondition(bool value)
    {
        if (LoadAssets.Loaded && GameData.conditions.ContainsKey(selectedConditionID))
        {
            GameData.conditions[selectedConditionID].conditionValue = value;
        }
    }
}
