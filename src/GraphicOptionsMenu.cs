/*
 * Edits, applies and stores graphics settings held in the static options object, which
 * CameraSettings and PostProcSettings read. Each UI setter writes into options and enables the
 * save button. Resolution, full screen and UI scale changes also set needConvermation, so Apply
 * opens a confirmation window with a countdown instead of saving. Update pushes frame rate, vsync
 * and texture quality to Unity and raises OnGraphicsSettingsChange every frame. Load runs on
 * enable, on disable and when the countdown expires; it restores the stored file and drops unsaved
 * edits, or writes defaults when no file exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

public class GraphicOptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so every reader shares one instance; Load and Reset replace the object rather than
    /// editing it.
    /// </summary>
    public static GraphicOptions options = new GraphicOptions();

    public Toggle fulscreen;

    public Toggle volumetric;

    public Toggle bloom;

    public Slider fps;
    public Text fpsText;

    public Slider uiScale;
    public Text uiScaleText;
    
    public Slider renderScale;
    public Text renderScaleText;

    public Dropdown resolution;

    public Dropdown AA;

    public Dropdown textures;

    public Dropdown vSync;

    public Dropdown AO;

    public Button save;

    public GameObject conformation;

    public Text countDown;
    /// <summary>
    /// Seconds left on the confirmation countdown; Apply resets it to 10.
    /// </summary>
    public float timer = 10.0f;

    /// <summary>
    /// Cached from Screen.resolutions on first use, so dropdown indices and SetResolution indices
    /// refer to the same array.
    /// </summary>
    Resolution[] resolutions;

    /// <summary>
    /// Set by changes that alter the screen or UI size; it tells Apply to open the confirmation
    /// window rather than save directly.
    /// </summary>
    bool needConvermation;

    /// <summary>
    /// The option order here must match the index-to-value switches in the setters and in SetUI;
    /// reordering one without the others selects the wrong setting.
    /// </summary>
    void SetDropDowns() {
        resolution.ClearOptions();
        if (resolutions == null) {
            resolutions = Screen.resolutions;
        }
        for (int i = 0; i < resolutions.Length; i++) {
            // Only width and height are shown, so resolutions that differ only in refresh rate
            // appear as identical entries.
            resolution.options.Add(new Dropdown.OptionData(ResToString(resolutions[i])));
        }

        AA.ClearOptions();
        AA.options.Add(new Dropdown.OptionData("Off"));
        AA.options.Add(new Dropdown.OptionData("FXAA"));
        AA.options.Add(new Dropdown.OptionData("SMAA"));
        AA.options.Add(new Dropdown.OptionData("TAA"));
        
        textures.ClearOptions();
        textures.options.Add(new Dropdown.OptionData(GraphicOptions.TextureSettings.Low.ToString()));
        textures.options.Add(new Dropdown.OptionData(GraphicOptions.TextureSettings.Medium.ToString()));
        textures.options.Add(new Dropdown.OptionData(GraphicOptions.TextureSettings.High.ToString()));

        vSync.ClearOptions();
        vSync.options.Add(new Dropdown.OptionData(GraphicOptions.vSync.Off.ToString()));
        vSync.options.Add(new Dropdown.OptionData(GraphicOptions.vSync.EveryVBlank.ToString()));
        vSync.options.Add(new Dropdown.OptionData(GraphicOptions.vSync.EvertSecondVBlank.ToString()));

        AO.ClearOptions();
        AO.options.Add(new Dropdown.OptionData(GraphicOptions.AOSettings.Off.ToString()));
        AO.options.Add(new Dropdown.OptionData(GraphicOptions.AOSettings.Low.ToString()));
        AO.options.Add(new Dropdown.OptionData(GraphicOptions.AOSettings.Medium.ToString()));
        AO.options.Add(new Dropdown.OptionData(GraphicOptions.AOSettings.High.ToString()));
    }

    string ResToString(Resolution res) {
        return res.width+" x "+ res.height;
    }

    public void SetResolution(int index) {
        if (resolutions == null) {
            resolutions = Screen.resolutions;
        }
        // index is a dropdown index into the cached array that SetDropDowns listed in the same
        // order.
        options.resolution = resolutions[index];
        save.interactable = true;
        needConvermation = true;
    }

    public void SetAA(int index) {
        switch (index) {
            case 0: 
                options.AAMode = PostProcessLayer.Antialiasing.None;
                break;
            case 1: 
                options.AAMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                break;
            case 2: 
                options.AAMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                break;
            case 3: 
                options.AAMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                break;
        }
        save.interactable = true;
    }

    public void SetTextures(int index) {
        switch (index) {
            case 0:
                options.Textures = GraphicOptions.TextureSettings.Low;
                break;
            case 1:
                options.Textures = GraphicOptions.TextureSettings.Medium;
                break;
            case 2:
                options.Textures = GraphicOptions.TextureSettings.High;
                break;
        }
        save.interactable = true;
    }

    public void SetVsync(int index) {
        switch (index) {
            case 0:
                options.vsync = GraphicOptions.vSync.Off;
                break;
            case 1:
                options.vsync = GraphicOptions.vSync.EveryVBlank;
                break;
            case 2:
                options.vsync = GraphicOptions.vSync.EvertSecondVBlank;
                break;
        }
        save.interactable = true;
    }

     public void SetAO(int index) {
        switch (index) {
            case 0:
                options.aoSettings = GraphicOptions.AOSettings.Off;
                break;
            case 1:
                options.aoSettings = GraphicOptions.AOSettings.Low;
                break;
            case 2:
                options.aoSettings = GraphicOptions.AOSettings.Medium;
                break;
            case 3:
                options.aoSettings = GraphicOptions.AOSettings.High;
                break;
        }
        save.interactable = true;
    }

    public void SetFPS(float value) {
        // The float slider value is truncated, so 59.9 becomes 59 in both options and the label.
        options.fps = (int)value;
        fpsText.text = ((int)value).ToString();
        save.interactable = true;
    }

    public void SetRenderSacle(float value) {
        options.renderScale = value;
        // A render scale of 0.75 is shown as "75 %".
        renderScaleText.text = Mathf.Round(value * 100) + " %";
        save.interactable = true;
    }

    /// <summary>
    /// options.uiScale is not changed here; Apply stores the slider value divided by 10, so a
    /// slider value of 10 is shown as "100 %" and stored as 1.
    /// </summary>
    public void SetUIScale(float value) {
        needConvermation = true;
        uiScaleText.text = Mathf.Round(value * 10) + " %";
        save.interactable = true;
    }

    public void SetBloom(bool value) {
        options.Bloom = value;
        save.interactable = true;
    }

    public void SetFullScreen(bool value) {
        options.fullScreen = value;
        save.interactable = true;
        needConvermation = true;
    }

    public void SetVolumetric(bool value) {
        options.volumetricLight = value;
        save.interactable = true;
    }

    void OnEnable()
    {
        renderScaleText.text = Mathf.Round(renderScale.value * 100) + " %";
        uiScaleText.text = Mathf.Round(uiScale.value * 10) + " %";
        fpsText.text = fps.value.ToString();
        SetDropDowns();
        Load(false);
    }

    void OnDisable()
    {
        Load(false);
    }

    void Update() {
        SetSetting();
        // When the countdown runs out unconfirmed, the stored settings and their screen mode are
        // restored and the window closes.
        if(conformation.activeSelf){
            if (timer > 0){
                timer -= Time.deltaTime;
                // Shows the remaining seconds rounded to whole numbers.
                countDown.text = Mathf.Round(timer).ToString();
            }
            else if (timer <= 0){
                timer = 0;
                Load(true);
                conformation.SetActive(false);
            }
        }
    }

    void SetSetting() {
        // Runs every frame through Update, so the event below also fires every frame and its
        // listeners apply their settings again each time.
        Application.targetFrameRate = options.fps;
        // The vSync members are numbered 0 to 2, matching the vSyncCount values Unity expects.
        QualitySettings.vSyncCount = (int)options.vsync;
        // TextureSettings is numbered in reverse so the cast gives the number of mipmap levels to
        // skip: High is 0 for full resolution, and Low is 2 for a quarter of the width and height.
        QualitySettings.masterTextureLimit = (int)options.Textures;
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnGraphicsSettingsChange);
    }

    //Setup UI
    void SetUI() {
        //Resolution
        if (resolutions == null) {
            resolutions = Screen.resolutions;
        }
        for (int i = 0; i < resolutions.Length; i++) {
            // Matches on width and height only; when several entries match, the last one wins, and
            // with no match the dropdown keeps its previous value.
            if (resolutions[i].width == options.resolution.width && resolutions[i].height == options.resolution.height){
                resolution.value = i;
            }
        }
        resolution.RefreshShownValue();
        
        //AA
        for (int i = 0; i < 4; i++) {
            switch (i) {
                case 0: 
                    if (options.AAMode == PostProcessLayer.Antialiasing.None) {
                        AA.value = i;
                    }
                    break;
                case 1: 
                    if (options.AAMode == PostProcessLayer.Antialiasing.FastApproximateAntialiasing) {
                        AA.value = i;
                    }
                    break;
                case 2: 
                    if (options.AAMode == PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing) {
                        AA.value = i;
                    }
                    break;
                case 3: 
                    if (options.AAMode == PostProcessLayer.Antialiasing.TemporalAntialiasing) {
                        AA.value = i;
                    }
                    break;
            }
        }
        AA.RefreshShownValue();

        //Textures
        for (int i = 0; i < 3; i++) {
            switch (i) {
                case 0: 
                    if (options.Textures == GraphicOptions.TextureSettings.Low) {
                        textures.value = i;
                    }
                    break;
                case 1: 
                    if (options.Textures == GraphicOptions.TextureSettings.Medium) {
                        textures.value = i;
                    }
                    break;
                case 2: 
                    if (options.Textures == GraphicOptions.TextureSettings.High) {
                        textures.value = i;
                    }
                    break;
            }
        }
        textures.RefreshShownValue();

        //Vsync
        for (int i = 0; i < 3; i++) {
            switch (i) {
                case 0: 
                    if (options.vsync == GraphicOptions.vSync.Off) {
                        vSync.value = i;
                    }
                    break;
                case 1: 
                    if (options.vsync == GraphicOptions.vSync.EveryVBlank) {
                        vSync.value = i;
                    }
                    break;
                case 2: 
                    if (options.vsync == GraphicOptions.vSync.EvertSecondVBlank) {
                        vSync.value = i;
                    }
                    break;
            }
        }
        vSync.RefreshShownValue();

        //AO
        for (int i = 0; i < 4; i++) {
            switch (i) {
                case 0: 
                    if (options.aoSettings == GraphicOptions.AOSettings.Off) {
                        AO.value = i;
                    }
                    break;
                case 1: 
                    if (options.aoSettings == GraphicOptions.AOSettings.Low) {
                        AO.value = i;
                    }
                    break;
                case 2: 
                    if (options.aoSettings == GraphicOptions.AOSettings.Medium) {
                        AO.value = i;
                    }
                    break;
                case 3: 
                    if (options.aoSettings == GraphicOptions.AOSettings.High) {
                        AO.value = i;
                    }
                    break;
            }
        }
        AO.RefreshShownValue();
        
        fulscreen.isOn = options.fullScreen;
        bloom.isOn = options.Bloom;
        // The inverse of Apply's division by 10: a stored uiScale of 1 puts the slider at 10.
        uiScale.value = options.uiScale * 10;
        volumetric.isOn = options.volumetricLight;
        fps.value = options.fps;
    }

    public void Apply() {
        // The first Apply after a size change only applies it and opens the confirmation window;
        // needConvermation is then cleared, so a second Apply saves directly.
        if (needConvermation) {
            timer = 10.0f;
            // The mode takes effect before confirmation, so the user sees it during the countdown.
            Screen.SetResolution(options.resolution.width, options.resolution.height, options.fullScreen, options.fps);
            options.uiScale = uiScale.value / 10;
            conformation.SetActive(true);
            needConvermation = false;
        }
        else {
            Save();
        }
    }

    //Read and write
    public void Save() {
        try {
            XmlParser.SaveData<GraphicOptions>(options, GamePath.GetGenericPath(GenericPaths.Settings, "GraphicsOptions"));
            // The button is disabled only after a successful write, so a failed save leaves it
            // available and shows a warning.
            save.interactable = false;
        }
        catch {
            MainMenu.instance.SetWarning(GamePath.GetGenericPath(GenericPaths.Settings));
        }
    }

    /// <summary>
    /// first decides whether the stored resolution and full-screen mode are reapplied to the
    /// screen; enable and disable pass false, and the countdown expiry passes true.
    /// </summary>
    public void Load(bool first) {
        try {
            if (GamePath.FileExsits(GamePath.GetGenericPath(GenericPaths.Settings), "*.xml", "GraphicsOptions")){
                options = XmlParser.LoadData<GraphicOptions>(GamePath.GetGenericPath(GenericPaths.Settings, "GraphicsOptions"), false);
            }
            else {
                // With no stored file, defaults of 1920 by 1080 at 60 are built, applied and
                // written at once; the early return skips SetUI, so the controls are not refreshed
                // on this path.
                options = new GraphicOptions();
                options.resolution.width = 1920;
                options.resolution.height = 1080;
                options.fps = 60;
                Screen.SetResolution(options.resolution.width, options.resolution.height, options.fullScreen, options.fps);
                options.uiScale = 1;
                SetSetting();
                Save();
                save.interactable = false;
                needConvermation = false;
                return;
            }
        }
        catch {
            // If the read fails, options keeps its previous value and the rest of Load still runs
            // with it.
            MainMenu.instance.SetWarning(GamePath.GetGenericPath(GenericPaths.Settings));
        }

        if (first) {
            Screen.SetResolution(options.resolution.width, options.resolution.height, options.fullScreen, options.fps);
        }
        // SetUI runs before save.interactable and needConvermation are cleared, so control
        // callbacks raised while the controls are set do not leave the menu marked as changed.
        SetUI();
        SetSetting();
        save.interactable = false;
        needConvermation = false;
    }

    //Reset
    public void Reset() {
        // Uses the same defaults as Load's no-file path but writes nothing; the save button is
        // enabled so the user can store them.
        options = new GraphicOptions();
        options.resolution.width = 1920;
        options.resolution.height = 1080;
        options.fps = 60;
        Screen.SetResolution(options.resolution.width, options.resolution.height, options.fullScreen, options.fps);
        options.uiScale = 1;
        SetUI();
        SetSetting();
        save.interactable = true;
    }
}

/// <summary>
/// The container that Save and Load pass to XmlParser; its field initialisers apply whenever a new
/// instance is built.
/// </summary>
public class GraphicOptions {
    public enum vSync {
        Off = 0,
        EveryVBlank = 1,
        EvertSecondVBlank = 2
    }

    public enum TextureSettings {
        /// <summary>
        /// These numbers are cast straight to QualitySettings.masterTextureLimit in SetSetting, so
        /// they must stay in reverse order of quality.
        /// </summary>
        Low = 2,
        Medium = 1,
        High = 0
    }

    public enum AOSettings {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }

    public TextureSettings Textures;
    /// <summary>
    /// Stays 0 in a new instance; Load and Reset set it to 60 before using one.
    /// </summary>
    public int fps;
    public Resolution resolution = new Resolution();
    public bool fullScreen = true;
    public float uiScale = 1;
    public bool Bloom = true;
    public PostProcessLayer.Antialiasing AAMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
    public bool volumetricLight = true;
    public vSync vsync = vSync.EveryVBlank;
    public AOSettings aoSettings = AOSettings.High;
    public float renderScale = 1;
}
