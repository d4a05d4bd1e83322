/*
 * Buttons call these to open fixed community, social and web pages in the system browser through
 * Application.OpenURL. Start and Update do nothing.
 */
using UnityEngine;

public class MenuLinks : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
    public void discordLink()
    {
        Application.OpenURL("https://discord.gg/example");
    }

    public void facebookLink()
    {
        Application.OpenURL("https://www.facebook.com/examplestudio");
    }

    public void twitterLink()
    {
        Application.OpenURL("https://twitter.com/examplestudio");
    }

    public void youtubeLink()
    {
        Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID/");
    }

    public void landingpageLink()
    {
        Application.OpenURL("https://game.example/");
    }
    public void websiteLink()
    {
        Application.OpenURL("https://studio.example/");
    }
}
