/*
 * Static question dialog: Start registers this instance's text and button, then hides it.
 * askQuestion shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Question : MonoBehaviour {
    public Text displayMessage;
    public Button positiveButton;

    static Text textArea;
    public static Button pButton;


    static GameObject thisMessage;
    
    // Use this for initialization

    void Start() {
        
        textArea = displayMessage;
        pButton = positiveButton;
        thisMessage = this.gameObject;
        thisMessage.SetActive(false);
    }

    public static void askQuestion(string message)
    {
        // Clears old listeners, so callers add their handler to pButton after calling.
        pButton.onClick.RemoveAllListeners();
        textArea.text = message;
        thisMessage.SetActive(true);
    }
}
