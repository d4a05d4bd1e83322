/*
 * A ScriptableObject asset that holds the UI palette, grouped by headers and set in the inspector.
 * GetTeamColor maps a faction status to neutral, enemy or allied, and returns white for any other
 * status.
 */
using UnityEngine;

public class UIColor : ScriptableObject
{
    [Header("sensor colors")]
    public Color neutral;
    public Color enemy;
    public Color allied;
    /// <summary>
    /// Used for structure rows in FleetInfoUI and for station icons on the star map.
    /// </summary>
    public Color structure;
    public Color wrecked;

    [Header("part colors")]
    public Color common;
    public Color rare;
    public Color epic;
    public Color disabled;

    [Header("part layout colors")]
    public Color inside;
    public Color outside;
    public Color part;
    public Color wall;
    public Color resourcePositive;    
    public Color resourceNegaive;


    [Header("Weapon cooldown")]
    public Color onCooldown;
    public Color ready;

    [Header("Shield Colors")]
    public Color shieldNormal;
    public Color shieldRecharge;

    /// <summary>
    /// StarmapUI draws the player's route in WaypointPlayer and the quest route in WaypointMission,
    /// both at 30% alpha.
    /// </summary>
    [Header("Waypoint Colors")]
    public Color WaypointPlayer;
    public Color WaypointMission;
    public Color WaypointMissionNotTracking;

    [Header("Mission Colors")]
    public Color completed;
    public Color failed;
    public Color normal;
    public Color medium;
    public Color Hard;

    [Header("UI Colors")]
    public Color selectedInventory;
    public Color deselectedInventory;

    /// <summary>
    /// MapIcon reads enemy and allied directly but uses plain white, not neutral, for neutral
    /// targets.
    /// </summary>
    public Color GetTeamColor(Faction.Status status)
    {
        switch (status)
        {
            case Faction.Status.Neutral:
                return neutral;

            case Faction.Status.Hostile:
                return enemy;

            case Faction.Status.Friendly:
                return allied;

            default:
                return Color.white;
        }
    }
}
