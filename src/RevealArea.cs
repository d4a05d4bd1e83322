/*
 * Removes its own GameObject on the first frame the linked world condition reports true.
 */
using UnityEngine;

public class RevealArea : MonoBehaviour
{
    public WorldConditionTrigger trigger;

    void Start()
    {

    }


    void Update()
    {
        if (trigger.statusOfCondition)
        {
            Destroy(gameObject);
        }
    }
}
