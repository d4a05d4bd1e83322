/*
 * Mirrors a world condition onto a GameObject's active state each frame, inverted when startActive
 * is set.
 */
using UnityEngine;

public class WordTriggerEffect : MonoBehaviour {
    public WorldConditionTrigger worldConditionTrigger;
    public GameObject triggerObject;
    public bool startActive = false;

    // Update is called once per frame
    void Update () {
        if (startActive) {
            // The ! applies to the condition first, so the object stays active exactly while the
            // condition is false.
            if (!worldConditionTrigger.statusOfCondition != triggerObject.activeSelf) {
                triggerObject.SetActive(!worldConditionTrigger.statusOfCondition);
            }
        }else {
            if (worldConditionTrigger.statusOfCondition != triggerObject.activeSelf) {
                triggerObject.SetActive(worldConditionTrigger.statusOfCondition);
            }
        }

    }
}
