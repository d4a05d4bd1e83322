using UnityEngine;

/// <summary>
/// Neither callback does anything.
/// </summary>
public class WaveManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }






}
