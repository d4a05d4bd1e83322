using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part of the boot: the objects the "Menu" scene (GameStarter, MainMenu and its UI)
/// and the "GameLoader" scene (LoadAssets and the managers) would hold, with the fields the
/// scenes set. A scene's objects are made when the scene loads, as the engine would.
/// </summary>
public static class BootScenes
{
    /// <summary>The scenes the game loads by name, in build order.</summary>
    public static readonly string[] Scenes = { "Menu", "GameLoader", "0", "1", "warpScene" };

    /// <summary>Starts a fresh host with "Menu" as the first scene and builds it.</summary>
    public static void Start()
    {
        Host.BuildScenes.Clear();
        Host.BuildScenes.AddRange(Scenes);
        Host.Reset();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        BuildMenu();
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Menu") BuildMenu();
        else if (scene.name == "GameLoader") BuildLoader(scene);
    }

    static void BuildMenu()
    {
        GameObject starterObject = Inactive("GameStarter");
        GameStarter starter = starterObject.AddComponent<GameStarter>();
        starter.editorCam = Child("Editor Camera", starterObject.transform);
        starter.backgroundCam = Child("Background Camera", starterObject.transform);
        starter.backgroundCam.SetActive(false);
        starterObject.SetActive(true);

        GameObject canvas = Inactive("Main Menu");
        canvas.AddComponent<Canvas>();
        MainMenu menu = canvas.AddComponent<MainMenu>();
        Transform t = canvas.transform;
        menu.cursor = new[] { new Texture2D(1, 1), new Texture2D(1, 1) };
        menu.uiSounds = new[] { new AudioClip { name = "Enter" }, new AudioClip { name = "Click" } };
        menu.audioSource = canvas.AddComponent<AudioSource>();
        menu.scale = canvas.AddComponent<CanvasScaler>();
        menu.menu = Child("Buttons", t);
        menu.loadingImage = Ui<Image>("Loading", t);
        menu.loadingImage2 = Ui<Image>("Loading Fill", t);
        menu.loadImage = Ui<Image>("Fade", t);
        menu.loadImage2 = Ui<RawImage>("Fade Background", t);
        menu.loadingText = Ui<Text>("Loading Text", t);
        menu.warning = Child("Warning", t);
        menu.warning.SetActive(false);
        menu.warningText = Ui<Text>("Text", menu.warning.transform);

        GameObject settings = Child("Settings", t);
        settings.SetActive(false);
        menu.audioSettings = Ui<AudioVolumeSetter>("Audio", settings.transform);
        menu.audioSettings.mixer = new AudioMixer();
        for (int i = 0; i < 4; i++)
        {
            Slider slider = Ui<Slider>("Volume " + i, menu.audioSettings.transform);
            slider.maxValue = 100;
            menu.audioSettings.sliders.Add(slider);
            menu.audioSettings.dbStrings.Add(Ui<Text>("dB", slider.transform));
        }
        GraphicOptionsMenu graphics = Ui<GraphicOptionsMenu>("Graphics", settings.transform);
        Transform g = graphics.transform;
        graphics.fulscreen = Ui<Toggle>("Fullscreen", g);
        graphics.volumetric = Ui<Toggle>("Volumetric", g);
        graphics.bloom = Ui<Toggle>("Bloom", g);
        graphics.fps = Range(Ui<Slider>("FPS", g), 30, 240);
        graphics.uiScale = Range(Ui<Slider>("UI Scale", g), 5, 20);
        graphics.resolution = Ui<Dropdown>("Resolution", g);
        graphics.AA = Ui<Dropdown>("AA", g);
        graphics.textures = Ui<Dropdown>("Textures", g);
        graphics.vSync = Ui<Dropdown>("VSync", g);
        graphics.AO = Ui<Dropdown>("AO", g);
        graphics.save = Ui<Button>("Save", g);
        menu.graphicsOptions = graphics;
        canvas.SetActive(true);
    }

    static void BuildLoader(Scene scene)
    {
        Place<LoadAssets>(scene);
        Place<ShipBuildController>(scene);
        Place<SaveLoadGame>(scene);
        Place<FleetManager>(scene);
        Place<ShipPool>(scene);
        Place<CratePool>(scene);
        Place<ImpactPool>(scene, p => p.prefabs = new List<FX>());
        Place<MenuController>(scene, m => m.ignoreDestroy = new string[0]);
        Place<AudioController>(scene, a =>
        {
            a.mixer = new AudioMixer();
            a.outStationSnapshot = new AudioMixerSnapshot[0];
            a.weights = new float[0];
            a.ambientClips = new List<AudioClip> { new AudioClip { name = "Ambient" } };
            a.suspenseClips = new List<AudioClip> { new AudioClip { name = "Suspense" } };
            a.actionClips = new List<AudioClip> { new AudioClip { name = "Action" } };
            a.specificSceneAudioTracks = new AudioController.FixedSceneAudioTracks[0];
            a.specificStationAudioTracks = new AudioController.FixedStationAudioTracks[0];
            a.ambientSrc = a.gameObject.AddComponent<AudioSource>();
            a.suspenseSrc = a.gameObject.AddComponent<AudioSource>();
            a.actionSrc = a.gameObject.AddComponent<AudioSource>();
            a.stationSrc = a.gameObject.AddComponent<AudioSource>();
            a.fireAlarm = a.gameObject.AddComponent<AudioSource>();
        });
        Place<PlayerUIManager>(scene, p =>
        {
            p.gameObject.AddComponent<Canvas>();
            p.gameObject.AddComponent<CanvasScaler>();
        });
    }

    /// <summary>A root object of the scene: its fields are set before it wakes, as a scene's are.</summary>
    static T Place<T>(Scene scene, System.Action<T> setup = null) where T : Component
    {
        GameObject go = Inactive(typeof(T).Name);
        SceneManager.MoveGameObjectToScene(go, scene);
        T component = go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Ui<T>(string name, Transform parent) where T : Component => Child(name, parent).AddComponent<T>();

    static Slider Range(Slider slider, float min, float max)
    {
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }
}
