/*
 * Each frame eases the camera toward a point at height y above the focused star, pulled back in z
 * by 60 percent of y.
 */
using UnityEngine;

public class Starmap_Camera : MonoBehaviour {

    public StarSystem starSystem;

    public float speed;
    public float z;
    public float y;

    void Update()
    {
        // For example, y 100 and a star at z 20 give z 20 - 60 = -40.
        z = (starSystem.starPos.z) - ((y / 100) * 60);

        Vector3 targetPos = new Vector3(starSystem.starPos.x, y, z);
        // Each frame covers the fraction speed times deltaTime of the remaining gap, so movement
        // slows on approach and snaps once that product reaches 1.
        transform.position = Vector3.Lerp(transform.position, targetPos, speed * Time.deltaTime);
    }

}
