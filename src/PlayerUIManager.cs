using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's UI hub: holds every screen, shows one at a time through SwitchToUI, opens the
/// in-game menu over it, and runs the fade to black, the blood pulse and the UI cursor and sounds.
/// The screen switch also points the camera: the ship screen follows the ship, the character
/// screen the character, and the arcade screen locks it to cameraLockPos.
/// </summary>
public class PlayerUIManager : MonoBehaviour
{
    /// <summary>
    /// The UI of the latest player; set in Awake and again by CharacterSpawner.
    /// </summary>
    public static PlayerUIManager playerUIManager;
    /// <summary>
    /// False while the canvas is hidden (the cinematic toggle); world markers check it too.
    /// </summary>
    public static bool UIenabled = true;

    public enum ActiveUI
    {
        None,
        Menu,
        CharacterUI,
        ShipUI,
        Starmap,
        DialogUI,
        ShipBuilderUI,
        InventoryUI,
        JobBoardUI,
        PartShopUI,
        ShopWholesaleUI,
        ShopUtilityUI,
        Repair,
        Engine,
        DeadPilotUI,
        hackShipUI,
        ArcadeHelper
    }

    public ActiveUI currentUI;
    public InputPlayer inputplayer;
    public Canvas canvas;
    public CanvasScaler scale;

    [Header("Screens")]
    public PlayerShipUI shipUI;
    public CharacterUI characterUI;
    public DialogUI dialogUI;
    public StarmapUI starmapUI;
    public ShopUI shopUI;
    public UtilityShopUI utilityShopUI;
    public PartShopUI partShopUI;
    public JobBoardUI jobBoardUI;
    public CargoInventory inventoryUI;
    public RepairUI repairUI;
    public EngineUI engineUI;
    public DeadPilotUI deadPilotUI;
    public HackShipUI hackShipUI;
    public ShipBuilderMenu shipBuilderUI;
    public GameObject arcadeHelper;
    public InGameMenu ingameMenu;

    [Header("Overlays")]
    public ShipDialogUI shipDialogUI;
    public PopUpDialogUI popUpDialogUI;
    public SaveLoadShip saveLoadShip;
    public IndicatorManager indicatorManager;
    public PartIconPool partIconPool;
    public GameObject DeathWindow;
    /// <summary>
    /// Windows that Escape closes, one per press, before it reaches the menu.
    /// </summary>
    public GameObject[] popupWindows = new GameObject[0];
    /// <summary>
    /// Where the camera sits while the arcade screen is open.
    /// </summary>
    public Transform cameraLockPos;

    [Header("Fade")]
    public Image fadeImage;
    public Text fadeText;
    /// <summary>
    /// 0 is clear, 1 is fully black.
    /// </summary>
    [Range(0, 1)]
    public float amountOfFade;
    /// <summary>
    /// Fade amount per second of real time (it runs while the game is paused): 1 takes one second
    /// from clear to black.
    /// </summary>
    public float fadeSpeed = 1f;

    [Header("Blood pulse")]
    public Image bloodImage;
    /// <summary>
    /// How much of a full pulse fades per second.
    /// </summary>
    public float bloodFadeSpeed = 1.5f;

    [Header("Cursor and sounds")]
    public Texture2D[] cursor = new Texture2D[0];
    public AudioClip[] uiSounds = new AudioClip[0];
    public AudioSource audioSource;

    private bool fadeToBlack;
    private bool fadeEventPending;
    private float bloodPulse;

    void Awake()
    {
        playerUIManager = this;

        // The player's UI outlives scene loads (warps, game loads), as the character does; going
        // back to the main menu destroys it (MenuController.DestroyAllObjects).
        if (transform.root == transform)
        {
            DontDestroyOnLoad(gameObject);
        }

        if (canvas == null)
        {
            canvas = GetComponent<Canvas>();
        }
        if (scale == null)
        {
            scale = GetComponent<CanvasScaler>();
        }
    }

