/*
 * Copies the serialized text into the first Text component found under the assigned toggle's
 * transform.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CheckToggle
{
    public Transform toggle;
    public string text;

    public void SetInformation()
    {
        toggle.transform.GetComponentInChildren<Text>().text = text;
    }
}
