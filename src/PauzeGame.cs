/*
 * Freezes scaled time while enabled and restores normal speed on disable.
 */
using UnityEngine;

public class PauzeGame : MonoBehaviour
{
    void OnEnable()
    {
        Time.timeScale = 0;
    }

    void OnDisable()
    {
        Time.timeScale = 1;
    }
}
