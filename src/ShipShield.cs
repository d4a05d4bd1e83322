/*
 * Runs a ship's energy shield as a Health component. Init sums maximum HP and recharge speed from
 * every shield object in the ship's rooms. Update re-sums those values each frame from rooms that
 * are not broken, eases currentMaxHP toward that total and recharges hp once no hit has landed for
 * hitDelay seconds. ApplyDamage scales incoming damage, records threat against the attacker on
 * non-player ships, and switches the shield off when hp reaches zero. OnHit writes impact points
 * into a ring of shader slots, and FadeMask fades those slots every frame; both rely on the arrays
 * that Start builds.
 */
using UnityEngine;

[RequireComponent (typeof(Renderer))]
[RequireComponent (typeof(MeshFilter))]
[RequireComponent (typeof(AudioSource))]
public class ShipShield : Health
{
    public Material shieldMaterial;
    private Material mat;
    public MeshFilter mesh;

    //Used for hit shader
    int[] shaderPosID;
    int[] shaderPowID;
    Vector4[] shaderPos;
    /// <summary>
    /// Index of the next shader slot OnHit writes; it wraps to 0 after the last slot, so the 25th
    /// accepted hit overwrites the first.
    /// </summary>
    int curProp;
    /// <summary>
    /// Seconds since the last accepted hit. OnHit ignores hits until this reaches ReactSpeed, so
    /// with ReactSpeed 0.1 at most about ten impacts per second are drawn.
    /// </summary>
    float curTime;
    /// <summary>
    /// Number of hit slots; Start turns it into property IDs _Pos_0 to _Pos_23 and _Pow_0 to
    /// _Pow_23.
    /// </summary>
    int interpolators = 24;

    public Transform prop;
    public Ship parentShip;

    public float hitDelay;

    public bool FixNonUniformScale;

    [Header("Shield settings:")]
    public float DecaySpeed = 2;
    public float ReactSpeed = 0.1f;
    public float rechargeSpeed = 1;
    public bool isActive = true;
    public float hitSize = 10;

    MeshRenderer meshRenderer;
    public MeshCollider shieldCollider;
    public MeshCollider physicsShieldCollider;
    public AudioClip shieldUp;
    public AudioClip shieldDown;
    public AudioClip[] shieldImpacts;
    AudioSource audioSource;

    public bool hasHP;
    public bool inStation;

    public int shieldObjectAmount;

    public float shieldBoostHeatGeneration, shieldBoostEffect;

    /// <summary>
    /// Runs before Start, so the material Start reads back from the Renderer is already
    /// shieldMaterial.
    /// </summary>
    void Awake(){
        if (meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();
        }
        meshRenderer.material = shieldMaterial;
    }

    //set up the shaders
    public override void Start(){
        // Init recomputes maxHP from the shield objects, so this starting value only holds until
        // Init runs.
        hp = maxHP;

        mat = GetComponent<Renderer>().material;
        mesh = GetComponent<MeshFilter>();
        
        audioSource = GetComponent<AudioSource>();
        
        shaderPosID = new int[interpolators];
        shaderPowID = new int[interpolators];

        for (int i = 0; i < interpolators; i++){
            shaderPosID[i] = Shader.PropertyToID ("_Pos_" + i);
            shaderPowID[i] = Shader.PropertyToID ("_Pow_" + i);
        }
        shaderPos = new Vector4[interpolators];
    }

    public float currentMaxHP;
    private float targetMaxHP;

