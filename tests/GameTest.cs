using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a clean stand-in host and a temporary home folder, so saves and settings
/// (under the user's Documents folder, as GamePath says) stay out of the real one.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string home;

    protected GameTest()
    {
        home = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Host.Reset();
        // An earlier test's scene handlers (the boot scenes' host part) go, as a fresh program has
        // none.
        typeof(UnityEngine.SceneManagement.SceneManager).GetField("sceneLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ResetGameStatics();
    }

    protected static void NoErrors() => Assert.True(!Host.Log.Exists(l => l.Contains("Exception")), string.Join("\n", Host.Log.FindAll(l => l.Contains("Exception"))));

    /// <summary>
    /// A left click on a button or toggle in the next frame, as the event system hands it on: one
    /// that is not active or not interactable ignores it.
    /// </summary>
    protected static void Click(Selectable control)
    {
        Host.Step();
        ((IPointerClickHandler)control).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
    }

    /// <summary>A left click on the control at path under screen.</summary>
    protected static void Click(Component screen, string path) => Click(screen.transform.Find(path).GetComponent<Selectable>());

    /// <summary>
    /// A right click in the next frame with the pointer at point (screen pixels, the UI's world
    /// units) on the UI object target, as the event system hands it to the object's click handlers
    /// while it is active.
    /// </summary>
    protected static void RightClick(Component target, Vector2 point)
    {
        Host.Step();
        Input.SetMousePosition(point);
        if (target.gameObject.activeInHierarchy)
        {
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
            }
        }
    }

    /// <summary>A UI object of type T named name under parent.</summary>
    protected static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Gives each control, audio source, plain object and child transform a script holds an object
    /// of its own under the script, as its scene does.
    /// </summary>
    protected static T Wire<T>(T script) where T : Component
    {
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (f.GetValue(script) as UnityEngine.Object != null || t != typeof(GameObject) && t != typeof(Transform) && t != typeof(RectTransform) && t != typeof(ToggleGroup) && t != typeof(AudioSource) && !typeof(Selectable).IsAssignableFrom(t) && !typeof(Graphic).IsAssignableFrom(t))
            {
                continue;
            }
            GameObject go = new GameObject(f.Name);
            go.transform.SetParent(script.transform, false);
            f.SetValue(script, t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : (object)go.AddComponent(t));
        }
        return script;
    }

    /// <summary>
    /// The player as the game spawns it on a station: a camera rig, the station's deck (layer 20),
    /// and a PlayerSpawner whose CharacterSpawner takes the Player and PlayerUI prefabs; the star
    /// map waits under the spawner until loading has finished. The player holds a repair gun, as the
    /// game's spawner gives it. Returns the spawned player's UI.
    /// </summary>
    protected static PlayerUIManager SpawnPlayer()
    {
        var camera = new GameObject("Camera");
        camera.transform.SetParent(new GameObject("CamPoint").transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().audioListenerObj = new GameObject("Listener");
        var station = new GameObject("Haven").AddComponent<ShipBase>();
        station.enabled = false;
        var deck = new GameObject("Deck") { layer = 20 }.AddComponent<BoxCollider>();
        deck.transform.SetParent(station.transform);
        deck.center = new Vector3(0, -0.5f, 0);
        deck.size = new Vector3(40, 1, 40);
        // The deck of its shops, where the Haven NPCs' data stand them.
        var shops = new GameObject("Shops") { layer = 20 }.AddComponent<BoxCollider>();
        shops.transform.SetParent(station.transform);
        shops.center = new Vector3(2000, -0.5f, 15);
        shops.size = new Vector3(10, 1, 20);

        var spawner = new GameObject("PlayerSpawner");
        spawner.SetActive(false);
        var characters = spawner.AddComponent<CharacterSpawner>();
        characters.CharacterPrefab = characters.CharacterPrefabFemale = Resources.Load<GameObject>("Prefabs/Characters/Player");
        characters.uiPrefab = Resources.Load<GameObject>("Prefabs/UI/PlayerUI").transform;
        characters.inputType = InputControleType.InputPlayer;
        characters.trails = new GameObject("Trails");
        characters.spawnOnce = true;
        characters.spawnOnStart = false;
        characters.spawnWithWeapon = true;
        characters.items = new[] { Resources.Load<GameObject>("Prefabs/Characters/RepairGun") };
        var player = spawner.AddComponent<PlayerSpawner>();
        player.characterSpawner = characters;
        player.shipSpawner = spawner.AddComponent<SpawnShip>();
        player.shipSpawner.SpawnOnStart = false;
        var audio = new GameObject("Audio");
        audio.SetActive(false);
        player.audioController = audio.AddComponent<AudioController>();
        player.spawnOnStation = true;
        GameObject map = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/StarMap"), spawner.transform);
        map.SetActive(false);
        player.gameObjects = new[] { map };
        spawner.SetActive(true);
        // The hand items are equipped 0.3 s after the spawn.
        Host.Run(30);
        return PlayerData.player.playerUIManager;
    }

    /// <summary>Holds a Rewired action of the player down for two frames, then lets it go.</summary>
    protected static void Press(string action)
    {
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetButton(action, true);
        Host.Run(2);
        rewired.SetButton(action, false);
        Host.Step();
    }

    /// <summary>
    /// Once the 1 s cooldown of Use is past, the spawned player steps up to target (half a unit in
    /// front of it) and presses Use.
    /// </summary>
    protected static void UseAt(Component target)
    {
        Host.Run(60);
        PlayerData.player.character.transform.position = target.transform.position + Vector3.back * 0.5f;
        Press("Use");
    }

    /// <summary>A portal of a station's hull at position, as its scene holds it.</summary>
    protected static Transform Portal(Vector3 position)
    {
        var box = new GameObject("Portal") { tag = "CharacterPortal" }.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(10, 2, 1);
        box.transform.position = position;
        return box.transform;
    }

    /// <summary>
    /// The HavenStation scene object with its station, whose portal stands 5 units ahead of the
    /// spawned player. Returns the station.
    /// </summary>
    protected static Transform Station()
    {
        var root = new GameObject("HavenStation").AddComponent<StationSceneObject>();
        root.sceneObjectData = Resources.Load<SceneObjectData>("UniverseData/HavenStation");
        var station = new GameObject("Station").AddComponent<Station>();
        station.transform.SetParent(root.transform);
        Portal(PlayerData.player.character.transform.position + new Vector3(0, 1, 5)).SetParent(station.transform);
        CameraController.cameraController.enabled = false;
        return station.transform;
    }

    /// <summary>
    /// The player walks (Rewired's Vertical axis) ahead into a station or back out of it until he is
    /// through its portal; then the auto save this starts is written.
    /// </summary>
    protected static void Walk(bool intoStation)
    {
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetAxis("Vertical", intoStation ? 1 : -1);
        for (int i = 0; i < 300 && PlayerData.player.character.InStation != intoStation; i++) Host.Step();
        rewired.SetAxis("Vertical", 0);
        Assert.Equal(intoStation, PlayerData.player.character.InStation);
        Host.Run(4);
        AwaitSave();
    }

    /// <summary>One frame, with a little real time for the game's worker threads.</summary>
    protected static void Step()
    {
        System.Threading.Thread.Sleep(1);
        Host.Step();
    }

    /// <summary>Runs frames until the save the game's worker thread writes is done.</summary>
    protected static void AwaitSave()
    {
        for (int i = 0; i < 500 && LoadAssets.somthingIsLoading.Contains("Save"); i++)
            Step();
    }

    /// <summary>An engine in room of a hand-built ship, as a flying ship holds it.</summary>
    protected static EngineObject Engine(Ship ship, Room room)
    {
        var engine = new GameObject("Engine").AddComponent<EngineObject>();
        engine.transform.SetParent(ship.transform);
        engine.parentShip = ship;
        engine.forwardThrustPower = 50;
        engine.backwardThrustPower = -25;
        engine.sideThrustPower = 20;
        engine.torquePower = 10;
        engine.topSpeed = 100;
        engine.topReverse = -40;
        engine.topSide = 30;
        engine.topCruise = 300;
        engine.boostTopSpeed = 50;
        engine.boostThrustPower = 50;
        room.roomShipObjects.Add(new Room.RoomShipObject(Room.shipObjectType.Engines, engine));
        ship.hasEngine[0]++;
        return engine;
    }

    static List<KeyValuePair<FieldInfo, object>> pristine;

    /// <summary>
    /// Puts every static field of the game back as it was before the first test ran (collections
    /// that were empty come back as new empty ones), as a fresh start of the program would.
    /// </summary>
    static void ResetGameStatics()
    {
        if (pristine == null)
        {
            pristine = new List<KeyValuePair<FieldInfo, object>>();
            foreach (Type type in typeof(GamePath).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                    {
                        pristine.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
                    }
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> entry in pristine)
        {
            object value = entry.Value;
            if (value is ICollection collection && collection.Count == 0 && !(value is Array))
            {
                value = Activator.CreateInstance(value.GetType());
            }
            entry.Key.SetValue(null, value);
        }
    }

    public virtual void Dispose()
    {
        Host.Reset();
        try
        {
            Directory.Delete(home, true);
        }
        catch (IOException)
        {
        }
    }
}
