using UnityEngine;

/// <summary>
/// The ship builder's placement box; col is the tint (green for a valid spot, clear to hide it)
/// and is applied to the box's material each frame.
/// </summary>
public class SelectionBoxTile : MonoBehaviour
{
    public Color col;

    private Renderer ren;

    void Awake()
    {
        ren = GetComponentInChildren<Renderer>();
    }

    void LateUpdate()
    {
        if (ren != null)
        {
            ren.material.color = col;
        }
    }
}
