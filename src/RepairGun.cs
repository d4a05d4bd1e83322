/*
 * Repairs what the muzzle ray hits while ActivatItem is called: outside a room it sends Repair to
 * the hit collider, inside one it tries the room's own repair and spends ammo, and the beam colour
 * shows which case applies. Update resets the beam to idle and fades the audio on frames where
 * ActivatItem did not run, and LateUpdate places the repair particle at the hit.
 */
using UnityEngine;

public class RepairGun : CharacterItem
{
    private RaycastHit hit;
    public LineRenderer lineRenderer;
    public LayerMask layer;
    public Vector2 repairAmount;
    public float interval;
    private float timer;
    private bool changeColor;

    public AudioSource repairAudio;

    private bool repairParticleOn;
    public ParticleSystem repairParticle;
    public ParticleSystem shootParticle;

    public Color idle;
    public Color repairing;
    public Color wrongTarget;

    public Rigidbody rigid;
    public Collider col;

    public override void ActivatItem()
    {
        // Clearing the flag tells the next Update that the gun ran since the last one; Update sets
        // it again at its end.
        changeColor = false;
        timer += Time.deltaTime;
        // The y component is refreshed from game data on every call, before any Repair receives
        // the vector.
        repairAmount.y = GameData.intConditions[13].value;
        if (ammo > 0 && Physics.Raycast(muzzlePoint.transform.position, muzzlePoint.transform.forward, out hit, range, layer))
        {
            if (parentCharacter.currentRoom == null)
            {
                // Outside a room, repairing spends no ammo.
                hit.collider.transform.SendMessage("Repair", repairAmount, SendMessageOptions.DontRequireReceiver);
                lineRenderer.startColor = repairing;
                lineRenderer.endColor = new Color(repairing.r, repairing.g, repairing.b, 0);

                repairParticleOn = true;
                // Volume rises by a single frame's deltaTime once per interval, not every frame.
                if (timer > interval)
                {
                    timer = 0;
                    if (repairAudio != null)
                    {
                        repairAudio.volume += Time.deltaTime;
                        Mathf.Clamp01(repairAudio.volume);
                    }
                }
            }
            else if (parentCharacter.currentRoom == null || parentCharacter.currentRoom.roomHealth.Repair(repairAmount))
            {
                lineRenderer.startColor = wrongTarget;
                lineRenderer.endColor = new Color(wrongTarget.r, wrongTarget.g, wrongTarget.b, 0);
            }
            else
            {
                ammo -= ammoDrain * Time.deltaTime;
                ammo = Mathf.Clamp(ammo, 0, 100);
                lineRenderer.startColor = repairing;
                lineRenderer.endColor = new Color(repairing.r, repairing.g, repairing.b, 0);

                repairParticleOn = true;
                if (timer > interval)
                {
                    timer = 0;
                    if (repairAudio != null)
                    {
                        repairAudio.volume += Time.deltaTime;
                        Mathf.Clamp01(repairAudio.volume);
                    }
                }
            }
        }
        else
        {
            if (repairAudio != null)
            {
                repairAudio.volume -= Time.deltaTime;
                Mathf.Clamp01(repairAudio.volume);
            }
            lineRenderer.startColor = wrongTarget;
            lineRenderer.endColor = new Color(wrongTarget.r, wrongTarget.g, wrongTarget.b, 0);
        }
    }

    private void Update()
    {
        if (changeColor)
        {
            lineRenderer.startColor = idle;
            lineRenderer.endColor = new Color(idle.r, idle.g, idle.b, 0);
            if (repairAudio != null)
            {
                repairAudio.volume -= Time.deltaTime;
                Mathf.Clamp01(repairAudio.volume);
            }
        }
        changeColor = true;
    }

    private void LateUpdate()
    {
        if (repairParticleOn)
        {
            if (repairParticle != null)
            {
            repairParticle.Play();
            // Puts the particle at the last hit distance along the gun's local z, facing back
            // toward the gun.
            repairParticle.transform.localPosition = new Vector3(0, 0, hit.distance);
            repairParticle.transform.LookAt(transform.position);
            }
            repairParticleOn = false;
        }
    }

    public override void UnEquip(Character player) // weapon dropping
    {
        reloading = false;
        parentCharacter = null;
        // Dropping re-parents the gun to the scene root object, turns physics on and destroys it
        // after 30 seconds.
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
    }

}
