// Stand-in for Unity UI Extensions' line graphics (UnityEngine.UI.Extensions): UILineRenderer and UIGridRenderer keep their points and thickness and draw nothing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points { get; set; } = new Vector2[0];
        public float LineThickness { get; set; } = 2f;
    }

    public class UIGridRenderer : UILineRenderer { }
}
