/*
 * Drives the ship or station builder's part palette, stats panel and selection state. Every frame,
 * Update polls the tab toggles in mainToggles and the matching sub group in subGroup, and turns
 * the checked tab and part into the public selection fields. Part counts are copied from
 * PlayerData.partsInventory into each PartButtonBuilder in two cases: when the menu is enabled,
 * and when a BuilderGivePart or BuilderTakePart event fires. Those listeners are added in OnEnable
 * and removed in OnDisable. UpdateShipStats(Ship) stores the ship that Update, ToggleRoof and
 * UpdatePartAmount work on, and fills the stat sliders and summary text. mainToggles and subGroup
 * are parallel lists that share one tab index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EventTreeSystem;

public class ShipBuilderMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so one value is shared by every instance; OnEnable resets it to true each time the
    /// menu opens.
    /// </summary>
    public static bool showPointDefence = true;

    public GameObject togglePrefab;
    public GameObject boxPrefab;
    public GameObject categoryPrefab;
    public GameObject partBoxPrefab;
    public AudioSource buildFeedbackAudio;
    public AudioSource rotateFeedbackAudio;
    public AudioSource deleteFeedbackAudio;
    public Toggle deleteRoomToggle;
    public Transform MainParent;
    public Transform scrollViewPort;
    public ToggleGroup mainGroup;

    public List<Toggle> mainToggles = new List<Toggle>();
    public List<ToggleSubGroup> subGroup = new List<ToggleSubGroup>();
    public RoomBiomeType selectedBiome = RoomBiomeType.Engineering;
    public ShipPlaceableObjectType selectedPlaceableType = ShipPlaceableObjectType.Avionics;
    private string text;
    private Ship currentShip;

    public ShipLayout layout;
    public RepairUI repairUI;
    public Button buildShipButton;
    public Button exitButton;

    public Text tabName;
    public Text shipStats;
    public Text shipStatsNames;
    public bool isStationEditor;
    public int ownedShipValue;
    public Text wallet;
    public int walletInt;
    public bool canBuild;

    [System.Serializable]
    public class ShipInfoStats
    {
        public Slider slider1;
        public Slider slider2;
        public Text name;
        public Text stat;
    }

    public List<ShipInfoStats> shipInfoStats = new List<ShipInfoStats>();

    public List<CheckToggle> toggles = new List<CheckToggle>();

    /// <summary>
    /// Each entry hides the CheckToggle at the same index when true, so toggles needs at least as
    /// many entries as checks.
    /// </summary>
    public List<bool> checks = new List<bool>();

    public SaveLoadShip saveLoadShip;

    public Dropdown aiType;
    public Dropdown hullType;

    public bool reged;

    /// <summary>
    /// Index of the open tab, or -1 when no tab is on; used to index subGroup.
    /// </summary>
    public int currentMain;
    /// <summary>
    /// Index of the checked part in the open tab, or -1 when none is checked.
    /// </summary>
    public int currentSub;

    public BuildableTypes selectedBuildableType;
    public HullBiomeType selectedHull;
    public int selectedShipObjectID;

    public Transform checkTogglePrefab;
    public Transform checkListParent;

    public Dropdown hullsDropDown;
    /// <summary>
    /// Options are appended in shipHulls order, so a dropdown index equals a shipHulls index; that
    /// index is what OnHullSelected stores. Calling this twice would list every hull twice.
    /// </summary>
    public void InitHullsDropDown()
    {
        List<Dropdown.OptionData> datas = new List<Dropdown.OptionData>();

        for(int i = 0; i < ShipBuildController.instance.shipHulls.Count; i++)
        {
            datas.Add(new Dropdown.OptionData(ShipBuildController.instance.shipHulls[i].name, ShipBuildController.instance.shipHulls[i].icon));
        }
        hullsDropDown.AddOptions(datas);
    }



    void Start()
    {
        InitHullsDropDown();


        // content stays null when the viewport has no RectTransform, and Update then skips its
        // height check.
        if (scrollViewPort.GetComponent<RectTransform>())
        {
            content = scrollViewPort.GetComponent<RectTransform>();
        }
    }

    RectTransform content;

    void Update()
    {
        // Selection is polled here instead of through toggle callbacks, so it reacts in the frame
        // after a click.
        UpdateSelection();

        for (int i = 0; i < checks.Count; i++)
        {
            toggles[i].toggle.gameObject.SetActive(!checks[i]);
        }

        wallet.text = walletInt.ToString();

        if(content != null)
        {
            // A content height of zero or less is reset to 1000 so the scroll view keeps a usable
            // area.
            if (content.sizeDelta.y <= 0)
                content.sizeDelta = new Vector2(content.sizeDelta.x, 1000);
        }

        if(currentShip != null)
        {
            for(int i = 0; i < subGroup.Count; i++)
            {
                for(int t = 0; t < subGroup[i].toggles.Count; t++)
                {
                    // Power core and cockpit buttons are disabled once the current ship has one,
                    // and enabled again when it no longer does.
                    if(subGroup[i].toggles[t].isPowerCore && currentShip.hasPowerCore || subGroup[i].toggles[t].isCockPit && currentShip.hasCockpit)
                    {
                        subGroup[i].toggles[t].toggle.interactable = false;
                    }
                    else
                    {
                        subGroup[i].toggles[t].toggle.interactable = true;
                    }
                }
            }
        }
    }

    private BuildableTypes[] buildabletypes;
    private RoomBiomeType[] roombiometypes;

    /// <summary>
    /// Creates a box from boxPrefab under parent without keeping world position, pins it at
    /// anchored zero and returns its ToggleGroup.
    /// </summary>
    ToggleGroup CreateToggleSubBox(Transform parent)
    {
        GameObject box = Instantiate(boxPrefab);
        ToggleGroup boxGroup;
        boxGroup = box.GetComponent<ToggleGroup>();
        box.transform.SetParent(parent, false);
        box.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);

        return boxGroup;
    }

    private void UpdateSelection()
    {
        for (int i = 0; i < mainToggles.Count; i++)
        {
            // Shows only the sub group box of a checked tab; subGroup needs at least as many
            // entries as mainToggles.
            subGroup[i].box.SetActive(mainToggles[i].isOn);

            if (mainToggles[i].isOn)
            {
                if (i != currentMain)
                {
                    if(deleteRoomToggle != null)
                        deleteRoomToggle.isOn = false;

                    // Runs before currentMain is updated, so it clears the tab that is being left,
                    // not the new one.
                    DeselectCurrentSub();

                    currentMain = i;
                }

                for (int t = 0; t < subGroup[i].toggles.Count; t++)
                {
                    // Checking against currentSub means SetSelection runs once per new choice, not
                    // on every frame the toggle stays on.
                    if (subGroup[i].toggles[t].toggle.isOn && currentSub != t)
                    {
                        SetSelection(i, t);

                        if(deleteRoomToggle != null)
                            deleteRoomToggle.isOn = false;

                        currentSub = t;
                    }
                }

                if (!subGroup[i].toggleGroup.AnyTogglesOn())
                {
                    currentSub = -1;

                    // While the delete tool is on, its Tools selection is kept even though no part
                    // is checked.
                    if (deleteRoomToggle == null || !deleteRoomToggle.isOn)
                        selectedBuildableType = BuildableTypes.None;
                }
            }
        }

        // No tab on at all clears the title and the selection, so nothing can be placed.
        if (!mainGroup.AnyTogglesOn())
        {
            tabName.text = string.Empty;
            currentMain = -1;
            selectedBuildableType = BuildableTypes.None;
        }
    }

    public void OnHullSelected(int value)
    {
        // The index matches shipHulls order as built by InitHullsDropDown.
        PlayerData.selectedHull = value;

        ShipBuildController.instance.SetShipyardHullMaterials(PlayerData.selectedHull);

        
    }


    void OnEnable()
    {
        hullsDropDown.value = PlayerData.selectedHull;

        showPointDefence = true;

        // reged guards against adding the same listeners twice if OnEnable runs again before
        // OnDisable.
        if (!reged)
        {
            reged = true;
            GameEvents.AddListner(GameEvents.EventType.BuilderGivePart, UpdatePartAmount);
            GameEvents.AddListner(GameEvents.EventType.BuilderTakePart, UpdatePartAmount);
        }

        // This is the empty overload without a ship, so it leaves the stats panel as it was.
        UpdateShipStats();
        UpdatePartAmount();

        ShipBuildController.instance.SetShipyardHullMaterials(PlayerData.selectedHull);
        
    }

    void OnDisable()
    {
        if (reged)
        {
            reged = false;
            GameEvents.RemoveListner(GameEvents.EventType.BuilderGivePart, UpdatePartAmount);
            GameEvents.RemoveListner(GameEvents.EventType.BuilderTakePart, UpdatePartAmount);
        }
    }

    /// <summary>
    /// Rebuilds the ship layout UI, then copies inventory counts into every part button whose count
    /// has changed.
    /// </summary>
    public void UpdatePartAmount()
    {
        if(currentShip != null && currentShip.shipGrid != null)
        {
            Template template = PlayerData.GetTempalte(currentShip.shipGrid.TemplateID);
            if (template != null)
            {
                layout.shipHp = template.shipStats;
                layout.GenerateShipUi(currentShip, false);
            }
        }

        if (isStationEditor)
        {
            // In the station editor, an empty inventory is filled with 100 of every placeable
            // object, grouped by type. This only happens once, while the inventory is still empty.
            if (PlayerData.partsInventory.Count == 0)
            {
                foreach (KeyValuePair<ShipPlaceableObjectType, Dictionary<int, ShipObjectPlaceable>> brand in Assets.shipPlacebleObjects)
                {
                    foreach (KeyValuePair<int, ShipObjectPlaceable> objects in brand.Value)
                    {
                        PlayerData.partsInventory.Add(new Part(objects.Key, 100));
                    }
                }
            }
        }


        for (int i = 0; i < mainToggles.Count; i++)
        {
            for (int t = 0; t < subGroup[i].toggles.Count; t++)
            {
                for (int d = 0; d < PlayerData.partsInventory.Count; d++)
                {
                    // Only changed counts are rewritten, so labels and visibility stay untouched
                    // when nothing differs. If the inventory lists an ID twice with different
                    // counts, the later entry wins.
                    if (subGroup[i].toggles[t].id == PlayerData.partsInventory[d].ID && subGroup[i].toggles[t].amount != PlayerData.partsInventory[d].amount)
                    {
                        subGroup[i].toggles[t].amount = PlayerData.partsInventory[d].amount;
                        subGroup[i].toggles[t].text.text = "X " + subGroup[i].toggles[t].amount;
                        // With PartButtonBuilder's override, a count of 0 hides and unchecks the
                        // button.
                        subGroup[i].toggles[t].SetColor();
                    }
                }
            }
        }
    }



    /// <summary>
    /// Regenerates the layout UI for the given ship without making it currentShip.
    /// </summary>
    public void Init(Ship ship)
    {
        Template template = PlayerData.GetTempalte(ship.shipGrid.TemplateID);
        if (template != null)
        {
            layout.shipHp = template.shipStats;
            layout.GenerateShipUi(ship, false);
        }
    }

    public void UpdateShipStats(Ship ship)
    {
        // A null ship or a ship without a class leaves every field and display unchanged.
        if (ship == null || ship.shipClass == null)
        {
            return;
        }

        currentShip = ship;

        if (repairUI != null)
        {
            // The repair amount is reset to 100 only when a different ship arrives, so repeated
            // updates keep the player's setting.
            if(repairUI.currentShip != ship)
            {
                repairUI.currentShip = ship;
                repairUI.amount.value = 100;
                repairUI.OnValueChange(100);
            }
        }

        ShipBasic.Stats stat = ship.GetStats(true);

        if (shipInfoStats.Count > 0)
        {
            float sacle1 = 1;
            float sacle2 = 0;
            // When use exceeds capacity, the bar is split into a capacity part and an overflow
            // part in proportion. For example, power 100 and used 150 give an overflow share of
            // 50/150 = 1/3. The two widths are then about 133 and 67 out of 200.
            if (Mathf.Abs(stat.usedPower) > stat.power)
            {
                sacle2 = (float)(Mathf.Abs(stat.usedPower) - stat.power) / (float)((float)stat.power + (float)(Mathf.Abs(stat.usedPower) - stat.power));
                sacle1 = 1 - sacle2;
            }

            // Each maximum is set before its value, since a slider clamps its value to the current
            // maximum.
            shipInfoStats[0].slider1.maxValue = stat.power;
            shipInfoStats[0].slider1.value = Mathf.Abs(stat.usedPower);
            ((RectTransform)shipInfoStats[0].slider1.transform).SetWidth(Mathf.Clamp(200 * sacle1, 3, 197));

            // Without overflow, this maximum and value are zero or negative. The overflow bar's
            // width is then 0.
            shipInfoStats[0].slider2.maxValue = Mathf.Abs(stat.usedPower) - stat.power;
            shipInfoStats[0].slider2.value = Mathf.Abs(stat.usedPower) - stat.power;
            ((RectTransform)shipInfoStats[0].slider2.transform).SetWidth(Mathf.Clamp(200 * sacle2, 0, 197));

            shipInfoStats[0].stat.text = Mathf.Abs(stat.usedPower) + "\\" + stat.power;

            sacle1 = 1;
            sacle2 = 0;
            if (Mathf.Abs(stat.usedFuel) > stat.fuel)
            {
                sacle2 = (float)(Mathf.Abs(stat.usedFuel) - stat.fuel) / (float)((float)stat.fuel + (float)(Mathf.Abs(stat.usedFuel) - stat.fuel));
                sacle1 = 1 - sacle2;
            }

            shipInfoStats[1].slider1.maxValue = stat.fuel;
            shipInfoStats[1].slider1.value = Mathf.Abs(stat.usedFuel);
            ((RectTransform)shipInfoStats[1].slider1.transform).SetWidth(Mathf.Clamp(200 * sacle1, 3, 197));

            shipInfoStats[1].slider2.maxValue = Mathf.Abs(stat.usedFuel) - stat.fuel;
            shipInfoStats[1].slider2.value = Mathf.Abs(stat.usedFuel) - stat.fuel;
            ((RectTransform)shipInfoStats[1].slider2.transform).SetWidth(Mathf.Clamp(200 * sacle2, 0, 197));

            shipInfoStats[1].stat.text = Mathf.Abs(stat.usedFuel) + "\\" + stat.fuel;

            sacle1 = 1;
            sacle2 = 0;
            if (ship.usedCombatSlots > ship.combatSlots)
            {
                sacle2 = (float)(ship.usedCombatSlots - ship.combatSlots) / (float)((float)ship.combatSlots + (float)(ship.usedCombatSlots - ship.combatSlots));
                sacle1 = 1 - sacle2;
            }

            shipInfoStats[2].slider1.maxValue = ship.combatSlots;
            shipInfoStats[2].slider1.value = ship.usedCombatSlots;
            ((RectTransform)shipInfoStats[2].slider1.transform).SetWidth(Mathf.Clamp(200 * sacle1, 3, 197));

            shipInfoStats[2].slider2.maxValue = (ship.usedCombatSlots - ship.combatSlots);
            shipInfoStats[2].slider2.value = (ship.usedCombatSlots - ship.combatSlots);
            ((RectTransform)shipInfoStats[2].slider2.transform).SetWidth(Mathf.Clamp(200 * sacle2, 0, 197));

            shipInfoStats[2].stat.text = ship.usedCombatSlots + "\\" + ship.combatSlots;

            // Speed divided by acceleration (thrust over mass). When speed and thrust are both
            // zero the result is 0/0, which is NaN and is replaced with 1000.
            float mtt = (stat.topSpeed * 0.01f) / ((float)stat.mainThrust / (float)stat.mass);
            if (float.IsNaN(mtt))
                mtt = 1000;

            shipInfoStats[3].slider1.value = mtt;
            // The second slider gets the negated value, so the same quantity also drives a slider
            // with a mirrored range.
            shipInfoStats[3].slider2.value = -mtt;

            float absRot = Mathf.Abs(stat.reverseTopSpeed) * 0.01f;
            float absThrust = Mathf.Abs(stat.reverseThrust);
            // Reverse speed and thrust are made positive first, so a negative reverse stat still
            // gives a positive ratio.
            float rtt = absRot / ((float)absThrust / (float)stat.mass);
            if (float.IsNaN(rtt))
                rtt = 1000;

            shipInfoStats[4].slider1.value = rtt;
            shipInfoStats[4].slider2.value = -rtt;

            float strt = (stat.sideTopSpeed * 0.01f) / ((float)stat.sideThrust / (float)stat.mass);
            if (float.IsNaN(strt))
                strt = 1000;

            shipInfoStats[5].slider1.value = strt;
            shipInfoStats[5].slider2.value = -strt;

            // Torque over mass is shown as 1 - ctt on a slider ranging 0.8..0.9, and as ctt - 1 on
            // one ranging -0.8..-0.5. Slider clamping means ctt = 0.15 gives 0.85 on the first and
            // the -0.8 limit on the second.
            float ctt = ((float)stat.torqueThrust / (float)stat.mass);
            shipInfoStats[6].slider1.minValue = 0.8f;
            shipInfoStats[6].slider1.maxValue = 0.9f;
            shipInfoStats[6].slider1.value = -(ctt - 1.0f);
            shipInfoStats[6].slider2.minValue = -0.8f;
            shipInfoStats[6].slider2.maxValue = -0.5f;
            shipInfoStats[6].slider2.value = ctt - 1.0f;
        }

        text = string.Empty;

        text += string.Empty;
        // One value per line, in a fixed order; inserting or moving a line shifts every value
        // after it.
        text += ship.shipClass.name;
        text += "\n" + ship.stats.tiles;
        text += "\n" + stat.mass;
        text += "\n" + ship.CalculateChallangeRating(ShipClasses.StatModType.DPS);
        text += "\n" + ship.CalculateChallangeRating(ShipClasses.StatModType.Shield);
        // The final rating is the mean of the DPS and shield ratings.
        text += "\n" + ((ship.CalculateChallangeRating(ShipClasses.StatModType.DPS) + ship.CalculateChallangeRating(ShipClasses.StatModType.Shield)) / 2);
        // Speeds are shown multiplied by 10, and reverse speed is shown as a positive number.
        text += "\n" + stat.topSpeed * 10;
        text += "\n" + Mathf.Abs(stat.reverseTopSpeed) * 10;
        text += "\n" + stat.sideTopSpeed * 10;
        text += "\n" + stat.topCruiseSpeed * 10;
        text += "\n" + ship.heatDissipation;

        shipStats.text = text;

        // The build button mirrors whatever canBuild holds at the time of this call.
        buildShipButton.interactable = canBuild;
    }

    public void UpdateShipStats()
    {
    }

    public void ToggleRoof(bool value)
    {
        if (currentShip != null)
        {
            // On shows the roof using the outside occlusion state; off uses the character-inside
            // state.
            if (value)
                currentShip.ToggleRoof(Station.StationOclusionState.Outside);
            else
                currentShip.ToggleRoof(Station.StationOclusionState.CharacterInside);
        }
    }

    public void TogglePointDefence(bool value)
    {
        showPointDefence = value;
    }

    /// <summary>
    /// Turning the tool on unchecks the open tab's parts and selects Tools through SetSelection's
    /// index 6; turning it off clears the selection.
    /// </summary>
    public void DeleteRoomTool(bool value)
    {
        if(value)
        {
            if (currentMain >= 0)
                subGroup[currentMain].toggleGroup.SetAllTogglesOff();

            SetSelection(6, 0);
        }
        else
        {
            selectedBuildableType = BuildableTypes.None;
        }
    }

    /// <summary>
    /// Maps a tab index to its title; indices without a case leave the title unchanged.
    /// </summary>
    void SetTabName(int index)
    {
        switch (index)
        {
            case 0:
                tabName.text = "Structure";
                break;
            case 1:
                tabName.text = "Maneuvre";
                break;
            case 2:
                tabName.text = "Avionics";
                break;
            case 3:
                tabName.text = "Combat";
                break;
            case 4:
                tabName.text = "Auxiliary";
                break;
            case 6:
                tabName.text = "Deleting Room Tool";
                break;

        }
    }

    /// <summary>
    /// Tab 0 is rooms or avionics, tab 1 combat, tab 2 auxiliary, and 6 the tools selection. Any
    /// other index leaves the current selection unchanged.
    /// </summary>
    void SetSelection(int mainIndex, int subIndex)
    {
        switch (mainIndex)
        {
            case -1:
                selectedBuildableType = BuildableTypes.None;
                break;
            case 0:
                // In the station editor, the first two parts of tab 0 are rooms, and their sub
                // index is cast directly to RoomBiomeType.
                if (subIndex < 2 && isStationEditor)
                {
                    selectedBuildableType = BuildableTypes.Rooms;
                    selectedBiome = (RoomBiomeType)subIndex;
                }
                else
                {
                    selectedBuildableType = BuildableTypes.Avionics;
                    selectedPlaceableType = ShipPlaceableObjectType.Avionics;
                    selectedShipObjectID = subGroup[mainIndex].toggles[subIndex].id;
                }
                break;
            case 1:
                selectedBuildableType = BuildableTypes.Combat;
                selectedPlaceableType = ShipPlaceableObjectType.Combat;
                selectedShipObjectID = subGroup[mainIndex].toggles[subIndex].id;
                break;
            case 2:
                selectedBuildableType = BuildableTypes.Auxiliary;
                selectedPlaceableType = ShipPlaceableObjectType.Auxiliary;
                selectedShipObjectID = subGroup[mainIndex].toggles[subIndex].id;
                break;
            case 6:
                selectedBuildableType = BuildableTypes.Tools;
                break;
                
        }
    }

    public void DeselectCurrentSub()
    {
        // With no open tab there is nothing to clear, so the delete tool toggle is also left
        // alone.
        if (currentMain >= 0)
        {
            subGroup[currentMain].toggleGroup.SetAllTogglesOff();
            if (deleteRoomToggle != null)
                deleteRoomToggle.isOn = false;
        }
    }

    /// <summary>
    /// Requires currentMain to be 0 or more; with -1 the list access throws.
    /// </summary>
    public bool AnyTogglesOn()
    {
        return subGroup[currentMain].toggleGroup.AnyTogglesOn();
    }
}

/// <summary>
/// Ties one tab's box, its ToggleGroup and its part buttons together.
/// </summary>
[System.Serializable]
public class ToggleSubGroup
{
    public GameObject box;
    public ToggleGroup toggleGroup;
    public List<PartButtonBuilder> toggles = new List<PartButtonBuilder>();

    public ToggleSubGroup(ToggleGroup toggleGroup)
    {
        this.toggleGroup = toggleGroup;
        // The box is the ToggleGroup's own GameObject, so showing or hiding the box also shows or
        // hides the group.
        box = toggleGroup.gameObject;
    }

    public void AddToggle(PartButtonBuilder t)
    {
        toggles.Add(t);
        // Joining the group lets Unity keep at most one part checked in this tab.
        t.toggle.group = toggleGroup;
    }

    public void ToggleAll(bool value)
    {
        // Parts are unchecked only when hiding the box; showing it restores no earlier choice.
        if (!value)
            toggleGroup.SetAllTogglesOff();

        box.SetActive(value);
    }
}
