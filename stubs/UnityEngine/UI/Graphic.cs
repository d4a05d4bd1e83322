// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Text, Image, RawImage and the mesh-effect hook; they keep what is set and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;

        // Rebuilds the mesh at once: one quad over the rect, then the mesh effects on this object.
        public virtual void SetVerticesDirty()
        {
            // The mesh is built at once and then dropped; Unity only marks the graphic and
            // rebuilds it in the next canvas update.
            var vh = new VertexHelper();
            if (rectTransform != null)
            {
                Rect r = rectTransform.rect;
                vh.AddVert(new Vector3(r.xMin, r.yMin), color);
                vh.AddVert(new Vector3(r.xMin, r.yMax), color);
                vh.AddVert(new Vector3(r.xMax, r.yMax), color);
                vh.AddVert(new Vector3(r.xMax, r.yMin), color);
            }
            foreach (BaseMeshEffect effect in GetComponents<BaseMeshEffect>())
                if (effect.enabled) effect.ModifyMesh(vh);
        }

        /// <summary>
        /// Only the vertices are redone here; Unity's SetAllDirty also marks layout and material
        /// dirty.
        /// </summary>
        public virtual void SetAllDirty() { SetVerticesDirty(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        float amount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => amount; set => amount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic { }

    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();

        public int currentVertCount => verts.Count;
        public void AddVert(Vector3 position, Color color) { verts.Add(new UIVertex { position = position, color = color }); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { verts[i] = vertex; }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
