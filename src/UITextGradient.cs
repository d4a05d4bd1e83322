/*
 * Tints UI text with a two-colour gradient at an adjustable angle by multiplying each vertex
 * colour during mesh generation.
 */
using UnityEngine;
using UnityEngine.UI;
 
[AddComponentMenu("UI/Effects/Text Gradient")]
public class UITextGradient : BaseMeshEffect
{
	[Range(-180,180)]
    public float m_angle;
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;
 
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled)
            return;

		Rect rect = this.graphic.rectTransform.rect;
		Vector2 dir = UIGradientUtils.RotationDir (m_angle);
		UIGradientUtils.Matrix2x3 localPositionMatrix = UIGradientUtils.LocalPositionMatrix (new Rect (0, 0, 1, 1) , dir);

		UIVertex vertex = new UIVertex();

		for (int i = 0; i < vh.currentVertCount; ++i) {
			vh.PopulateUIVertex (ref vertex, i);
			// Uses the vertex's corner within its four-vertex quad, not its real position, so each
			// glyph gets its own full gradient. Lerp clamps, so color2 sits at projected y 0 and
			// color1 at 1.
			Vector2 position = UIGradientUtils.VerticePositions [i % 4];
			Vector2 position2 = localPositionMatrix * position;
			vertex.color *= Color.Lerp (m_color2, m_color1, position2.y);
			vh.SetUIVertex (vertex, i);
		}
    }
}
