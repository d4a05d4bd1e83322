/*
 * Marks the graphic's vertices dirty every frame, forcing its mesh and mesh effects to rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDirty : MonoBehaviour
{
    public Graphic m_graphic;

    private void Reset()
    {
        m_graphic = GetComponent<Graphic>();
    }

    void Update ()
    {
        m_graphic.SetVerticesDirty();
	}
}
