/*
 * Part tooltip that loads its part from partID on first hover and shows the part's details after
 * half a second.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PartMouseOverTooltip : MouseOverTooltip
{
    public ShipObjectPlaceable part;
    public int partID;
    

    public override void OnPointerEnter(PointerEventData eventData)
    {
       
        // A negative partID means nothing is loaded, so hovering does nothing until part is
        // assigned.
        if (part == null && partID >= 0)
            part = Assets.GetShipObjectPlaceable(partID);
        if (part != null)
        {
            time = 0f;
            overObject = true;
        }
            

    }

    public override void Update()
    {
       
        if (overObject)
        {
            time += Time.deltaTime;
            if (time > 0.5f)
            {
                ToolTipController.instance.ShowToolTip(part,0,0);
                overObject = false;
                time = 0;
            }
        }
    }
}
