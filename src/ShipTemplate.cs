/*
 * Holds a ship design as a ScriptableObject asset: hull and class type, display text, icons, size,
 * mass, cost, loot levels and a serialized room list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipTemplate : ScriptableObject
{
    public TextAsset text;
    public HullBiomeType type;
    public ShipClassEnum classType;
    public string shipName;
    public string description;
    public Sprite smallIcon;
    public Sprite largeIcon;
    public string info;
    public int tiles;
    public int mass;
    public int cost;
    public int ID;
    [SerializeField]
    private List<int> rooms = new List<int>();
    public int[] lootLevels = new int[1] { 0 };
    public List<int> Rooms
    {
        get
        {
            return rooms;
        }
        set
        {
            Debug.Log("?");
            // Assignment works only outside play mode, so runtime code can read Rooms but not
            // replace the list.
            if (!Application.isPlaying)
                rooms = value;
        }
    }
}
