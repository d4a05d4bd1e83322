/*
 * Builds file system paths for each game data category: bundled content under the streaming assets
 * folder, templates and loot tables under the Resources folder inside Application.dataPath, and
 * saves and settings in a "Landinar" folder under the user's Documents, which is created when
 * missing. One GetGenericPath overload returns a folder path with a trailing slash; the other
 * appends a file name and the category's extension. TemplatesAsset and LootTable exist only in the
 * folder overload, so the file overload returns an empty string for them. The remaining helpers
 * wrap Directory.GetFiles and Path for listing files and testing whether a named file exists.
 */
using UnityEngine;

using System.IO;

public class GamePath
{
    /// <summary>
    /// Queried again from the environment on every access.
    /// </summary>
    private static string myDocuments
    {
        get
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        }
    }

    public static string GetGenericPath(GenericPaths type)
    {
        switch (type)
        {
            case GenericPaths.LevelData:
                // Paths are joined with forward slashes, which Windows and other platforms accept.
                return Application.streamingAssetsPath + "/Levels/";
            case GenericPaths.Savegame:
                // Directory.CreateDirectory also creates missing parent folders and does nothing
                // when the folder already exists, so the two calls are safe to repeat.
                if (!Directory.Exists(myDocuments + "/Landinar/Saves"))
                {
                    Directory.CreateDirectory(myDocuments + "/Landinar");
                    Directory.CreateDirectory(myDocuments + "/Landinar/Saves");
                }
                return myDocuments + "/Landinar/Saves/";
            case GenericPaths.Settings:
                if (!Directory.Exists(myDocuments + "/Landinar"))
                {
                    Directory.CreateDirectory(myDocuments + "/Landinar");
                }
                return myDocuments + "/Landinar/";
            case GenericPaths.AIShipData:
                return Application.streamingAssetsPath + "/AIShips/";
            case GenericPaths.PlayerShipData:
                return Application.streamingAssetsPath + "/Ships/";
            case GenericPaths.StationData:
                return Application.streamingAssetsPath + "/Stations/";
            case GenericPaths.EventTrees:
                return Application.streamingAssetsPath + "/EventTrees/";
            case GenericPaths.Quests:
                return Application.streamingAssetsPath + "/Quests/";
            case GenericPaths.TemplatesAsset:
                return Application.dataPath + "/Resources/Templates/";
            case GenericPaths.TemplatesXML:
                return Application.dataPath + "/Resources/Templates/";
            case GenericPaths.LootTable:
                return Application.dataPath + "/Resources/LootTable/";
            // Unknown categories return an empty string instead of throwing.
            default:
                return string.Empty;
        }
    }

    public static string GetGenericPath(GenericPaths type, string fileName)
    {
        switch (type)
        {
            case GenericPaths.LevelData:
                // fileName is passed without an extension; GetGenericPath(GenericPaths.LevelData,
                // "a") yields the streaming assets path plus "/Levels/a.xml".
                return Application.streamingAssetsPath + "/Levels/" + fileName + ".xml";
            case GenericPaths.Savegame:
                if (!Directory.Exists(myDocuments + "/Landinar/Saves"))
                {
                    Directory.CreateDirectory(myDocuments + "/Landinar");
                    Directory.CreateDirectory(myDocuments + "/Landinar/Saves");
                }
                return myDocuments + "/Landinar/Saves/" + fileName + ".save";
            case GenericPaths.AIShipData:
                return Application.streamingAssetsPath + "/AIShips/" + fileName + ".xml";
            case GenericPaths.Settings:
                if (!Directory.Exists(myDocuments + "/Landinar"))
                {
                    Directory.CreateDirectory(myDocuments + "/Landinar");
                }
                return myDocuments + "/Landinar/" + fileName + ".xml";
            case GenericPaths.PlayerShipData:
                return Application.streamingAssetsPath + "/Ships/" + fileName + ".xml";
            case GenericPaths.StationData:
                return Application.streamingAssetsPath + "/Stations/" + fileName + ".xml";
            case GenericPaths.EventTrees:
                return Application.streamingAssetsPath + "/EventTrees/" + fileName + ".et";
            case GenericPaths.Quests:
                return Application.streamingAssetsPath + "/Quests/" + fileName + ".q";
            case GenericPaths.TemplatesXML:
                return Application.dataPath + "/Resources/Templates/" + fileName + ".xml";
            default:
                return string.Empty;
        }
    }

    public static string[] GetFilesInFolder(string path)
    {
        return Directory.GetFiles(path);
    }

    /// <summary>
    /// extansion is passed to Directory.GetFiles as a search pattern, so it needs a wildcard form
    /// such as "*.save".
    /// </summary>
    public static string[] GetFilesInFolder(string path, string extansion)
    {
        return Directory.GetFiles(path, extansion);
    }

    public static string GetFileName(string path)
    {
        return Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>
    /// Compares file names without their extensions using case-sensitive string equality, so
    /// "slot1" matches ".../slot1.save"; a missing folder throws DirectoryNotFoundException.
    /// </summary>
    public static bool FileExsits(string path, string extansion, string name)
    {
        string[] files = GetFilesInFolder(path, extansion);

        foreach (string file in files)
        {
            string filename = GetFileName(file);
            if (name == filename)
            {
                return true;
            }
        }
        return false;
    }
}
