/*
 * Shows a fading title card with the area name and description each time the player leaves warp
 * into a sector or enters a station. Listeners are registered only once asset loading has
 * finished. Each event starts a coroutine that waits one second, fills in the texts, sets a shared
 * flag and plays a sound. Update then runs the fade along an alpha curve for overlayTime seconds,
 * hides the card and picks a random clip for the next entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AreaEnterOverlay : MonoBehaviour
{
    private int currentScene;
    private bool displayOverlay;

    public Image overlayBox;
    public Text areaName;
    public Text areaDesc;
    public Image bracket1;
    public Image bracket2;
    public float overlayTime = 4f;
    public AnimationCurve overlayAlpha;
    private Color color;
    private float time;
    /// <summary>
    /// Created once and reused by both enter coroutines as their one-second delay before the card
    /// appears.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(1f);
    public AudioSource overlaySound;
    public List<AudioClip> clips;

	// Use this for initialization
	void Start ()
    {
        StartCoroutine(DelayedStart());
        // Random.Range with int arguments excludes the upper bound, so any clip index can be
        // chosen; clips must not be empty.
        overlaySound.clip = clips[Random.Range(0, clips.Count)];
	}

    private IEnumerator DelayedStart()
    {
        // Polled once per frame, so the subscriptions are only made after loading has filled the
        // game data the handlers read.
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }
        GameEvents.AddListner(GameEvents.EventType.OnWarpExit, EnterSystemFunc);
        GameEvents.AddListner(GameEvents.EventType.OnEnterStation, EnterStationFunc);
    }

    void EnterSystemFunc()
    {
        StartCoroutine(EnterSystem());
    }

    void EnterStationFunc()
    {
        StartCoroutine(EnterStation());
    }

    #region Enter Methods

    IEnumerator EnterSystem()
    {
        yield return wait;
        currentScene = PlayerData.SectorID;

        areaName.text = GameData.universeData.sectors[currentScene].sectorName;
        areaDesc.text = GameData.universeData.sectors[currentScene].shortDescription;

        // If the card is already showing, time is not reset, so the new text finishes the running
        // fade instead of starting a new one.
        displayOverlay = true;
        overlaySound.Play();
    }

    IEnumerator EnterStation()
    {
        yield return wait;
        areaName.text = PlayerData.currentStation.stationName;
        areaDesc.text = PlayerData.currentStation.stationDescription;

        displayOverlay = true;
        overlaySound.Play();
    }

    #endregion


    // Update is called once per frame
    void Update ()
    {
	    if (displayOverlay)
        {
            overlayBox.gameObject.SetActive(true);


            time = time + Time.deltaTime;
            // Clamping makes time land exactly on overlayTime, and the equality check below
            // depends on that to end the display.
            time = Mathf.Clamp(time, 0.0f, overlayTime);
            // The curve is sampled on a 0 to 1 scale: with overlayTime 4 and 2 seconds elapsed, it
            // is read at 0.5.
            color = new Color(1.0f, 1.0f, 1.0f, overlayAlpha.Evaluate(time / overlayTime));

            overlayBox.color = color;
            areaName.color = color;
            areaDesc.color = color;
            bracket1.color = color;
            bracket2.color = color;

            if (time == overlayTime)
            {
                time = 0.0f;
                displayOverlay = false;
                overlayBox.gameObject.SetActive(false);
                overlaySound.clip = clips[Random.Range(0, clips.Count)];
            }

        }
	}
}
