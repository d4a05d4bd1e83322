/*
 * Holds the widget references and values for one inventory entry and has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryButton : MonoBehaviour
{
    public int ID;
    public Button eject;
    public Button loadAmmo;
    public Image icon;
    public Text title;
    public int amount;
    public Text amountText;
    public MouseOverTooltip tooltip;
    public Toggle toggle;
}
