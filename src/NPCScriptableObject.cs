/*
 * Holds NPC data in which position, rotation, active and interactable flags and welcome messages
 * each exist twice: a serialized value for the editor and a local value for play mode. The
 * properties use the local value while the game runs and the serialized one otherwise, so
 * play-mode changes don't alter the asset. Reset, or any edit-mode read of a property, copies a
 * serialized value into its local twin.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCScriptableObject : ScriptableObject {
    public Sprite portrait;
    public Vector3 localPositions;
    public int sceneID;

    [SerializeField]
    Vector3 pos;
    Vector3 localPos;
    [SerializeField]
    float rot;
    float localRot;
    [SerializeField]
    bool active = true;
    [SerializeField]
    bool intractable;
    bool localIntractable;
    bool localActive;

    public int persistentID;


    [SerializeField]
    List<string> welcomeMessages = new List<string>();
    List<string> localWelcomeMessages = new List<string>();

    /// <summary>
    /// True as soon as position, rotation, active or interactable differs between the two copies;
    /// welcome messages are not compared.
    /// </summary>
    public bool changed
    {
        get
        {
            if (pos != localPos)
            {
                return true;
            }
            if (rot != localRot)
            {
                return true;
            }
            if (active != localActive)
            {
                return true;
            }
            if (intractable != localIntractable)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// In the editor, reading also syncs the local copy, so this getter has a side effect.
    /// </summary>
    public Vector3 Pos
    {
        get
        {
            if (Application.isPlaying)
            {
                return localPos;
            }
            localPos = pos;
            return pos;
        }
        set
        {
            if (Application.isPlaying)
            {
                localPos = value;
            }
            else
            {
                pos = value;
            }
        }
    }


    public float Rot
    {
        get
        {
            if (Application.isPlaying)
            {
                // Play-mode rotation is rounded to a whole number both when stored and when read,
                // e.g. setting 44.6 stores 45.
                return Mathf.Round(localRot);
            }
            localRot = Mathf.Round(rot);
            // Returns the raw serialized value while the local copy gets the rounded form, e.g.
            // 44.6 is returned while 45 is stored.
            return rot;
        }
        set
        {
            if (Application.isPlaying)
            {
                localRot = Mathf.Round(value);
            }
            else
            {
                rot = Mathf.Round(value);
            }
        }
    }

    public bool Intractable
    {
        get
        {
            if (Application.isPlaying)
            {
                return localIntractable;
            }
            localIntractable = intractable;
            return intractable;
        }
        set
        {
            if (Application.isPlaying)
            {
                localIntractable = value;
            }
            else
            {
                intractable = value;
            }
        }
    }

    public bool Active
    {
        get
        {
            if (Application.isPlaying)
            {
                return localActive;
            }
            localActive = active;
            return active;
        }
        set
        {
            if (Application.isPlaying)
            {
                localActive = value;
            }
            else
            {
                active = value;
            }
        }
    }

    public List<string> WelcomeMessages
    {
        get
        {
            if (Application.isPlaying)
            {
                return localWelcomeMessages;
            }
            // Assigns the same list object, so edits made through either field reach both.
            localWelcomeMessages = welcomeMessages;
            return welcomeMessages;
        }
        set
        {
            if (Application.isPlaying)
            {
                localWelcomeMessages = value;
            }
            else
            {
                welcomeMessages = value;
            }
        }
    }

    public virtual void Reset()
    {
        localActive = active;
        localIntractable = intractable;
        // The messages list is shared rather than copied, so play-mode edits to its contents also
        // change the serialized list.
        localWelcomeMessages = welcomeMessages;
        localPos = pos;
        localRot = rot;
    }

    public void OnEnable()
    {
        // Clears all hide flags so the asset is shown and saved normally.
        hideFlags = HideFlags.None;
    }
}
