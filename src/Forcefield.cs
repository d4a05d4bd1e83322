/*
 * Runs a shield whose hit points drain while a player keeps it up and recharge while it is down,
 * and whose material shows hit ripples. OnHit writes hits into 24 shader slots used as a ring,
 * FadeMask fades each slot every Update, and collisions or ApplyDamage feed OnHit. ActivatItem
 * toggles the shield by enabling its capsule collider, which Update resizes to the carrier's
 * height; Equip keeps the item on the character and moves its model to the backpack.
 */
using System;
using UnityEngine;

[AddComponentMenu("Forge3D/Force Field/Force Field")]
[RequireComponent(typeof(AudioSource))]
public class Forcefield : CharacterItem
{
    /// <summary>
    /// Filled in Awake; this field hides the inherited transform, so Equip, UnEquip and OnHit use
    /// the cached value.
    /// </summary>
    private Transform transform;
    private Material mat;
    private MeshFilter mesh;
    private SkinnedMeshRenderer skinnedMesh;
    public MeshRenderer meshRenderer;
    private int[] shaderPosID;
    private int[] shaderPowID;
    private Vector4[] shaderPos;

    private int curProp;
    private float curTime;

    [Header("Force Field object:")]
    public GameObject Field;

    [Header("Shield settings:")]
    public float DecaySpeed = 2f;
    public float ReactSpeed = 0.1f;
    [SerializeField]
    private float rechargeSpeed = 1;
    public SurfaceType surfaceType = SurfaceType.Shield;
    [SerializeField]
    private float maxHP = 500;
    private int interpolators = 24;
    [Header("Collision events:")]
    public bool CollisionEnter;
    public bool CollisionStay;
    public bool CollisionExit;
    public bool FixNonUniformScale;


    public CapsuleCollider shieldCollider;
    public AudioClip shieldUp;
    public AudioClip shieldDown;
    public AudioClip[] shieldImpacts;
    private AudioSource audioSource;
    public Transform model;
    private float hp;
    public bool isAiControlled;
    public bool isActive;


    private void Awake()
    {
        transform = GetComponent<Transform>();
    }

    public float Hp
    {
        get { return hp; }
    }


    private void Start()
    {
        hp = maxHP;
        // Renderer.material gives this shield its own material instance, so the slot values affect
        // only it. Start must run before OnHit or FadeMask, which index the arrays built here.
        mat = Field.GetComponent<Renderer>().material;
        mesh = Field.GetComponent<MeshFilter>();
        skinnedMesh = Field.GetComponent<SkinnedMeshRenderer>();
        audioSource = Field.GetComponent<AudioSource>();
        meshRenderer = GetComponent<MeshRenderer>();
        shaderPosID = new int[interpolators];
        shaderPowID = new int[interpolators];
        for (int i = 0; i < interpolators; i++)
        {
            shaderPosID[i] = Shader.PropertyToID("_Pos_" + i);
            shaderPowID[i] = Shader.PropertyToID("_Pow_" + i);
        }
        shaderPos = new Vector4[interpolators];
    }

    private void OnCollisionEnter(Collision collisionInfo)
    {
        if (CollisionEnter)
        {
            foreach (ContactPoint contact in collisionInfo.contacts)
            {
                OnHit(contact.point);
            }
        }
    }

    private void OnCollisionStay(Collision collisionInfo)
    {
        if (CollisionStay)
        {
            foreach (ContactPoint contact in collisionInfo.contacts)
            {
                OnHit(contact.point);
            }
        }
    }

    private void OnCollisionExit(Collision collisionInfo)
    {
        if (CollisionExit)
        {
            foreach (ContactPoint contact in collisionInfo.contacts)
            {
                OnHit(contact.point);
            }
        }
    }

    public void OnHit(Vector3 hitPoint, float hitPower = 0f, float hitAlpha = 1f)
    {
        // Hits arriving less than ReactSpeed seconds after the last accepted one are dropped;
        // curTime grows in Update and is reset below.
        if (curTime < ReactSpeed)
        {
            return;
        }
        else
        {
            Vector4 hitPos = Vector4.zero;
            if (mesh != null)
            {
                hitPos = mesh.transform.InverseTransformPoint(hitPoint);
            }
            if (skinnedMesh != null)
            {
                // A skinned mesh wins over a mesh filter when both exist; with neither, the slot
                // keeps the local origin.
                hitPos = skinnedMesh.transform.InverseTransformPoint(hitPoint);
            }
            hitPos.w = Mathf.Clamp(hitAlpha, 0f, 1f);
            shaderPos[curProp] = hitPos;
            if (FixNonUniformScale)
            {
                if (!Mathf.Approximately(transform.lossyScale.x, transform.lossyScale.y) ||
                    !Mathf.Approximately(transform.lossyScale.y, transform.lossyScale.z) ||
                    !Mathf.Approximately(transform.lossyScale.y, transform.lossyScale.z))
                {
                    shaderPos[curProp].x *= transform.lossyScale.x;
                    shaderPos[curProp].y *= transform.lossyScale.y;
                    shaderPos[curProp].z *= transform.lossyScale.z;
                }
            }
            // Only the power is uploaded here; the position reaches the material in FadeMask while
            // its alpha is above zero. The slot index wraps, so the 25th hit overwrites slot 0.
            mat.SetFloat(shaderPowID[curProp], hitPower);
            curTime = 0f;
            curProp++;
            if (curProp == interpolators)
            {
                curProp = 0;
            }
        }
    }