    /// <summary>
    /// Counts every shield object, broken rooms included, whereas Update skips broken rooms;
    /// currentMaxHP then starts at the full sum.
    /// </summary>
    public override void Init()
    {
        shieldObjectAmount = 0;
        maxHP = 0;
        rechargeSpeed = 0;
        shieldBoostHeatGeneration = 0;
        shieldBoostEffect = 0;
        for (int i = 0; i < parentShip.shipGrid.rooms.Count; i++)
        {
            if (parentShip.shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Shields))
            {
                for (int j = 0; j < parentShip.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Shields).Count; j++)
                {
                    shieldObjectAmount++;
                    ShieldObject shieldPart = (parentShip.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Shields)[j] as ShieldObject);
                    maxHP += shieldPart.addedHP;
                    rechargeSpeed += shieldPart.rechargeSpeed;
                    shieldBoostHeatGeneration += shieldPart.regenerationBoostHeatCost;
                    shieldBoostEffect += shieldPart.regenerationBoostEffect;
                }
            }
        }
        currentMaxHP = maxHP;
        base.Init();
    }

    //modify the shaders to display collision point
    public void OnHit(Vector3 hitPoint, float hitPower = 0.0f, float hitAlpha = 1f){
        if (curTime >= ReactSpeed) { 
            //start the new hit
            Vector4 localHit = (Vector4)mesh.transform.InverseTransformPoint(hitPoint);
            // The w component holds the hit's alpha, clamped to 0..1, and FadeMask decays it
            // toward 0.
            localHit.w = Mathf.Clamp(hitAlpha,0,1);
            shaderPos[curProp] = localHit;
            //fix non-uniform scaling
            if (FixNonUniformScale){
                if (!Mathf.Approximately(transform.lossyScale.x, transform.lossyScale.y) || 
                    !Mathf.Approximately(transform.lossyScale.y, transform.lossyScale.z) ||
                    !Mathf.Approximately(transform.lossyScale.y, transform.lossyScale.z))
                {
                    // Scales the local hit point by the world scale on each axis; with a
                    // lossyScale of (2,1,1), a local x of 0.5 becomes 1.
                    shaderPos[curProp].x *= transform.lossyScale.x;
                    shaderPos[curProp].y *= transform.lossyScale.y;
                    shaderPos[curProp].z *= transform.lossyScale.z;
                }
            }

            // Only the power is pushed here; FadeMask sends the position to the material while w
            // is above 0.
            mat.SetFloat(shaderPowID[curProp], hitPower);

            curTime = 0;
            curProp += 1;
            if (curProp == interpolators) { curProp = 0; }
        }
    }

    //fade the shield mask
    void FadeMask(){
        for (int i = 0; i < interpolators; i++) {
            if (shaderPos [i].w > 0) {
                // Lerps toward a value just below zero so the clamp really reaches 0 instead of
                // approaching it forever; a slot at 0 is no longer sent to the material. With
                // DecaySpeed 2 and a 0.02 s frame, w moves 4% of the way each frame.
                shaderPos [i].w = Mathf.Lerp (shaderPos [i].w, -0.0001f, Time.deltaTime * DecaySpeed);
                shaderPos [i].w = Mathf.Clamp (shaderPos [i].w, 0, 1);
                mat.SetVector (shaderPosID [i], shaderPos [i]);
            }
        }
    }

    public void RegenBoost()
    {
        // Adds the whole boost in one call whenever hp is below capacity, so hp may pass
        // currentMaxHP until Update clamps it.
        if (hp < currentMaxHP)
        {
            hp += shieldBoostEffect;
        }
    }

    /// <summary>
    /// Seconds since ApplyDamage last ran; recharge waits until this reaches hitDelay.
    /// </summary>
    float lastHit = 0;

    //Update since there are a lot of shield objects that don't get updated otherwise
    public override void Update()
    {
        if (parentShip.shipHealth.isPlayerShip)
        {
            inStation = PlayerData.player.character.InStation;
        }

        // Rebuilt from scratch each frame, so a room breaking or being repaired changes the target
        // on the next frame.
        targetMaxHP = 0;
        rechargeSpeed = 0;
        hitDelay = 0;
        for (int i = 0; i < parentShip.shipGrid.rooms.Count; i++)
        {
            if (!parentShip.shipGrid.rooms[i].roomHealth.broken && parentShip.shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Shields))
            {
                for (int j = 0; j < parentShip.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Shields).Count; j++)
                {
                    ShieldObject shieldPart = (parentShip.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Shields)[j] as ShieldObject);
                    targetMaxHP += shieldPart.addedHP;
                    rechargeSpeed += shieldPart.rechargeSpeed;
                    hitDelay += shieldPart.hitDelay;
                }
            }
        }
        // Keeps the recharge delay at 1 second or more, even when no shield parts are counted.
        if (hitDelay <= 1)
            hitDelay = 1;

        // Capacity moves 2% of maxHP per second toward the target. With maxHP 500 that is 10 per
        // second, so losing a room worth 200 takes about 20 seconds to show fully.
        if (currentMaxHP > targetMaxHP)
        {
            currentMaxHP -= Time.deltaTime*(maxHP*0.02f);
            currentMaxHP = Mathf.Clamp(currentMaxHP, 0, maxHP);
        }
        else if (targetMaxHP > 0)
        {
            currentMaxHP += Time.deltaTime*(maxHP*0.02f);
            currentMaxHP = Mathf.Clamp(currentMaxHP, 0, targetMaxHP);
        }

        // The enabled-collider check makes this collapse run once; the colliders switch off at the
        // end of this Update because hasHP is now false.
        if (currentMaxHP <= 0 && shieldCollider.enabled)
        {
            hp = 0;
            if (parentShip.shipHealth.isPlayerShip)
            {
                audioSource.clip = shieldDown;
                audioSource.Play();
            }
            hasHP = false;
            isActive = false;
        }

        lastHit += Time.deltaTime;
        // Recharge starts only after hitDelay seconds without damage.
        if (lastHit >= hitDelay)
        {
            hp += Time.deltaTime * rechargeSpeed;
        }

        hp = Mathf.Clamp(hp, 0, currentMaxHP);

        // After a collapse the shield comes back only once hp is fully recharged to currentMaxHP,
        // the ship is outside a station and the collider is still off.
        if (!inStation && hp != 0 && hp == currentMaxHP && !shieldCollider.enabled)
        {
            isActive = true;
            hasHP = true;
            if (parentShip.shipHealth.isPlayerShip)
            {
                audioSource.clip = shieldUp;
                audioSource.Play();
            }
        }
        curTime += Time.deltaTime;

        FadeMask();

        // The colliders follow hasHP and inStation every frame, and their state gates the collapse
        // and restore checks on the next frame.
        shieldCollider.enabled = hasHP && !inStation;
        physicsShieldCollider.enabled = hasHP && !inStation;
    }

    float d;

    public override void ApplyDamage(Damage damage)
    {
        // Docked ships ignore damage completely, with no hit effect and no reset of the recharge
        // delay.
        if (parentShip.docked)
            return;

        OnHit(damage.point, hitSize);

        lastHit = 0;

        // Player ships take damage scaled by playerDamageReduction; damage dealt by the player's
        // faction to other ships is scaled by AIDamageMod.
        if (parentShip.shipHealth.isPlayerShip)
        {
            d = damage.CalculateDamage(surfaceType, this) * GameData.shipClasses.playerDamageReduction;
        }
        else if (damage.faction != null && damage.faction.factionID == PlayerData.faction.factionID)
        {
            d = damage.CalculateDamage(surfaceType, this) * GameData.shipClasses.AIDamageMod;
        }
        else
        {
            d = damage.CalculateDamage(surfaceType, this);
        }
        hp -= d;

        if (!parentShip.shipHealth.isPlayerShip)
        {
            for (int i = 0; i < parentShip.targets.Count; i++)
            {
                if (damage.fromObjectID == parentShip.targets[i].persistentID)
                {
                    parentShip.targets[i].threat += d;

                    // An AI ship turns hostile when one attacker's threat exceeds 15% of hull
                    // maxHP (150 for 1000 maxHP). The attacker must be the player's faction and
                    // not already hostile, and the projectile must not be a SpaceMine.
                    if (parentShip.targets[i].threat > parentShip.shipHealth.maxHP * 0.15f && damage.faction != null && parentShip.faction.GetFactionStatusCompared(damage.faction, null) != Faction.Status.Hostile && damage.projectile.GetType() != typeof(SpaceMine) && damage.faction.factionID == PlayerData.faction.factionID)
                    {
                        parentShip.MakeHostileToPlayer();
                        StartCoroutine(parentShip.faction.ResetStatusOverTime());
                    }
                }
            }
        }
        // At zero or less the shield shuts off and the colliders drop on the next Update;
        // otherwise a random impact clip plays.
        if (hp <= 0)
        {
            isActive = false;
            if (parentShip.shipHealth.isPlayerShip)
            {
                audioSource.clip = shieldDown;
                audioSource.Play();
            }
            hasHP = false;
        }
        else
        {
            audioSource.clip = shieldImpacts[UnityEngine.Random.Range(0, shieldImpacts.Length)];
            audioSource.Play();
        }
    }
	
}
