/*
 * Sprays water while held: ActivatItem spends ammo in interval ticks and sends Extinguish to
 * whatever a 10-unit ray hits, while Update slowly refills ammo, clears the cooldown and sets the
 * sound's gas pressure. The spray particle is moved onto the player character, so LateUpdate
 * records the muzzle pose and the next Update copies it onto the particle.
 */
using UnityEngine;

public class Extinguisher : CharacterItem
{

    public ParticleSystem waterParticle;
    private Vector3 pos;
    private Quaternion rot;

    public Rigidbody rigid;
    public Collider col;

    public TwoSoundOneLoop sound;

    public LayerMask layer;
    public float damage;
    private float timer;
    public float interval;
    
    private bool coolDown;

    private RaycastHit hit;

    private void Start()
    {
        // Calling LateUpdate first fills pos and rot, so the first Update does not move the
        // particle to the world origin.
        LateUpdate();
        var main = waterParticle.main;
        main.simulationSpace = ParticleSystemSimulationSpace.Custom;
        main.customSimulationSpace = transform.root;
        waterParticle.transform.SetParent(PlayerData.player.character.transform);
    }

    public override void ActivatItemOnce()
    {
        waterParticle.Play();
        sound.Play();
    }
    public override void ActivatItem()
    {
        timer += Time.deltaTime;
        // The timer is shared with Update's refill, so resetting it here also pauses refilling.
        // Once ammo drops below 1, coolDown blocks spraying until Update has refilled it past 25.
        if (ammo > Time.deltaTime * ammoDrain && timer > interval && !coolDown)
        {
            timer = 0;
            ammo -= (Time.deltaTime * ammoDrain);
            ammo = Mathf.Clamp(ammo, 0, 100);

            if (ammo < 1)
            {
                coolDown = true;
                waterParticle.Stop();
                sound.StopSlow(4);
                return;
            }


            if (Physics.Raycast(muzzlePoint.position, muzzlePoint.forward, out hit, 10, layer))
            {
                hit.transform.SendMessage("Extinguish", damage, SendMessageOptions.DontRequireReceiver);
            }


        }
    }

    public override void DeActivatItem()
    {
        waterParticle.Stop();
        sound.StopSlow(4);
    }

    private void Update()
    {
        waterParticle.transform.position = pos;
        waterParticle.transform.rotation = rot;

        timer += Time.deltaTime;
        if (timer > interval)
        {
            // Refill is a fifth of the drain rate per frame; e.g. ammoDrain 1 with 0.02 s frames
            // adds 0.004 per frame.
            ammo += (Time.deltaTime * (ammoDrain / 5));
            ammo = Mathf.Clamp(ammo, 0, 100);
        }

        if (ammo > 25)
        {
            coolDown = false;
        }

        var v1 = ammo / 100;
        if (v1 < 0.2f)
        {
            // Below 20% ammo the pressure falls linearly: ammo 10 gives 1 - (0.2 - 0.1) = 0.9,
            // ammo 0 gives 0.8.
            sound.gasPressure = 1 - (0.2f - (v1));
        }
        else
        {
            sound.gasPressure = 1;
        }
    }

    private void LateUpdate()
    {
        pos = muzzlePoint.transform.position;
        rot = muzzlePoint.transform.rotation;
    }

    public override void UnEquip(Character player) // weapon dropping
    {
        reloading = false;
        parentCharacter = null;
        transform.SetParent(transform.root);
        player.items[(int)slotIndex] = null;

        //wapeon displayed on playermodel
        player.anim.SetInteger("WeaponType", 0);
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }

        rigid.isKinematic = false;
        rigid.interpolation = RigidbodyInterpolation.Interpolate;
        col.enabled = true;

        Destroy(gameObject, 30);
        waterParticle.Stop();
        sound.StopSlow(4);
    }
}
