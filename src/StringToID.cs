/*
 * Pairs a persistent integer ID with a name and offers static linear searches over a list of these
 * pairs in either direction. Each search returns the first matching entry in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringToID
{
    public int persistentID;
    public string name;

    public StringToID(int id, string name)
    {
        this.persistentID = id;
        this.name = name;
    }

    public static bool NameAndIDMatch(List<StringToID> stringToID, int ID)
    {
        for (int i = 0; i < stringToID.Count; i++)
        {
            if (ID == stringToID[i].persistentID)
            {
                return true;
            }
        }

        return false;
    }

    public static int NameAndIDMatchIndex(List<StringToID> stringToID, int ID)
    {
        for (int i = 0; i < stringToID.Count; i++)
        {
            if (ID == stringToID[i].persistentID)
            {
                return i;
            }
        }

        // No match also returns 0, the same value as a match at the first entry, so the two cases
        // look alike without a NameAndIDMatch check.
        return 0;
    }

    public static string NameOfID(List<StringToID> stringToID, int ID)
    {
        for (int i = 0; i < stringToID.Count; i++)
        {
            if (ID == stringToID[i].persistentID)
            {
                return stringToID[i].name;
            }
        }

        // An unknown ID yields an empty string and logs nothing.
        return string.Empty;
    }

    public static int IDofName(List<StringToID> stringToID, string name)
    {
        for (int i = 0; i < stringToID.Count; i++)
        {
            if (name == stringToID[i].name)
            {
                return stringToID[i].persistentID;
            }
        }

        // An unknown name is logged as an error and gives -1.
        Debug.LogError(string.Empty + name + " doesn’t not exist! ");

        return -1;
    }
}
