/*
 * Tints a template entry: locked templates show the icon and border in the disabled colour, and
 * unlocked ones show them in white.
 */
using UnityEngine;
using UnityEngine.UI;


public class TemplateButton : MonoBehaviour {

	public TemplateMouseOverTooltip toolTip;
	public Toggle toggle;
	public Image icon;
	public Image border;
	public Text text;
	public int id;

	public bool unlocked;
	public bool build;

	public virtual void SetColor()
	{
		if(!unlocked)
		{
			icon.color = GameData.uiColor.disabled;

            border.color = GameData.uiColor.disabled;
		}
		else
		{
			icon.color = Color.white;
			border.color = Color.white;
		}
	}

}
