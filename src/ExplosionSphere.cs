/*
 * Animates an expanding, fading sphere from two curves over a normalised time, driving its scale,
 * shader alpha and an optional light. Each time it is enabled it adds camera shake, unless the
 * player is in a station.
 */
using UnityEngine;

public class ExplosionSphere : MonoBehaviour {
    public AnimationCurve scale;
    public AnimationCurve opacity;
    public float animationSpeed;
    float time;
    Material mat;
    Vector3 startScale;
    public Light pointLight;

    public bool repeat;
    public float scaleMult = 100f;
    public float shakeAmount = 0.5f;

    public float lightIntensityMult = 5f;

    // Use this for initialization
    void Start () {
        mat = GetComponent<Renderer>().material;
        startScale = transform.localScale;
    }

    void OnEnable() {
        // Resetting here lets a reused, re-enabled sphere replay from the start.
        time = 0;
        if (!PlayerData.player.character.InStation) {
            CameraController.AddShakeTrauma(shakeAmount);
        }
    }

    // Update is called once per frame
    void Update () {
        // Time is clamped to 0..1, so with animationSpeed 2 the curves finish in 0.5 seconds.
        time += Time.deltaTime * animationSpeed;
        time = Mathf.Clamp01(time);
        float scaleF = scale.Evaluate(time) * scaleMult;
        transform.localScale = new Vector3(scaleF * startScale.x,scaleF * startScale.y,scaleF * startScale.z);
        mat.SetFloat("_Alpha", opacity.Evaluate(time));
        if (pointLight != null) {
            pointLight.intensity = (opacity.Evaluate(time) * scale.Evaluate(time)) * lightIntensityMult;
        }
        // The clamp lets time reach exactly 1, which restarts the animation when repeat is set.
        if (repeat && time == 1) {
            time = 0;
        }
    }
}
