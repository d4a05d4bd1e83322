using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A clickable pop-up that WorldPopUp pools and keeps above the world object pos.
/// </summary>
public class PopUp : MonoBehaviour
{
    public RectTransform rect;
    public Button button;
    public Text text;
    public Image icon;
    public int ID;
    public Transform pos;

    public void FillPopUP(Transform pos, string text, Sprite icon)
    {
        this.pos = pos;
        this.text.text = text;
        this.icon.sprite = icon;
    }
}
