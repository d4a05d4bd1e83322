/*
 * Writes the whole game state into one save file and rebuilds the game from such a file. Saving
 * fills a DataSaveLoad object through paired Serialize helpers for player, ship, quests, event
 * trees, conditions, NPCs, sectors and scene objects, then hands it to SaveGame. Loading reads it
 * with LoadGame, resets the running game, switches scene if the sector differs, rebuilds the
 * player ship through a build order and then applies each DeSerialize helper. Both directions run
 * as coroutines and register a key in LoadAssets.somthingIsLoading while they run. Entering or
 * leaving a station starts an autosave that rotates three numbered autosave files, and the static
 * loading flag blocks autosaves during a load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveLoadGame : MonoBehaviour
{
  /// <summary>
  /// Scene load started by ILoad when the saved sector differs from the current one; it is polled
  /// each frame until done.
  /// </summary>
  private AsyncOperation loadScene;
  /// <summary>
  /// Set false by ILoad before it queues the ship build order and set true by BuildShipComplete;
  /// ILoad waits on it each frame.
  /// </summary>
  private bool shipComplete;
  /// <summary>
  /// Full paths of the three autosave files, index 0 for AutoSave_1 up to index 2 for AutoSave_3; a
  /// null or empty slot means that file is not known to exist.
  /// </summary>
  private string[] autoSaveFiles = new string[3];
  public static SaveLoadGame instance;
  /// <summary>
  /// Version written into each save; ILoad asks for confirmation before loading any file whose
  /// version is lower, e.g. a file with version 1.
  /// </summary>
  private const int saveVersion = 2;
  /// <summary>
  /// True from the start of ILoad until it finishes or is cancelled; AutoSave returns early while
  /// it is set.
  /// </summary>
  public static bool loading;
  /// <summary>
  /// Makes DelayedSave scan the save folder only on its first run; later runs rely on the paths
  /// kept in autoSaveFiles.
  /// </summary>
  private bool firstLoad = true;
  /// <summary>
  /// Copied from the loaded file in ILoad and read once by BuildShipComplete, which then clears it.
  /// </summary>
  private bool warpSave;

  private void Start()
  {
    // Both entering and leaving a station start an autosave, so one station visit rotates the
    // autosave files twice.
    GameEvents.AddListner(GameEvents.EventType.OnEnterStation, new GameEvents.TriggerEvent(this.AutoSave));
    GameEvents.AddListner(GameEvents.EventType.OnExitStation, new GameEvents.TriggerEvent(this.AutoSave));
    SaveLoadGame.instance = this;
  }

  /// <summary>
  /// The public entry points only start coroutines and return at once; the file is written some
  /// frames later.
  /// </summary>
  public void Save(string fileName, bool warp = false) => this.StartCoroutine(this.ISave(fileName, warp));

  /// <summary>
  /// The callback runs after the file is written and the OnGameSave event has fired.
  /// </summary>
  public void Save(string fileName, SaveLoadGame.SaveComplete saveComplete) => this.StartCoroutine(this.ISave(fileName, saveComplete));

  public void Load(string fileName, LoadUI loadUI) => this.StartCoroutine(this.ILoad(fileName, loadUI));

  private IEnumerator DelayedSave()
  {
    // Defers the rotation and the save by three frames after the station event that triggered
    // them.
    yield return null;
    yield return null;
    yield return null;
    // Only names containing AutoSave_1, AutoSave_2 or AutoSave_3 are kept; if several files match
    // one number, the last one listed wins.
    string[] files = Directory.GetFiles(GamePath.GetGenericPath(GenericPaths.Savegame));
    if (this.firstLoad)
    {
      for (int index = 0; index < files.Length; ++index)
      {
        if (files[index].Contains("AutoSave_1"))
          this.autoSaveFiles[0] = files[index];
        if (files[index].Contains("AutoSave_2"))
          this.autoSaveFiles[1] = files[index];
        if (files[index].Contains("AutoSave_3"))
          this.autoSaveFiles[2] = files[index];
      }
      this.firstLoad = false;
    }
    // The new AutoSave_1 is written last, once the older saves are moved down.
    if (!string.IsNullOrEmpty(this.autoSaveFiles[0]))
    {
      if (!string.IsNullOrEmpty(this.autoSaveFiles[1]))
      {
        if (!string.IsNullOrEmpty(this.autoSaveFiles[2]))
        {
          File.Delete(this.autoSaveFiles[2]);
          // New names come from replacing the number inside the full path, so each file keeps its
          // folder and extension.
          File.Move(this.autoSaveFiles[1], this.autoSaveFiles[1].Replace("AutoSave_2", "AutoSave_3"));
          this.autoSaveFiles[2] = this.autoSaveFiles[1].Replace("AutoSave_2", "AutoSave_3");
          File.Move(this.autoSaveFiles[0], this.autoSaveFiles[0].Replace("AutoSave_1", "AutoSave_2"));
          this.autoSaveFiles[1] = this.autoSaveFiles[0].Replace("AutoSave_1", "AutoSave_2");
        }
        else
        {
          File.Move(this.autoSaveFiles[1], this.autoSaveFiles[1].Replace("AutoSave_2", "AutoSave_3"));
          this.autoSaveFiles[2] = this.autoSaveFiles[1].Replace("AutoSave_2", "AutoSave_3");
          File.Move(this.autoSaveFiles[0], this.autoSaveFiles[0].Replace("AutoSave_1", "AutoSave_2"));
          this.autoSaveFiles[1] = this.autoSaveFiles[0].Replace("AutoSave_1", "AutoSave_2");
        }
      }
      else
      {
        File.Move(this.autoSaveFiles[0], this.autoSaveFiles[0].Replace("AutoSave_1", "AutoSave_2"));
        this.autoSaveFiles[1] = this.autoSaveFiles[0].Replace("AutoSave_1", "AutoSave_2");
      }
    }
    // Slot 0 is filled here because the file itself is only written by the Save call below, which
    // returns before the write finishes.
    this.autoSaveFiles[0] = GamePath.GetGenericPath(GenericPaths.Savegame) + "AutoSave_1.save";
    this.Save("AutoSave_1");
  }

  public void AutoSave()
  {
    // Station events fired while a load rebuilds the world are ignored, so a load never rotates
    // the autosaves.
    if (loading)
      return;
    this.StartCoroutine(this.DelayedSave());
  }

  /// <summary>
  /// The warp flag changes how ISave places the ship checkpoint and whether BuildShipComplete makes
  /// the rebuilt ship kinematic.
  /// </summary>
  public void WarpSave() => this.Save("AutoSave_Warp", true);

  public IEnumerator ISave(string fileName, SaveLoadGame.SaveComplete saveComplete)
  {
    // Yielding the inner coroutine makes Unity run it to completion before the callback below is
    // called.
    yield return this.ISave(fileName);
    saveComplete();
  }

  public IEnumerator ISave(string fileName, bool warp = false)
  {
    // Progress counters are reset and the Save key is added while saving; the key is removed only
    // after the write has finished.
    LoadAssets.progress = 0;
    WarpSequence.warpProgress = 0.0f;
    LoadAssets.somthingIsLoading.Add("Save");
    SaveGame save = new SaveGame();
    EventTreeSystem.DataSaveLoad data = new EventTreeSystem.DataSaveLoad();
    // The pre-save event fires before any state is read, so whatever its listeners change is
    // captured in this save.
    GameEvents.InvokeGameEvent(GameEvents.EventType.OnPreGameSave);
    data.version = saveVersion;
    // New lists are built, so later additions to or removals from the pool's lists do not change
    // the lists held by the save data.
    data.persitentCrates = new List<PersistenCrate>(CratePool.instance.persitentCrates);
    data.persitentContainers = new List<PersistenContainer>(CratePool.instance.persitentContainers);
    data.sectorID = PlayerData.SectorID;
    data.isFemale = PlayerData.isFemale;
    data.warpSave = warp;
    // Only the ammo of the character's first item is stored, under the repair gun field.
    data.repairGunAmmo = PlayerData.player.character.items[0].ammo;
    data.shipHull = PlayerData.selectedHull;
    data.encountersActive = EncounterController.instance.canUpdate;
    data.boostType = PlayerData.boostType;
    this.SerializeQuests(data);
    this.SerializeEventTrees(data);
    this.SerializeParts(data);
    this.SerializeTemplates(data);
    this.SerializeConditions(data);
    this.SerializeNPCs(data);
    this.SerializeSceneObjects(data);
    this.SerializeSectors(data);
    data.characterRot = PlayerData.player.character.transform.eulerAngles.y;
    data.characterPos = (SerializableVector3) PlayerData.player.character.transform.position;
    // The character counts as on the ship whenever it is not in a station; ILoad then places it at
    // a cockpit exit instead of at the saved position.
    if (PlayerData.player.character.InStation)
      data.characterOnShip = false;
    else
      data.characterOnShip = true;
    data.characterCheckpointRot = PlayerData.characterCheckpointRot;
    data.characterCheckpoint = (SerializableVector3) PlayerData.characterCheckpoint;
    if (warp)
    {
      // A warp save sets the ship checkpoint 400 units back along the last gate direction, e.g. a
      // ship at (0,0,1000) with gate direction (0,0,1) is saved at (0,0,600). Without warp the
      // position is stored only when a ship exists; otherwise the checkpoint keeps its
      // DataSaveLoad default.
      data.shipCheckpoint = (SerializableVector3) (PlayerData.player.ownedShip.transform.position - WarpSequence.lastGateDir * 400f);
      data.shipCheckpointRot = PlayerData.player.ownedShip.transform.eulerAngles.y;
    }
    else if (PlayerData.player.ownedShip != null)
    {
      data.shipCheckpoint = (SerializableVector3) PlayerData.player.ownedShip.transform.position;
      data.shipCheckpointRot = PlayerData.player.ownedShip.transform.eulerAngles.y;
    }
    data.money = PlayerData.Money;
    data.activeJobs = new List<EventTreeSystem.Job>(PlayerData.activeJobs);
    if (PlayerData.player.ownedShip != null)
    {
      // The ship grid itself is put into the save data and CleanShipData is run on it; ship stats
      // need the ship and are skipped without one.
      data.ownedShip = PlayerData.player.ownedShip.shipGrid;
      data.ownedShip.CleanShipData();
      this.SerializeShipStats(data);
    }
    save.data = data;
    save.path = GamePath.GetGenericPath(GenericPaths.Savegame, fileName);
    save.Start();
    // SaveGame.Update is polled once per frame until it returns true, meaning the write is done.
    yield return new WaitWhile(() => !save.Update());
    GameEvents.InvokeGameEvent(GameEvents.EventType.OnGameSave);
    LoadAssets.somthingIsLoading.Remove("Save");
  }

  /// <summary>
  /// Loading runs in fixed stages: read and version check, full reset, scene switch, player spawn,
  /// ship rebuild, then player state, world state and events. Later stages depend on earlier ones,
  /// e.g. ship stats need the rebuilt ship and cockpit placement needs its rooms.
  /// </summary>
  public IEnumerator ILoad(string fileName, LoadUI loadui)
  {
    // The spawn flag, progress counters and loading flag are reset first, so autosaves stay
    // blocked for the whole load.
    PlayerSpawner.spawned = false;
    LoadAssets.progress = 0;
    WarpSequence.warpProgress = 0.0f;
    SaveLoadGame.loading = true;
    LoadAssets.somthingIsLoading.Add("Load");
    if (PlayerData.player != null)
      PlayerData.player.playerUIManager.Fade(true, string.Empty);
    LoadGame loadGame = new LoadGame();
    loadGame.path = GamePath.GetGenericPath(GenericPaths.Savegame, fileName);
    loadGame.Start();
    // Waits until LoadGame.Update reports the file has been read into loadGame.data.
    yield return new WaitWhile(() => !loadGame.Update());
    // Only older versions prompt; equal or higher versions load straight away. The window is
    // polled each frame until it is closed.
    if (loadGame.data.version < saveVersion)
    {
      loadui.VersionChekWindow.SetActive(true);
      while (loadui.VersionChekWindow.activeSelf)
        yield return null;
      // Cancelling undoes every earlier step of this coroutine, the fade, the Load key and the
      // loading flag, before anything in the running game has been reset.
      if (loadui.cancel)
      {
        loadui.cancel = false;
        if (PlayerData.player != null)
          PlayerData.player.playerUIManager.Fade(false, string.Empty);
        LoadAssets.somthingIsLoading.Remove("Load");
        SaveLoadGame.loading = false;
        yield break;
      }
    }
    loadui.Continue();
    // Reset listeners run, then ResetGameData clears the current world before any saved value is
    // applied.
    GameEvents.InvokeGameEvent(GameEvents.EventType.onGameReset);
    yield return this.ResetGameData();
    PlayerData.isFemale = loadGame.data.isFemale;
    // The scene named after the sector ID is loaded only when it differs from the current sector;
    // otherwise the reset world stays in the current scene.
    if (loadGame.data.sectorID != PlayerData.SectorID)
    {
      PlayerData.SectorID = loadGame.data.sectorID;
      this.loadScene = null;
      this.loadScene = SceneManager.LoadSceneAsync(loadGame.data.sectorID.ToString(), LoadSceneMode.Single);
      this.loadScene.allowSceneActivation = true;
      while (!this.loadScene.isDone)
      {
        // Scene progress 0 to 1 maps to LoadAssets.progress 0 to 25, e.g. 0.4 gives 10, and to
        // warpProgress 1 to 2, e.g. 0.4 gives 1.4.
        LoadAssets.progress = (int) Mathf.Round(this.loadScene.progress * 25f);
        WarpSequence.warpProgress = this.loadScene.progress + 1f;
        yield return null;
      }
    }
    // A spawner prefab is created only when no player exists; the loop below waits until
    // PlayerData.player is set.
    if (PlayerData.player == null)
      UnityEngine.Object.Instantiate<GameObject>(Assets.editorPrefabs["PlayerSpawner_Load"], this.transform.position, Quaternion.identity);
    while (PlayerData.player == null)
      yield return null;
    PlayerData.boostType = loadGame.data.boostType;
    // The character is hidden and detached while the ship is rebuilt and it is repositioned; it is
    // shown again only after placement.
    PlayerData.player.character.gameObject.SetActive(false);
    PlayerData.player.character.transform.SetParent(null);
    PlayerData.selectedHull = loadGame.data.shipHull;
    this.warpSave = loadGame.data.warpSave;
    // The ship is rebuilt through a build order at the saved checkpoint and yaw; the loop waits
    // for BuildShipComplete before hull, cargo and ammo are applied to it.
    if (loadGame.data.ownedShip != null)
    {
      this.shipComplete = false;
      ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderLoadGame(loadGame.data.ownedShip, new FactionInstance("Player"), (Vector3) loadGame.data.shipCheckpoint, Quaternion.Euler(0.0f, loadGame.data.shipCheckpointRot, 0.0f), new ShipBuildController.BuildShipComplete(this.BuildShipComplete)));
      while (!this.shipComplete)
        yield return null;
      this.DeSerializeShipStats(loadGame.data);
    }
    PlayerData.player.character.items[0].ammo = loadGame.data.repairGunAmmo;
    // Money is reset and then given, so the final amount equals the saved amount instead of adding
    // to the current one.
    PlayerData.ResetMoney();
    PlayerData.GiveMoney(loadGame.data.money, false);
    PlayerData.activeJobs = loadGame.data.activeJobs;
    this.DeSerializeParts(loadGame.data);
    this.DeSerializeTemplates(loadGame.data);
    CameraController.camPoint.transform.position = (Vector3) loadGame.data.characterCheckpoint;
    PlayerData.player.character.currentShip = null;
    PlayerData.characterCheckpoint = (Vector3) loadGame.data.characterCheckpoint;
    PlayerData.characterCheckpointRot = loadGame.data.characterCheckpointRot;
    // A saved position of exactly zero is replaced by the checkpoint, so the zero vector acts as
    // no saved position.
    if ((Vector3) loadGame.data.characterPos == Vector3.zero)
      loadGame.data.characterPos = loadGame.data.characterCheckpoint;
    PlayerData.player.character.transform.eulerAngles = new Vector3(0.0f, loadGame.data.characterRot, 0.0f);
    // For on-ship or warp saves the character goes to a cockpit's first path exit, rotated with
    // the ship around its position; each cockpit found overwrites the position, so the last
    // cockpit in room order wins.
    if (loadGame.data.characterOnShip || loadGame.data.warpSave)
    {
      for (int index = 0; index < PlayerData.player.ownedShip.shipGrid.rooms.Count; ++index)
      {
        if (PlayerData.player.ownedShip.shipGrid.rooms[index].TypeOfShipObjectExists(Room.shipObjectType.CockPits))
        {
          for (int shipObjId = 0; shipObjId < PlayerData.player.ownedShip.shipGrid.rooms[index].GetFromShipObjects(Room.shipObjectType.CockPits).Count; ++shipObjId)
          {
            CockpitObject shipObject = (CockpitObject) PlayerData.player.ownedShip.shipGrid.rooms[index].GetFromShipObjects(Room.shipObjectType.CockPits)[shipObjId];
            Vector3 position = PathFinder.RotatePointAroundPivot(shipObject.transform.localPosition + shipObject.transform.parent.localPosition + shipObject.cockpitPath[0].exit + PlayerData.player.ownedShip.transform.position, PlayerData.player.ownedShip.transform.position, PlayerData.player.ownedShip.transform.eulerAngles);
            PlayerData.player.character.transform.position = position;
          }
        }
      }
    }
    else
      PlayerData.player.character.transform.position = (Vector3) loadGame.data.characterPos;
    // Casts from one unit above the character down up to three units against the layer mask given
    // as a literal; a hit parents the character to the root of the object below and enters it
    // through OnEnterPortal with that root's ShipBase.
    if (Physics.Raycast(PlayerData.player.character.transform.position + Vector3.up, Vector3.down * 3f, out RaycastHit hit, 3f, 1048576))
    {
      PlayerData.player.character.transform.SetParent(hit.transform.root);
      PlayerData.player.character.OnEnterPortal(hit.transform.root.GetComponent<ShipBase>(), PlayerData.player.character.transform.position);
    }
    PlayerData.player.character.gameObject.SetActive(true);
    CameraController.cameraController.enabled = true;
    CameraController.CamControleMode = CameraControleMode.FollowCharacter;
    // World state is restored after the player is placed; conditions are applied before
    // ActivateEventTriggersFromLoad, and jobs are reloaded after it.
    this.DeSerializeQuests(loadGame.data);
    this.DeSerializeEventTrees(loadGame.data);
    this.DeSerializeSceneObjects(loadGame.data);
    this.DeSerializeConditions(loadGame.data);
    this.DeSerializeNPCs(loadGame.data);
    this.DeSerializeSectors(loadGame.data);
    // The crate pool takes the loaded lists directly instead of copies.
    CratePool.instance.persitentCrates = loadGame.data.persitentCrates;
    CratePool.instance.persitentContainers = loadGame.data.persitentContainers;
    GameData.ActivateEventTriggersFromLoad();
    for (int index = 0; index < PlayerData.activeJobs.Count; ++index)
      PlayerData.activeJobs[index].ReLoadJob();
    GameEvents.InvokeGameEvent(GameEvents.EventType.OnGameLoad);
    // Static encounters are set up only if encounters were active when saving; otherwise all
    // active encounters are cleared.
    if (loadGame.data.encountersActive)
      EncounterController.instance.InitCurrentSceneStaticEncounters();
    else
      EncounterController.instance.ClearAllActiveEncounters();
    GameEvents.InvokeGameEvent(GameEvents.EventType.OnQuestUpdate);
    FleetManager.Instance.enabled = true;
    // The fade is set fully opaque before fading out, then the Load key and loading flag are
    // cleared as the last steps.
    PlayerUIManager.playerUIManager.amountOfFade = 1;
    PlayerData.player.playerUIManager.Fade(false, string.Empty);
    LoadAssets.somthingIsLoading.Remove("Load");
    SaveLoadGame.loading = false;
  }

  /// <summary>
  /// Callback from the ship build order. Unless the save was a warp save the ship is made
  /// kinematic; warpSave is then cleared so it affects only this one build.
  /// </summary>
  public void BuildShipComplete(Ship ship)
  {
    if (!this.warpSave)
      ship.rigid.isKinematic = true;
    this.warpSave = false;
    this.shipComplete = true;
    PlayerData.player.ownedShip = ship;
    ship.Dock(5);
    // Three int conditions are refreshed from the ship's ratings; the third is the integer average
    // of the other two, e.g. 7 and 4 give 5.
    GameData.intConditions[-2].value = ship.CalculateChallangeRating(ShipClasses.StatModType.DPS);
    GameData.intConditions[0].value = ship.CalculateChallangeRating(ShipClasses.StatModType.Shield);
    GameData.intConditions[-3].value = (GameData.intConditions[0].value + GameData.intConditions[-2].value) / 2;
  }

  /// <summary>
  /// Tears down the running game in stages with frame waits between them. Without a player only
  /// event tree parts are unloaded and fleets returned; all later steps need PlayerData.player.
  /// </summary>
  public IEnumerator ResetGameData()
  {
    for (int tree = 0; tree < GameData.eventTrees.Count; ++tree)
    {
      for (int part = 0; part < GameData.eventTrees[tree].eventTreeParts.Count; ++part)
        GameData.eventTrees[tree].eventTreeParts[part].Unload();
    }
    yield return null;
    FleetManager.Instance.enabled = false;
    FleetManager.Instance.ReturnAllShipsToPool();
    // Ships are returned again each frame while fleets are still spawning, so ships spawned during
    // the wait are returned too.
    while (FleetManager.Instance.fleetsSpawning())
    {
      yield return null;
      FleetManager.Instance.ReturnAllShipsToPool();
    }
    PatrollFleet.amount = 0;
    if (PlayerData.player != null)
    {
      // Crates in the ship's containers go back to the pool and the containers are emptied;
      // clamped containers are returned and the clamps cleared, then null entries are dropped from
      // the container list.
      if (PlayerData.player.ownedShip != null && CratePool.instance != null)
      {
        for (int container = 0; container < PlayerData.player.ownedShip.containers.Count; ++container)
        {
          for (int crate = 0; crate < PlayerData.player.ownedShip.containers[container].crateInventory.Count; ++crate)
            CratePool.instance.AddToPool(PlayerData.player.ownedShip.containers[container].crateInventory[crate], true);
          PlayerData.player.ownedShip.containers[container].crateInventory.Clear();
        }
        for (int clamp = 0; clamp < PlayerData.player.ownedShip.containerClamps.Count; ++clamp)
        {
          CratePool.instance.setInPool((EjectableContainer) PlayerData.player.ownedShip.containerClamps[clamp].container, true);
          PlayerData.player.ownedShip.containerClamps[clamp].container = null;
        }
        PlayerData.player.ownedShip.containers.RemoveAll(item => item == null);
      }
      for (int index = 0; index < GameData.universeData.sectors.Count; ++index)
        GameData.universeData.sectors[index].sectorGrid.ResetBlocked();
      // UseObject is called with the player when the character has no input.
      if (PlayerData.player.character.CharacterInput == null)
        PlayerData.player.character.UseObject(PlayerData.player);
      yield return null;
      PlayerData.player.playerUIManager.popUpDialogUI.Close();
      PlayerData.player.character.gameObject.SetActive(false);
      PlayerData.player.character.gameObject.transform.SetParent(null);
      // The character and, below, the camera point are marked DontDestroyOnLoad so they survive
      // the Single scene load that ILoad may start.
      UnityEngine.Object.DontDestroyOnLoad(PlayerData.player.character.gameObject);
      CameraController.CamControleMode = CameraControleMode.Disable;
      PlayerData.player.character.npcTriggerObjects.Clear();
      PlayerData.player.character.shipTriggerObjects.Clear();
      WorldPopUp.instance.ClearAllPopUPs();
      yield return null;
      UnityEngine.Object.DontDestroyOnLoad(CameraController.camPoint);
      MenuController.DestroyAllObjects(true);
      PlayerData.activeJobs.Clear();
      PlayerData.activeQuests.Clear();
      // LoadAssets is disabled while its ResetGame coroutine runs to completion and enabled again
      // afterwards.
      LoadAssets.instance.enabled = false;
      yield return LoadAssets.ResetGame();
      LoadAssets.instance.enabled = true;
    }
  }

  /// <summary>
  /// Only sectors whose visibility changed are saved, each with its ID and current visibility.
  /// </summary>
  private void SerializeSectors(EventTreeSystem.DataSaveLoad data)
  {
    foreach (Sector sector in GameData.universeData.sectors)
    {
      if (sector.visibleChanged)
      {
        EventTreeSystem.SectorSaveData sectorSaveData = new EventTreeSystem.SectorSaveData();
        sectorSaveData.visible = sector.Visible;
        sectorSaveData.sectorID = sector.id;
        data.sectors.Add(sectorSaveData);
      }
    }
  }

  /// <summary>
  /// Sectors are looked up by using the saved ID as a list index, so each sector's id must match
  /// its position in universeData.sectors.
  /// </summary>
  private void DeSerializeSectors(EventTreeSystem.DataSaveLoad data)
  {
    foreach (EventTreeSystem.SectorSaveData sector in data.sectors)
      GameData.universeData.sectors[sector.sectorID].Visible = sector.visible;
  }

  /// <summary>
  /// Stations and plain scene objects are saved only when their visibility changed; gates are
  /// always saved with their state and visibility. Other types are skipped.
  /// </summary>
  private void SerializeSceneObjects(EventTreeSystem.DataSaveLoad data)
  {
    foreach (Sector sector in GameData.universeData.sectors)
    {
      foreach (SceneObjectData sceneObject in sector.GetSceneObject(SceneObject.Types.All))
      {
        switch (sceneObject.type)
        {
          case SceneObject.Types.Stations:
          case SceneObject.Types.SceneObject:
            if (sceneObject.visibleChanged)
            {
              EventTreeSystem.SceneObjectSaveData objectSaveData = new EventTreeSystem.SceneObjectSaveData();
              objectSaveData.sectorID = sector.id;
              objectSaveData.persistantID = sceneObject.persistentID;
              objectSaveData.visible = sceneObject.Visible;
              data.sceneObjects.Add(objectSaveData);
              break;
            }
            break;
          case SceneObject.Types.Gates:
            EventTreeSystem.SceneObjectSaveData objectSaveData1 = new EventTreeSystem.SceneObjectSaveData();
            objectSaveData1.sectorID = sector.id;
            objectSaveData1.persistantID = sceneObject.persistentID;
            objectSaveData1.state = sceneObject.GateState;
            objectSaveData1.visible = sceneObject.Visible;
            data.sceneObjects.Add(objectSaveData1);
            break;
        }
      }
    }
  }

  /// <summary>
  /// Each saved entry is matched by persistent ID within its own sector; every matching object gets
  /// the saved visibility, and gates also get their state.
  /// </summary>
  private void DeSerializeSceneObjects(EventTreeSystem.DataSaveLoad data)
  {
    for (int savedObject = 0; savedObject < data.sceneObjects.Count; ++savedObject)
    {
      List<SceneObjectData> sceneObject = GameData.universeData.sectors[data.sceneObjects[savedObject].sectorID].GetSceneObject(SceneObject.Types.All);
      for (int sectorObject = 0; sectorObject < sceneObject.Count; ++sectorObject)
      {
        if (sceneObject[sectorObject].persistentID == data.sceneObjects[savedObject].persistantID)
        {
          if (sceneObject[sectorObject].type == SceneObject.Types.Gates)
            sceneObject[sectorObject].GateState = data.sceneObjects[savedObject].state;
          sceneObject[sectorObject].Visible = data.sceneObjects[savedObject].visible;
        }
      }
    }
  }

  /// <summary>
  /// Stores hull and shield hp, each room's hp in room order, cargo crate IDs, and the ammo of
  /// Ammo-type weapons in room then weapon order.
  /// </summary>
  private void SerializeShipStats(EventTreeSystem.DataSaveLoad data)
  {
    data.shipStats.hpHull = PlayerData.player.ownedShip.shipHealth.hp;
    data.shipStats.hpShield = PlayerData.player.ownedShip.shield.hp;
    for (int index = 0; index < PlayerData.player.ownedShip.shipGrid.rooms.Count; ++index)
      data.shipStats.hpRooms.Add(PlayerData.player.ownedShip.shipGrid.rooms[index].roomHealth.hp);
    List<Crate> inventory = PlayerData.player.ownedShip.getInventory();
    for (int index = 0; index < inventory.Count; ++index)
      data.shipStats.cargo.Add(inventory[index].ID);
    for (int room = 0; room < PlayerData.player.ownedShip.shipGrid.rooms.Count; ++room)
    {
      if (PlayerData.player.ownedShip.shipGrid.rooms[room].TypeOfShipObjectExists(Room.shipObjectType.Weapons))
      {
        for (int weapon = 0; weapon < PlayerData.player.ownedShip.shipGrid.rooms[room].GetFromShipObjects(Room.shipObjectType.Weapons).Count; ++weapon)
        {
          WeaponObject shipObject = PlayerData.player.ownedShip.shipGrid.rooms[room].GetFromShipObjects(Room.shipObjectType.Weapons)[weapon] as WeaponObject;
          if (shipObject.weapontype == WeaponType.Ammo)
            data.shipStats.ammo.Add(new EventTreeSystem.ShipStats.AmmoSave(shipObject.ammo, shipObject.ID));
        }
      }
    }
  }

  private void DeSerializeShipStats(EventTreeSystem.DataSaveLoad data)
  {
    // Room hp is restored by index, so the rebuilt grid must list its rooms in the same order as
    // when saved.
    PlayerData.player.ownedShip.shipHealth.hp = data.shipStats.hpHull;
    PlayerData.player.ownedShip.shield.hp = data.shipStats.hpShield;
    for (int index = 0; index < data.shipStats.hpRooms.Count; ++index)
      PlayerData.player.ownedShip.shipGrid.rooms[index].roomHealth.hp = data.shipStats.hpRooms[index];
    // Each cargo ID is turned into item data, a crate is taken from the pool for it and added to
    // the ship.
    for (int index = 0; index < data.shipStats.cargo.Count; ++index)
      PlayerData.player.ownedShip.AddItem(CratePool.instance.GetFromPool(GameData.itemData.GetItemData(data.shipStats.cargo[index])));
    // Weapons that already took a saved value. E.g. two ID 7 weapons saved with 10 and 4: the
    // first entry goes to the first weapon, the second skips it and goes to the second.
    List<WeaponObject> loadedAmmo = new List<WeaponObject>();
    for (int savedAmmo = 0; savedAmmo < data.shipStats.ammo.Count; ++savedAmmo)
    {
      bool placed = false;
      for (int room = 0; room < PlayerData.player.ownedShip.shipGrid.rooms.Count; ++room)
      {
        if (PlayerData.player.ownedShip.shipGrid.rooms[room].TypeOfShipObjectExists(Room.shipObjectType.Weapons))
        {
          for (int weapon = 0; weapon < PlayerData.player.ownedShip.shipGrid.rooms[room].GetFromShipObjects(Room.shipObjectType.Weapons).Count; ++weapon)
          {
            WeaponObject shipObject = PlayerData.player.ownedShip.shipGrid.rooms[room].GetFromShipObjects(Room.shipObjectType.Weapons)[weapon] as WeaponObject;
            // Each entry goes to the first weapon of its ID that has not taken one yet, in the
            // order the save walked them.
            if (!placed && shipObject.weapontype == WeaponType.Ammo && shipObject.ID == data.shipStats.ammo[savedAmmo].ID && !loadedAmmo.Contains(shipObject))
            {
              shipObject.ammo = data.shipStats.ammo[savedAmmo].amount;
              loadedAmmo.Add(shipObject);
              placed = true;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Every event tree is saved under its persistent ID, even with no active parts, holding the
  /// serialized form of each active part.
  /// </summary>
  private void SerializeEventTrees(EventTreeSystem.DataSaveLoad data)
  {
    for (int tree = 0; tree < GameData.eventTrees.Count; ++tree)
    {
      EventTreeSystem.EventTreeSave eventTreeSave = new EventTreeSystem.EventTreeSave();
      eventTreeSave.ID = GameData.eventTrees[tree].persistentID;
      for (int part = 0; part < GameData.eventTrees[tree].eventTreeParts.Count; ++part)
      {
        if (GameData.eventTrees[tree].eventTreeParts[part].isActive)
          eventTreeSave.currentActive.Add(GameData.eventTrees[tree].eventTreeParts[part].Serialize());
      }
      data.eventTrees.Add(eventTreeSave);
    }
  }

  private void DeSerializeEventTrees(EventTreeSystem.DataSaveLoad data)
  {
    for (int savedTree = 0; savedTree < data.eventTrees.Count; ++savedTree)
    {
      for (int tree = 0; tree < GameData.eventTrees.Count; ++tree)
      {
        if (data.eventTrees[savedTree].ID == GameData.eventTrees[tree].persistentID)
        {
          // All parts of a matched tree are deactivated first, then each saved active part is
          // found by ID and deserialized; saved parts missing from the tree are skipped, and trees
          // absent from the save are left as they are.
          for (int treePart = 0; treePart < GameData.eventTrees[tree].eventTreeParts.Count; ++treePart)
            GameData.eventTrees[tree].eventTreeParts[treePart].isActive = false;
          for (int activePart = 0; activePart < data.eventTrees[savedTree].currentActive.Count; ++activePart)
          {
            EventTreeSystem.EventTreePart part = GameData.eventTrees[tree].GetPart(data.eventTrees[savedTree].currentActive[activePart].ID);
            if (part != null)
              part.Deserialize(data.eventTrees[savedTree].currentActive[activePart]);
          }
        }
      }
    }
  }

  /// <summary>
  /// Only parts with a positive amount are saved, so a part at zero is absent from the file.
  /// </summary>
  private void SerializeParts(EventTreeSystem.DataSaveLoad data)
  {
    data.partsInventory.Clear();
    for (int index = 0; index < PlayerData.partsInventory.Count; ++index)
    {
      if (PlayerData.partsInventory[index].amount > 0)
        data.partsInventory.Add(PlayerData.partsInventory[index]);
    }
  }

  private void DeSerializeParts(EventTreeSystem.DataSaveLoad data)
  {
    // Amounts are zeroed only when the save lists at least one part; with an empty list the
    // current amounts stay as they are.
    for (int index = 0; index < data.partsInventory.Count; ++index)
    {
      for (int id = 0; id < PlayerData.partsInventory.Count; ++id)
        PlayerData.partsInventory[id].amount = 0;
    }
    // Each saved amount is copied to every current part with the same ID.
    for (int savedPart = 0; savedPart < data.partsInventory.Count; ++savedPart)
    {
      for (int part = 0; part < PlayerData.partsInventory.Count; ++part)
      {
        if (data.partsInventory[savedPart].ID == PlayerData.partsInventory[part].ID)
          PlayerData.partsInventory[part].amount = data.partsInventory[savedPart].amount;
      }
    }
  }

  /// <summary>
  /// Only unlocked templates are saved.
  /// </summary>
  private void SerializeTemplates(EventTreeSystem.DataSaveLoad data)
  {
    data.templatesInventory.Clear();
    for (int index = 0; index < PlayerData.templatesInventory.Count; ++index)
    {
      if (PlayerData.templatesInventory[index].unlocked)
        data.templatesInventory.Add(PlayerData.templatesInventory[index]);
    }
  }

  private void DeSerializeTemplates(EventTreeSystem.DataSaveLoad data)
  {
    // Unlocked and build flags of all templates are cleared only when the save lists at least one
    // template; matching templates then get the saved unlocked, build and ship stats values.
    for (int index = 0; index < data.templatesInventory.Count; ++index)
    {
      for (int id = 0; id < PlayerData.templatesInventory.Count; ++id)
      {
        PlayerData.templatesInventory[id].unlocked = false;
        PlayerData.templatesInventory[id].build = false;
      }
    }
    for (int savedTemplate = 0; savedTemplate < data.templatesInventory.Count; ++savedTemplate)
    {
      for (int template = 0; template < PlayerData.templatesInventory.Count; ++template)
      {
        if (data.templatesInventory[savedTemplate].ID == PlayerData.templatesInventory[template].ID)
        {
          PlayerData.templatesInventory[template].unlocked = data.templatesInventory[savedTemplate].unlocked;
          PlayerData.templatesInventory[template].build = data.templatesInventory[savedTemplate].build;
          PlayerData.templatesInventory[template].shipStats = data.templatesInventory[savedTemplate].shipStats;
        }
      }
    }
  }

  /// <summary>
  /// The tracked quest ID is written only when a quest is tracked. Quests are saved only with a
  /// positive persistent ID and when not a bounty, each with the state of all its objectives.
  /// </summary>
  private void SerializeQuests(EventTreeSystem.DataSaveLoad data)
  {
    data.quests.Clear();
    if (Journal.TrackedQuest != null)
      data.trackedQuest = Journal.TrackedQuest.persistentID;
    foreach (KeyValuePair<int, EventTreeSystem.Quest> activeQuest in PlayerData.activeQuests)
    {
      if (activeQuest.Value.persistentID > 0 && !activeQuest.Value.isBounty)
      {
        EventTreeSystem.QuestSave questSave = new EventTreeSystem.QuestSave();
        questSave.ID = activeQuest.Value.persistentID;
        questSave.completed = activeQuest.Value.completed;
        questSave.failed = activeQuest.Value.failed;
        questSave.isMainQuest = activeQuest.Value.isMainQuest;
        for (int index = 0; index < activeQuest.Value.objectives.Count; ++index)
        {
          EventTreeSystem.ObjectiveSave objectiveSave = new EventTreeSystem.ObjectiveSave();
          objectiveSave.ID = activeQuest.Value.objectives[index].persistentID;
          objectiveSave.completed = activeQuest.Value.objectives[index].completed;
          objectiveSave.failed = activeQuest.Value.objectives[index].failed;
          objectiveSave.isActive = activeQuest.Value.objectives[index].isActive;
          questSave.objectives.Add(objectiveSave);
        }
        data.quests.Add(questSave);
      }
    }
  }

  private void DeSerializeQuests(EventTreeSystem.DataSaveLoad data)
  {
    // Active quests are rebuilt from fresh clones of the GameData quests with saved state copied
    // on top, objectives matched by persistent ID; saved quests missing from GameData are logged
    // and skipped.
    PlayerData.activeQuests.Clear();
    for (int savedQuest = 0; savedQuest < data.quests.Count; ++savedQuest)
    {
      if (GameData.quests.ContainsKey(data.quests[savedQuest].ID))
      {
        EventTreeSystem.Quest quest = GameData.quests[data.quests[savedQuest].ID].Clone();
        quest.completed = data.quests[savedQuest].completed;
        quest.failed = data.quests[savedQuest].failed;
        quest.isMainQuest = data.quests[savedQuest].isMainQuest;
        for (int savedObjective = 0; savedObjective < data.quests[savedQuest].objectives.Count; ++savedObjective)
        {
          for (int objective = 0; objective < quest.objectives.Count; ++objective)
          {
            if (data.quests[savedQuest].objectives[savedObjective].ID == quest.objectives[objective].persistentID)
            {
              quest.objectives[objective].completed = data.quests[savedQuest].objectives[savedObjective].completed;
              quest.objectives[objective].failed = data.quests[savedQuest].objectives[savedObjective].failed;
              quest.objectives[objective].isActive = data.quests[savedQuest].objectives[savedObjective].isActive;
            }
          }
        }
        // The clone whose ID equals the saved tracked ID becomes the tracked quest.
        if (quest.persistentID == data.trackedQuest)
          Journal.TrackedQuest = quest;
        PlayerData.activeQuests.Add(quest.persistentID, quest);
      }
      else
        Debug.Log("Cant find Quest with ID: " + data.quests[savedQuest].ID);
    }
  }

  /// <summary>
  /// Only int conditions with a nonzero value and bool conditions that are true are saved; zero and
  /// false are never written.
  /// </summary>
  private void SerializeConditions(EventTreeSystem.DataSaveLoad data)
  {
    foreach (KeyValuePair<int, EventTreeSystem.EventTree.IntCondition> intCondition in GameData.intConditions)
    {
      if (intCondition.Value.value != 0)
        data.intCondition.Add(intCondition.Value);
    }
    foreach (KeyValuePair<int, EventTreeSystem.EventTree.Condition> condition in GameData.conditions)
    {
      if (condition.Value.conditionValue)
        data.conditions.Add(condition.Value);
    }
  }

  /// <summary>
  /// Only saved entries whose ID exists in GameData are applied; conditions absent from the save
  /// keep the value they have when this runs.
  /// </summary>
  private void DeSerializeConditions(EventTreeSystem.DataSaveLoad data)
  {
    for (int index = 0; index < data.intCondition.Count; ++index)
    {
      if (GameData.intConditions.ContainsKey(data.intCondition[index].persistentID))
        GameData.intConditions[data.intCondition[index].persistentID].value = data.intCondition[index].value;
    }
    for (int index = 0; index < data.conditions.Count; ++index)
    {
      if (GameData.conditions.ContainsKey(data.conditions[index].persistentID))
        GameData.conditions[data.conditions[index].persistentID].conditionValue = data.conditions[index].conditionValue;
    }
  }

  /// <summary>
  /// Only NPCs marked changed are saved, keyed by their float ID, with active, position, rotation
  /// and interactable state.
  /// </summary>
  private void SerializeNPCs(EventTreeSystem.DataSaveLoad data)
  {
    foreach (KeyValuePair<float, NPCScriptableObject> current in GameData.npcIDs)
    {
      if (current.Value.changed)
      {
        EventTreeSystem.NPCSave npcSave = new EventTreeSystem.NPCSave();
        npcSave.ID = current.Key;
        npcSave.active = current.Value.Active;
        npcSave.pos = (SerializableVector3) current.Value.Pos;
        npcSave.rot = current.Value.Rot;
        npcSave.interacteble = current.Value.Intractable;
        data.npcs.Add(npcSave);
      }
    }
  }

  /// <summary>
  /// Saved NPCs whose ID is not in GameData.npcIDs are skipped.
  /// </summary>
  private void DeSerializeNPCs(EventTreeSystem.DataSaveLoad data)
  {
    for (int index = 0; index < data.npcs.Count; ++index)
    {
      if (GameData.npcIDs.ContainsKey(data.npcs[index].ID))
      {
        GameData.npcIDs[data.npcs[index].ID].Active = data.npcs[index].active;
        GameData.npcIDs[data.npcs[index].ID].Intractable = data.npcs[index].interacteble;
        GameData.npcIDs[data.npcs[index].ID].Pos = (Vector3) data.npcs[index].pos;
        GameData.npcIDs[data.npcs[index].ID].Rot = data.npcs[index].rot;
      }
    }
  }

  /// <summary>
  /// Callback type for the Save overload that reports completion.
  /// </summary>
  public delegate void SaveComplete();
}
