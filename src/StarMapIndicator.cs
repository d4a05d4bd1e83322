/*
 * Labels one star on the star map; Init points its button at the StarmapUI and sector id and shows
 * the sector name.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StarMapIndicator: MonoBehaviour
{
    public StarmapButton starMapButton;
    public Text nameText;
    public List<Image> icons = new List<Image>();

    public void Init(StarmapUI controller, int id, string nameText)
    {
        this.starMapButton.controller = controller;
        this.starMapButton.id = id;

        this.nameText.text = nameText;
    }

}
