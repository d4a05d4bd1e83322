using UnityEngine;

/// <summary>
/// The ship builder's placement box; col is the tint (green for a valid spot, clear to hide it)
/// and is applied to the box's material each frame it changes.
/// </summary>
public class SelectionBoxTile : MonoBehaviour
{
    public Color col = Color.clear;
    public Renderer ren;

    private Color shownCol;
    private bool shown;

    void Awake()
    {
        if (ren == null)
        {
            ren = GetComponentInChildren<Renderer>();
        }
    }

    void LateUpdate()
    {
        if (ren != null && (!shown || shownCol != col))
        {
            ren.material.color = col;
            shownCol = col;
            shown = true;
        }
    }
}