    void OnEnable()
    {
        ConvoyUIEvents.AddListner(OnUIEvent);
        GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
        SetSetting();
    }

    void OnDisable()
    {
        ConvoyUIEvents.RemoveListner(OnUIEvent);
        GameEvents.RemoveListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
    }

    void SetSetting()
    {
        if (scale != null && GraphicOptionsMenu.options != null)
        {
            scale.scaleFactor = GraphicOptionsMenu.options.uiScale;
        }
    }

    void Update()
    {
        UpdateFade();
        UpdateBloodPulse();
    }

    /// <summary>
    /// Shows the screen of ui, hides every other screen, and points the camera for it.
    /// </summary>
    public void SwitchToUI(ActiveUI ui)
    {
        GameObject shown = ScreenOf(ui);

        foreach (ActiveUI other in Enum.GetValues(typeof(ActiveUI)))
        {
            GameObject screen = ScreenOf(other);
            if (screen != null && screen != shown)
            {
                screen.SetActive(false);
            }
        }

        if (shown != null)
        {
            shown.SetActive(true);
        }

        currentUI = ui;
        SetCamera(ui);
    }

    GameObject ScreenOf(ActiveUI ui)
    {
        switch (ui)
        {
            case ActiveUI.Menu:
                return ingameMenu != null ? ingameMenu.root : null;
            case ActiveUI.CharacterUI:
                return ObjectOf(characterUI);
            case ActiveUI.ShipUI:
                return ObjectOf(shipUI);
            case ActiveUI.Starmap:
                return ObjectOf(starmapUI);
            case ActiveUI.DialogUI:
                return ObjectOf(dialogUI);
            case ActiveUI.ShipBuilderUI:
                return ObjectOf(shipBuilderUI);
            case ActiveUI.InventoryUI:
                return ObjectOf(inventoryUI);
            case ActiveUI.JobBoardUI:
                return ObjectOf(jobBoardUI);
            case ActiveUI.PartShopUI:
                return ObjectOf(partShopUI);
            case ActiveUI.ShopWholesaleUI:
                return ObjectOf(shopUI);
            case ActiveUI.ShopUtilityUI:
                return ObjectOf(utilityShopUI);
            case ActiveUI.Repair:
                return ObjectOf(repairUI);
            case ActiveUI.Engine:
                return ObjectOf(engineUI);
            case ActiveUI.DeadPilotUI:
                return ObjectOf(deadPilotUI);
            case ActiveUI.hackShipUI:
                return ObjectOf(hackShipUI);
            case ActiveUI.ArcadeHelper:
                return arcadeHelper;
            default:
                return null;
        }
    }

    static GameObject ObjectOf(Component screen)
    {
        return screen != null ? screen.gameObject : null;
    }

    /// <summary>
    /// Screens that do not name a camera mode leave the camera as it is; the ship builder sets its
    /// own.
    /// </summary>
    void SetCamera(ActiveUI ui)
    {
        if (CameraController.cameraController == null || inputplayer == null)
        {
            return;
        }

        switch (ui)
        {
            case ActiveUI.ShipUI:
                if (inputplayer.ship != null)
                {
                    CameraController.target = inputplayer.ship.transform;
                    CameraController.CamControleMode = CameraControleMode.FollowShip;
                }
                break;
            case ActiveUI.CharacterUI:
                if (inputplayer.character != null)
                {
                    CameraController.target = inputplayer.character.transform;
                    CameraController.CamControleMode = CameraControleMode.FollowCharacter;
                }
                break;
            case ActiveUI.ArcadeHelper:
                if (cameraLockPos != null)
                {
                    CameraController.lockPosition = cameraLockPos;
                    CameraController.CamControleMode = CameraControleMode.LockToTarget;
                }
                break;
        }
    }

    public void OpenMenu(bool open)
    {
        OpenMenu(open, 0, false);
    }

    public void OpenMenu(bool open, int tab)
    {
        OpenMenu(open, tab, false);
    }

