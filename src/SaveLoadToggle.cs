/*
 * Holds one save row's toggle and its name, date and time labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadToggle : MonoBehaviour
{
    public Toggle toggle;
    public Text text;
    public Text Date;
    public Text Time;
}
