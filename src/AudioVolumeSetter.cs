/*
 * Drives four audio mixer groups from four UI sliders and stores their values as XML. Update
 * copies the sliders into audioOptions and the mixer every frame, so slider moves are heard at
 * once. Save writes audioOptions to disk. Load runs on every enable and disable, reads the file
 * back into the sliders and the mixer, and so discards unsaved changes. When no file exists, Load
 * falls through to Reset, which writes defaults of 100 first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class AudioVolumeSetter : MonoBehaviour
{
    public AudioMixer mixer;

    public List<Slider> sliders = new List<Slider>();
    public List<Text> dbStrings = new List<Text>();

    AudioOptions audioOptions = new AudioOptions();

    void OnEnable()
    {
        Load();
    }

    void OnDisable()
    {
        Load();
    }

    void Update() {
        SetSetting();
    }

    void SetSetting() {
        for (int i = 0; i < sliders.Count; i++){
            // dbStrings is indexed by the slider index, so it needs at least as many entries as
            // sliders; null entries are skipped.
            if (dbStrings[i]){
                dbStrings[i].text = sliders[i].value + " %";
            }
        }
        
        // The fixed indices 0 to 3 need at least four sliders, ordered master, music, effects,
        // vocals.
        audioOptions.master = sliders[0].value;
        audioOptions.music = sliders[1].value;
        audioOptions.effects = sliders[2].value;
        audioOptions.vocals = sliders[3].value;

        // Maps a 0 to 100 slider value onto the mixer parameter: 100 gives 0, 50 gives -40 and 0
        // gives -80.
        mixer.SetFloat("master", 0.8f * audioOptions.master - 80);
        mixer.SetFloat("music", 0.8f * audioOptions.music - 80);
        mixer.SetFloat("effects", 0.8f * audioOptions.effects - 80);
        mixer.SetFloat("vocals", 0.8f * audioOptions.vocals - 80);
    }

    //Read and write
    public void Save(){
        try {
            XmlParser.SaveData<AudioOptions>(audioOptions, GamePath.GetGenericPath(GenericPaths.Settings, "AudioOptions"));
        }
        catch {
            MainMenu.instance.SetWarning(GamePath.GetGenericPath(GenericPaths.Settings));
        }
    }

    public void Load() {
        try {
            if(GamePath.FileExsits(GamePath.GetGenericPath(GenericPaths.Settings), "*.xml", "AudioOptions")){
                audioOptions = XmlParser.LoadData<AudioOptions>(GamePath.GetGenericPath(GenericPaths.Settings, "AudioOptions"), false);
            }
            else {
                Reset();
            }
        }
        catch {
            MainMenu.instance.SetWarning(GamePath.GetGenericPath(GenericPaths.Settings));
        }
        
        // If the read fails, the warning is shown and the sliders and mixer still take whatever
        // audioOptions held before.
        sliders[0].value = audioOptions.master;
        sliders[1].value = audioOptions.music;
        sliders[2].value = audioOptions.effects;
        sliders[3].value = audioOptions.vocals;

        mixer.SetFloat("master", 0.8f * audioOptions.master - 80);
        mixer.SetFloat("music", 0.8f * audioOptions.music - 80);
        mixer.SetFloat("effects", 0.8f * audioOptions.effects - 80);
        mixer.SetFloat("vocals", 0.8f * audioOptions.vocals - 80);
   }

   public void Reset() {
        sliders[0].value = 100;
        sliders[1].value = 100;
        sliders[2].value = 100;
        sliders[3].value = 100;
        // SetSetting copies the new slider values into audioOptions before Save writes them; in
        // the other order the old values would be stored.
        SetSetting();
        Save();
    }

    public class AudioOptions {
        public float master;
        public float music;
        public float effects;
        public float vocals;
    }
}