    /// <summary>
    /// Opens or closes the in-game menu on tab and records the tab in ingameMenu.openTab. The menu
    /// opens over the current screen. Closing it from the menu or star map screen goes back to the
    /// ship or character screen, unless keepScreen is set because the caller switches the screen
    /// itself (as when the map tab hands over to the star map).
    /// </summary>
    public void OpenMenu(bool open, int tab, bool keepScreen)
    {
        if (ingameMenu == null)
        {
            return;
        }

        ingameMenu.openTab = tab;

        if (open)
        {
            ingameMenu.root.SetActive(true);
            ingameMenu.OpenTab(tab);
            ingameMenu.SelectTab(tab);
        }
        else
        {
            ingameMenu.root.SetActive(false);

            if (!keepScreen && (currentUI == ActiveUI.Menu || currentUI == ActiveUI.Starmap))
            {
                SwitchToUI(inputplayer != null && inputplayer.ship != null ? ActiveUI.ShipUI : ActiveUI.CharacterUI);
            }
        }
    }

    /// <summary>
    /// Fades to black (toBlack) or back to clear at fadeSpeed, showing text while it is dark.
    /// GameEvents OnFadeToBlack is raised once the screen is fully black.
    /// </summary>
    public void Fade(bool toBlack, string text)
    {
        fadeToBlack = toBlack;
        fadeEventPending = toBlack;

        if (fadeText != null)
        {
            fadeText.text = text;
        }
    }

    void UpdateFade()
    {
        float target = fadeToBlack ? 1 : 0;
        amountOfFade = Mathf.MoveTowards(amountOfFade, target, fadeSpeed * Time.unscaledDeltaTime);

        if (fadeImage != null)
        {
            Color c = fadeImage.color;
            c.a = amountOfFade;
            fadeImage.color = c;
            fadeImage.enabled = amountOfFade > 0;
        }

        if (fadeText != null)
        {
            Color c = fadeText.color;
            c.a = amountOfFade;
            fadeText.color = c;
        }

        if (fadeEventPending && amountOfFade >= 1)
        {
            fadeEventPending = false;
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnFadeToBlack);
        }
    }

    /// <summary>
    /// Hides (disabled true) or shows the whole canvas.
    /// </summary>
    public void ToggleCanvas(bool disabled)
    {
        UIenabled = !disabled;

        if (canvas != null)
        {
            canvas.enabled = !disabled;
        }
    }

    /// <summary>
    /// Flashes the blood overlay at full strength; it fades out by itself.
    /// </summary>
    public void StartBloodPulse()
    {
        bloodPulse = 1;
    }

    void UpdateBloodPulse()
    {
        if (bloodImage == null)
        {
            return;
        }

        bloodPulse = Mathf.Max(0, bloodPulse - bloodFadeSpeed * Time.unscaledDeltaTime);

        Color c = bloodImage.color;
        c.a = bloodPulse;
        bloodImage.color = c;
        bloodImage.enabled = bloodPulse > 0;
    }

    /// <summary>
    /// UI button events: the cursor shows whether the mouse is over a button, and entering or
    /// clicking a button plays its sound (uiSounds 0 and 1).
    /// </summary>
    public void OnUIEvent(ConvoyUIEvents.EventType type)
    {
        if (cursor.Length > 1)
        {
            Cursor.SetCursor(ConvoyUIEvents.mouseOverAnyButton ? cursor[1] : cursor[0], Vector2.zero, CursorMode.Auto);
        }

        if (audioSource == null)
        {
            return;
        }

        switch (type)
        {
            case ConvoyUIEvents.EventType.PlayOnEnterAudio:
                if (uiSounds.Length > 0)
                {
                    audioSource.clip = uiSounds[0];
                    audioSource.Play();
                }
                break;
            case ConvoyUIEvents.EventType.PlayOnClickAudio:
                if (uiSounds.Length > 1)
                {
                    audioSource.clip = uiSounds[1];
                    audioSource.Play();
                }
                break;
        }
    }
}
