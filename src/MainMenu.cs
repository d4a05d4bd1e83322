/*
 * Runs the start menu. It applies UI scale and audio and graphics settings, swaps the cursor and
 * plays sounds on UI events, and shows a spinner and progress fill while LoadAssets reports work.
 * A new game goes through LoadOpenWorld into a LoadScene coroutine, which fades to black, loads
 * the numbered scene additively, unloads the menu scene, sets starting conditions and destroys the
 * menu once a player exists. A loaded save goes through FadeAndDisable instead. The object
 * survives scene changes until one of those paths destroys it, and OnEnable resets static flags
 * held by other classes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class MainMenu : MonoBehaviour
{
    public static MainMenu instance;
    public Texture2D[] cursor;
    public AudioClip[] uiSounds;
    public AudioSource audioSource;
    public Image loadingImage;
    public Image loadingImage2;
    public Image loadImage;
    public RawImage loadImage2;
    public GameObject menu;
    public Text loadingText;
    public bool tutorial;
    public AudioVolumeSetter audioSettings;
    public GraphicOptionsMenu graphicsOptions;
    public CanvasScaler scale;
    public GameObject warning;
    public GameObject root;
    public Text warningText;

    bool quickStart;
    Vector3 rot;
    AsyncOperation loadScene;

    public void ToggleTutorial(bool value)
    {
        tutorial = value;
    }
    public void ToggleFemale(bool value)
    {
        PlayerData.isFemale = value;
    }
    public void SetWarning(string text)
    {
        warning.SetActive(true);
        // Builds a rich-text message with a red bold header, the failing path and steps to regain
        // write access.
        warningText.text = "<color=red><b>!!WARNING!!</b></color>\n";
        warningText.text += "Landinar: Into the Void is unable to write settings and save data to:\n\n" + text + "\n\n";
        warningText.text += "Landinar: Into the Void needs to have read/write permissions in this location to store settings and your save files!\n\n";
        warningText.text += "Please check your system account permissions or contact your system administrator to obtain permission.\n\n";
        warningText.text += "Resolve this issue and restart Landinar: Into the Void!";
    }

    public void Start()
    {
        instance = this;
        // cursor[0] is the normal pointer and cursor[1] the one shown over buttons, so the array
        // needs at least two entries.
        Cursor.SetCursor(cursor[0], Vector2.zero, CursorMode.Auto);
        // The fade images start fully transparent, so the menu stays visible until FadeIn raises
        // their alpha.
        loadImage.color = new Color(1, 1, 1, 0);
        loadImage2.color = loadImage.color;
        // Keeps the menu alive while LoadScene unloads the menu scene; the menu is destroyed
        // explicitly at the end of loading.
        DontDestroyOnLoad(gameObject);
        audioSettings.Load();
        graphicsOptions.Load(true);
        SetSetting();
    }

    public void OnEnable()
    {
        PlayerSpawner.spawned = false;
        GameStarter.gameIsLoaded = false;
        LoadAssets.activateEventsOnStart = false;
        ConvoyUIEvents.AddListner(new ConvoyUIEvents.TriggerEvent(OnUIEvent));
        // Subscription to graphics changes waits in DelaydStart until LoadAssets.Loaded is true;
        // otherwise it happens right away.
        if (LoadAssets.Loaded == false)
        {
            StartCoroutine(DelaydStart());
        }
        else
        {
            GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
        }
        SetSetting();
    }

    public void OnDisable()
    {
        ConvoyUIEvents.RemoveListner(new ConvoyUIEvents.TriggerEvent(OnUIEvent));
        GameEvents.RemoveListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
    }

    IEnumerator DelaydStart()
    {
        yield return new WaitUntil(() => LoadAssets.Loaded == true);
        GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
        SetSetting();
    }

    void SetSetting()
    {
        // The canvas scale follows the stored UI scale option and is reapplied on each
        // graphics-settings change.
        scale.scaleFactor = GraphicOptionsMenu.options.uiScale;
    }

    void OnUIEvent(ConvoyUIEvents.EventType type)
    {
        if (ConvoyUIEvents.mouseOverAnyButton == true)
        {
            Cursor.SetCursor(cursor[1], Vector2.zero, CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(cursor[0], Vector2.zero, CursorMode.Auto);
        }
        switch (type)
        {
            case ConvoyUIEvents.EventType.PlayOnEnterAudio:
                // uiSounds[0] plays on hover and uiSounds[1] on click.
                audioSource.clip = uiSounds[0];
                audioSource.Play();
                break;
            case ConvoyUIEvents.EventType.PlayOnClickAudio:
                audioSource.clip = uiSounds[1];
                audioSource.Play();
                break;
        }
    }

    public void LoadOpenWorld()
    {
        List<Condition> cons = new List<Condition>();
        if (quickStart == true)
        {
            // Each Condition pairs a condition name with the value written into GameData once the
            // scene is up. A quick start sets only its own flag.
            cons.Add(new Condition("Scene 1 - Quick Start/QuickStart", true));
        }
        else
        {
            cons.Add(new Condition("Scene 1 - OpenWorldSpawn part1/OpenWorldSpawn", true));
            cons.Add(new Condition("Scene 1 - OpenWorldSpawn part1/Tutorial", tutorial));
            cons.Add(new Condition("Scene 1 - OpenWorldSpawn part1/Female", PlayerData.isFemale));
        }
        StartCoroutine(LoadScene(1, cons));
    }
    
    public void LoadQuickStart(bool value)
    {
        quickStart = value;
    }

    public void Quit()
    {
        MenuController.Quit();
    }

    public void Update()
    {
        if (Application.isFocused == true)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }

        menu.SetActive(LoadAssets.Loaded);

        if (LoadAssets.somthingIsLoading.Count > 0)
        {
            // Spins the loading icon at 100 degrees per second while anything is loading.
            rot.z -= Time.deltaTime * 100;
            loadingImage.transform.localEulerAngles = rot;
            loadingImage.enabled = true;
            loadingImage2.enabled = true;
            // LoadScene keeps progress between 0 and 25, so a value of 15 fills the ring to 0.6.
            loadingImage2.fillAmount = LoadAssets.progress / 25f;
            loadingText.enabled = true;
        }
        else
        {
            loadingImage.enabled = false;
            loadingImage2.enabled = false;
            loadingText.enabled = false;
        }
    }

    public void FadeAndDisable()
    {
        // Both run at once: the screen fades in while LoadGame waits for the player to appear.
        StartCoroutine(FadeIn());
        StartCoroutine(LoadGame());
    }

    public IEnumerator FadeIn()
    {
        Color col = new Color(1, 1, 1, 0);
        // Alpha grows with frame time, so the fade takes about a second at normal time scale and
        // can overshoot, e.g. 0.98 plus 0.03 ends at 1.01. At a time scale of 0 it never finishes.
        while (col.a < 1)
        {
            col.a += Time.deltaTime;

            loadImage.color = col;
            loadImage2.color = col;
            yield return null;
        }
    }

    public IEnumerator FadeOut()
    {
        Color col = new Color(1, 1, 1, 1);
        while (col.a > 0)
        {
            col.a -= Time.deltaTime;

            loadImage.color = col;
            loadImage2.color = col;
            yield return null;
        }
    }

    public IEnumerator LoadGame()
    {
        while (PlayerData.player == null)
        {
            yield return null;
        }
        // FadeOut starts again from full alpha and clears the screen once the player exists.
        yield return FadeOut();
        audioSource.enabled = false;
        while (LoadAssets.somthingIsLoading.Count > 0)
        {
            yield return null;
        }
        Destroy(gameObject);
    }

    public IEnumerator LoadScene(int scene)
    {
        LoadAssets.progress = 0;
        WarpSequence.warpProgress = 0;
        // This marker keeps Update showing the loading indicator until it is removed at the end.
        LoadAssets.somthingIsLoading.Add("Load Scene");
        loadScene = null;
        yield return FadeIn();
        yield return new WaitUntil(() => LoadAssets.Loaded == true);
        // Scenes are named by number, so scene 1 loads the scene called "1" alongside the menu
        // scene.
        loadScene = SceneManager.LoadSceneAsync(scene.ToString(), LoadSceneMode.Additive);
        loadScene.allowSceneActivation = true;

        while (loadScene.isDone == false)
        {
            // Maps the 0..1 load progress to 0..25 for the ring (0.6 gives 15) and to 1..2 for
            // warpProgress.
            LoadAssets.progress = (int)Mathf.Round(loadScene.progress * 25);
            WarpSequence.warpProgress = loadScene.progress + 1;
            yield return null;
        }
        PlayerData.SectorID = scene;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene.ToString()));
        SceneManager.UnloadSceneAsync("Menu");
        GameData.ActivateEventTriggers();
        yield return new WaitWhile(() => PlayerData.player == null);
        // Destroy takes effect at frame end, so the marker removal below still runs before the
        // coroutine stops.
        Destroy(gameObject);
        LoadAssets.somthingIsLoading.Remove("Load Scene");
    }

    public IEnumerator LoadScene(int scene, List<Condition> cons)
    {
        LoadAssets.progress = 0;
        WarpSequence.warpProgress = 0;
        LoadAssets.somthingIsLoading.Add("Load Scene");
        loadScene = null;
        yield return FadeIn();
        yield return new WaitUntil(() => LoadAssets.Loaded == true);
        loadScene = SceneManager.LoadSceneAsync(scene.ToString(), LoadSceneMode.Additive);
        loadScene.allowSceneActivation = true;

        while (loadScene.isDone == false)
        {
            LoadAssets.progress = (int)Mathf.Round(loadScene.progress * 25);
            WarpSequence.warpProgress = loadScene.progress + 1;
            yield return null;
        }
        PlayerData.SectorID = scene;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene.ToString()));
        SceneManager.UnloadSceneAsync("Menu");
        GameData.ActivateEventTriggers();
        // Conditions are written two seconds after event triggers are activated, each found by
        // name through GameData.conditionsNames.
        yield return new WaitForSeconds(2);
        for (int i = 0; i < cons.Count; i++)
        {
            GameData.conditions[StringToID.IDofName(GameData.conditionsNames, cons[i].name)].conditionValue = cons[i].value;
        }
        yield return new WaitWhile(() => PlayerData.player == null);
        Destroy(gameObject);
        LoadAssets.somthingIsLoading.Remove("Load Scene");
    }

    /// <summary>
    /// A named boolean to be written into GameData.conditions when a new game starts.
    /// </summary>
    public class Condition
    {
        public string name;
        public bool value;

        public Condition(string name, bool value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
