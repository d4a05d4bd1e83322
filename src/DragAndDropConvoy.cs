/*
 * Makes an item draggable. On begin it remembers its local position and parent and moves under the
 * canvas, while dragging it follows the mouse, and on end it returns to the remembered parent and
 * position. The static fields expose the dragged object, a dragging flag and its item value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragAndDropConvoy : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public static GameObject itemBeingDragged = null;

    private Vector3 startPosition;
    public Transform startParent;

    public Transform canvas;

    public int slotIndex;
    public bool inventory;
    public int itemNumber;
    public int itemValue;

    public static bool dragging;
    public static int currentItemValue;

    public void OnBeginDrag(PointerEventData eventData)
    {
        itemBeingDragged = gameObject;
        startPosition = transform.localPosition;
        startParent = transform.parent;
        transform.SetParent(canvas);
        // currentItemValue is not reset when the drag ends, so it keeps the last dragged item's
        // value.
        currentItemValue = itemValue;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 mousePos = Input.mousePosition;
        // Moves the origin to the screen center: on 1920x1080 a mouse at (960, 540) gives local
        // (0, 0), which lines up only if the canvas origin is at the screen center.
        mousePos -= new Vector2(Screen.width, Screen.height) / 2f;
        transform.localPosition = new Vector3(mousePos.x, mousePos.y, 0);
        dragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        itemBeingDragged = null;
        transform.SetParent(startParent);
        transform.localPosition = startPosition;
        dragging = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
