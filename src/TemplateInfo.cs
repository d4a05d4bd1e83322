/*
 * Holds the text fields and large icon of a template detail panel; UpdateInfo does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemplateInfo : MonoBehaviour 
{

	public int ID;
	public Text titel;
	public Text info;
	public Text description;
    public Image bigIcon;


	public void UpdateInfo()
	{
	}
		
}
