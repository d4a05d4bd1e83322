/*
 * Drives the player's cockpit HUD each frame from currentShip. It switches the combat and coms
 * panels by the player's mode, mirrors weapon-group cooldowns, heat and ammo, fills the speed
 * gauges and a rolling speed-history graph, and aims direction arrows at mission, custom and
 * sensor targets. The sensor list is rebuilt by UpdateSignaturesList, which Update hands to the
 * ship's sensor as a callback; it pools signature toggles and records the selection in
 * selectedTarget, selectedSensorToggle and targetShip. UpdateRooms and UpdateTargetArrows then
 * read that shared selection state. InitCurrentShip must run once currentShip is set, so
 * weapon-group toggles exist before Update starts mirroring them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// currentShip must be set before the first Update. UpdateSpeed, UpdateTargetArrows and
/// UpdateIndicators all read it without a null check.
/// </summary>
public class PlayerShipUI : MonoBehaviour
{
    public RectTransform canvasRect;
    public GameObject combatUI;
    public GameObject navigationUI;
    public GameObject comsUI;
    public GameObject CombatButton;
    public GameObject CruiseButton;
    /// <summary>
    /// The ship whose data every panel reflects. It is hidden from the inspector, and no code in
    /// this class assigns it.
    /// </summary>
    [HideInInspector]
    public Ship currentShip;

    /// <summary>
    /// The drag rectangle is shown by StartDrawSelection, resized by DrawSelection, and hidden at
    /// Start and by StopDrawing.
    /// </summary>
    [Header("SelectionBox")]
    public Image selectionGraphic;

    #region Speed
    [Header("CruiseSpeed")]
    public Text CruiseLoadText;

    [Header("SpeedoMeter")]
    public Text speedoMeter;
    public Text thrustoMeter;
    public Slider speedSlider;
    public Slider thrustSlider;
    /// <summary>
    /// This slider shows the ship's cruiseModeSpeedMin on the same fixed 0 to 140 scale as the
    /// speed sliders, so its marker lines up with the current speed.
    /// </summary>
    public Slider cruiseSpeedMinSlider;

    [Header("Ship Layout")]
    public ShipLayout playerShipLayout;
    public ShipLayout targetShipLayout;

    /// <summary>
    /// timeBetweenNewLog is both the first delay and the repeat interval, in seconds, for
    /// updateSpeedHistory.
    /// </summary>
    [Header("Other")]
    public float timeBetweenNewLog;
    /// <summary>
    /// Each child of graph that has a Slider becomes one bar of the speed history. Children without
    /// a Slider are skipped.
    /// </summary>
    public Transform graph;
    public Text targetSpeedoMeter;
    public Color standardSpeedColor;
    public Color boostingSpeedColor;
    public Color cruiseSpeedColor;
    #endregion Speed

    #region GearBox
    [Header("Defense")]
    public Text turretAmmo;
    public Image turretAmmoIcon;
    /// <summary>
    /// ammo holds the running sum for one weapon group at a time. It is reset to 0 for each group
    /// in UpdateWeaponGroups.
    /// </summary>
    private int ammo;
    /// <summary>
    /// This is the smoothed value shown in turretAmmo. It is lerped toward currentShip.defenceAmmo
    /// each frame rather than jumping to it.
    /// </summary>
    private float ammoAmount;

    public GameObject turretsWindow;
    #endregion GearBox

    #region Radar
    [HideInInspector]
    public ShipBasic targetShip;

    /// <summary>
    /// This is the sensor target whose toggle is on, as found by the second pass of
    /// UpdateSignaturesList. It is null when no toggle is selected.
    /// </summary>
    private ShipTarget selectedTarget;

    private bool menuIsactive;
    /// <summary>
    /// This index into activeSensorToggles points at the selected toggle. UpdateRooms checks that
    /// it is still in range before reading that toggle's icon.
    /// </summary>
    private int selectedSensorToggle;

    [Header("Sensors")]
    public Transform sensorContent;
    public ToggleGroup toggleGroup;
    public Transform signatureTogglePrefab;
    #endregion Radar

    #region Resources
    [Header("Resources")]
    public Slider heatSlider;
    public Image heatSliderImage;
    public GameObject fuel;
    public Slider fuelSlider;
    public Image fuelsSliderImage;
    public Color normalBoost;
    public Color pulseRecharge;
    public Color pulseReady;
    #endregion Resources

    #region WeaponGroups
    public Image coolDownPrefab;

        [Header("Weapon Groups")]
    public Toggle weaponGroepPrefab;
    public RectTransform weaponGroupWindow;
    public ToggleGroup weaponGroup;

    /// <summary>
    /// After the Reverse in Start, index 0 is the last child of graph and holds the newest sample.
    /// </summary>
    private List<Slider> graphSliders = new List<Slider>();
    /// <summary>
    /// These toggles are matched by index to currentShip.shipGrid.weaponGroups. The list only
    /// grows, and entries past the ship's group count are hidden rather than destroyed.
    /// </summary>
    private List<WeaponGroupToggle> weaponGroups = new List<WeaponGroupToggle>();
    #endregion WeaponGroups

    #region Arrow
    [Header("Arrow")]
    public RadarArrow arrowPrefab;

    private Vector3 arrowDir;

    /// <summary>
    /// When this is nonzero, the next UpdateSignaturesList call switches on the toggle whose id
    /// equals it and then resets it to 0.
    /// </summary>
    public float newTargetID;
    /// <summary>
    /// This is the persistentID of the selected target. Every path that clears the selection sets
    /// it back to 0.
    /// </summary>
    public float selectedTargetID;
    /// <summary>
    /// currentColor is applied to the fill of every history bar each time a sample is taken.
    /// </summary>
    [HideInInspector]
    public Color currentColor;

    private List<RadarArrow> arrows = new List<RadarArrow>();

    [Header("Waypoint Text")]
    public Text missionText;
    public GameObject missionTextObject;
    public Text customText;
    public GameObject customTextObject;

    #endregion Arrow

    public Vector3 indicatorScale;

    #region ShipMode
    public Image[] shipModeIcons;
    #endregion ShipMode

    #region Hail
    /// <summary>
    /// UpdateRooms rebuilds this every frame while a target is selected, so it calls that target's
    /// OnHail.
    /// </summary>
    private ShipDialogUI.OnHailDelegate onHailDelegate;
    #endregion Hail

    /// <summary>
    /// This is the smoothing rate for the fuel slider and the ammo text. With lerpsSpeed 1 at 60
    /// fps, each frame closes about 1/60 of the remaining gap.
    /// </summary>
    public float lerpsSpeed = 1;

    /// <summary>
    /// This is the screen position where the current selection drag started. DrawSelection pins one
    /// corner of the rectangle there.
    /// </summary>
    private Vector3 startScreenPos;

    #region Waypoint
    [Header("Crate Indicators")]
    public Transform indicatorGroup;
    #endregion Waypoint
    #region Toggles
    /// <summary>
    /// Each active toggle's id matches the persistentID of a sensor target. Toggles leave this list
    /// only through SetSensorToggle, which moves them to the pool.
    /// </summary>
    public List<SignatureGraphic> activeSensorToggles = new List<SignatureGraphic>();
    /// <summary>
    /// These are hidden toggles waiting to be reused. GetSensorToggle takes from here before it
    /// instantiates a new one.
    /// </summary>
    public List<SignatureGraphic> poolSensorToggles = new List<SignatureGraphic>();
    #endregion Toggles

    #region Scale

    public float minimumValue = 30;
    /// <summary>
    /// The small scale and position are used in combat mode and for hostile arrows; the large ones
    /// are used otherwise and for the selected target. Scale is multiplied by (1 +
    /// CameraController.camLerpPos), and position by shipSizeZ * 3.
    /// </summary>
    public Vector3 smallArrowScale = new Vector3(10, 10, 10);
    public Vector3 largeArrowScale = new Vector3(20, 20, 20);

    /// <summary>
    /// With the default (0, 0, 1) and a shipSizeZ of 10, the arrow child sits 30 units along the
    /// arrow's local forward axis.
    /// </summary>
    public Vector3 smallArrowPos = new Vector3(0, 0, 1);
    public Vector3 largeArrowPos = new Vector3(0, 0, 1);

    #endregion Scale
    /// <summary>
    /// Every gradient receives the same Transition value, taken from gradientTimer.
    /// </summary>
    public List<UICornersGradient> gradients = new List<UICornersGradient>();
    /// <summary>
    /// Both waypoint arrows are created on the first UpdateTargetArrows call and parented to the
    /// owned ship. They are positioned and shown from the next call onward.
    /// </summary>
    private RadarArrow missionArrow;
    private RadarArrow customTarget;

    private Vector3 rot;
    /// <summary>
    /// This value stays within 0 to 1. It rises by one per second in combat mode and falls by one
    /// per second otherwise.
    /// </summary>
    private float gradientTimer = 0;
    
    void Start()
    {
        // Fuel is shown on a 0 to 100 scale. The pulse-boost colour test in UpdateResources
        // compares against 99 on this scale.
        fuelSlider.maxValue = 100;

        selectionGraphic.gameObject.SetActive(false);

        #region SpeedGraph
        // Each history bar starts empty and gets a fixed 0 to 150 range, independent of the 140
        // maximum used by the speed sliders.
        for (int i = 0; i < graph.childCount; i++)
        {
            Slider slider = graph.GetChild(i).GetComponent<Slider>();

            if (slider)
            {
                slider.value = 0;
                slider.maxValue = 150;
                graphSliders.Add(slider);
            }
        }

        // After reversal, updateSpeedHistory writes the newest speed to index 0, which is the last
        // child, and shifts older samples toward the first child.
        graphSliders.Reverse();

        // InvokeRepeating finds the method by its name string, so renaming updateSpeedHistory
        // stops the graph from updating without a compile error.
        InvokeRepeating("updateSpeedHistory", timeBetweenNewLog, timeBetweenNewLog);
        #endregion
    }

    public void OnEnable()
    {
    }

    public void OnDisable()
    {      
    }

    /// <summary>
    /// This forwards to the delegate that UpdateRooms sets. Until a target has been selected the
    /// delegate is null, and calling this does nothing.
    /// </summary>
    public void OnHail()
    {
        if (onHailDelegate != null)
            onHailDelegate();
    }

    /// <summary>
    /// gradientTimer advances only once per frame, on the first gradient, so adding more gradients
    /// does not speed up the fade. For example, 0.25 s spent in combat mode takes the timer from 0
    /// to 0.25. With an empty list the timer is not updated at all.
    /// </summary>
    private void UpdateGradients()
    {
        for (int i = 0; i < gradients.Count; i++)
        {
            if (i == 0)
            {
                if(PlayerData.player.currentMode == InputObject.ShipMode.Combat)
                    gradientTimer += Time.deltaTime;
                else
                    gradientTimer -= Time.deltaTime;

                // Clamping keeps the timer within 0 to 1, so leaving combat after a long stay
                // starts the fade back immediately instead of first draining the excess time.
                gradientTimer = Mathf.Clamp01(gradientTimer);
            }

            gradients[i].Transition = gradientTimer;
        }
    }

    /// <summary>
    /// Update runs the per-frame refreshes in a set order. Panel visibility comes first, then
    /// resources, the target panel, arrows, speed, indicators and mode icons.
    /// </summary>
    void Update()
    {
        // The sensor list is refreshed only when the sensor invokes updateUI, because this class
        // never calls UpdateSignaturesList directly. A callback that is already set is left in
        // place.
        if(currentShip != null)
            if(currentShip.sensor.updateUI == null)
                currentShip.sensor.updateUI = UpdateSignaturesList;

        // In combat mode the weapon groups are refreshed each frame. The activeSelf checks mean
        // SetActive is only called when the panel actually changes state, and CombatButton is
        // always shown opposite to the panel.
        if (PlayerData.player.currentMode == InputObject.ShipMode.Combat)
        {
            UpdateWeaponGroups();

            if (!combatUI.activeSelf)
            {
                combatUI.SetActive(true);
                CombatButton.SetActive(false);
            }
        }
        else if (combatUI.activeSelf)
        {
            combatUI.SetActive(false);
            CombatButton.SetActive(true);
        }

        UpdateGradients();

        // The coms panel follows Coms mode with the same change-only pattern, but it has no
        // matching button.
        if (PlayerData.player.currentMode == InputObject.ShipMode.Coms)
        {
            if (!comsUI.activeSelf)
            {
                comsUI.SetActive(true);
            }
        }
        else if (comsUI.activeSelf)
        {
            comsUI.SetActive(false);
        }

        // UpdateRooms and UpdateTargetArrows read the selection fields that the most recent
        // UpdateSignaturesList call left behind.
        UpdateResources();
        UpdateRooms();

        UpdateTargetArrows();
        UpdateSpeed();
        UpdateIndicators();

        UpdateShipModeIcons();
    }

    /// <summary>
    /// Weapon-group toggles are built or rebound before the player ship layout is generated. Call
    /// this again whenever currentShip changes, so the toggles match the new ship's groups.
    /// </summary>
    public void InitCurrentShip()
    {
        GetWeaponGroups();
        playerShipLayout.GenerateShipUi(currentShip, false);
    }

    /// <summary>
    /// This must run before DrawSelection, which measures from the startScreenPos stored here.
    /// </summary>
    public void StartDrawSelection(Vector3 mousePosition)
    {
        selectionGraphic.gameObject.SetActive(true);
        startScreenPos = mousePosition;
    }

    public void DrawSelection(Vector3 mousePosition)
    {
        // Only the signs of this direction are used; they pick the pivot corner below.
        Vector3 relativePos = -(startScreenPos - mousePosition).normalized;

        Vector2 newPivot = startScreenPos;
        // The pivot is set to the corner that stays fixed at startScreenPos, so the rectangle
        // grows toward the mouse. Dragging right and down gives x > 0 and y < 0, which selects
        // pivot (0, 1): the top-left corner sits at the start. If the mouse is still on the start
        // point, the zero vector gives pivot (1, 1) and a zero size.
        if (relativePos.x > 0)
        {
            if (relativePos.y > 0)
            {
                newPivot = new Vector2(0, 0);
            }
            else
            {
                newPivot = new Vector2(0, 1);
            }
        }
        else
        {
            if (relativePos.y > 0)
            {
                newPivot = new Vector2(1, 0);
            }
            else
            {
                newPivot = new Vector2(1, 1);
            }
        }

        selectionGraphic.rectTransform.pivot = newPivot;
        selectionGraphic.rectTransform.position = startScreenPos;
        // Screen pixels are divided by the canvas scale factor to get canvas units. A 200-pixel
        // drag at a scale factor of 2 gives a sizeDelta of 100.
        selectionGraphic.rectTransform.sizeDelta = new Vector2(Mathf.Abs(startScreenPos.x - mousePosition.x), Mathf.Abs(startScreenPos.y - mousePosition.y)) / PlayerUIManager.playerUIManager.scale.scaleFactor;
    }

    public void StopDrawing()
    {
        // StartDrawSelection does not reset the size, so zeroing it here stops the previous
        // rectangle from showing when the next drag starts.
        selectionGraphic.rectTransform.sizeDelta = Vector2.zero;
        selectionGraphic.gameObject.SetActive(false);
    }

    #region WeaponGroups
    /// <summary>
    /// This creates one toggle per weapon group on the ship. Existing toggles are reused by index,
    /// and new ones are instantiated only for indexes beyond the current list. Toggles past the
    /// ship's group count are left alone and later hidden by UpdateWeaponGroups.
    /// </summary>
    private void GetWeaponGroups()
    {
        for (int i = 0; i < currentShip.shipGrid.weaponGroups.Count; i++)
        {
            if (i >= weaponGroups.Count)
            {
                WeaponGroupToggle t = Instantiate(weaponGroepPrefab).GetComponent<WeaponGroupToggle>();
                // The copy gives each listener its own index. Capturing i directly would make
                // every listener see the loop's final value.
                int tempi = i;
                t.toggle.onValueChanged.AddListener(delegate { ToggleWeaponGroup(tempi); });
                t.slider.value = 0;
                t.slider.maxValue = currentShip.shipGrid.weaponGroups[i].coolDown;
                t.Lslider.maxValue = t.slider.maxValue;
                t.Rslider.maxValue = t.slider.maxValue;
                t.toggle.transform.SetParent(weaponGroupWindow, false);
                t.toggle.group = weaponGroup;

                string s = string.Empty;

                // The label joins the group's contains entries with ", ", for example "Laser,
                // Laser, Missile". An empty group gives an empty label.
                for (int j = 0; j < currentShip.shipGrid.weaponGroups[i].contains.Count; j++)
                {
                    if(j == 0)
                        s += currentShip.shipGrid.weaponGroups[i].contains[j];
                    else
                        s += ", " + currentShip.shipGrid.weaponGroups[i].contains[j];
                }

                t.toggleText.text = s;
                // The number is set only when a toggle is created, because a reused toggle keeps
                // the same index.
                t.Number.text = (i + 1).ToString();

                weaponGroups.Add(t);
            }
            else
            {
                int tempi = i;
                // Old listeners are removed before the new one is added, so a rebound toggle fires
                // ToggleWeaponGroup exactly once, for its current index.
                weaponGroups[i].toggle.onValueChanged.RemoveAllListeners();
                weaponGroups[i].toggle.onValueChanged.AddListener(delegate { ToggleWeaponGroup(tempi); });
                weaponGroups[i].toggle.transform.SetParent(weaponGroupWindow, false);
                weaponGroups[i].slider.value = 0;
                weaponGroups[i].slider.maxValue = currentShip.shipGrid.weaponGroups[i].coolDown;
                weaponGroups[i].Lslider.maxValue = weaponGroups[i].slider.maxValue;
                weaponGroups[i].Rslider.maxValue = weaponGroups[i].slider.maxValue;

                string s = string.Empty;

                for (int j = 0; j < currentShip.shipGrid.weaponGroups[i].contains.Count; j++)
                {
                    if (j == 0)
                        s += currentShip.shipGrid.weaponGroups[i].contains[j];
                    else
                        s += ", " + currentShip.shipGrid.weaponGroups[i].contains[j];
                }

                weaponGroups[i].toggleText.text = s;
            }
        }
    }


    /// <summary>
    /// This flips the ship group's active flag. It is the listener bound in GetWeaponGroups.
    /// </summary>
    public void ToggleWeaponGroup(int index)
    {
        currentShip.shipGrid.weaponGroups[index].active = !currentShip.shipGrid.weaponGroups[index].active;
    }

    /// <summary>
    /// Each toggle is synced from the weapon group at the same index: visibility, on state, the
    /// three cooldown sliders and their colours, and the ammo total. Toggles with no matching group
    /// are hidden.
    /// </summary>
    private void UpdateWeaponGroups()
    {
        for (int i = 0; i < weaponGroups.Count; i++)
        {
            if (i < currentShip.shipGrid.weaponGroups.Count)
            {
                weaponGroups[i].gameObject.SetActive(true);
                // These toggles are display only. Their state is pushed from the ship with
                // SetIsOnWithoutNotify, which does not raise onValueChanged, so the active flag is not
                // flipped back.
                weaponGroups[i].toggle.interactable = false;
                weaponGroups[i].toggle.SetIsOnWithoutNotify(currentShip.shipGrid.weaponGroups[i].active);

                // toggleImages are shown while the group is on, and toggleImagesInv while it is
                // off.
                for (int j = 0; j < weaponGroups[i].toggleImages.Count; j++)
                {
                    weaponGroups[i].toggleImages[j].enabled = weaponGroups[i].toggle.isOn;
                }

                for (int j = 0; j < weaponGroups[i].toggleImagesInv.Count; j++)
                {
                    weaponGroups[i].toggleImagesInv[j].enabled = !weaponGroups[i].toggle.isOn;
                }

                // A negative cooldown value hides that slider.
                weaponGroups[i].slider.gameObject.SetActive(currentShip.shipGrid.weaponGroups[i].currentCooldownMid >= 0);
                weaponGroups[i].Lslider.gameObject.SetActive(currentShip.shipGrid.weaponGroups[i].currentCooldownLeft >= 0);
                weaponGroups[i].Rslider.gameObject.SetActive(currentShip.shipGrid.weaponGroups[i].currentCooldownRight >= 0);
                // Only the first weapon's type decides whether the ammo icon and count are shown,
                // so each group needs at least one weapon.
                weaponGroups[i].ammoIcon.gameObject.SetActive(currentShip.shipGrid.weaponGroups[i].weapons[0].weapontype == WeaponType.Ammo);

                // The ammo total is rebuilt from zero for every group as the sum over all its
                // weapons. It is only written to the text when the ammo icon is active.
                ammo = 0;

                if (weaponGroups[i].ammoIcon.gameObject.activeSelf)
                {
                    
                    for (int w = 0; w < currentShip.shipGrid.weaponGroups[i].weapons.Count; w++)
                    {
                        ammo += currentShip.shipGrid.weaponGroups[i].weapons[w].ammo;
                    }

                    weaponGroups[i].ammoText.text = string.Empty + ammo;
                }

                weaponGroups[i].slider.value = currentShip.shipGrid.weaponGroups[i].currentCooldownMid;
                weaponGroups[i].Lslider.value = currentShip.shipGrid.weaponGroups[i].currentCooldownLeft;
                weaponGroups[i].Rslider.value = currentShip.shipGrid.weaponGroups[i].currentCooldownRight;

                // The colour precedence is the same for all three sliders. usesHeat forces the
                // failed colour, otherwise the side's cooldown flag picks the cooldown or ready
                // colour, and an overheated side then overrides everything below.
                if (currentShip.shipGrid.weaponGroups[i].usesHeat)
                {
                    weaponGroups[i].sliderImage.color = GameData.uiColor.failed;
                }
                else if (currentShip.shipGrid.weaponGroups[i].midIsOnCooldown)
                {
                    weaponGroups[i].sliderImage.color = GameData.uiColor.onCooldown;
                }
                else
                {
                    weaponGroups[i].sliderImage.color = GameData.uiColor.ready;
                }

                if (currentShip.shipGrid.weaponGroups[i].usesHeat)
                {
                    weaponGroups[i].LsliderImage.color = GameData.uiColor.failed;
                }
                else if (currentShip.shipGrid.weaponGroups[i].leftIsOnCooldown)
                {
                    weaponGroups[i].LsliderImage.color = GameData.uiColor.onCooldown;
                }
                else
                {
                    weaponGroups[i].LsliderImage.color = GameData.uiColor.ready;
                }

                if (currentShip.shipGrid.weaponGroups[i].usesHeat)
                {
                    weaponGroups[i].RsliderImage.color = GameData.uiColor.failed;
                }
                else if (currentShip.shipGrid.weaponGroups[i].rightIsOnCooldown)
                {
                    weaponGroups[i].RsliderImage.color = GameData.uiColor.onCooldown;
                }
                else
                {
                    weaponGroups[i].RsliderImage.color = GameData.uiColor.ready;
                }   
                
                // The overheated colour pulses between white and red. The value abs(sin(6t))
                // repeats every π/6, which is about 0.52 s, and reaches pure red where the sine is
                // ±1.
                if (currentShip.shipGrid.weaponGroups[i].midIsOverheated)
                {
                    weaponGroups[i].sliderImage.color = Color.Lerp(Color.white, Color.red, Mathf.Abs(Mathf.Sin(Time.time * 6)));
                }

                if (currentShip.shipGrid.weaponGroups[i].leftIsOverheated)
                {
                    weaponGroups[i].LsliderImage.color = Color.Lerp(Color.white, Color.red, Mathf.Abs(Mathf.Sin(Time.time * 6)));
                }

                if (currentShip.shipGrid.weaponGroups[i].rightIsOverheated)
                {
                    weaponGroups[i].RsliderImage.color = Color.Lerp(Color.white, Color.red, Mathf.Abs(Mathf.Sin(Time.time * 6)));
                }
            }
            else
            {
                weaponGroups[i].gameObject.SetActive(false);
            }
        }
    }
    #endregion
    public void UpdateWaypointMarkers(SignatureGraphic sg, ShipTarget target)
    {
        // The marker is cleared first, then set again only if this target still qualifies, so it
        // never stays on from an earlier frame.
        sg.SetWaypointMarker(false, Color.clear);
        // A gate target is marked when its destination star is the first star of any waypoint
        // path. starIDs[0] is only read for gates, because the && stops the evaluation earlier.
        for (int p = 0; p < PlayerData.WaypointPaths.Count; p++)
        {
            //check paths
            if(target.spaceObject != null)
                if (target.spaceObject.type == SceneObject.Types.Gates && target.spaceObject.destinationStarId == PlayerData.WaypointPaths[p].starIDs[0])
                {
                    if (sg.id == target.persistentID)
                    {
                        sg.SetWaypointMarker(true, target.color);
                    }
                }
        }

        //check other markers
        if (target.isWaypoint && !sg.waypointMarker.enabled)
        {
            //set waypoint marker to true
            sg.SetWaypointMarker(true, target.color);
        }
    }

    #region SignatureToggles
    /// <summary>
    /// This returns an active, shown toggle. Pooled toggles keep the parent and group they were
    /// given when created, so only new instances need that setup.
    /// </summary>
    private SignatureGraphic GetSensorToggle()
    {
        SignatureGraphic sg = null;

        // The first pooled toggle is reused before anything new is instantiated.
        if (poolSensorToggles.Count > 0)
        {
            sg = poolSensorToggles[0];
            poolSensorToggles.RemoveAt(0);
            activeSensorToggles.Add(sg);
            sg.Toggle(true);
            return sg;
        }

        sg = Instantiate(signatureTogglePrefab).GetComponent<SignatureGraphic>();
        sg.toggle.transform.SetParent(sensorContent, false);   
        sg.toggle.group = toggleGroup;
        activeSensorToggles.Add(sg);
        sg.Toggle(true);
        return sg;
    }

    /// <summary>
    /// index must be t's position in activeSensorToggles, because RemoveAt uses the index rather
    /// than t itself.
    /// </summary>
    private void SetSensorToggle(SignatureGraphic t, int index)
    {
        activeSensorToggles.RemoveAt(index);
        poolSensorToggles.Add(t);
        t.Toggle(false);

        // If the pooled toggle was the selected one, every selection field is cleared so no later
        // step reads a target that has left the list.
        if (t.toggle.isOn)
        {
            selectedTarget = null;
            targetShip = null;
            selectedSensorToggle = 0;
            selectedTargetID = 0;
        }

        // The toggle is switched off so it cannot come back from the pool already selected.
        t.toggle.isOn = false;
    }

    /// <summary>
    /// While in warp, the list is hidden and nothing else changes, including pooling and selection.
    /// Otherwise there are two passes. The first gives each in-use target exactly one toggle by id,
    /// pooling duplicates. The second refreshes each toggle from its target, records the selection,
    /// and pools toggles whose target is gone.
    /// </summary>
    private void UpdateSignaturesList()
    {
        if(WarpSequence.inWarp)
        {
            sensorContent.gameObject.SetActive(false);
            return;
        }

        if (!sensorContent.gameObject.activeSelf)
        {
            sensorContent.gameObject.SetActive(true);
        }

        // The first toggle found with a target's id counts as its toggle. Any later toggle with
        // the same id is returned to the pool. If none is found, a toggle is taken from the pool
        // or created.
        for (int i = 0; i < currentShip.targets.Count; i++)
        {
            bool createThisToggle = false;

            if (currentShip.targets[i].inUse)
            {
                for (int j = 0; j < activeSensorToggles.Count; j++)
                {
                    if (activeSensorToggles[j].id == currentShip.targets[i].persistentID && !createThisToggle)
                    {
                        createThisToggle = true;
                    }
                    else if (activeSensorToggles[j].id == currentShip.targets[i].persistentID && createThisToggle)
                    {
                        SetSensorToggle(activeSensorToggles[j], j);
                    }
                }
            }

            if (!createThisToggle)
            {
                if (currentShip.targets[i].inUse)
                {
                    GetSensorToggle().SetGraphic(currentShip.targets[i]);
                }
            }
        }

        // A pending selection request is honoured once the toggle with that id exists. If no
        // toggle matches yet, the request stays until a later call.
        if (newTargetID != 0)
        {
            for (int j = 0; j < activeSensorToggles.Count; j++)
            {
                if (activeSensorToggles[j].id == newTargetID)
                {
                    activeSensorToggles[j].toggle.isOn = true;
                    newTargetID = 0;
                }
            }
        }

        // A toggle is kept only if some in-use target has its id. Only the first such target
        // updates the graphic, the waypoint markers and the selection fields.
        for (int i = 0; i < activeSensorToggles.Count; i++)
        {
            bool retainThisToggle = false;

            for (int j = 0; j < currentShip.targets.Count; j++)
            {
                if (activeSensorToggles[i].id == currentShip.targets[j].persistentID && !retainThisToggle && currentShip.targets[j].inUse)
                {
                    retainThisToggle = true;

                    activeSensorToggles[i].SetGraphic(currentShip.targets[j]);
                    UpdateWaypointMarkers(activeSensorToggles[i], currentShip.targets[j]);

                    if (activeSensorToggles[i].toggle.isOn)
                    {
                        selectedTargetID = currentShip.targets[j].persistentID;
                        selectedTarget = currentShip.targets[j];
                        selectedSensorToggle = i;

                        // The target layout is regenerated only when the selected ship changes,
                        // not every call. A selected target that has no ship, or is not in use,
                        // clears targetShip.
                        if (selectedTarget.inUse && selectedTarget.ship != null)
                        {
                            if(targetShip != selectedTarget.ship)
                            {
                                //update ship layout.
                                targetShip = selectedTarget.ship;
                                targetShipLayout.GenerateShipUi(selectedTarget.ship, true);
                            }
                        }
                        else if(targetShip != selectedTarget.ship)
                        {
                            targetShip = null;
                            targetShipLayout.currentShip = null;
                        }
                    }
                }

            }

            if (!retainThisToggle)
            {
                SetSensorToggle(activeSensorToggles[i], i);
            }
        }

        // With no toggle on, the selection is cleared and the target layout is generated for null.
        if (!toggleGroup.AnyTogglesOn())
        {
            selectedTarget = null;
            targetShip = null;
            selectedSensorToggle = 0;
            selectedTargetID = 0;
            targetShipLayout.GenerateShipUi(null, true);
        }
    }
    #endregion
    /// <summary>
    /// All three sliders get a fixed maximum of 140, so any speed above 140 fills the slider fully.
    /// </summary>
    private void setMaxSpeed(float speed)
    {
        speedSlider.maxValue = 140;
        thrustSlider.maxValue = 140;
        cruiseSpeedMinSlider.maxValue = 140;
    }

    private void UpdateSpeed()
    {
        // The cruise button is shown only while speed is strictly above cruiseModeSpeedMin.
        CruiseButton.SetActive(currentShip.rigid.velocity.magnitude > currentShip.stats.cruiseModeSpeedMin);

        setMaxSpeed(currentShip.GetStats(false).topSpeed);

        // The readout is speed times ten, rounded to a whole number. A speed of 12.34 shows as
        // "123 Vrel".
        thrustoMeter.text = (System.Math.Round(currentShip.rigid.velocity.magnitude * 10, 0)) + " Vrel";

        // The speed slider gets the speed rounded to two decimals, while the thrust slider gets
        // the raw value.
        speedSlider.value = (float)System.Math.Round(currentShip.rigid.velocity.magnitude, 2);
        thrustSlider.value = currentShip.rigid.velocity.magnitude;

        cruiseSpeedMinSlider.value = (float)currentShip.stats.cruiseModeSpeedMin;
    }

    /// <summary>
    /// Nothing happens while there is no ship or no rigidbody, so the graph keeps its last values.
    /// </summary>
    private void updateSpeedHistory()
    {
        if (currentShip != null && currentShip.rigid)
        {
            // The loop walks from the end so that each bar copies its neighbour's value before
            // that value is overwritten. Bars [5, 4, 3] with a current speed of 6 become [6, 5,
            // 4], and the oldest sample drops off.
            for (int i = graphSliders.Count - 1; i >= 0; i--)
            {
                if (i == 0)
                {
                    graphSliders[i].value = (float)System.Math.Round(currentShip.rigid.velocity.magnitude, 2);
                }
                else
                {
                    graphSliders[i].value = graphSliders[i - 1].value;
                }

                // Every bar is recoloured at each sample, so a change of currentColor reaches the
                // whole graph at once.
                graphSliders[i].fillRect.GetComponent<Image>().color = currentColor;
            }
        }
    }

    private void UpdateResources()
    {
        if (currentShip == null || turretsWindow == null)
            return;

        // The slider eases toward turboFuel instead of jumping to it. The value it shows therefore
        // lags behind the real fuel.
        fuelSlider.value = Mathf.Lerp(fuelSlider.value, currentShip.turboFuel, lerpsSpeed * Time.deltaTime);

        switch (currentShip.boostType)
        {
            case EngineObject.BoostType.None:
                fuel.SetActive(false);
                break;
            case EngineObject.BoostType.Normal:
                fuelsSliderImage.color = normalBoost;
                fuel.SetActive(true);
                break;
            // Pulse boost counts as ready from 99 on the smoothed 0 to 100 slider. The ready
            // colour therefore appears only after the lag has caught up.
            case EngineObject.BoostType.Pulse:
                if (fuelSlider.value < 99)
                    fuelsSliderImage.color = pulseRecharge;
                else
                    fuelsSliderImage.color = pulseReady;
                fuel.SetActive(true);
                break;
            case EngineObject.BoostType.Cruise:
                fuel.SetActive(false);
                break;
            default:
                break;
        }

        // A ship with no defence ammo capacity hides the turret window.
        if (currentShip.maxDefenceAmmo == 0 && turretsWindow.activeSelf)
        {
            turretsWindow.SetActive(false);
        }
        else
        {
            ammoAmount = Mathf.Lerp(ammoAmount, currentShip.defenceAmmo, lerpsSpeed * Time.deltaTime);
            // The cast truncates the smoothed amount, so 12.8 is shown as "12".
            turretAmmo.text = ((int)ammoAmount).ToString();
        }
    }

    private void UpdateRooms()
    {
        // The panel is shown only when a target is selected, outside warp, and when
        // selectedSensorToggle still indexes a live toggle, which the icon read below needs.
        if (selectedTarget != null && activeSensorToggles.Count > selectedSensorToggle && !WarpSequence.inWarp)
        {
            // Hailing needs a hailable target within 700 units whose faction does not count the
            // player as hostile. The hostile icon below uses the opposite direction of comparison,
            // from the player faction's side.
            if (selectedTarget.canBeHailed && selectedTarget.distance < 700 && selectedTarget.faction.GetFactionStatusCompared(PlayerData.faction, selectedTarget.ship) != Faction.Status.Hostile)
            {
                targetShipLayout.hailButton.gameObject.SetActive(true);
            }
            else
            {
                targetShipLayout.hailButton.gameObject.SetActive(false); ;
            }

            // A new delegate is built every frame, so OnHail always reaches the currently selected
            // target.
            onHailDelegate = new ShipDialogUI.OnHailDelegate(selectedTarget.OnHail);

            if (!targetShipLayout.gameObject.activeSelf)
            {
                targetShipLayout.gameObject.SetActive(true);
            }

            targetShipLayout.shipName.text = selectedTarget.name;
            targetShipLayout.shipIcon.sprite = activeSensorToggles[selectedSensorToggle].icon.sprite;
            switch (PlayerData.faction.GetFactionStatusCompared(selectedTarget.faction, selectedTarget.ship))
            {
                case Faction.Status.Friendly:
                    targetShipLayout.hostileIcon.SetActive(false);
                    targetShipLayout.hostileBracket.color = GameData.uiColor.allied;
                    break;
                case Faction.Status.Hostile:
                    targetShipLayout.hostileIcon.SetActive(true);
                    targetShipLayout.hostileBracket.color = GameData.uiColor.enemy;
                    break;
                case Faction.Status.Neutral:
                    targetShipLayout.hostileIcon.SetActive(false);
                    targetShipLayout.hostileBracket.color = GameData.uiColor.neutral;
                    break;
                default:
                    break;
            }
        }
        else
        {
            if (targetShipLayout.gameObject.activeSelf)
                targetShipLayout.gameObject.SetActive(false);
        }
    }

    #region Arrows

    public void UpdateTargetArrows()
    {
        // Without an owned ship there is nothing to parent arrows to, so the whole method stops
        // here.
        if (PlayerData.player.ownedShip == null)
            return;
        if(missionArrow == null)
        {
            missionArrow = Instantiate(arrowPrefab);
            missionArrow.transform.SetParent(PlayerData.player.ownedShip.transform);
        }
        else if (PlayerData.player.ship == null || ((InputPlayer)currentShip.input).missionTargetPos == Vector3.zero || WarpSequence.inWarp || !PlayerUIManager.UIenabled)
        {
            // The mission arrow is hidden when the player ship is null, when the target position
            // is exactly Vector3.zero, during warp, or when the UI is disabled.
            missionArrow.Toggle(false);
            missionTextObject.SetActive(false);
        }
        else
        {
            missionArrow.Toggle(true);

            missionTextObject.SetActive(true);
            // The text shows the distance to the mission target rounded to a whole number of world
            // units.
            missionText.text = Mathf.Round(Vector3.Distance(((InputPlayer)currentShip.input).missionTargetPos, currentShip.transform.position)).ToString();


            // In combat mode the small arrow is used, otherwise the large one. The offset scales
            // with ship length: a shipSizeZ of 10 gives 30 times the position vector.
            if (currentShip.input.currentMode == InputObject.ShipMode.Combat)
            {
                missionArrow.child.localScale = smallArrowScale * (1 + CameraController.camLerpPos);
                missionArrow.child.transform.localPosition = smallArrowPos * currentShip.shipSizeZ * 3;
            }
            else
            {
                missionArrow.child.localScale = largeArrowScale * (1 + CameraController.camLerpPos);
                missionArrow.child.transform.localPosition = largeArrowPos * currentShip.shipSizeZ * 3;
            }

            missionArrow.transform.SetParent(PlayerData.player.ownedShip.transform);
            missionArrow.transform.localPosition = Vector3.zero;
           
            missionArrow.ren.material.color = GameData.uiColor.WaypointMission;
            // Emission is set to the waypoint colour scaled by LinearToGammaSpace(1.1f), so the
            // arrow glows in the same hue as its base colour.
            missionArrow.ren.material.SetColor("_EmissionColor", GameData.uiColor.WaypointMission * Mathf.LinearToGammaSpace(1.1f));

            arrowDir = (((InputPlayer)currentShip.input).missionTargetPos - currentShip.transform.position).normalized;
            // RotateTowards limits turning to 200 degrees per second. That is about 3.3 degrees
            // per frame at 60 fps, so the arrow swings smoothly rather than snapping.
            missionArrow.transform.rotation = Quaternion.RotateTowards(missionArrow.transform.rotation, Quaternion.LookRotation(arrowDir), Time.deltaTime * 200);
        }

        // The custom-target arrow follows the same create, hide and show rules as the mission
        // arrow, but uses customTargetPos and the player waypoint colour.
        if (customTarget == null)
        {
            customTarget = Instantiate(arrowPrefab);
            customTarget.transform.SetParent(PlayerData.player.ownedShip.transform);
        }
        else if (PlayerData.player.ship == null || ((InputPlayer)currentShip.input).customTargetPos == Vector3.zero || WarpSequence.inWarp || !PlayerUIManager.UIenabled)
        {
            customTarget.Toggle(false);
            customTextObject.SetActive(false);
        }
        else
        {
            customTarget.Toggle(true);

            customTextObject.SetActive(true);
            customText.text = Mathf.Round(Vector3.Distance(((InputPlayer)currentShip.input).customTargetPos, currentShip.transform.position)).ToString();

            if (currentShip.input.currentMode == InputObject.ShipMode.Combat)
            {
                customTarget.child.localScale = smallArrowScale * (1 + CameraController.camLerpPos);
                customTarget.child.transform.localPosition = smallArrowPos * currentShip.shipSizeZ * 3;
            }
            else
            {
                customTarget.child.localScale = largeArrowScale * (1 + CameraController.camLerpPos);
                customTarget.child.transform.localPosition = largeArrowPos * currentShip.shipSizeZ * 3;
            }

            customTarget.transform.SetParent(PlayerData.player.ownedShip.transform);
            customTarget.transform.localPosition = Vector3.zero;

            customTarget.ren.material.color = GameData.uiColor.WaypointPlayer;
            customTarget.ren.material.SetColor("_EmissionColor", GameData.uiColor.WaypointPlayer * Mathf.LinearToGammaSpace(1.1f));

            arrowDir = (((InputPlayer)currentShip.input).customTargetPos - currentShip.transform.position).normalized;
            customTarget.transform.rotation = Quaternion.RotateTowards(customTarget.transform.rotation, Quaternion.LookRotation(arrowDir), Time.deltaTime * 200.0f);
        }

        // Destroyed arrows compare equal to null and are dropped. The list is then topped up to
        // one arrow per target, so arrow i follows target i by index.
        arrows.RemoveAll(item => item == null);
        while (arrows.Count < currentShip.targets.Count)
        {
            if (PlayerData.player.ownedShip == null)
            {
                return;
            }

            RadarArrow arrow = Instantiate(arrowPrefab);
            arrow.transform.SetParent(PlayerData.player.ownedShip.transform);
            arrows.Add(arrow);
        }

        // Arrows beyond the target count, or any arrow during warp, without a player ship or with
        // the UI off, are hidden.
        for (int i = 0; i < arrows.Count; i++)
        {
            if (i < currentShip.targets.Count && PlayerData.player.ship != null && !WarpSequence.inWarp && PlayerUIManager.UIenabled)
            {
                // The selected in-use target gets the large arrow. Its colour is the target
                // colour, replaced by red for hostiles and by the wrecked colour when the target
                // ship is wrecked.
                if (currentShip.targets[i].inUse && currentShip.targets[i] == selectedTarget && PlayerUIManager.UIenabled)
                {
                    arrows[i].child.localScale = largeArrowScale * (1 + CameraController.camLerpPos);
                    arrows[i].child.transform.localPosition = largeArrowPos * currentShip.shipSizeZ * 3;
                    arrows[i].Toggle(true);

                    arrows[i].transform.SetParent(PlayerData.player.ownedShip.transform);
                    arrows[i].transform.localPosition = Vector3.zero;

                    Color c = currentShip.targets[i].color;

                    if (currentShip.faction.GetFactionStatusCompared(currentShip.targets[i].faction, currentShip.targets[i].ship) == Faction.Status.Hostile)
                    {
                        c = Color.red;
                    }

                    if (currentShip.targets[i].ship != null && currentShip.targets[i].ship.Wracked)
                    {
                        c = GameData.uiColor.wrecked;
                    }

                    arrows[i].ren.material.color = c;
                    arrows[i].ren.material.SetColor("_EmissionColor", c * Mathf.LinearToGammaSpace(1.1f));

                    // A target's ship transform is used for direction when it has one; otherwise
                    // its stored position is used.
                    if (currentShip.targets[i].ship != null)
                    {
                        arrowDir = (currentShip.targets[i].ship.transform.position - currentShip.transform.position).normalized;
                    }
                    else
                    {
                        arrowDir = (currentShip.targets[i].position - currentShip.transform.position).normalized;
                    }

                    arrows[i].transform.rotation = Quaternion.RotateTowards(arrows[i].transform.rotation, Quaternion.LookRotation(arrowDir), Time.deltaTime * 200.0f);
                }
                else if (currentShip.targets[i].inUse && currentShip.faction.GetFactionStatusCompared(currentShip.targets[i].faction, currentShip.targets[i].ship) == Faction.Status.Hostile && PlayerData.player.ship != null && PlayerUIManager.UIenabled)
                {
                    arrows[i].child.localScale = smallArrowScale * (1 + CameraController.camLerpPos);
                    // Hostile arrows sit 18 units closer than shipSizeZ * 3. A shipSizeZ of 10
                    // gives 12 times smallArrowPos.
                    arrows[i].child.transform.localPosition = smallArrowPos * (currentShip.shipSizeZ * 3 - 18);
                    arrows[i].Toggle(true);

                    arrows[i].transform.SetParent(PlayerData.player.ownedShip.transform);
                    arrows[i].transform.localPosition = Vector3.zero;


                    if (currentShip.targets[i].ship != null && currentShip.targets[i].ship.Wracked)
                    {
                        arrows[i].ren.material.color = GameData.uiColor.wrecked;
                        arrows[i].ren.material.SetColor("_EmissionColor", GameData.uiColor.wrecked * Mathf.LinearToGammaSpace(1.1f));
                    }
                    else
                    {
                        arrows[i].ren.material.color = Color.red;
                        arrows[i].ren.material.SetColor("_EmissionColor", Color.red * Mathf.LinearToGammaSpace(1.1f));
                    }

                    if (currentShip.targets[i].ship != null)
                    {
                        arrowDir = (currentShip.targets[i].ship.transform.position - currentShip.transform.position).normalized;
                    }
                    else
                    {
                        arrowDir = (currentShip.targets[i].position - currentShip.transform.position).normalized;
                    }

                    arrows[i].transform.rotation = Quaternion.RotateTowards(arrows[i].transform.rotation, Quaternion.LookRotation(arrowDir), Time.deltaTime * 200.0f);
                }
                else
                {
                    arrows[i].Toggle(false);
                }
            }
            else
            {
                arrows[i].Toggle(false);
            }
        }
    }
    #endregion

    //crate indicators
    public void UpdateIndicators()
    {
        // Entries whose objects have been destroyed fail Unity's bool test and are removed from
        // the shared Sensors.thingsToIndicate list.
        for (int t = 0; t < Sensors.thingsToIndicate.Count; t++)
        {
            //check that it still exists
            if (Sensors.thingsToIndicate[t])//This is hacky, and is looking for Null references
            {
                //check that it is still in range
                if (Vector3.Distance(Sensors.thingsToIndicate[t].transform.position, currentShip.transform.position) < currentShip.crateScanRange)
                {
                }
            }
            else//It's null!
            {
                //remove object from list
                Sensors.thingsToIndicate.RemoveAt(t);
            }
        }
    }

    //ship mode icons

    public void UpdateShipModeIcons()
    {
        // The six icons are, in fixed order: autopilot, cruise mode, inertia dampeners, cruise
        // control, mouse aim and camera look. Each turns green when its setting is on and white
        // when it is off. shipModeIcons needs at least six entries, and ownedShip must not be
        // null.
        if (PlayerData.player.autoPilot)
        {
            shipModeIcons[0].color = Color.green;
        }
        else
        {
            shipModeIcons[0].color = Color.white;
        }

        if (PlayerData.player.currentMode == InputObject.ShipMode.Cruise)
        {
            shipModeIcons[1].color = Color.green;
        }
        else
        {
            shipModeIcons[1].color = Color.white;
        }

        if (PlayerData.player.ownedShip.inertiaDampeners)
        {
            shipModeIcons[2].color = Color.green;
        }
        else
        {
            shipModeIcons[2].color = Color.white;
        }

        if (PlayerData.player.cruiseControlle)
        {
            shipModeIcons[3].color = Color.green;
        }
        else
        {
            shipModeIcons[3].color = Color.white;
        }

        if (PlayerData.player.mouseAim)
        {
            shipModeIcons[4].color = Color.green;
        }
        else
        {
            shipModeIcons[4].color = Color.white;
        }

        if (CameraController.camLook)
        {
            shipModeIcons[5].color = Color.green;
        }
        else
        {
            shipModeIcons[5].color = Color.white;
        }
    }
}
