using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One weapon group entry of the ship UI: the on/off toggle, the cooldown sliders of the middle,
/// left and right guns with their fill images, the ammo count and the group's labels.
/// </summary>
public class WeaponGroupToggle : MonoBehaviour
{
    public Toggle toggle;
    public Text toggleText;
    public Text Number;
    public List<Image> toggleImages = new List<Image>();
    public List<Image> toggleImagesInv = new List<Image>();

    public Slider slider;
    public Slider Lslider;
    public Slider Rslider;
    public Image sliderImage;
    public Image LsliderImage;
    public Image RsliderImage;

    public Image ammoIcon;
    public Text ammoText;
}
