/*
 * Each time the object is enabled, shows a loading message and downloads text from url into
 * canvasTxt. The coroutine replaces the message with the response body, or with an error message
 * that names the url.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;




public class WebGetText : MonoBehaviour
{
    public Text canvasTxt;
    public string url = "https://news.example/TextTest/WebTextTest.txt";

    void OnEnable()
    {
        StartCoroutine(GetText());
        // StartCoroutine runs only up to the first yield, so this message is shown while the
        // request is still in progress and is replaced later.
        canvasTxt.text = "Loading latest news...";
    }

    IEnumerator GetText()
    {
        // A new request is made on every enable.
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();

        if(www.isError)
        {
            Debug.Log(www.error);
            canvasTxt.text = "Unable to load " + url + ", do you have an internet connection?";
            
        }
        else
        {
            canvasTxt.text = www.downloadHandler.text;
        }
    }
}
