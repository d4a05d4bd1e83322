/*
 * Animates a light and its renderer's emission in one of three modes: toggling on and off, jumping
 * to random intensity and range, or staying bright with short dips or bursts. Each mode adds
 * Time.deltaTime to one timer and acts when it passes a randomly drawn interval, then resets it
 * and draws the next. Start must run before Update, since it caches the material and first
 * interval.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    
    public enum TypeOfFlicker { OnOFF, RandomIntensity, Blink };

    public TypeOfFlicker typeOfFlicker;

    [Header("Light Source")]
    public Light lightSource;

    [Header("Emission Settings")]
    public Renderer emissionRenderer;
    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so emission changes stay on
    /// this object.
    /// </summary>
    private Material material;
    public Color lightColor;
    /// <summary>
    /// Emission strengths in linear space; they also clamp the emission derived from intensity.
    /// </summary>
    public float minEmision;
    public float maxEmission = 1.5f;
    public float emissionMultiplier = 1.5f;


    [Header("Light settings")]    
    public float intensityMin;
    public float intensityMax= 1;

    public float rangeMin = 5; 
    public float rangeMax = 5;


    [Header("Min/Max time between light flickers")]
    public float flickerIntervalMin = 0.5f; 
    public float flickerIntervalMax = 1;

    [Header("Blink settings")]
    public float minOnTime = 0.5f; 
    public float maxOnTime = 3;
    public float minOffTime = 0.01f; 
    public float maxOffTime = 0.05f;
    /// <summary>
    /// The burst count is drawn from 0 to maxBursts − 1, since the int Range excludes its maximum.
    /// </summary>
    public int maxBursts = 3;
    public bool bursts;

    /// <summary>
    /// blinking marks a dip in progress, off tracks whether the current burst phase is dim, and
    /// currentBurst counts dim phases after the first.
    /// </summary>
    private bool blinking = false;
    private bool off;
    private int currentBurst;
    private int randomBursts;

    
    private float randomTime;
    private float randomMinTime;
    /// <summary>
    /// randomMaxTime is the bright wait between dips and starts at 0, so the first dip begins on
    /// the first frame; randomMinTime is each phase length inside a dip.
    /// </summary>
    private float randomMaxTime;
    private float time;

    
    void Start()
    {
        material = emissionRenderer.material;
        randomTime = UnityEngine.Random.Range(flickerIntervalMin, flickerIntervalMax);
    }

    void Update()
    {

        lightSource.color = lightColor;
        //Used to turn the light on and off at random until the alotted time is passed. Will not turn on and off multiple times per frame
        if (typeOfFlicker == TypeOfFlicker.OnOFF)
        {
            time += Time.deltaTime;

            if (time > randomTime)
            {
                time = 0;
                randomTime = UnityEngine.Random.Range(flickerIntervalMin, flickerIntervalMax);

                // Toggles relative to the current state, so a light disabled at start turns on
                // first.
                lightSource.enabled = !lightSource.enabled;

                // set colors to emission if enabled
                if (lightSource.enabled == false)
                {
                    material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(minEmision));
                }
                else
                {                    
                    material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(maxEmission));
                }
            }
        }

        //Used to randomize Light.intensity at certain intervals
        if (typeOfFlicker == TypeOfFlicker.RandomIntensity)
        {
            time += Time.deltaTime;

            if (time > randomTime)
            {
                time = 0;
                randomTime = UnityEngine.Random.Range(flickerIntervalMin, flickerIntervalMax);

                // Emission follows intensity times emissionMultiplier, clamped; e.g. 0.8 × 1.5
                // gives 1.2, under the default cap of 1.5.
                lightSource.intensity = UnityEngine.Random.Range(intensityMin, intensityMax);
                lightSource.range = UnityEngine.Random.Range(rangeMin, rangeMax);

                // set colors to emission 
                material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(Mathf.Clamp(lightSource.intensity * emissionMultiplier, minEmision, maxEmission)));                                                
            }
        }


        // Will blink the light on and off for a random amount of time with first light.intensity then lightIntensityLow in intervals. Will go back to high once currentBusrt==bursts.
        if (typeOfFlicker == TypeOfFlicker.Blink)
        {
            time += Time.deltaTime;       

            if (!blinking)
            {                
                // A dip starts: the light drops to intensityMin, and with bursts on a new count is
                // drawn and the phase marked dim.
                if (time > randomMaxTime)
                {
                    if (bursts)
                    {
                        randomBursts = UnityEngine.Random.Range(0, maxBursts);
                        off = true;
                        currentBurst = 0;
                    }
                    randomMinTime = UnityEngine.Random.Range(minOffTime, maxOffTime);
                    time = 0;
                    blinking = true;
                    lightSource.intensity = intensityMin;
                    lightSource.range = UnityEngine.Random.Range(rangeMin, rangeMax);


                    // set colors to emission if enabled
                    material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(Mathf.Clamp(intensityMin * emissionMultiplier, minEmision, maxEmission)));
                    
                }
            }
            else
            {
                if (time > randomMinTime)
                {
                    // Phases alternate bright and dim, and each dim one counts a burst. E.g.
                    // randomBursts 2 gives dim, bright, dim, bright, dim, then the restore. With
                    // bursts off or a count of 0, the dip is one dim phase.
                    if (currentBurst < randomBursts && bursts)
                    {
                        if (off)
                        {
                            off = false;
                            randomMinTime = UnityEngine.Random.Range(minOffTime, maxOffTime);
                            time = 0;
                            lightSource.intensity = intensityMax;
                            lightSource.range = UnityEngine.Random.Range(rangeMin, rangeMax);
                            
                            // set colors to emission if enabled
                            material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(Mathf.Clamp(intensityMax * emissionMultiplier, minEmision, maxEmission)));                            
                        }
                        else
                        {                            
                            off = true;
                            randomMinTime = UnityEngine.Random.Range(minOffTime, maxOffTime);
                            time = 0;
                            lightSource.intensity = intensityMin;
                            lightSource.range = UnityEngine.Random.Range(rangeMin, rangeMax);
                            
                            // set colors to emission if enabled
                            material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(Mathf.Clamp(intensityMin * emissionMultiplier, minEmision, maxEmission)));
                            currentBurst++;
                        }
                    }
                    else
                    {
                        // The dip ends: back to intensityMax with a fresh bright wait between
                        // minOnTime and maxOnTime.
                        randomMaxTime = UnityEngine.Random.Range(minOnTime, maxOnTime);                        
                        blinking = false;
                        time = 0;
                        lightSource.intensity = intensityMax;
                        lightSource.range = UnityEngine.Random.Range(rangeMin, rangeMax);
                        

                        // set colors to emission if enabled
                        material.SetColor("_EmissionColor", lightColor * Mathf.LinearToGammaSpace(Mathf.Clamp(intensityMax * emissionMultiplier, minEmision, maxEmission)));
                    }
                }
            }
        }
    }
}
