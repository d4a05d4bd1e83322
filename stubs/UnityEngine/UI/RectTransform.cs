// Stand-in for the engine's RectTransform, RectTransformUtility and Canvas (UnityEngine): the rect is worked out from sizeDelta, anchors and the parent rect, as the engine does.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pivotPoint = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => min; set { Vector2 a = anchoredPosition; min = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => max; set { Vector2 a = anchoredPosition; max = value; anchoredPosition = a; } }
        public Vector2 pivot { get => pivotPoint; set { Vector2 a = anchoredPosition; pivotPoint = value; anchoredPosition = a; } }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // The point, in the parent's local space, that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(pr.xMin + pr.width * Mathf.Lerp(min.x, max.x, pivotPoint.x),
                                   pr.yMin + pr.height * Mathf.Lerp(min.y, max.y, pivotPoint.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                Vector2 r = AnchorReference;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference;
                localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (max.x - min.x) + sizeDelta.x;
                float h = pr.height * (max.y - min.y) + sizeDelta.y;
                return new Rect(-pivotPoint.x * w, -pivotPoint.y * h, w, h);
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }

    /// <summary>
    /// Canvas is empty in this stub; Unity's carries render mode, sorting and scale factor.
    /// </summary>
    public sealed class Canvas : Behaviour { }
}
