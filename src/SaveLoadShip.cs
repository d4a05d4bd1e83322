/*
 * Drives the ship builder's save and load screen: it picks a folder, lists its XML files as
 * toggles and saves the ShipGrid through XmlParser. Loading a design or a template refunds the
 * current parts, clears and destroys the current ship, and queues a build order. That order's
 * callback, BuildShipComplete, wires the new ship into the builder and its menus. The static
 * LoadShip coroutines run a LoadXMLShip job and poll it until it is done. They then rebuild the
 * grid, tiles and parts before passing the ship to their callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SaveLoadShip : MonoBehaviour
{
    public RectTransform contentLoadScreen;
    public ToggleGroup toggleGroep;
    public GameObject togglePrefab;
    public Button saveButton;
    public Button saveAsButton;
    public Button saveAs2Button;
    public Button loadButton;
    /// <summary>
    /// Folder used by save, quick save, listing and LoadShip. SwitchPath sets it, and SaveShipAs
    /// forces it to player ships.
    /// </summary>
    GenericPaths currentPath = GenericPaths.PlayerShipData;
    public string fileName;
    public GameObject saveOverride;
    public InputField saveText;
    public Ship ship;
    public ShipBuilder shipBuilder;
    /// <summary>
    /// Template ID stamped onto the next ship BuildShipComplete receives. LoadTemplate or the
    /// loaded design sets it.
    /// </summary>
    int templateID = 0;

    public Templates templates;

    /// <summary>
    /// 0, 1 and 2 pick the player ship, station and AI ship folders; any other value leaves the
    /// folder unchanged.
    /// </summary>
    public void SwitchPath(int i) 
    {
        switch (i)
        {
            case 0:
                currentPath = GenericPaths.PlayerShipData;
                break;
            case 1:
                currentPath = GenericPaths.StationData;
                break;               
            case 2:
                currentPath = GenericPaths.AIShipData;
                break;
        }
    }

    public void SubmitFileName(string value) 
    {
        fileName = value;
        // The Save As confirmation is clickable only with a non-empty name.
        saveAs2Button.interactable = !string.IsNullOrEmpty(fileName);
    }

    public void SaveShipAs() 
    {
        // If the name is already taken, only the override prompt is shown and nothing is written.
        currentPath = GenericPaths.PlayerShipData;
        if (GamePath.FileExsits(GamePath.GetGenericPath(currentPath), "*.xml", fileName))
        {
            saveOverride.SetActive(true);
        }
        else 
        {
            ToggleUI(true);
            // The save name is set first because the file path is built from it.
            ship.shipGrid.saveName = fileName;            
            ship.shipGrid.CleanShipData();
            XmlParser.SaveData<ShipGrid>(ship.shipGrid, GamePath.GetGenericPath(currentPath, ship.shipGrid.saveName));
        }
    }

    /// <summary>
    /// Writes under fileName in currentPath without the existence check SaveShipAs makes.
    /// </summary>
    public void SaveShip() 
    {        
        ship.shipGrid.saveName = fileName;
        ship.shipGrid.CleanShipData();
        XmlParser.SaveData<ShipGrid>(ship.shipGrid, GamePath.GetGenericPath(currentPath, ship.shipGrid.saveName));                            
    }

    /// <summary>
    /// Saves under the grid's existing saveName instead of fileName.
    /// </summary>
    public void QuickSaveShip()
    {        
        ship.shipGrid.CleanShipData();
        XmlParser.SaveData<ShipGrid>(ship.shipGrid, GamePath.GetGenericPath(currentPath, ship.shipGrid.saveName));
    }

    /// <summary>
    /// Returns the bare file names of the folder's XML files, converted in place. Returns null when
    /// GetFilesInFolder does.
    /// </summary>
    public static string[] LoadShipPathData(GenericPaths path)
    {
        string[] dataPath = GamePath.GetFilesInFolder(GamePath.GetGenericPath(path), "*.xml");
        if (dataPath != null)
        {
            for (int i = 0; i < dataPath.Length; i++)
            {
                dataPath[i] = GamePath.GetFileName(dataPath[i]);
            }
        }
        return dataPath;
    }

    public void LoadShipPathData() 
    {
        //delete allready made toggles
        for (int i = 0; i < contentLoadScreen.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same while this
            // loop runs.
            Destroy(contentLoadScreen.GetChild(i).gameObject);
        }

        //create new ones
        string[] dataPath = GamePath.GetFilesInFolder(GamePath.GetGenericPath(currentPath), "*.xml");
        for (int i = 0; i < dataPath.Length; i++)
        {
            // One toggle per file, labelled with its name and joined to the shared toggle group.
            GameObject go = Instantiate(togglePrefab);
            Toggle toggle = go.GetComponent<Toggle>();
            toggle.group = toggleGroep;
            Text text = go.GetComponentInChildren<Text>();
            text.text = GamePath.GetFileName(dataPath[i]);
            go.transform.SetParent(contentLoadScreen, false);
        }
    }

    public void ToggleUI(bool value) 
    {
        // Enables or disables this component along with the buttons.
        enabled = value;
        saveAsButton.interactable = value;
        loadButton.interactable = value;
        // saveButton follows value only when its current state already matches whether the grid
        // has a save name.
        if( saveButton != null && saveButton.interactable == !string.IsNullOrEmpty(ship.shipGrid.saveName))
        {
            saveButton.interactable = value;
        }        
    }


    public void RefundParts() 
    {
        //check and clean null refs on list
        ship.shipGrid.shipObjects.RemoveAll(item => item == null);
        // Order matters: this pass dereferences each item, so null entries must be removed first.
        ship.shipGrid.shipObjects.RemoveAll(item => item.shipObject == null);

        for (int i = 0; i < ship.shipGrid.shipObjects.Count; i++)
        {
            // One unit of each part's ID is given back to the player.
            PlayerData.GivePart(ship.shipGrid.shipObjects[i].ID, 1);
        }
    }

    public void LoadShip()
    {
        // The refund runs before ClearShip and Destroy, while the part list is still reachable
        // through ship.
        RefundParts();

        ship.shipGrid.ClearShip();
        Destroy(ship.gameObject);        

        Toggle t = toggleGroep.GetActive();
        // The selected toggle's label is the file name to load, and it is also shown in the save
        // field.
        string name = t.GetComponentInChildren<Text>().text;
        saveText.text = name;

        // The design keeps the template ID it was saved with.
        ShipBuildController.buildOrders.Add
            (new ShipBuildController.ShipBuildOrderLoad
            (name, currentPath, x => { templateID = x.shipGrid.TemplateID; BuildShipComplete(x); }));
    }

    //loads up a template
    public void LoadTemplate() 
    {
        // The repair slider is reset to 0 before the old ship is removed.
        shipBuilder.shipBuilderMenu.repairUI.amount.value = 0;
        shipBuilder.shipBuilderMenu.repairUI.OnValueChange(0);

        //if the ship is not already buildable, then charge for the ship price
        if (!PlayerData.GetTempalte(templates.templateInfo.ID).build)
        {
            PlayerData.TakeMoney(Assets.shipTemplates[templates.templateInfo.ID].cost);
            PlayerData.ToggleTemplateBuild(templates.templateInfo.ID, true);
        }

        RefundParts();

        ship.shipGrid.ClearShip();
        Destroy(ship.gameObject);

        // Set before queueing so BuildShipComplete stamps this template onto the new ship.
        templateID = templates.templateInfo.ID;

        ShipBuildController.buildOrders.Add(
            new ShipBuildController.ShipBuildOrderTemplateLoad(
                Assets.shipTemplates[templates.templateInfo.ID].text.text, BuildShipComplete));
    }

    /// <summary>
    /// Callback for every build order queued here: it adopts the new ship, stamps templateID and
    /// syncs the builder menus to the ship's pilot and hull types.
    /// </summary>
    public void BuildShipComplete(Ship ship)
    {
        this.ship = ship;
        ShipBuilder.currentShip = ship;
        if (ShipBuilder.hanger != null)
        {
            ShipBuilder.hanger.shipTemplateID = templateID;
        }
        ship.shipGrid.TemplateID = templateID;

        //if no savename is here then save ability is disabled, this will solve a save issue
        if (saveButton != null)
        {
            saveButton.interactable = !string.IsNullOrEmpty(ship.shipGrid.saveName);
        }

        shipBuilder.shipBuilderMenu.Init(ship);  
        if (shipBuilder.shipBuilderMenu.aiType != null) 
        {
            shipBuilder.shipBuilderMenu.aiType.value = (int)ship.shipGrid.pilotType;
            shipBuilder.shipBuilderMenu.aiType.RefreshShownValue();
        }
        if (shipBuilder.shipBuilderMenu.hullType != null)
        {
            shipBuilder.shipBuilderMenu.hullType.value = (int)ship.shipGrid.hullBiomeType;
            shipBuilder.shipBuilderMenu.hullType.RefreshShownValue();
        } 
        //this will bring the ship down to 50 percent since theres no shipbuildble directly assigned to the ship
        GameEvents.InvokeGameEvent(GameEvents.EventType.BuilderTakePart);
        // Repair is set back to 100 after the event.
        shipBuilder.shipBuilderMenu.repairUI.amount.value = 100;
        shipBuilder.shipBuilderMenu.repairUI.OnValueChange(100);
        
    }

    //this is a function for incoming ships (also currently used by shipbuilder admin)
    public static IEnumerator LoadShip(string shipName, GenericPaths path, bool takeParts, Ship ship, System.Action<Ship> shipOut) 
    {
        // Both LoadShip overloads share the static job. WaitWhile resumes once job.Update returns
        // true.
        job = new LoadXMLShip();
        job.path = GamePath.GetGenericPath(path, shipName);
        job.fromFile = true;
        job.Start();
        yield return new WaitWhile(()=> !job.Update());
        ship.shipGrid = job.shipGrid;
        job = null;

        ship.shipGrid.parentShip = ship;
        // The ship stays inactive while its grid is rebuilt; its size comes from the two
        // dimensions of the tile array.
        ship.gameObject.SetActive(false);
        ship.shipGrid.parentShip.shipSizeX = ship.shipGrid.tiles.GetLength(0);
        ship.shipGrid.parentShip.shipSizeZ = ship.shipGrid.tiles.GetLength(1);
        ship.shipGrid.ReInit();
        yield return ship.shipGrid.ReloadTiles();
        yield return ship.shipGrid.ReloadShipObjects(takeParts);
        shipOut.Invoke(ship);
    }

    //used by player ships, cargoshipsmanager, colonymanager to load ships
    public static IEnumerator LoadShip(string data, bool takeParts, Ship ship, System.Action<Ship> shipOut)
    {
        // Here data is XML text, not a file name. The ship's current grid is cleaned and cleared
        // before it is replaced.
        ship.shipGrid.CleanShipData();
        ship.shipGrid.ClearShip();
        job = new LoadXMLShip();
        job.path = data;
        job.fromFile = false;
        job.Start();
        yield return new WaitWhile(() => !job.Update());
        ship.shipGrid = job.shipGrid;
        job = null;

        ship.shipGrid.parentShip = ship;
        ship.gameObject.SetActive(false);
        ship.shipGrid.parentShip.shipSizeX = ship.shipGrid.tiles.GetLength(0);
        ship.shipGrid.parentShip.shipSizeZ = ship.shipGrid.tiles.GetLength(1);
        ship.shipGrid.ReInit();
        yield return ship.shipGrid.ReloadTiles();
        yield return ship.shipGrid.ReloadShipObjects(takeParts);        
        shipOut.Invoke(ship);
    }

    static LoadXMLShip job;
}

public class LoadXMLShip : ThreadedJob
{
    public ShipGrid shipGrid;
    public string path;
    public bool fromFile = false;

    /// <summary>
    /// fromFile chooses between loading path as a file and deserializing path as XML text.
    /// </summary>
    protected override void ThreadFunction()
    {
        if (fromFile)
        {
            shipGrid = XmlParser.LoadData<ShipGrid>(path, false);
        }
        else
        {
            shipGrid = XmlParser.DeSerializeData<ShipGrid>(path);
        }
    }

    protected override void OnFinished()
    {
        
    }
}
