/*
 * Routes clicks on a star indicator to its StarmapUI: a left click focuses sector id, a right
 * click opens the sub-menu for it, and other buttons do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StarmapButton : MonoBehaviour, IPointerClickHandler
{
    public StarmapUI controller;
    public int id;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            controller.focus(id);
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            controller.openSubMenu(id);
        }
    }
}
