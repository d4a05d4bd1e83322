/*
 * Shows a ship template's tooltip after the pointer has stayed over the object for more than half
 * a second. OnPointerEnter resolves the template from Assets.shipTemplates by partID when none is
 * set; a negative partID means no lookup. The hover timer starts only if a template exists. Update
 * shows the tooltip once per hover, then stops counting.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TemplateMouseOverTooltip : MouseOverTooltip
{
    public ShipTemplate template;
    public int partID;

    public override void OnPointerEnter(PointerEventData eventData)
    {
        // Once loaded, the template is kept and reused on later hovers.
        if (template == null)
        {
            if(partID >= 0)
            {
                template = Assets.shipTemplates[partID];
            }
        }

        if (template != null)
        {
            time = 0;
            overObject = true;
        }
    }

    public override void Update()
    {
        if (overObject)
        {
            time += Time.deltaTime;

            // The timer is reset and overObject cleared, so the tooltip is requested only once per
            // hover.
            if (time > 0.5f)
            {
                ToolTipController.instance.ShowToolTip(template);

                overObject = false;
                time = 0;
            }
        }
    }
}
