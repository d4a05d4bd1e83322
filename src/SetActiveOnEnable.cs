/*
 * Each time this object becomes enabled, it turns on every object in setToActive and then turns
 * off every object in setToFalse, so an object listed in both ends up inactive.
 */
using UnityEngine;

public class SetActiveOnEnable : MonoBehaviour
{
    public GameObject[] setToActive;
    public GameObject[] setToFalse;

    void OnEnable()
    {
        for (int i = 0; i < setToActive.Length; i++)
        {
            setToActive[i].SetActive(true);
        }

        for (int i = 0; i < setToFalse.Length; i++)
        {
            setToFalse[i].SetActive(false);
        }
    }
}
