// Stand-in for the engine's immediate-mode GUILayout (UnityEngine): nothing is drawn, so no button is ever clicked.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        public readonly float width;

        internal GUILayoutOption(float width)
        {
            this.width = width;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption(width);
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }

        public static void EndHorizontal() { }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }
    }
}
