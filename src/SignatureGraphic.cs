using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One contact in the ship UI's sensor list. id is the persistentID of the target it shows; the
/// icon is tinted by the target's standing toward the player.
/// </summary>
public class SignatureGraphic : MonoBehaviour
{
    public int id;
    public Toggle toggle;
    public Image icon;
    public Text label;
    public Image waypointMarker;

    /// <summary>
    /// Shows or hides the entry; hidden entries wait in the ship UI's pool.
    /// </summary>
    public void Toggle(bool value)
    {
        gameObject.SetActive(value);
    }

    public void SetGraphic(ShipTarget target)
    {
        id = target.persistentID;

        label.text = target.name;
        icon.sprite = target.icon;

        // Wrecks get the wreck colour, factionless targets keep their own colour.
        if (target.ship != null && target.ship.Wracked)
        {
            icon.color = GameData.uiColor.wrecked;
        }
        else if (target.faction != null)
        {
            icon.color = GameData.uiColor.GetTeamColor(PlayerData.faction.GetFactionStatusCompared(target.faction, target.ship));
        }
        else
        {
            icon.color = target.color;
        }
    }

    public void SetWaypointMarker(bool value, Color color)
    {
        waypointMarker.enabled = value;
        waypointMarker.color = color;
    }
}
