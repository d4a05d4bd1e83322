using UnityEngine;

/// <summary>
/// Arrow around the player ship pointing at a target. The root turns toward the target, the child
/// carries the arrow mesh at its distance and scale, and ren is its renderer for the colour.
/// </summary>
public class RadarArrow : MonoBehaviour
{
    public Transform child;
    public Renderer ren;

    /// <summary>
    /// Shows or hides the arrow mesh; the root stays active so it can keep turning.
    /// </summary>
    public void Toggle(bool value)
    {
        child.gameObject.SetActive(value);
    }
}
