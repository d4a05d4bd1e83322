/*
 * Turns the bloom effect of one post-process volume on or off from
 * GraphicOptionsMenu.options.Bloom, both on enable and whenever OnGraphicsSettingsChange fires.
 * Subscription waits until LoadAssets.Loaded is set, while SetSetting runs once immediately.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcSettings : MonoBehaviour
{
    public PostProcessVolume proc;

    void OnEnable()
    {
        if (!LoadAssets.Loaded) {
            StartCoroutine(DelaydStart());
        }
        else {
            GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
        }

        SetSetting();
    }

    IEnumerator DelaydStart() {
        yield return new WaitUntil(() => LoadAssets.Loaded);
        GameEvents.AddListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
        SetSetting();
    }
    
    void OnDisable()
    {
        GameEvents.RemoveListner(GameEvents.EventType.OnGraphicsSettingsChange, SetSetting);
    }

    void SetSetting() {
        for (int i = 0; i < proc.profile.settings.Count; i++) {
            // The effect is matched by object name, so only a setting named exactly "Bloom(Clone)"
            // is toggled; settings with any other name are left as they are.
            switch (proc.profile.settings[i].name) {
                case "Bloom(Clone)":
                    proc.profile.settings[i].active = GraphicOptionsMenu.options.Bloom;
                break;
            }
        }
    }
}
