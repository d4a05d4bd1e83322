/*
 * Left click hides the map menu; right click opens it at the mouse position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnRightMouseButton : MonoBehaviour, IPointerClickHandler 
{

    public RectTransform mapMenu;
    public GameObject warpTo;
    public void OnPointerClick(PointerEventData eventData)
    {
        

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            mapMenu.gameObject.SetActive(false);
        }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            mapMenu.position = Input.mousePosition;
            mapMenu.gameObject.SetActive(true);
            if (warpTo != null)
            {
                // The warp entry is shown only while debug mode is on.
                warpTo.SetActive(DebugConsole.debugMode);
            }
           
        }
    }
}
