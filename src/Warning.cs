/*
 * Static warning popup: Start registers this instance and hides it. warnPlayer shows a message.
 */
using UnityEngine;
using UnityEngine.UI;

public class Warning : MonoBehaviour {
    public Text textComponent;
    static Text textArea;
    static GameObject thismessage;
    // Use this for initialization
    void Start() {
        textArea = textComponent;
        thismessage = this.gameObject;
        thismessage.SetActive(false);
    }

    public static void warnPlayer(string message)
    {

        // Silently ignored until some instance has run Start.
        if (textArea == null)
            return;
       
        textArea.text = message;

        thismessage.SetActive(true);
    }
}