    private void FadeMask()
    {

        for (int i = 0; i < interpolators; i++)
        {
            if (shaderPos[i].w > 0)
            {
                // Lerping toward just below zero lets alpha actually cross zero; the clamp then
                // stores 0, which is uploaded once and skipped afterwards.
                shaderPos[i].w = Mathf.Lerp(shaderPos[i].w, -0.0001f, Time.deltaTime * DecaySpeed);
                shaderPos[i].w = Mathf.Clamp(shaderPos[i].w, 0, 1);
                mat.SetVector(shaderPosID[i], shaderPos[i]);
            }
        }
    }

    private void Update()
    {
        // An inactive shield recharges at three times rechargeSpeed, a player-held active one
        // drains at rechargeSpeed, and an AI-held active one holds steady; e.g. maxHP 500 and
        // rechargeSpeed 1 drain over 500 s and refill from empty in about 167 s.
        float speed = rechargeSpeed;
        if (!isActive)
        {
            speed *= 3;
        }
        else if (!isAiControlled)
        {
            speed = -speed;
        }
        else
        {
            speed = 0;
        }

        hp += Time.deltaTime * (speed);

        // Checked before the clamp so negative hp still trips it; once inactive, hp rises on the
        // next frame.
        if (hp <= 0)
        {
            isActive = false;
            audioSource.clip = shieldDown;
            audioSource.Play();
            if (shieldCollider != null)
            {
                shieldCollider.enabled = false;
            }
        }


        hp = Mathf.Clamp(hp, 0, maxHP);

        if (parentCharacter != null)
        {
            // The collider follows crouching: with the item 1 unit above the character, h = 1
            // gives height 1.1 and center -0.5, spanning about the feet to 1.05.
            shieldCollider.height = parentCharacter.currentHeight + 0.1f;
            shieldCollider.center = new Vector3(0, -(1 - parentCharacter.currentHeight / 2), 0);
        }

        curTime += Time.deltaTime;
        FadeMask();
    }

    public void ApplyDamage(Damage damage)
    {
        // Ripple power is a tenth of the raw amount, while hp loses the surface-adjusted value
        // from CalculateDamage. shieldImpacts needs at least one clip for the impact branch.
        OnHit(damage.point, damage.amount / 10, 1f);
        hp -= damage.CalculateDamage(surfaceType, null);

        if(hp <= 0)
        {
            isActive = false;
            audioSource.clip = shieldDown;
            audioSource.Play();
            if(shieldCollider != null)
            {
               shieldCollider.enabled = false;
            }
        }
        else
        {
            audioSource.clip = shieldImpacts[UnityEngine.Random.Range(0, shieldImpacts.Length)];
            audioSource.Play();
        }
    }

    private void ApDamage(Damage damage)
    {
        // These change hp with no sound or collider change; a drop to zero is handled by the next
        // Update's check.
        hp -= damage.amount;
    }

    private void FragDamage(Damage damage)
    {
        hp -= damage.amount;
    }

    private void PlasmaDamage(Damage damage)
    {
        hp = 0;
    }

    public override void ActivatItem()
    {
        // The collider's enabled state acts as the on/off flag: the shield rises only from full
        // hp, and the second branch runs only once at least 30 hp are spent, e.g. 470 or less of
        // 500.
        if (hp == maxHP && shieldCollider.enabled == false)
        {
            isActive = true;
            parentCharacter.ActivetItemAnim();
            shieldCollider.enabled = true;
            audioSource.clip = shieldUp;
            audioSource.Play();
            OnHit(Vector3.forward, 10, 1);
            OnHit(-Vector3.forward, 10, 1);
            OnHit(Vector3.right, 10, 1);
            OnHit(-Vector3.right, 10, 1);
        }
        else if (hp <= maxHP - 30)
        {
            isActive = false;
            parentCharacter.ActivetItemAnim();
            shieldCollider.enabled = false;
            audioSource.clip = shieldDown;
            audioSource.Play();
        }

    }

    /// <summary>
    /// Unlike the base Equip, the item sits on the character root 1 unit up and stays active
    /// whatever slot is selected, while the visual model goes to the backpack.
    /// </summary>
    public override void Equip(Character player)
    {
        reloading = false;
        parentCharacter = player;
        if (player.items[(int)slotIndex] != null)
        {
            player.SwapItem(player.items[(int)slotIndex], this);
        }
        else
        {
            //if weapon should be displayed
            if (player.currentItemIndex == (int)slotIndex)
            {
                player.anim.SetInteger("WeaponType", (int)weaponAnimationType);
            }

            //attach the item to the character's itemList and clear the itemOnGround slot
            player.items[(int)slotIndex] = this;
            player.itemOnGround = null;

            //move and freeze the item
            transform.SetParent(player.transform);
            transform.localPosition = new Vector3(0, 1, 0);
            transform.localEulerAngles = Vector3.zero;

            shieldCollider.enabled = false;
            meshRenderer.enabled = true;
            model.SetParent(player.backPack);
            model.localPosition = Vector3.zero;
            model.localEulerAngles = Vector3.zero;
            model.localScale = new Vector3(1, 1, 1);
        }
    }

    public override void UnEquip(Character player) // weapon dropping
    {
        reloading = false;
        parentCharacter = null;
        transform.SetParent(null);
        player.items[(int)slotIndex] = null;

        //wapeon displayed on playermodel
        player.anim.SetInteger("WeaponType", 0);

        shieldCollider.enabled = false;
        meshRenderer.enabled = false;
        // The model returns under the item at half scale with the renderer hidden, and the
        // collider is off, so a dropped shield blocks nothing.
        model.SetParent(transform);
        model.localPosition = Vector3.zero;
        model.localEulerAngles = Vector3.zero;
        model.localScale = new Vector3(0.5f,0.5f,0.5f);
    }

    /// <summary>
    /// Empty so slot switching never disables the object and its Update keeps charging or draining
    /// hp.
    /// </summary>
    public override void SetItemActive(bool value)
    {
    }
}
