/*
 * Grows the parent RectTransform each frame to its original size plus this element's size plus a
 * border. Disabling restores the original parent size.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ParentScaler : MonoBehaviour
{

    public bool addWidth;
    public bool addHeight;

    public RectTransform parentToScale;
    RectTransform thisTransform;

    public Vector2 borders;

    public float pHeight;
    public float pWidth;
    public float height;
    public float width;

    bool start = false;



	void OnEnable () 
    {
        thisTransform = GetComponent<RectTransform>();
        // Clearing start makes the next update capture the parent's size again.
        start = false;

    }

    void OnDisable ()
    {
        if (start && parentToScale != null)
        {
            if (addWidth)
            {
                parentToScale.SetWidth(pWidth);
            }
            if (addHeight)
            {
                parentToScale.SetHeight(pHeight);
            }
        }
    }

    public void updateParent()
    {
        if (!start)
        {
            // Replaces any assigned parentToScale with the direct parent and records its size as
            // the base.
            parentToScale = transform.parent.GetComponent<RectTransform>();
            pHeight = parentToScale.GetHeight();
            pWidth = parentToScale.GetWidth();

            start = true;
        }

        if (addWidth)
        {
            // Example: this width 150, borders.x 20, parent base 200 gives a parent width of 370.
            width = thisTransform.GetWidth();
            width += borders.x;
            width += pWidth;

            parentToScale.SetWidth(width);

        }
        if (addHeight)
        {
            height = thisTransform.GetHeight();
            height += borders.y;
            height += pHeight;

            parentToScale.SetHeight(height);
        }
    }

	// Update is called once per frame
	void Update () 
    {
        updateParent();
	}
}
