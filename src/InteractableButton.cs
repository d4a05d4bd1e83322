/*
 * Base class for pressable buttons: subclasses override Trigger and share the toggleOnce flag and
 * the accepted and denied sound sources.
 */
using UnityEngine;

public class InteractableButton : MonoBehaviour
{
    public Sprite previewImage;
    public Collider triggerCol;
    public bool toggleOnce = false;

    public AudioSource buttonSoundActive;
    public AudioSource buttonSoundDenied;

    public virtual void Start()
    {

    }

    public virtual void Update()
    {

    }

    public virtual void Trigger(InputObject input)
    {

    }
}
