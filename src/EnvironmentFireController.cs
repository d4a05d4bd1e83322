using UnityEngine;

/// <summary>
/// A station fire that flickers its light and enables its colliders while burning. Repeated
/// Extinguish calls put it out.
/// </summary>
public class EnvironmentFireController : MonoBehaviour
{
    public ParticleSystem fire; // particle of the fire
    public Light fireLight; // light that lights up the surroundings
    public Collider col; // box collider used to damage ships
    
    public float minIntensity = 0.25f, maxIntensity = 0.5f; // parameters of the flicker
    public float flickerSpeed = 5f;
    public AudioSource fireSrc, sparkSrc; // audioSources that are playing when the station is on fire

    private float noise, timer; // perlin noise and timer used in the flicker formula
    private float random;

    public float hp = 1f;
    public float maxHp = 1f;

    public Collider damageZone;

    public bool fireEnabled = false;

    void Start()
    {        
        hp = maxHp;

        // A random per-instance offset into the noise keeps separate fires from flickering in
        // sync.
        random = UnityEngine.Random.Range(0f, 65535f);

        if(fireEnabled)
            FireStart();
    }    

    void Update()
    {
        // Flicker runs only while the light is on. Perlin output in 0..1 maps between minIntensity
        // and maxIntensity.
        if (fireLight != null && fireLight.enabled)
        {
            timer += Time.deltaTime * flickerSpeed;
            noise = Mathf.PerlinNoise(random, timer);
            fireLight.intensity = Mathf.Lerp(minIntensity, maxIntensity, noise);
        }        
    }

    /// <summary>
    /// hp is reset to maxHp only in Start. A fire restarted later keeps whatever hp it has left.
    /// </summary>
    public void Extinguish(float value)
    {
        hp -= value;
        if (hp <= 0)
        {
            FireStop();
            fireSrc.Stop();
            if(sparkSrc != null)
                sparkSrc.Stop();
        }
    }

    public void FireStart()
    {
        fireEnabled = true;

        // enable lights/smoke/fx/collider
        if (fireLight != null)
        {
            fireLight.enabled = true;
        }

        // fire, col and fireSrc must be assigned. Only the light, damage zone and spark source are
        // checked for null.
        fire.Play();

        if (damageZone != null)
        {
            damageZone.enabled = true;
        }

        col.enabled = true;
        fireSrc.Play();

        if (sparkSrc != null)
        {
            sparkSrc.Play();
        }
    }

    public void FireStop()
    {
        fireEnabled = false;

        // disable lights/smoke/fx/collider
        col.enabled = false;
        fire.Stop();

        if(damageZone != null)
        {
            damageZone.enabled = false;
        }

        fireSrc.Stop();

        if (sparkSrc != null)
        {
            sparkSrc.Stop();
        }

        if (fireLight != null)
        {
            fireLight.enabled = false;
        }
    }
}
