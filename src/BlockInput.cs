/*
 * Clears InputPlayer.inSaveMenu whenever this object is enabled and again when it is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BlockInput : MonoBehaviour
{
    void OnEnable()
    {
        InputPlayer.inSaveMenu = false;
    }

    void OnDisable()
    {
        InputPlayer.inSaveMenu = false;
    }
}
