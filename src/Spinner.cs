/*
 * Rotates the object by x, y and z degrees on every physics step.
 */
using UnityEngine;

public class Spinner : MonoBehaviour {
    public float x;
    public float y;
    public float z;

    void Start () {
        
    }

    void FixedUpdate () {
        transform.Rotate(x, y, z);
    }
}
