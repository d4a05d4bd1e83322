/*
 * Sets a map marker's tooltip text, sprite and tint for a ShipTarget. The sprite depends on the
 * target's icon type: its own sprite, its ship class icon, or the shared interest sprite. The tint
 * depends on the player's faction status toward the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapIcon : MonoBehaviour
{
    public Image image;
    public Sprite intrestIcon;

    public MouseOverTooltip toolTip;

    public void SetGraphic(ShipTarget target)
    {
        toolTip.DescriptionToShow = target.name;

        switch (target.iconType)
        {
            case ShipTarget.IconType.Custom:
                image.sprite = target.icon;
                break;
            case ShipTarget.IconType.Ship:
                // The ship class's name value, cast to int, selects the class icon.
                image.sprite = GameData.shipClasses.classIcons[(int)target.ship.shipClass.name];
                break;
            case ShipTarget.IconType.Interst:
                image.sprite = intrestIcon;
                break;
        }

        // A status other than these three leaves the previous colour in place, because the switch
        // has no default.
        switch (PlayerData.faction.GetFactionStatusCompared(target.faction))
        {
            case Faction.Status.Neutral:
                image.color = Color.white;
                break;
            case Faction.Status.Friendly:
                image.color = GameData.uiColor.allied;
                break;
            case Faction.Status.Hostile:
                image.color = GameData.uiColor.enemy;
                break;
        }
    }
}
