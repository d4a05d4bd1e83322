/*
 * Builds the save menu list from the files in the savegame folder and saves the game under a
 * chosen or generated name. ReloadSaveData replaces all list entries with one toggle per file,
 * newest first, and selecting a toggle copies its name into the input field. Save opens the
 * override window when the file already exists. Otherwise it passes the name to SaveLoadGame with
 * ReloadSaveData as the callback, so the list refreshes after saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class SaveUI : MonoBehaviour
{
    public SaveLoadToggle saveTogglePrefab;

    public Transform content;

    public ToggleGroup toggleGroup;

    public InputField inputField;

    public SaveLoadGame saveLoadGame;

    public GameObject overrideWindow;

    public List<SaveLoadToggle> toggles = new List<SaveLoadToggle>();

    void OnEnable()
    {
        ReloadSaveData();
        inputField.text = "New SaveGame";
        inputField.textComponent.text = inputField.text;
        InputPlayer.inSaveMenu = false;
    }

    void OnDisable()
    {
        InputPlayer.inSaveMenu = false;
    }

    void ReloadSaveData() {
        //Delete current data
        Transform[] children = content.GetComponentsInChildren<Transform>();
        // GetComponentsInChildren includes content itself, hence the check; Destroy is deferred to
        // the end of the frame, so the old entries still exist until then.
        for (int i = 0; i < children.Length; i++) {
            if (children[i] != content)
            {
              Destroy(children[i].gameObject);
            }
        }
        toggles.Clear();
        
        //Create new data
        string[] filePaths = Directory.GetFiles(GamePath.GetGenericPath(GenericPaths.Savegame));
        var files = new List<FileInfo>();
   
        for (int i = 0; i < filePaths.Length; i++) {
            files.Add(new FileInfo(filePaths[i]));
        }
        
        // Comparing b to a sorts by descending write time, so the latest save comes first.
        Comparison<FileInfo> newestFirst = (a,b) => b.LastWriteTime.CompareTo(a.LastWriteTime);
        files.Sort(newestFirst);
 
        for (int i = 0; i < files.Count; ++i) {
            SaveLoadToggle toggle = Instantiate(saveTogglePrefab, content);
            toggle.toggle.group = toggleGroup;

            // Declared inside the loop, so each listener captures its own file name rather than
            // the last one.
            string temp = files[i].Name.Replace(".save", string.Empty);
            toggle.toggle.onValueChanged.AddListener(a => {
               OnToggleSelect(temp, toggle.toggle);
            });

            toggle.text = toggle.toggle.GetComponentInChildren<Text>();
            toggle.text.text = files[i].Name.Replace(".save", string.Empty);
            toggle.Date.text = files[i].LastWriteTime.ToString("dd/MM/yyyy");
            toggle.Time.text = files[i].LastWriteTime.ToString("HH:mm:ss");

            toggles.Add(toggle);
        }
    }

    public void OnToggleSelect(string value, Toggle toggle) {
        // Turning a toggle off also raises this callback; only the toggle being turned on writes
        // its name into the field.
        if (toggle.isOn) {
            inputField.text = value;
            inputField.textComponent.text = inputField.text;
        }
    }

    /// <summary>
    /// Splitting on every invalid file-name character and joining the pieces drops those
    /// characters; on Windows, "a:b?c" becomes "abc".
    /// </summary>
    public string GetSafeFilename(string filename)
    {
        //https://social.msdn.microsoft.com/Forums/en-US/3408e0ee-bdc8-4d48-a6af-2d1d9f43e3b7/remove-illegal-characters-in-a-string-to-make-it-safe-for-a-filename?forum=csharplanguage
        return string.Join(string.Empty, filename.Split(Path.GetInvalidFileNameChars()));
    }

    public void OnInputFieldSelect() {
        InputPlayer.inSaveMenu = true;
        inputField.text = GetSafeFilename(inputField.text);
        // Turning all toggles off raises their callbacks with false, which OnToggleSelect ignores,
        // so the field text is kept.
        toggleGroup.SetAllTogglesOff();
    }

    public void OnInputFieldDeSelect() {
        InputPlayer.inSaveMenu = false;
    }

    public void Save(bool overrideSave) {
        inputField.text = GetSafeFilename(inputField.text);
        // The path is built by plain concatenation, so the savegame folder path must end with a
        // separator for this check to find the file.
        if (File.Exists(GamePath.GetGenericPath(GenericPaths.Savegame) + inputField.text + ".save") && overrideSave == false){
          //Ask for confermation
          overrideWindow.SetActive(true);
        }
        else{
          saveLoadGame.Save(inputField.text, ReloadSaveData);
        }
    }

    public void SaveMain(){
      // The generated name is SaveGame_ followed by day-month-year and hour-minute-second, and it
      // skips the override check that Save(bool) makes. After saving, control goes to the main
      // menu here, and to quitting in SaveQuit.
      saveLoadGame.Save(string.Format(
                "SaveGame_{0}", 
                DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"))
               , MenuController.ToMainMenu);
    }

    public void SaveQuit(){
      saveLoadGame.Save(string.Format(
                "SaveGame_{0}", 
                DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"))
               , MenuController.Quit);
    }
}
