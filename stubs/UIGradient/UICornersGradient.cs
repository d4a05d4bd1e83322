// Stand-in for the UI gradient package's UICornersGradient: tints a graphic's vertices with a colour per corner, faded in by Transition.
using UnityEngine;
using UnityEngine.UI;

public class UICornersGradient : BaseMeshEffect
{
    public Color m_topLeftColor = Color.white;
    public Color m_topRightColor = Color.white;
    public Color m_bottomRightColor = Color.white;
    public Color m_bottomLeftColor = Color.white;

    private float transition = 1f;

    // 0 leaves the graphic's colours as they are, 1 applies the full corner gradient.
    public float Transition
    {
        get => transition;
        set
        {
            transition = Mathf.Clamp01(value);
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled)
            return;
        Rect rect = graphic.rectTransform.rect;
        UIVertex vertex = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            float u = rect.width > 0f ? Mathf.Clamp01((vertex.position.x - rect.xMin) / rect.width) : 0f;
            float v = rect.height > 0f ? Mathf.Clamp01((vertex.position.y - rect.yMin) / rect.height) : 0f;
            Color corner = Color.Lerp(Color.Lerp(m_bottomLeftColor, m_bottomRightColor, u),
                                      Color.Lerp(m_topLeftColor, m_topRightColor, u), v);
            vertex.color *= Color.Lerp(Color.white, corner, transition);
            vh.SetUIVertex(vertex, i);
        }
    }
}
