/*
 * Bundles a line renderer, a 2D direction and a list of checked 2D points.
 */
using System;
using UnityEngine;

[Serializable]
public class LaserPoint
{
    public LineRenderer renderer;

    public Vector2 direction;

    public System.Collections.Generic.List<UnityEngine.Vector2> checkedPoints = new System.Collections.Generic.List<UnityEngine.Vector2>();
}
