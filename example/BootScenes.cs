using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part of the boot: the objects the "Menu" scene (GameStarter, MainMenu and its UI,
/// the screen swipe, links and credits), the "GameLoader" scene (LoadAssets and the managers) and
/// each ship scene of the ShipPool (its ShipSubPool and ships) would hold, with the fields and UI
/// events the scenes set. A scene's objects are made when the scene loads, as the engine would.
/// </summary>
public static class BootScenes
{
    /// <summary>
    /// The scenes the game loads, in build order: a warp loads sector n by build index n + 1. The
    /// ship scenes the ShipPool prefab lists come last.
    /// </summary>
    public static readonly string[] Scenes = { "Menu", "0", "1", "2", "GameLoader", "warpScene", "Raider", "Guard", "Hauler", "Freighter", "Bulker" };

    /// <summary>How many ships a ship scene holds.</summary>
    const int ShipsPerScene = 2;

    /// <summary>The game's one mixer asset: the menu's volume panel and the AudioController both drive it.</summary>
    static AudioMixer mixer;

    /// <summary>Starts a fresh host with "Menu" as the first scene and builds it.</summary>
    public static void Start()
    {
        Host.BuildScenes.Clear();
        Host.BuildScenes.AddRange(Scenes);
        Host.Reset();
        mixer = new AudioMixer();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        BuildMenu();
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Menu") BuildMenu();
        else if (scene.name == "GameLoader") BuildLoader(scene);
        // Another scene is a sector (it loads empty) or a ship scene of the pool, once the pool is up.
        else if (ShipPool.instance != null) BuildShipScene(scene);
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
        // The main screen; MainMenu shows its buttons once the data is loaded.
        GameObject main = Child("Main", t);
        menu.menu = Child("Buttons", main.transform);
        Transform buttons = menu.menu.transform;
        Click("Play", buttons, menu.LoadOpenWorld);
        Ui<Toggle>("Quick Start", buttons).onValueChanged.AddListener(menu.LoadQuickStart);
        Ui<Toggle>("Tutorial", buttons).onValueChanged.AddListener(menu.ToggleTutorial);
        Ui<Toggle>("Female", buttons).onValueChanged.AddListener(menu.ToggleFemale);
        Click("Quit", buttons, menu.Quit);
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
        GameObject credits = Child("Credits", t);
        credits.SetActive(false);
        CreditsScroll scroll = credits.AddComponent<CreditsScroll>();
        scroll.content = Ui<RectTransform>("Content", credits.transform);
        scroll.startPos = -500;
        scroll.endPos = 1500;
        scroll.scrollDuration = 20;

        // Screens swipe in under two sliding masks; a hidden screen waits under the canvas root.
        MenuMask swipe = canvas.AddComponent<MenuMask>();
        swipe.canvasRoot = canvas;
        swipe.mask1 = Child("Mask 1", t);
        swipe.maskedItem1 = Child("Masked Item 1", swipe.mask1.transform);
        swipe.mask2 = Child("Mask 2", t);
        swipe.mask2.transform.position = new Vector3(1920, 0, 0);
        swipe.maskedItem2 = Child("Masked Item 2", swipe.mask2.transform);
        swipe.mask2OffX = 1920;
        swipe.maskLeftPosX = -1920;
        swipe.menuClickThroughShield = Child("Click Shield", t);
        swipe.menuClickThroughShield.SetActive(false);
        swipe._0_mainScreens = new List<GameObject> { main };
        swipe._1_subSettingsScreens = new List<GameObject> { settings };
        swipe._4_subCreditsScreens = new List<GameObject> { credits };
        swipe.previousActivatedScreen = main;
        Click("Settings", buttons, () => { swipe.SelectScreenID(0); swipe.NextScreen(1); });
        Click("Credits", buttons, () => { swipe.SelectScreenID(0); swipe.NextScreen(4); });
        Click("Back", settings.transform, () => { swipe.SelectScreenID(0); swipe.PrevScreen(0); });
        Click("Back", credits.transform, () => { swipe.SelectScreenID(0); swipe.PrevScreen(0); });

        MenuLinks links = Ui<MenuLinks>("Links", buttons);
        Click("Discord", links.transform, links.discordLink);
        Click("Facebook", links.transform, links.facebookLink);
        Click("Twitter", links.transform, links.twitterLink);
        Click("YouTube", links.transform, links.youtubeLink);
        Click("Game Page", links.transform, links.landingpageLink);
        Click("Website", links.transform, links.websiteLink);

        AudioVolumeSetter audio = menu.audioSettings = Ui<AudioVolumeSetter>("Audio", settings.transform);
        audio.mixer = mixer;
        for (int i = 0; i < 4; i++)
        {
            Slider slider = Range(Ui<Slider>("Volume " + i, audio.transform), 0, 100);
            audio.sliders.Add(slider);
            audio.dbStrings.Add(Ui<Text>("dB", slider.transform));
        }
        Click("Save", audio.transform, audio.Save);
        Click("Reset", audio.transform, audio.Reset);

        GraphicOptionsMenu graphics = menu.graphicsOptions = Ui<GraphicOptionsMenu>("Graphics", settings.transform);
        Transform g = graphics.transform;
        graphics.fulscreen = Ui<Toggle>("Fullscreen", g);
        graphics.fulscreen.onValueChanged.AddListener(graphics.SetFullScreen);
        graphics.volumetric = Ui<Toggle>("Volumetric", g);
        graphics.volumetric.onValueChanged.AddListener(graphics.SetVolumetric);
        graphics.bloom = Ui<Toggle>("Bloom", g);
        graphics.bloom.onValueChanged.AddListener(graphics.SetBloom);
        graphics.fps = Range(Ui<Slider>("FPS", g), 30, 240);
        graphics.fpsText = Ui<Text>("Text", graphics.fps.transform);
        graphics.fps.onValueChanged.AddListener(graphics.SetFPS);
        graphics.uiScale = Range(Ui<Slider>("UI Scale", g), 5, 20);
        graphics.uiScaleText = Ui<Text>("Text", graphics.uiScale.transform);
        graphics.uiScale.onValueChanged.AddListener(graphics.SetUIScale);
        graphics.renderScale = Range(Ui<Slider>("Render Scale", g), 0.5f, 2);
        graphics.renderScale.value = 1;
        graphics.renderScaleText = Ui<Text>("Text", graphics.renderScale.transform);
        graphics.renderScale.onValueChanged.AddListener(graphics.SetRenderSacle);
        graphics.resolution = Ui<Dropdown>("Resolution", g);
        graphics.resolution.onValueChanged.AddListener(graphics.SetResolution);
        graphics.AA = Ui<Dropdown>("AA", g);
        graphics.AA.onValueChanged.AddListener(graphics.SetAA);
        graphics.textures = Ui<Dropdown>("Textures", g);
        graphics.textures.onValueChanged.AddListener(graphics.SetTextures);
        graphics.vSync = Ui<Dropdown>("VSync", g);
        graphics.vSync.onValueChanged.AddListener(graphics.SetVsync);
        graphics.AO = Ui<Dropdown>("AO", g);
        graphics.AO.onValueChanged.AddListener(graphics.SetAO);
        graphics.save = Click("Save", g, graphics.Apply);
        Click("Reset", g, graphics.Reset);
        GameObject confirm = graphics.conformation = Child("Confirm", g);
        confirm.SetActive(false);
        graphics.countDown = Ui<Text>("Count Down", confirm.transform);
        Click("Keep", confirm.transform, () => { graphics.Save(); confirm.SetActive(false); });
        Click("Revert", confirm.transform, () => { graphics.Load(false); confirm.SetActive(false); });
        canvas.SetActive(true);
    }

    /// <summary>
    /// One root, kept across scene loads by LoadAssets, holds every manager: the sector scenes are
    /// loaded alone (warps, game loads), and a game load's reset keeps the roots named in
    /// MenuController.ignoreDestroy.
    /// </summary>
    static void BuildLoader(Scene scene)
    {
        GameObject loader = Inactive("GameLoader");
        SceneManager.MoveGameObjectToScene(loader, scene);
        loader.AddComponent<LoadAssets>();
        Transform t = loader.transform;
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController"), t);
        Object.Instantiate(Resources.Load<GameObject>("ShipPool/ShipPool"), t);
        Ui<FleetManager>("FleetManager", t);
        Ui<EncounterController>("EncounterController", t);

        CratePool crates = Ui<CratePool>("CratePool", t);
        crates.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { Resources.Load<GameObject>("Prefabs/Crates/Crate").GetComponent<Crate>() } });
        crates.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new List<Crate>()));
        crates.containerPrefab = Resources.Load<GameObject>("Prefabs/Crates/Container").GetComponent<EjectableContainer>();
        crates.containerMaterials = crates.containerPrefab.ren.sharedMaterials;
        Ui<PropPool>("PropPool", t);

        // One effect per ImpactTypes entry, in its order, waiting in a hidden holder as prefabs do;
        // ship explosions play as they appear, impacts when the projectile calls them.
        ImpactPool impacts = Ui<ImpactPool>("ImpactPool", t);
        GameObject effects = Child("Effects", t);
        effects.SetActive(false);
        impacts.prefabs = new List<FX>();
        foreach (ImpactPool.ImpactTypes type in Enum.GetValues(typeof(ImpactPool.ImpactTypes)))
        {
            FX fx = Ui<FX>(type.ToString(), effects.transform);
            fx.type = type;
            fx.playOnAwake = type >= ImpactPool.ImpactTypes.shipExplosionSmall;
            impacts.prefabs.Add(fx);
        }

        Ui<MenuController>("MenuController", t).ignoreDestroy = new[] { "GameLoader", "Asset Pool", "Character", "CamPoint", "Listener", "Player(Clone)", "PlayerUI(Clone)" };

        AudioController a = Ui<AudioController>("AudioController", t);
        a.mixer = mixer;
        a.noSoundSnapshot = Snapshot("No Sound");
        a.inStationSnapshot = Snapshot("In Station");
        a.outStationSnapshot = Snapshot("Out Station");
        a.warpSnapshot = Snapshot("Warp");
        a.weights = new[] { 1f };
        a.ambientClips = new List<AudioClip> { new AudioClip { name = "Ambient" } };
        a.suspenseClips = new List<AudioClip> { new AudioClip { name = "Suspense" } };
        a.actionClips = new List<AudioClip> { new AudioClip { name = "Action" } };
        a.specificSceneAudioTracks = new AudioController.FixedSceneAudioTracks[0];
        a.specificStationAudioTracks = new AudioController.FixedStationAudioTracks[0];
        // A source for each sound (music, cruise, alarm, cockpit, pop-ups, voices) and a clip for each voice.
        foreach (FieldInfo field in typeof(AudioController).GetFields())
        {
            if (field.FieldType == typeof(AudioSource)) field.SetValue(a, a.gameObject.AddComponent<AudioSource>());
            else if (field.FieldType == typeof(AudioClip[])) field.SetValue(a, new[] { new AudioClip { name = field.Name } });
        }
        a.reverbZone = a.gameObject.AddComponent<AudioReverbZone>();
        a.reverbZone.enabled = false;

        PlayerUIManager ui = Ui<PlayerUIManager>("PlayerUI", t);
        ui.gameObject.AddComponent<Canvas>();
        ui.gameObject.AddComponent<CanvasScaler>();
        loader.SetActive(true);
    }

    /// <summary>
    /// A ship scene of the pool's manifest: its ShipSubPool, and its ships, which the
    /// ShipBuildController builds from the design (PoolLoad) into that sub pool. The load is done
    /// once they are built, as a scene's load is done once its objects are there.
    /// </summary>
    static void BuildShipScene(Scene scene)
    {
        foreach (ShipPool.ShipSubPoolmanifest faction in ShipPool.instance.shipSubPools)
        {
            for (int lvl = 0; lvl < faction.levels.Count; lvl++)
            {
                foreach (ShipPool.ShipSubPoolmanifest.shipScene entry in faction.levels[lvl].ships)
                {
                    if (entry.sceneName != scene.name) continue;
                    GameObject root = new GameObject(scene.name);
                    SceneManager.MoveGameObjectToScene(root, scene);
                    ShipSubPool sub = root.AddComponent<ShipSubPool>();
                    sub.lvl = lvl;
                    sub.shipName = entry.sceneName;
                    sub.persistendID = entry.persitendID;
                    int built = 0;
                    for (int i = 0; i < ShipsPerScene; i++)
                    {
                        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderPoolLoad(entry.sceneName, GenericPaths.AIShipData, faction.factionID, lvl, s => built++));
                    }
                    Host.HoldLoad(scene, () => built == ShipsPerScene);
                    return;
                }
            }
        }
    }

    static AudioMixerSnapshot[] Snapshot(string name) => new[] { new AudioMixerSnapshot { name = name } };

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

    static Button Click(string name, Transform parent, UnityAction action)
    {
        Button button = Ui<Button>(name, parent);
        button.onClick.AddListener(action);
        return button;
    }

    static Slider Range(Slider slider, float min, float max)
    {
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }
}
