/*
 * Lists save files as selectable rows and starts loading the chosen one, from either a main menu
 * or a death screen. Each enable rebuilds the list from the save folder, newest first. Each row's
 * toggle reports its name through OnToggleSelect, which tracks the selection and enables or
 * disables the load button. The Load methods hand the selected name to saveLoadGame and then
 * switch menu or popup objects for their context. Cancel and Continue pick a branch by whether
 * mainMenu or deathPopup is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;

public class LoadUI : MonoBehaviour
{
    public List<SaveLoadToggle> toggles = new List<SaveLoadToggle>();
    public SaveLoadToggle saveTogglePrefab;
    public Transform content;
    public ToggleGroup toggleGroup;
    public SaveLoadGame saveLoadGame;
    public Button loadButton;
    string selectedFile;
    public GameObject VersionChekWindow;
    public MainMenu mainMenu;
    public GameObject deathPopup;
    public GameObject deathLoadPopup;
    public GameObject deathRoot;
    public bool cancel;

    private void OnEnable()
    {
        // Starts disabled because the rebuild below creates rows with nothing selected.
        loadButton.interactable = false;
        ReloadSaveData();
    }

    public void Cancel()
    {
        cancel = true;
        if (mainMenu)
        {
            mainMenu.root.SetActive(true);
        }
        if (deathPopup)
        {
            deathLoadPopup.SetActive(true);
            deathPopup.SetActive(false);
            deathRoot.SetActive(true);
        }
    }

    public void Continue()
    {
        if (mainMenu)
        {
            mainMenu.FadeAndDisable();
        }
        if (deathPopup)
        {
            deathLoadPopup.SetActive(true);
            deathPopup.SetActive(false);
            deathRoot.SetActive(false);
        }
    }

    void ReloadSaveData()
    {
        // GetComponentsInChildren includes content itself, so it is skipped; only the old rows and
        // their descendants are destroyed.
        Transform[] children = content.GetComponentsInChildren<Transform>();
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i] == content)
            {
                continue;
            }
            else
            {
                Destroy(children[i].gameObject);
            }
        }
        toggles.Clear();

        // Every file in the folder is listed, whatever its extension.
        string[] files = Directory.GetFiles(GamePath.GetGenericPath(GenericPaths.Savegame));
        List<FileInfo> saveDatas = new List<FileInfo>();
        for (int i = 0; i < files.Length; i++)
        {
            saveDatas.Add(new FileInfo(files[i]));
        }
        // Comparing b to a sorts in descending order, so the most recently written save comes
        // first.
        saveDatas.Sort((a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));

        for (int i = 0; i < saveDatas.Count; i++)
        {
            SaveLoadToggle tempToggle;
            tempToggle = Instantiate(saveTogglePrefab, content);
            tempToggle.toggle.group = toggleGroup;
            // A fresh local on each pass gives each listener its own name; "slot1.save" becomes
            // "slot1".
            string temp = saveDatas[i].Name.Replace(".save", string.Empty);
            tempToggle.toggle.onValueChanged.AddListener((a) => OnToggleSelect(temp, tempToggle.toggle));
            tempToggle.text = tempToggle.toggle.GetComponentInChildren<Text>();
            tempToggle.text.text = saveDatas[i].Name.Replace(".save", string.Empty);
            tempToggle.Date.text = saveDatas[i].LastWriteTime.ToString("dd/MM/yyyy");
            tempToggle.Time.text = saveDatas[i].LastWriteTime.ToString("HH:mm:ss");
            toggles.Add(tempToggle);
        }
    }

    /// <summary>
    /// Runs on every value change, on or off. Turning a row off leaves selectedFile as it was, and
    /// the button is disabled only once no row in the group is on.
    /// </summary>
    public void OnToggleSelect(string value, Toggle toggle)
    {
        if (toggle.isOn == true)
        {
            loadButton.interactable = true;
            selectedFile = value;
        }
        if(toggleGroup.AnyTogglesOn() == false)
        {
            loadButton.interactable = false;
        }
    }

    public void Load()
    {
        saveLoadGame.Load(selectedFile, this);
        PlayerData.player.CloseMenu();
    }

    public void LoadOnDeath()
    {
        saveLoadGame.Load(selectedFile, this);
        deathLoadPopup.SetActive(false);
        deathPopup.SetActive(true);
        deathRoot.SetActive(false);
    }

    public void LoadMain()
    {
        mainMenu.root.SetActive(false);
        saveLoadGame.Load(selectedFile, this);
    }
}
