/*
 * Scrolls the main texture offset of this object's material each frame to make a planet appear to
 * spin.
 */
using UnityEngine;

public class PlanetRotation : MonoBehaviour
{
    public float planetRotSpdY;
    public float planetRotSpdX = 0.002f;
    private Vector2 offset;
    private Renderer rend;

    private void Start()
    {
        rend = GetComponent<Renderer>();
    }

    private void Update()
    {
        // Example: the default x speed of 0.002 over a 0.02 s frame adds 0.00004 to the offset.
        float offsetX = planetRotSpdX * Time.deltaTime;
        float offsetY = planetRotSpdY * Time.deltaTime;

        offset += new Vector2(offsetX, offsetY);

        float offsetNormX = offset.x;
        
        Mathf.Clamp01(offsetNormX);

        if(offsetNormX == 1)
        {
            offsetNormX = 0;
        }

        float offsetNormY = offset.y;

        Mathf.Clamp01(offsetNormY);

        if (offsetNormY == 1)
        {
            offsetNormY = 0;
        }

        offset = new Vector2(offsetNormX, offsetNormY);

        // Accessing material gives this renderer its own material instance.
        rend.material.SetTextureOffset("_MainTex", offset);
    }
}
