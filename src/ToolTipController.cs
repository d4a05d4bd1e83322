/*
 * Runs a single tooltip panel. Start registers this component as instance and hides the panel,
 * which is the parent of the toolTip text. While the panel is active, Update keeps it next to the
 * mouse. The three ShowToolTip overloads fill plain text, part stats or template stats and show
 * the panel; DisableToolTip hides all of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTipController : MonoBehaviour
{
    public static ToolTipController instance;

    public Text toolTip;
    public RectTransform toolTipRect;

    public Vector2 pos;

    public PartStats partStats;
    public TemplateStats templateStats;

    void Start()
    {
        instance = this;
        // The panel is the text's parent rect, so the Text must sit directly under the panel.
        toolTipRect = toolTip.transform.parent as RectTransform;
        toolTipRect.gameObject.SetActive(false);
    }

    void Update()
    {
        if (toolTipRect.gameObject.activeSelf)
            SetTooltipPos();
    }

    /// <summary>
    /// Turns the mouse position into an offset from the screen centre. It then moves 20 px toward
    /// the centre on each axis and flips the pivot so the panel grows toward the centre. Example on
    /// 1920x1080 with the mouse at (1800,900): the offset is (840,360), becomes (820,340) with
    /// pivot (1,1), and with scale factor 2 the local position is (410,170).
    /// </summary>
    void SetTooltipPos()
    {
        // Without the UI manager there is no canvas scale factor, so the panel is left where it
        // is.
        if (PlayerUIManager.playerUIManager == null)
        {
            return;
        }

        pos = Input.mousePosition;

        pos = pos - new Vector2(Screen.width, Screen.height) / 2;

        if (Input.mousePosition.y > Screen.height / 2)
        {
            pos += -new Vector2(0, 20);
            toolTipRect.pivot = new Vector2(toolTipRect.pivot.x, 1);
        }
        else
        {
            pos += new Vector2(0, 20);
            toolTipRect.pivot = new Vector2(toolTipRect.pivot.x, 0);
        }

        if (Input.mousePosition.x > Screen.width / 2)
        {
            pos += -new Vector2(20, 0);
            toolTipRect.pivot = new Vector2(1, toolTipRect.pivot.y);
        }
        else
        {
            pos += new Vector2(20, 0);
            toolTipRect.pivot = new Vector2(0, toolTipRect.pivot.y);
        }

        toolTipRect.localPosition = pos / PlayerUIManager.playerUIManager.scale.scaleFactor;
    }

    public void DisableToolTip()
    {
        toolTipRect.gameObject.SetActive(false);
        // The panel is also moved far off-screen, besides being hidden.
        toolTipRect.localPosition = new Vector3(-3000, -3000, 0);
        toolTip.gameObject.SetActive(false);
        partStats.gameObject.SetActive(false);
        templateStats.gameObject.SetActive(false);
    }

    public void ShowToolTip(string text)
    {
        // An empty string shows nothing and leaves the panel as it was.
        if (text == string.Empty)
        {
            return;
        }

        toolTip.text = text;
        toolTipRect.gameObject.SetActive(true);
        toolTip.gameObject.SetActive(true);
    }

    /// <summary>
    /// None of the overloads hide the other two sections; only DisableToolTip does.
    /// </summary>
    public void ShowToolTip(ShipObjectPlaceable part, int amount = 0, int max = 0)
    {
        partStats.SetStats(part, amount, max);
        toolTipRect.gameObject.SetActive(true);
        partStats.gameObject.SetActive(true);
    }

    public void ShowToolTip(ShipTemplate part)
    {
        templateStats.SetStats(part);
        toolTipRect.gameObject.SetActive(true);
        templateStats.gameObject.SetActive(true);
    }
}
