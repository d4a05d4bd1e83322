/*
 * Fills a tooltip panel with a ship template's description, name, large icon and info text. It
 * then appends hull and per-room HP taken from the player's own template record, looked up by the
 * template ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemplateStats : MonoBehaviour
{
    public Text titel;
    public Text stats;
    public Image layout;
    public Text description;

    /// <summary>
    /// Returns false for a negative id or an empty slot in Assets.shipTemplates. Otherwise it fills
    /// the panel and returns true.
    /// </summary>
    public bool SetStats(int partID)
    {
        if (partID >= 0)
        {
            ShipTemplate part = Assets.shipTemplates[partID];

            if (part != null)
            {
                SetStats(part);
                return true;
            }
        }

        return false;
    }

    public void SetStats(ShipTemplate template)
    {
        description.text = template.description;

        titel.text = template.shipName;
        layout.sprite = template.largeIcon;

        stats.text = template.info;

        EventTreeSystem.Template baseTemplate = PlayerData.GetTempalte(template.ID);

        // Example: "Hull HP: 80/100" followed by a blank line.
        stats.text += "\n\nHull HP: " + baseTemplate.shipStats.hpHull + "/" + baseTemplate.shipStats.maxHpHull + "\n";

        // hpRooms drives the loop, so maxHpRooms and brokenRooms must be at least as long. A line
        // reads, for example, " Room 0 HP: 5/10   Broken: False".
        for (int i = 0; i < baseTemplate.shipStats.hpRooms.Count; i++)
        {
            stats.text += "\n Room " + i + " HP: " + baseTemplate.shipStats.hpRooms[i] + "/" + baseTemplate.shipStats.maxHpRooms[i] + "   Broken: " + baseTemplate.shipStats.brokenRooms[i];
        }
    }
}
