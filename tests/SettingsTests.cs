/*
 * Tests the options panels (graphics, audio, language and key bindings), the pause menu and its
 * exits, and several standalone in-game components, each assembled by hand from bare GameObjects
 * in the test host. Most components are built inactive, their references filled in, then
 * activated, so their enable and start logic sees a complete setup. The tests drive them with
 * setters, simulated keys, Rewired axes and host frames, then check the settings files, camera,
 * mixer, log and UI. Global static state is reset before each test in the constructor and restored
 * after it in Dispose.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    public SettingsTests()
    {
        // Game events are cleared before each test; the music test invokes them and checks
        // reactions to them.
        GameEvents.ClearAllGameEvents();
    }

    public override void Dispose()
    {
        // Restores the statics these tests change: the private loaded flag, English as the
        // language and debug mode off. The base cleanup runs last.
        SetLoaded(false);
        Language.SwitchLanguage("EN");
        DebugConsole.debugMode = false;
        base.Dispose();
    }

    /// <summary>
    /// Writes LoadAssets' private static loaded flag by reflection, with no real asset load. If the
    /// field is missing, GetField returns null and SetValue throws.
    /// </summary>
    static void SetLoaded(bool value) =>
        typeof(LoadAssets).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

    /// <summary>
    /// A child object named after the component type, parented so that it follows the parent's
    /// active state.
    /// </summary>
    static T Ui<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static Slider MakeSlider(GameObject parent, float min, float max)
    {
        var s = Ui<Slider>(parent);
        s.maxValue = max;
        s.minValue = min;
        return s;
    }

    // The options panel as the scene holds it, hidden until the player opens it.
    static GraphicOptionsMenu MakeGraphicsMenu()
    {
        var go = new GameObject("GraphicOptions");
        go.SetActive(false);
        var m = go.AddComponent<GraphicOptionsMenu>();
        // Every reference is set while the panel is inactive. Ranges: fps 30–144, UI scale 5–20,
        // render scale 0.5–1.
        m.fulscreen = Ui<Toggle>(go);
        m.volumetric = Ui<Toggle>(go);
        m.bloom = Ui<Toggle>(go);
        m.fps = MakeSlider(go, 30, 144);
        m.fpsText = Ui<Text>(go);
        m.uiScale = MakeSlider(go, 5, 20);
        m.uiScaleText = Ui<Text>(go);
        m.renderScale = MakeSlider(go, 0.5f, 1);
        m.renderScaleText = Ui<Text>(go);
        m.resolution = Ui<Dropdown>(go);
        m.AA = Ui<Dropdown>(go);
        m.textures = Ui<Dropdown>(go);
        m.vSync = Ui<Dropdown>(go);
        m.AO = Ui<Dropdown>(go);
        m.save = Ui<Button>(go);
        // The confirmation stays hidden until a display change needs confirming.
        m.conformation = new GameObject("Confirm");
        m.conformation.transform.SetParent(go.transform);
        m.conformation.SetActive(false);
        m.countDown = Ui<Text>(go);
        return m;
    }

    /// <summary>
    /// Reads the options file from disk on each call, so the asserts see what was actually written.
    /// </summary>
    static GraphicOptions Stored() =>
        XmlParser.LoadData<GraphicOptions>(GamePath.GetGenericPath(GenericPaths.Settings, "GraphicsOptions"));

    [Fact]
    public void GraphicsOptionsAreWrittenReadAndReachCameraAndPostProcessing()
    {
        // The camera object stays inactive until its settings components, the post-process profile
        // and the bloom entry all exist.
        SetLoaded(true);
        var camGo = new GameObject("Camera");
        camGo.SetActive(false);
        var camSettings = camGo.AddComponent<CameraSettings>();
        camSettings.cam = camGo.AddComponent<Camera>();
        camSettings.proc = camGo.AddComponent<PostProcessLayer>();
        camSettings.volLight = camGo.AddComponent<VolumetricLightRenderer>();
        camSettings.habo = camGo.AddComponent<HBAO>();
        var post = camGo.AddComponent<PostProcSettings>();
        post.proc = camGo.AddComponent<PostProcessVolume>();
        post.proc.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        // The bloom entry's active flag is what the Bloom setting is checked against below.
        var bloom = ScriptableObject.CreateInstance<PostProcessEffectSettings>();
        bloom.name = "Bloom(Clone)";
        post.proc.profile.settings.Add(bloom);
        camGo.SetActive(true);

        var menu = MakeGraphicsMenu();
        menu.gameObject.SetActive(true);
        // First opening: no file yet, so the defaults are written.
        Assert.True(File.Exists(Path.Combine(home, "Documents", "Landinar", "GraphicsOptions.xml")));
        Assert.Equal(60, Stored().fps);
        // The AA dropdown is filled with four modes when the panel opens.
        Assert.Equal(4, menu.AA.options.Count);

        // Each setter changes the live options and enables Save. AA 3 gives temporal AA, AO 0
        // turns HBAO off, textures 0 gives masterTextureLimit 2, and render scale 0.75 shows "75
        // %".
        menu.SetAA(3);
        menu.SetAO(0);
        menu.SetBloom(false);
        menu.SetVolumetric(false);
        menu.SetTextures(0);
        menu.SetRenderSacle(0.75f);
        Assert.True(menu.save.interactable);
        // The camera side is checked after one frame.
        Host.Step();
        Assert.Equal(PostProcessLayer.Antialiasing.TemporalAntialiasing, camSettings.proc.antialiasingMode);
        Assert.False(camSettings.habo.enabled);
        Assert.False(camSettings.volLight.enabled);
        Assert.False(bloom.active);
        Assert.Equal(2, QualitySettings.masterTextureLimit);
        Assert.Equal("75 %", menu.renderScaleText.text);

        // Apply writes the file and turns Save off again.
        menu.Apply();
        Assert.False(menu.save.interactable);
        var stored = Stored();
        Assert.Equal(PostProcessLayer.Antialiasing.TemporalAntialiasing, stored.AAMode);
        Assert.Equal(0.75f, stored.renderScale);
        Assert.False(stored.Bloom);

        // Unsaved edits are dropped when the panel closes.
        menu.SetAO(3);
        menu.gameObject.SetActive(false);
        // The AO setting goes back to the Off that Apply stored, and the dropdown to index 0.
        Assert.Equal(GraphicOptions.AOSettings.Off, GraphicOptionsMenu.options.aoSettings);
        Assert.Equal(0, menu.AO.value);

        menu.gameObject.SetActive(true);
        // Reset brings back FXAA, HBAO at HighestQuality and bloom. Save stays on because the
        // reset is not written yet.
        menu.Reset();
        Host.Step();
        Assert.Equal(PostProcessLayer.Antialiasing.FastApproximateAntialiasing, camSettings.proc.antialiasingMode);
        Assert.True(camSettings.habo.enabled);
        Assert.Equal(HBAO_Core.Preset.HighestQuality, camSettings.habo.preset);
        Assert.True(bloom.active);
        Assert.True(menu.save.interactable);
    }

    [Fact]
    public void DisplayChangeNeedsConfirmationAndRevertsWhenTheCountdownEnds()
    {
        var menu = MakeGraphicsMenu();
        menu.gameObject.SetActive(true);
        // Resolution index 0 switches the screen to 1280 wide at once and shows the confirmation,
        // while the file keeps 1920.
        menu.SetResolution(0);
        menu.Apply();
        Assert.True(menu.conformation.activeSelf);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(1920, Stored().resolution.width);

        // With no confirmation, by 11 × 60 frames the countdown has ended. The screen, the options
        // and the dropdown (index 2) are back at 1920.
        Host.Run(11 * 60);
        Assert.False(menu.conformation.activeSelf);
        Assert.Equal(1920, GraphicOptionsMenu.options.resolution.width);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(2, menu.resolution.value);
    }

    /// <summary>
    /// Four slider and text pairs on 0–100; index 1 is the music channel. The object is activated
    /// last, so the panel reads the settings file with its lists already filled.
    /// </summary>
    static AudioVolumeSetter MakeAudio(AudioMixer mixer)
    {
        var go = new GameObject("Audio");
        go.SetActive(false);
        var a = go.AddComponent<AudioVolumeSetter>();
        a.mixer = mixer;
        for (int i = 0; i < 4; i++)
        {
            a.sliders.Add(MakeSlider(go, 0, 100));
            a.dbStrings.Add(Ui<Text>(go));
        }
        go.SetActive(true);
        return a;
    }

    [Fact]
    public void AudioSlidersSetTheMixerAndSaveAndResetTheFile()
    {
        var mixer = new AudioMixer();
        var audio = MakeAudio(mixer);
        string file = GamePath.GetGenericPath(GenericPaths.Settings, "AudioOptions");
        // Opening the panel leaves a file with music at 100.
        Assert.Equal(100, XmlParser.LoadData<AudioVolumeSetter.AudioOptions>(file).music);

        // Music at 50 % sets −40 dB in the mixer after one frame; at 100 it is 0 dB, as checked
        // after Reset.
        audio.sliders[1].value = 50;
        Host.Step();
        Assert.True(mixer.GetFloat("music", out float db));
        Assert.Equal(-40, db);
        Assert.Equal("50 %", audio.dbStrings[1].text);
        audio.Save();
        Assert.Equal(50, XmlParser.LoadData<AudioVolumeSetter.AudioOptions>(file).music);

        // Closing drops an unsaved change; a new panel reads the file.
        audio.sliders[1].value = 20;
        audio.gameObject.SetActive(false);
        // Closing the panel puts the slider back to the saved 50.
        Assert.Equal(50, audio.sliders[1].value);
        // A new panel with its own mixer reads 50 back from the file.
        var again = MakeAudio(new AudioMixer());
        Assert.Equal(50, again.sliders[1].value);

        again.Reset();
        // Reset writes 100 back to the file and sets the mixer to 0 dB.
        Assert.Equal(100, XmlParser.LoadData<AudioVolumeSetter.AudioOptions>(file).music);
        Assert.True(again.mixer.GetFloat("music", out db));
        Assert.Equal(0, db);
    }

    static (LanguageSelection, Text) MakeLanguagePanel()
    {
        // The label is localised by key SHIELD in tab TOOLTIPS. Its Text is read back from the
        // label object, not added by this code.
        var label = new GameObject("Label");
        label.SetActive(false);
        var loc = label.AddComponent<TextUILocalistion>();
        loc.keyName = "SHIELD";
        loc.tabName = "TOOLTIPS";
        label.SetActive(true);
        var go = new GameObject("Language");
        go.SetActive(false);
        var sel = go.AddComponent<LanguageSelection>();
        sel.dropdown = Ui<Dropdown>(go);
        go.SetActive(true);
        // One frame lets the label and the dropdown finish setting up.
        Host.Step();
        return (sel, label.GetComponent<Text>());
    }

    [Fact]
    public void LanguageSwitchesAndLabelsFollow()
    {
        var (sel, label) = MakeLanguagePanel();
        Assert.Equal("Shield", label.text);
        // The DE entry is found by its text; EN is selected at first.
        int de = sel.dropdown.options.FindIndex(o => o.text == "DE");
        Assert.Equal("EN", sel.dropdown.options[sel.dropdown.value].text);

        // Selecting a language switches it at once and relabels the text.
        sel.SelecLanguage(de);
        Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
        Assert.Equal("Schild", label.text);
        // Once saved, closing the panel keeps DE.
        sel.Save();
        sel.gameObject.SetActive(false);
        Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());

        // Reset previews English; closing without saving goes back to the saved language.
        sel.gameObject.SetActive(true);
        sel.Reset();
        Assert.Equal("Shield", label.text);
        sel.gameObject.SetActive(false);
        Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
        Assert.Equal("Schild", label.text);
    }

    [Fact]
    public void KeybindingsListTheKeyboardBindings()
    {
        // A row template with two Texts, for an action's name and its key. The panel adds one copy
        // per binding under content.
        var row = new GameObject("Row");
        Ui<Text>(row);
        Ui<Text>(row);
        var go = new GameObject("Keybindings");
        go.SetActive(false);
        var kb = go.AddComponent<Keybindings>();
        kb.typeToMap = Rewired.ControllerType.Keyboard;
        kb.keyCodeButton = row.transform;
        kb.content = new GameObject("Content").transform;
        go.SetActive(true);
        Host.Step();

        Assert.Equal(kb.buttons.Count, kb.content.childCount);
        // Rows keyed by action name; "Horizontal -" and "Horizontal +" are the axis's two
        // directions.
        var rows = kb.buttons.ToDictionary(b => b.actionName.text, b => b.actionMapping.text);
        Assert.Equal("Escape", rows["Escape"]);
        Assert.Equal("A", rows["Horizontal -"]);
        Assert.Equal("D", rows["Horizontal +"]);
        Assert.Equal("I", rows["OpenInventory"]);
    }

    // The on-foot player as the game spawns it, with its UI and pause menu, and the owned ship
    // the menu's exits tear down.
    sealed class PlayerRig
    {
        public Character character;
        public InputPlayer input;
        public PlayerUIManager ui;
        public InGameMenu menu;
    }

    static PlayerRig MakePlayer()
    {
        var rig = new PlayerRig();
        // Universe, faction and UI colour data are loaded from Resources; the player spawns in
        // sector 1.
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        GameData.uiColor = Resources.Load<UIColor>("UIColor/UIColor");
        PlayerData.SectorID = 1;
        rig.ui = SpawnPlayer();
        rig.menu = rig.ui.ingameMenu;
        rig.input = PlayerData.player;
        rig.character = rig.input.character;

        // A bare ship that is never activated: sensors, health, a 3×3 grid, a rigidbody and a
        // physics child. It becomes the owned ship, and one frame finishes the setup.
        var hull = new GameObject("Ship");
        hull.SetActive(false);
        var ship = hull.AddComponent<Ship>();
        ship.sensor = hull.AddComponent<Sensors>();
        ship.shipHealth = hull.AddComponent<ShipHealth>();
        ship.shipGrid = new ShipGrid(3, 3, ship);
        ship.rigid = hull.AddComponent<Rigidbody>();
        ship.physicsShip = new GameObject("PhysicsShip").AddComponent<PhysicsShip>();
        ship.physicsShip.transform.SetParent(hull.transform);
        rig.input.ownedShip = ship;
        Host.Step();
        return rig;
    }

    /// <summary>
    /// The index of the first active tab page, or −1 with none open.
    /// </summary>
    static int OpenTab(InGameMenu menu) => menu.tabs.FindIndex(t => t.activeSelf);

    [Fact]
    public void EscapeAndMenuKeysOpenThePauseMenuOnTheirTab()
    {
        var rig = MakePlayer();
        // The player starts in the character UI with the menu closed.
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, rig.ui.currentUI);
        Assert.False(rig.menu.root.activeSelf);

        Press("Escape");
        Assert.True(rig.menu.root.activeSelf);
        Assert.Equal(0, OpenTab(rig.menu));
        Assert.True(rig.menu.tabButtons[0].isOn);
        // Each tab's toggle, clicked, shows its page.
        foreach (int tab in new[] { 1, 2, 3, 4, 0 })
        {
            Click(rig.menu.tabButtons[tab]);
            Assert.Equal(tab, OpenTab(rig.menu));
        }

        // OpenMap opens tab 3 and turns on only its toggle.
        Press("OpenMap");
        Assert.Equal(3, OpenTab(rig.menu));
        Assert.Equal(new[] { false, false, false, true, false }, rig.menu.tabButtons.Select(t => t.isOn));
        // The key of the tab already showing closes the menu.
        Press("OpenMap");
        Assert.False(rig.menu.root.activeSelf);

        Press("OpenJournal");
        Assert.True(rig.menu.root.activeSelf);
        Assert.Equal(4, OpenTab(rig.menu));
        // openTab records which tab the key opened.
        Assert.Equal(4, rig.menu.openTab);
        // After a click on the Design tab, the journal's key switches back to the journal.
        Click(rig.menu.tabButtons[2]);
        // The journal's key opens tab 4 again, even after another tab was clicked.
        Press("OpenJournal");
        Assert.True(rig.menu.root.activeSelf);
        Assert.Equal(4, OpenTab(rig.menu));

        // Escape closes an open popup first, then the menu.
        GameObject popup = rig.ui.popupWindows[0];
        popup.SetActive(true);
        Press("Escape");
        Assert.False(popup.activeSelf);
        Assert.True(rig.menu.root.activeSelf);
        Press("Escape");
        Assert.False(rig.menu.root.activeSelf);
        NoErrors();
    }

    [Fact]
    public void MenuExitsQuitOrTearDownThePlayerAndLoadTheirScene()
    {
        var rig = MakePlayer();
        new GameObject("MenuController").AddComponent<MenuController>();
        Press("Escape");
        // Quit only sets the host's quit request; the player stays, so the same rig tries the
        // main-menu exit.
        Click(rig.menu, "Pages/Game/QuitButton");
        Assert.True(Host.QuitRequested);

        Click(rig.menu, "Pages/Game/MainMenuButton");
        // Two frames on, the Menu scene is active, and the character, the UI and PlayerData.player
        // are gone.
        Host.Run(2);
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(rig.character == null);
        Assert.True(rig.ui == null);
        Assert.Null(PlayerData.player);

        // The main menu lets the next game spawn its player.
        PlayerSpawner.spawned = false;
        rig = MakePlayer();
        new GameObject("MenuController").AddComponent<MenuController>();
        Press("Escape");
        Click(rig.menu, "Pages/Game/ResetButton");
        // Reset loads scene "0" and also destroys the character and the owned ship.
        Host.Run(2);
        Assert.Equal("0", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(rig.character == null);
        Assert.True(rig.input.ownedShip == null);
        NoErrors();
    }

    [Fact]
    public void SteamStartsOnceAndFindsNoSteamRunning()
    {
        // The static running flag is cleared before and after, so no other test sees it set.
        SteamStart.running = false;
        var first = new GameObject("Steam").AddComponent<SteamStart>();
        var second = new GameObject("Steam").AddComponent<SteamStart>();
        Host.Step();
        // Only the first instance starts and stays active; the second deactivates itself. With no
        // client available, start-up logs the error and Client.Instance stays null.
        Assert.True(SteamStart.running);
        Assert.Equal(Application.platform.ToString(), Facepunch.Steamworks.Config.platform);
        Assert.Null(Facepunch.Steamworks.Client.Instance);
        Assert.Contains("Error: Error starting Steam! Is the DLL missing?", Host.Log);
        Assert.True(first.gameObject.activeSelf);
        Assert.False(second.gameObject.activeSelf);
        SteamStart.running = false;
    }

    /// <summary>
    /// Activates a news text pointed at url. The placeholder shows at once, then frames are stepped
    /// every 5 ms for up to 10 s until the text changes. The placeholder comes back if it never
    /// does.
    /// </summary>
    static string FetchNews(string url)
    {
        var go = new GameObject("News");
        go.SetActive(false);
        var news = go.AddComponent<WebGetText>();
        news.canvasTxt = Ui<Text>(go);
        news.url = url;
        go.SetActive(true);
        Assert.Equal("Loading latest news...", news.canvasTxt.text);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (news.canvasTxt.text == "Loading latest news..." && clock.Elapsed.TotalSeconds < 10)
        {
            System.Threading.Thread.Sleep(5);
            Host.Step();
        }
        return news.canvasTxt.text;
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port, which is read and released for the
        // server below.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void NewsTextIsFetchedFromTheConfiguredAddress()
    {
        string url = "http://127.0.0.1:" + FreePort() + "/news.txt";
        using (var server = new System.Net.HttpListener())
        {
            // The prefix is the url without the file name; HttpListener prefixes must end with
            // "/".
            server.Prefixes.Add(url.Replace("news.txt", ""));
            server.Start();
            // Only the first request is answered: the UTF-8 body is written and the response
            // closed.
            server.GetContextAsync().ContinueWith(t =>
            {
                byte[] body = System.Text.Encoding.UTF8.GetBytes("Patch 0.5 is out");
                t.Result.Response.OutputStream.Write(body, 0, body.Length);
                t.Result.Response.Close();
            });
            // Disposing the listener at the end of this block leaves nothing listening for the
            // second fetch.
            Assert.Equal("Patch 0.5 is out", FetchNews(url));
        }
        // Nothing listens there any more: the player is told the text could not be loaded.
        Assert.Equal("Unable to load " + url + ", do you have an internet connection?", FetchNews(url));
    }

    /// <summary>
    /// A one-element array, so the tests can read the chosen snapshot as
    /// transitionSnapshots[0].name.
    /// </summary>
    static AudioMixerSnapshot[] Snapshot(string name) => new[] { new AudioMixerSnapshot { name = name } };

    static AudioController MakeMusic()
    {
        var go = new GameObject("AudioController");
        go.SetActive(false);
        var a = go.AddComponent<AudioController>();
        a.mixer = new AudioMixer();
        a.inStationSnapshot = Snapshot("In");
        a.outStationSnapshot = Snapshot("Out");
        a.warpSnapshot = Snapshot("Warp");
        // Two clips in each list and a station track tied to scene 1. Every public AudioSource
        // field gets its own new source by reflection.
        a.weights = new[] { 1f };
        a.ambientClips = new System.Collections.Generic.List<AudioClip> { new AudioClip { name = "A0" }, new AudioClip { name = "A1" } };
        a.suspenseClips = new System.Collections.Generic.List<AudioClip> { new AudioClip { name = "S0" }, new AudioClip { name = "S1" } };
        a.actionClips = new System.Collections.Generic.List<AudioClip> { new AudioClip { name = "X0" }, new AudioClip { name = "X1" } };
        a.specificSceneAudioTracks = new AudioController.FixedSceneAudioTracks[0];
        a.specificStationAudioTracks = new[] { new AudioController.FixedStationAudioTracks { sceneId = 1, stationClip = new AudioClip { name = "Haven" } } };
        foreach (var f in typeof(AudioController).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
            f.SetValue(a, go.AddComponent<AudioSource>());
        a.reverbZone = go.AddComponent<AudioReverbZone>();
        go.SetActive(true);
        return a;
    }

    [Fact]
    public void MusicCrossFadesByThreatAndSwitchesSnapshotsOnWarpAndStations()
    {
        // Player data is cleared, universe data is loaded and the loaded flag is set before the
        // controller wakes.
        PlayerData.Clear();
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        SetLoaded(true);
        var music = MakeMusic();
        var input = new InputPlayer();
        music.input = input;
        Host.Run(60);
        // After 60 frames outside a station, the Out snapshot applies and the ambient track plays
        // at full volume.
        Assert.Equal("Out", music.mixer.transitionSnapshots[0].name);
        Assert.Equal(1f, music.ambientSrc.volume, 3);
        Assert.True(music.ambientSrc.isPlaying);

        // Threat in sight: suspense fades in at 0.2 + 0.1 per enemy of the full speed.
        PlayerData.currentEnemys = 2;
        Host.Run(60);
        // With two enemies, after 60 frames suspense is at 0.4 and ambient has dropped to 0.6.
        Assert.Equal(0.4f, music.suspenseSrc.volume, 3);
        Assert.Equal(0.6f, music.ambientSrc.volume, 3);
        // In combat mode, after 30 frames action reaches 0.35 while suspense falls to 0.05.
        input.currentMode = InputObject.ShipMode.Combat;
        Host.Run(30);
        Assert.Equal(0.35f, music.actionSrc.volume, 3);
        Assert.Equal(0.05f, music.suspenseSrc.volume, 3);
        // After the threat the calm music returns slowly.
        PlayerData.currentEnemys = 0;
        Host.Run(60);
        // With no enemies, after 60 frames ambient is only back to 0.45.
        Assert.Equal(0.45f, music.ambientSrc.volume, 3);

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnWarpEnter);
        // Entering warp switches the snapshot at once; after 60 frames ambient and action are
        // silent.
        Assert.Equal("Warp", music.mixer.transitionSnapshots[0].name);
        Host.Run(60);
        Assert.Equal(0f, music.ambientSrc.volume);
        Assert.Equal(0f, music.actionSrc.volume);
        // With sector 1 set, leaving warp returns to Out over 1.5 s. It picks A1 and X1 and the
        // station track tied to scene 1.
        PlayerData.SectorID = 1;
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnWarpExit);
        Assert.Equal("Out", music.mixer.transitionSnapshots[0].name);
        Assert.Equal(1.5f, music.mixer.transitionTime);
        Assert.Equal("A1", music.ambientSrc.clip.name);
        Assert.Equal("X1", music.actionSrc.clip.name);
        Assert.Equal("Haven", music.stationSrc.clip.name);

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnEnterStation);
        // Entering a station switches to In; after 30 frames the station track is at 0.5 and
        // ambient is silent.
        Assert.Equal("In", music.mixer.transitionSnapshots[0].name);
        Host.Run(30);
        Assert.Equal(0.5f, music.stationSrc.volume, 3);
        Assert.Equal(0f, music.ambientSrc.volume);
    }

    [Fact]
    public void CameraFollowsTheCharacterAndTheShipZoomsAndShakes()
    {
        var rig = MakePlayer();
        var cam = CameraController.cameraController;
        Assert.Equal(CameraControleMode.FollowCharacter, CameraController.CamControleMode);
        Assert.Same(rig.character.transform, CameraController.target);

        // Rewired axes are set on player 0: 60 frames walking right while zooming out, then 30
        // idle frames so the camera settles on the character.
        var p = Rewired.ReInput.players.GetPlayer(0);
        p.SetAxis("Horizontal", 1);
        p.SetAxis("Scroll", -1);
        Host.Run(60);
        p.SetAxis("Horizontal", 0);
        p.SetAxis("Scroll", 0);
        Host.Run(30);
        Assert.True(rig.character.transform.position.x > 4);
        Assert.True(Vector3.Distance(CameraController.camPoint.position, rig.character.transform.position) < 0.05f);
        // Scrolling zooms out to the on-foot limit; the zoom key toggles back to the nearest.
        Assert.Equal(0.025f, cam.zoomWantedDist);
        Assert.True(cam.transform.localPosition.y > 0);
        Press("ZoomMinMAx");
        // The zoom key jumps from the on-foot limit of 0.025 to the nearest zoom, 0.0075.
        Assert.Equal(0.0075f, cam.zoomWantedDist);

        new GameObject("Explosion").AddComponent<ReactorExplosionCamshake>();
        // The camshake raises trauma to full, and one frame of decay leaves 1 − 1/60 = 59/60.
        Host.Step();
        // Full trauma, decaying by one per second from the same frame.
        Assert.Equal(59f / 60, CameraController.trauma, 4);
        // 29 more frames give 1 − 30/60 = 0.5, with the camera rolled. 31 more make 61 frames in
        // all, and trauma stops at 0.
        Host.Run(29);
        Assert.Equal(0.5f, CameraController.trauma, 3);
        Assert.NotEqual(0f, cam.transform.localEulerAngles.z);
        Host.Run(31);
        Assert.Equal(0f, CameraController.trauma);

        // Taking the helm: the character hands its input over and the camera follows the ship,
        // within the ship's zoom range.
        rig.input.SwitchTo(rig.input.ownedShip);
        Assert.Equal(CameraControleMode.FollowShip, CameraController.CamControleMode);
        rig.input.ship.transform.position = new Vector3(0, 0, 50);
        // The ship is moved 50 ahead and given 180 frames; the camera settles on it at a ship zoom
        // of 0.025.
        Host.Run(180);
        Assert.True(Vector3.Distance(CameraController.camPoint.position, rig.input.ship.transform.position) < 0.05f);
        Assert.Equal(0.025f, cam.zoomWantedDist);

        NoErrors();
    }

    [Fact]
    public void ArcadeCabinetTakesThePlayersInputUntilItsPlayerIsDead()
    {
        // LoadAssets loads with activateEventsOnStart cleared, for up to 60 s of real time.
        LoadAssets.activateEventsOnStart = false;
        new GameObject("LoadAssets").AddComponent<LoadAssets>();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        do Host.Step(); while (!LoadAssets.Loaded && clock.Elapsed.TotalSeconds < 60);
        var rig = MakePlayer();
        // The cabinet is tagged NPC with a trigger collider and stays inactive until the game, its
        // ship under the screen and a shot prefab are in place.
        var cabinet = new GameObject("Arcade") { tag = "NPC" };
        cabinet.SetActive(false);
        cabinet.AddComponent<BoxCollider>().isTrigger = true;
        var arcade = cabinet.AddComponent<Interact_Arcade>();
        arcade.update = false;
        arcade.npcDataObject = ScriptableObject.CreateInstance<NPCScriptableObject>();
        arcade.camPos = new GameObject("ArcadeView").transform;
        arcade.camPos.rotation = Quaternion.Euler(30, 90, 0);
        arcade.game = cabinet.AddComponent<ArcadeGame_Main>();
        var screen = new GameObject("Screen").transform;
        arcade.game.player.ship = new GameObject("ArcadeShip").transform;
        arcade.game.player.ship.SetParent(screen);
        arcade.game.shotPrefab = new GameObject("Shot").transform;
        cabinet.transform.position = new Vector3(0, 0, 5);
        cabinet.SetActive(true);
        Host.Run(2);
        // The player steps into the cabinet's trigger.
        rig.character.transform.position = cabinet.transform.position;
        // One frame lets the trigger register the character before Use is pressed.
        Host.Step();
        var cam = CameraController.cameraController;
        Quaternion before = cam.transform.rotation;

        // Use hands input to the arcade game: the arcade UI shows and the camera locks onto
        // camPos's position and rotation.
        Press("Use");
        Assert.Equal(PlayerUIManager.ActiveUI.ArcadeHelper, rig.ui.currentUI);
        Assert.Same(arcade.game, rig.input.currentMachine);
        Assert.Equal(CameraControleMode.LockToTarget, CameraController.CamControleMode);
        Assert.True(Quaternion.Angle(arcade.camPos.rotation, cam.transform.rotation) < 0.01f);
        Assert.True(Vector3.Distance(arcade.camPos.position, cam.transform.position) < 0.01f);

        var p = Rewired.ReInput.players.GetPlayer(0);
        Vector3 standing = rig.character.transform.position;
        p.SetAxis("Horizontal", 1);
        p.SetButton("Fire", true);
        // After 30 frames (half a second) holding right and Fire, the game ship is at x 2.5 and
        // shots are added under the screen. The character stays where it stood.
        Host.Run(30);
        Assert.Equal(1f, arcade.game.player.hor);
        Assert.True(arcade.game.player.fire);
        Assert.Equal(2.5f, arcade.game.player.ship.localPosition.x, 3);
        Assert.True(screen.childCount > 1);
        Assert.Equal(standing.x, rig.character.transform.position.x);

        // Once its player is dead the game no longer takes input.
        arcade.game.player.dead = true;
        p.SetAxis("Horizontal", -1);
        p.SetButton("Fire", false);
        Host.Run(10);
        // Input held while the player is dead leaves hor at 1 and the ship where it was.
        Assert.Equal(1f, arcade.game.player.hor);
        Assert.Equal(2.5f, arcade.game.player.ship.localPosition.x, 3);

        p.SetAxis("Horizontal", 0);
        Host.Run(60);
        // Pressing Use again returns control to the character: the near clip plane is 1 and the
        // camera is back at its earlier rotation.
        Press("Use");
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, rig.ui.currentUI);
        Assert.Null(rig.input.currentMachine);
        Assert.Equal(1f, CameraController.cam.nearClipPlane);
        Assert.True(Quaternion.Angle(before, cam.transform.rotation) < 0.01f);
        NoErrors();
    }

    [Fact]
    public void UpgradeCardsDealFromAFullDeckAndBustPast21()
    {
        var game = new GameObject("Upgrade").AddComponent<UpgradeMinigame>();
        Host.Step();
        // After one frame the deck holds 40 cards, four of each value 1–10.
        Assert.Equal(40, game.deck.Count);
        Assert.All(Enumerable.Range(1, 10), v => Assert.Equal(4, game.deck.Count(c => c == v)));

        for (int i = 0; i < 40; i++)
        {
            // One card per frame through the drawCard flag. After each draw, the total equals the
            // hand's sum and never exceeds 21. A bust logs "Lost!", and the 40 draws empty the
            // deck.
            game.drawCard = true;
            Host.Step();
            Assert.Equal(game.cards.Sum(), game.cardTotal);
            Assert.InRange(game.cardTotal, 0, 21);
        }
        Assert.Empty(game.deck);
        Assert.Contains(Host.Log, l => l.EndsWith("Lost!"));
        // The empty deck is shuffled anew before the next card.
        game.DrawCard();
        // Drawing from the empty deck rebuilds 40 cards and deals one: 39 left and a single card
        // in hand.
        Assert.Equal(39, game.deck.Count);
        Assert.Single(game.cards);
    }

    static void Key(KeyCode key, string typed = "")
    {
        // The key and the typed string are held for one frame and released in the next, so each
        // press takes two steps.
        Input.SetKey(key, true);
        Input.SetInputString(typed);
        Host.Step();
        Input.SetKey(key, false);
        Host.Step();
    }

    [Fact]
    public void HackingRevealsOneTokenPerKeyAndChecksTheLineOnReturn()
    {
        var go = new GameObject("Hacking");
        go.SetActive(false);
        var hack = go.AddComponent<HackingMinigame>();
        // A two-line script; with newLine set, the first frame loads line one and logs it.
        hack.txt = new TextAsset("x = 1;\nrun();");
        hack.newLine = true;
        go.SetActive(true);
        Host.Step();
        Assert.Equal(2, hack.lineCnt);
        Assert.Contains("Current Line: x = 1;", Host.Log);

        // Space reveals nothing; six other keys type the six tokens "x", " ", "=", " ", "1", ";".
        Key(KeyCode.Space, " ");
        // Five key presses show "x = 1". Backspace takes back the last token, leaving "x = ". Two
        // more presses complete "x = 1;", and Return confirms the line and moves on to run();.
        for (int i = 0; i < 5; i++) Key(KeyCode.Q, "q");
        Assert.Equal("x = 1", Host.Log.Last());
        Key(KeyCode.Backspace);
        Assert.Equal("x = ", Host.Log.Last());
        Key(KeyCode.Q, "q");
        Key(KeyCode.Q, "q");
        Key(KeyCode.Return);
        Assert.Contains("CORRECT!!", Host.Log);
        Assert.Contains("Current Line: run();", Host.Log);

        // Return on a partly typed line logs ERROR!!.
        Key(KeyCode.Q, "q");
        Key(KeyCode.Return);
        Assert.Contains("ERROR!!", Host.Log);
    }

    [Fact]
    public void TwoSoundLoopFadesOutToSilenceAndStops()
    {
        var go = new GameObject("Extinguisher");
        var sound = go.AddComponent<TwoSoundOneLoop>();
        sound.loopSource = go.AddComponent<AudioSource>();
        sound.oneShot = go.AddComponent<AudioSource>();
        sound.loopSource.clip = new AudioClip { length = 5 };
        sound.oneShot.clip = new AudioClip { length = 5 };
        Host.Step();
        sound.Play();
        Host.Step();
        // One frame after Play, the loop plays at 0.6.
        Assert.Equal(0.6f, sound.loopSource.volume);
        Assert.True(sound.loopSource.isPlaying);
        sound.StopSlow(2);
        // After StopSlow(2) and 60 frames, both sources have faded to 0; Stop then halts the loop.
        Host.Run(60);
        Assert.Equal(0f, sound.loopSource.volume);
        Assert.Equal(0f, sound.oneShot.volume);
        sound.Stop();
        Assert.False(sound.loopSource.isPlaying);
    }

    [Fact]
    public void CinematicCameraTogglesOnF3InDebugModeFliesAndOrbits()
    {
        var rig = MakePlayer();
        var cine = new GameObject("CinematicCam").AddComponent<CinematicCamController>();
        Host.Step();
        // After one frame the cinematic camera has registered itself and turned its object off.
        Assert.Same(cine, CinematicCamController.instance);
        Assert.False(cine.gameObject.activeSelf);
        var console = new GameObject("DebugConsole");
        console.SetActive(false);
        var debug = console.AddComponent<DebugConsole>();
        debug.debug = new GameObject("DebugPanel");
        // A console is prepared with its text set; Dispose turns DebugConsole.debugMode off after
        // this test.
        debug.SetText("Hacks!");

        // F3 switches from the game camera to the cinematic one, starting at the same position.
        Key(KeyCode.F3);
        Assert.True(cine.gameObject.activeSelf);
        Assert.False(CameraController.cam.gameObject.activeSelf);
        Assert.Equal(CameraController.cam.transform.position, cine.transform.position);
        Vector3 start = cine.transform.position;
        var p = Rewired.ReInput.players.GetPlayer(0);
        p.SetAxis("CamVert", 1);
        Host.Run(30);
        p.SetAxis("CamVert", 0);
        // 30 frames of CamVert move it over a unit along its own forward direction.
        Assert.True(Vector3.Dot(cine.transform.position - start, cine.transform.forward) > 1);

        Key(KeyCode.F6);
        // F6 switches to orbit mode, 20 units from the point one unit above the character.
        Assert.True(cine.orbitMode);
        Assert.Equal(20f, Vector3.Distance(cine.transform.position, rig.character.transform.position + Vector3.up), 3);

        // F3 again turns the cinematic camera off, leaves orbit mode and re-enables the game
        // camera.
        Key(KeyCode.F3);
        Assert.False(cine.gameObject.activeSelf);
        Assert.False(cine.orbitMode);
        Assert.True(CameraController.cam.gameObject.activeSelf);
        NoErrors();
    }
}
