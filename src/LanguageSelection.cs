/*
 * Lets the player switch language from a dropdown, previewing each choice at once and reverting it
 * on close unless Save was called. SelecLanguage applies and records a choice, and Save commits it
 * as current. Load runs on disable and either clears the saved flag or switches back to current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelection : MonoBehaviour
{
    public Dropdown dropdown;
    List<string> languages = new List<string>();

    bool saved;
    int current;

    int selected;

    void OnEnable()
    {
        languages = new List<string>(Language.GetLanguages());
        dropdown.ClearOptions();
        dropdown.AddOptions(languages);

        // Needs at least one language. The search runs only when the dropdown's entry differs from
        // the active language; if nothing matches, neither the dropdown nor current changes.
        if (languages[dropdown.value] != Language.CurrentLanguage().ToString()) {
            for (int i = 0; i < languages.Count; i++) {
                if (languages[i] == Language.CurrentLanguage().ToString()) {
                    dropdown.value = i;
                    current = i;
                }
            }
        }
    }

    void OnDisable()
    {
        Load();
    }

    public void SelecLanguage(int index) {
        Language.SwitchLanguage(languages[index]);
        selected = index;
        if (TextUILocalistion.changeLangauge != null)
            TextUILocalistion.changeLangauge.Invoke();
    }

    //Read and write
    public void Save() {
        saved = true;
        current = selected;
    }

    /// <summary>
    /// saved lets one Save survive the next Load; clearing the flag means a later Load without a
    /// new Save reverts again.
    /// </summary>
    public void Load() {
        if (saved) {
            saved = false;
        }
        else {
            Language.SwitchLanguage(languages[current]);
            selected = current;
            if (TextUILocalistion.changeLangauge != null)
                TextUILocalistion.changeLangauge.Invoke();
        }
    }

    public void Reset() {
        Language.SwitchLanguage("EN");
        if (TextUILocalistion.changeLangauge != null)
            TextUILocalistion.changeLangauge.Invoke();
    }
}
