// Stand-in for the HighlightsFX outline effect: a component that keeps the renderers to outline and draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class HighlightsFX : MonoBehaviour
{
    public List<Renderer> objectRenderer = new List<Renderer>();
}
