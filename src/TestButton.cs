/*
 * Logs "Click!" to the Unity console when onClick is invoked; Start and Update do nothing.
 */
using UnityEngine;

public class TestButton : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }

    public void onClick()
    {
        Debug.Log("Click!");
    }
}
