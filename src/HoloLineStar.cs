/*
 * Each frame draws a line straight down from this object and puts the circle at its end.
 */
using UnityEngine;

public class HoloLineStar : MonoBehaviour {

    public LineRenderer lineRenderer;
    public Transform circle;

    void Update()
    {
        lineRenderer.SetPosition(0, Vector3.zero);
        // The length is 200 plus the world height. For an unrotated, unscaled object at y 50 the
        // line is 250 long, so its end sits at world y -200 whatever the height.
        lineRenderer.SetPosition(1, Vector3.down * (200f + transform.position.y));
        circle.transform.localPosition = Vector3.down * (200f + transform.position.y);
    }
}
