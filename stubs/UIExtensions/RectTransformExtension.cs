// Stand-in for Unity UI Extensions' RectTransform helpers: read or set the rect's size, changing sizeDelta.
namespace UnityEngine
{
    public static class RectTransformExtension
    {
        public static float GetWidth(this RectTransform rectTransform) => rectTransform.rect.width;

        public static float GetHeight(this RectTransform rectTransform) => rectTransform.rect.height;

        public static void SetWidth(this RectTransform rectTransform, float width) =>
            rectTransform.sizeDelta += new Vector2(width - rectTransform.rect.width, 0f);

        public static void SetHeight(this RectTransform rectTransform, float height) =>
            rectTransform.sizeDelta += new Vector2(0f, height - rectTransform.rect.height);
    }
}
