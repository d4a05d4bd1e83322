/*
 * Applies the static graphics options to one camera's anti-aliasing, volumetric light and HBAO
 * ambient occlusion, and applies them again whenever OnGraphicsSettingsChange fires. If
 * LoadAssets.Loaded is not yet set, a coroutine waits for it before subscribing; in either case
 * SetSetting also runs once immediately. Separately, Update scales the occlusion distance and
 * intensity with CameraController.camLerpPos.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CameraSettings : MonoBehaviour
{
    public Camera cam;
    public PostProcessLayer proc;
    public VolumetricLightRenderer volLight;
    public HBAO habo;

    HBAO_Core.AOSettings settings;

    void Update()
    {
        if (habo == null)
            return;
        
        // The settings are read, edited and assigned back as a whole, which is why a field holds
        // the copy.
        settings = habo.aoSettings;
        // Mathf.Lerp clamps its factor to 0..1; a camLerpPos of 0.5 gives a distance of 575 and an
        // intensity of 3.
        settings.maxDistance = Mathf.Lerp(150, 1000, CameraController.camLerpPos);
        settings.intensity = Mathf.Lerp(2, 4, CameraController.camLerpPos);
        habo.aoSettings = settings;
    }

    void OnEnable()
    {
        if (!LoadAssets.Loaded) {
            StartCoroutine(DelaydStart());
        }
        else {
            GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange,SetSetting);
        }

        SetSetting();
    }

    IEnumerator DelaydStart() {
        yield return new WaitUntil(() => LoadAssets.Loaded);
        GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange,SetSetting);
        SetSetting();
    }
    
    void OnDisable()
    {
        GameEvents.RemoveListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
    }

    void SetSetting() {
        proc.antialiasingMode = GraphicOptionsMenu.options.AAMode;

        volLight.enabled = GraphicOptionsMenu.options.volumetricLight;

        // proc and volLight are used unconditionally above, but HBAO is optional; without it, only
        // those two settings are applied.
        if (habo == null)
            return;

        switch (GraphicOptionsMenu.options.aoSettings) {
            case GraphicOptions.AOSettings.Off:
                habo.enabled = false;
                break;
            case GraphicOptions.AOSettings.Low:
                habo.enabled = true;
                habo.ApplyPreset(HBAO_Core.Preset.FastestPerformance);
                break;
            case GraphicOptions.AOSettings.Medium:
                habo.enabled = true;
                habo.ApplyPreset(HBAO_Core.Preset.Normal);
                break;
            case GraphicOptions.AOSettings.High:
                habo.enabled = true;
                habo.ApplyPreset(HBAO_Core.Preset.HighestQuality);
                break;
        }
    }
}
