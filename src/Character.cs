/*
 * Drives one character each frame. It passes Unity's Update, FixedUpdate and LateUpdate on to its
 * InputObject, and it exposes movement, aiming, dashing, crouching and item methods for callers to
 * use. Every Update it parents the character to the ramp or root object under its feet, finds the
 * ship room it stands in, and deals repeated damage while it is inside damage triggers; LateUpdate
 * turns two guide arrows toward the averaged start of the quest and custom navigation paths. Items
 * sit in a fixed-size slot list. Switching items runs a coroutine that waits for animator layer 2
 * to reach the Hands state before it disables the old item and enables the new one, and
 * LookAtPoint blends the animator layers and the BipedIK aim weight one after the other. Trigger
 * callbacks keep lists of nearby usable objects with world pop-ups and handle portals between
 * ships and stations, and the Check coroutines poll the player's owned ship to report conditions
 * to event-tree callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;
using UnityEngine.AI;
using System;
using System.Linq;

/// <summary>
/// Base class that covers basic character functionality.
/// </summary>
public class Character : MonoBehaviour
{
    public Animator anim;
    /// <summary>
    /// Direction that AngleDir measures the AngularSpeed animator parameters against; this class
    /// only reads it.
    /// </summary>
    public Vector3 worldDir;
    public Transform gunPoint;
    public Transform gunPointOffHand;
    public Rigidbody rigid;
    public ShipBase currentShip;

    public float rotSpeed = 450;
    public float moveSpeed = 5;
    /// <summary>
    /// Slot this character took in the shared characters list; stays -1 until Start places it.
    /// </summary>
    private int characterPosIndex = -1;
    private InputObject input;
    /// <summary>
    /// Assigning a non-null input also hands this character to it through SwitchToCharacter;
    /// assigning null detaches it, and the Update, FixedUpdate and LateUpdate forwarding then
    /// stops.
    /// </summary>
    public InputObject CharacterInput
    {
        get
        {
            return input;
        }
        set
        {
            input = value;
            if (value != null)
            {
                input.SwitchToCharacter(this);
            }
        }
    }
    public FactionInstance faction;
    public NavMeshAgent navAgentQuest;
    public NavMeshAgent navAgentCustom;
    public GameObject arrowQuest;
    public GameObject arrowCustom;
    public Light flashLight;

    /// <summary>
    /// Usable objects overlapping this character, kept in entry order by OnTriggerEnter and
    /// OnTriggerExit; UseObject acts on the first entry of the first non-empty list, ship objects
    /// before NPCs before buttons.
    /// </summary>
    public List<ShipObject> shipTriggerObjects = new List<ShipObject>();
    public List<NPC> npcTriggerObjects = new List<NPC>();
    public List<InteractableButton> buttonTriggerObjects = new List<InteractableButton>();

    /// <summary>
    /// Shared by all characters. Destroyed characters compare equal to null in Unity, and Start
    /// reuses the first such slot before it appends.
    /// </summary>
    private static List<Character> characters = new List<Character>();
    public static List<Character> Characters
    {
        get
        {
            // Removes destroyed entries on every read, so indices into this list can shift between
            // calls.
            characters.RemoveAll(delegate (Character Character) { return Character == null; });
            return characters;
        }
    }
    public Room currentRoom;
    public bool isDashing;
    private bool isCrouching;

    public List<CharacterItem> items = new List<CharacterItem>();
    public int inventorySize = 1;
    public int currentItemIndex;
    [SerializeField]
    protected Vector3 playerRotation = Vector3.zero;
    public Vector3 lookRot;

    public Vector3 dashDir = Vector3.zero;
    [SerializeField]
    public float dashSpeed;

    public Health health;
    public CharacterItem itemOnGround;
    public LayerMask layer;
    public float grabstrength;
    public bool holdWeapon;

    public Vector3 currentMotion;
    public bool sprint;
    public bool walk;

    public CharacterController characterController;
    public bool stunded;

    /// <summary>
    /// Eye height used by TorsoLookAt and CheckForWall; ToggleCrouch switches it between 1.5 and
    /// 0.8.
    /// </summary>
    public float currentHeight = 1.5f;
    /// <summary>
    /// Highest turn rate of the guide arrows in degrees per second, because LateUpdate passes
    /// Time.deltaTime * arrowSpeed to Quaternion.RotateTowards.
    /// </summary>
    public float arrowSpeed = 2;
    public float speedRedux = 0.005f;

    public virtual Vector3 GetCurrentPos
    {
        get
        {
            return transform.position;
        }
    }

    /// <summary>
    /// Turns the local x position into a grid column by adding half the ship width. For example,
    /// shipSizeX 10, a tile size of 2 and local x -4 give 5 + -2 = 3. currentShip must be set.
    /// </summary>
    public int GetGridPosX
    {
        get
        {
            return (int)Mathf.Round(currentShip.shipSizeX / 2 + transform.localPosition.x / GlobalGrid.tileSize);
        }
    }
    public int GetGridPosZ
    {
        get
        {
            return (int)Mathf.Round(currentShip.shipSizeZ / 2 + transform.localPosition.z / GlobalGrid.tileSize);
        }
    }
    /// <summary>
    /// Works only on ships whose exact type is Ship. It leaves currentRoom unchanged when the grid
    /// is missing, the position is off the grid, or the tile has no room.
    /// </summary>
    public void SetCurrentRoom()
    {
        if (currentShip && currentShip.GetType() == typeof(Ship))
        {
            Ship currentShipController = (Ship)currentShip;
            if(currentShipController.shipGrid == null || currentShipController.shipGrid.tiles == null)
            {
                return;
            }
            if (currentShipController.shipGrid.TileIsInBounds(GetGridPosX, GetGridPosZ) && currentShipController.shipGrid.tiles[GetGridPosX, GetGridPosZ] != null && currentShipController.shipGrid.tiles[GetGridPosX, GetGridPosZ].roomNumber > 0)
            {
                // Tile room numbers start at 1 and 0 means no room, so room number n maps to
                // rooms[n - 1].
                currentRoom = currentShipController.shipGrid.rooms[currentShipController.shipGrid.tiles[GetGridPosX, GetGridPosZ].roomNumber - 1];
            }
        }
    }

    public bool IsCrouching
    {
        get
        {
            return isCrouching;
        }
    }
    /// <summary>
    /// An index of -1 means empty hands; any other index must lie inside items, which Start fills
    /// with inventorySize slots.
    /// </summary>
    public CharacterItem currentItem
    {
        get
        {
            if (currentItemIndex < 0)
            {
                return null;
            }
            return items[currentItemIndex];
        }
    }

    private Vector3 lookFromPos;
    public Vector3 LookFromPos
    {
        get
        {
            // Worked out fresh each call from the position, 1.2 units above the feet.
            Vector3 pos = transform.position;
            pos.y += 1.2f;
            return pos;
        }
    }

    /// <summary>
    /// Flattened aim direction that TorsoLookAt sets and CheckForWall reads. It is normalized
    /// before y is zeroed, so its length can be below 1.
    /// </summary>
    private Vector3 lookDir;
    public Vector3 LookDir
    {
        get
        {
            return lookDir;
        }
    }
    private bool facingWall;
    public bool FacingWall
    {
        get
        {
            return facingWall;
        }
    }

    public bool switchingItem;
    public CharacterAnimationHashes animHashes;
    private AnimatorStateInfo stateInfo;
    /// <summary>
    /// The running switch coroutine, kept so that a new switch can stop it. holsterd records
    /// whether that coroutine has reached the Hands state and disabled the old item;
    /// switchFromIndex records the slot it is switching away from.
    /// </summary>
    private IEnumerator switchItemCoroutine;
    private bool holsterd;
    private int switchFromIndex;

    public BipedIK bipedIK;
    public Transform backPack;

    /// <summary>
    /// Local x and z of the character as a 2D point in its parent's space.
    /// </summary>
    public Vector2 localPos
    {
        get
        {
            return new Vector2(transform.localPosition.x, transform.localPosition.z);
        }
    }

    private float timer;
    private float damagaTimer;


    // Use this for initialization
    public virtual void Start()
    {
        // Reuses the first slot left null by a destroyed character, and appends only when no slot
        // is free.
        for (int i = 0; i < characters.Count; i++)
        {
            if (characters[i] == null)
            {
                characterPosIndex = i;
                characters[i] = this;
                break;
            }
        }

        if (characterPosIndex == -1)
        {
            characterPosIndex = characters.Count;
            characters.Add(this);
        }

        bipedIK = GetComponent<RootMotion.FinalIK.BipedIK>();
        health = GetComponent<Health>();
        rigid = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        // Movement comes from CharacterController.Move in CharacterMotion and AnimateDash, not
        // from animator root motion.
        anim.applyRootMotion = false;

        //Create inventory slot lits
        for (int i = 0; i < inventorySize; i++)
        {
            items.Add(null);
        }
        input.Start();
        animHashes = new CharacterAnimationHashes();
    }
    /// <summary>
    /// Set the Parent of the character to be the current Zone or Ship
    /// </summary>
    public void SetParent()
    {

        // Casts 2 units down from 1 unit above the feet, against layer 20 only. A hit tagged Ramp
        // becomes the direct parent so the character moves with that ramp; any other hit parents
        // the character to that object's root. With no hit the parent is left as it is.
        RaycastHit hit;
        if(Physics.Raycast(transform.position + Vector3.up, Vector3.down * 2, out hit, 2, 1 << 20))
        {
            if (hit.transform.gameObject.tag == "Ramp")
            {
                inRamp = true;
                this.transform.SetParent(hit.transform);
            }
            else
            {
                inRamp = false;
                this.transform.SetParent(hit.transform.root);
            }
        }
    }

    protected virtual void Update()
    {
        SetParent();
        SetCurrentRoom();
        // Every 2 seconds picks a random RandomAnimIndex from 0 to 3, since the int overload of
        // Random.Range excludes its upper bound.
        timer += Time.deltaTime;
        if (timer > 2)
        {
            timer = 0;
            anim.SetInteger("RandomAnimIndex", UnityEngine.Random.Range(0, 4));
        }
        if (input != null)
        {
            input.Update();
        }
        // While the character is inside at least one damage trigger, 35 damage is dealt every 2
        // seconds on top of the 35 that OnTriggerEnter deals on entry. The timer resets while
        // outside, so each new exposure waits a full 2 seconds before the first repeat.
        if (inDamageZones > 0)
        {
            damagaTimer += Time.deltaTime;
            if (damagaTimer > 2)
            {
                health.ApplyDamage(new Damage(Vector3.zero, 35, new RaycastHit(), new List<DamageType>() { DamageType.Ap }, 0, null));

                damagaTimer = 0;
            }
        }
        else
        {
            damagaTimer = 0;
        }
    }

    protected virtual void FixedUpdate()
    {
        if (input != null)
        {
            input.FixedUpdate();
        }
    }

    protected virtual void LateUpdate()
    {
        if (input != null)
        {
            input.LateUpdate();
        }
        // Shows the quest arrow only when the path has at least two points. It aims at the average
        // of the first four points at most: a 6-point path sums points 0 to 3 and divides by 4,
        // and a 2-point path averages both.
        if (PlayerData.questDestination.localPath != null && PlayerData.questDestination.localPath.Length > 1)
        {

            Vector3 destination = Vector3.zero;
            for (int i = 0; i < Mathf.Clamp(PlayerData.questDestination.localPath.Length, 0, 4); i++)
            {
                if (i < PlayerData.questDestination.localPath.Length)
                {
                    destination += PlayerData.questDestination.localPath[i];
                }
            }
            destination /= Mathf.Clamp(PlayerData.questDestination.localPath.Length, 0, 4);
            // The arrow hides within 1 unit of that average, when the average is exactly the
            // origin, or while the UI is disabled.
            if (destination != Vector3.zero && Vector3.Distance(destination, transform.position) > 1 && PlayerUIManager.UIenabled)
            {
                // Direction from a point one unit behind the character along the arrow's current
                // forward, normalized for LookRotation.
                destination = (destination - (transform.position - arrowQuest.transform.forward)).normalized;
                if (!arrowQuest.activeSelf)
                {
                    arrowQuest.SetActive(true);
                }
                // Restoring last frame's world rotation before turning stops the arrow from taking
                // on its parent's rotation, so it turns at most arrowSpeed degrees per second.
                arrowQuest.transform.rotation = lastRotQuest;
                arrowQuest.transform.rotation = Quaternion.RotateTowards(arrowQuest.transform.rotation, Quaternion.LookRotation(destination), Time.deltaTime * arrowSpeed);
                lastRotQuest = arrowQuest.transform.rotation;
            }
            else if (arrowQuest.activeSelf)
            {
                arrowQuest.SetActive(false);
            }
        }
        else if (arrowQuest.activeSelf)
        {
            arrowQuest.SetActive(false);
        }

        // Same averaging and turning as the quest arrow, for the custom destination and its own
        // stored rotation.
        if (PlayerData.customDestination.localPath != null && PlayerData.customDestination.localPath.Length > 1)
        {

            Vector3 destination = Vector3.zero;
            for (int i = 0; i < Mathf.Clamp(PlayerData.customDestination.localPath.Length, 0, 4); i++)
            {
                if (i < PlayerData.customDestination.localPath.Length)
                {
                    destination += PlayerData.customDestination.localPath[i];
                }
            }
            destination /= Mathf.Clamp(PlayerData.customDestination.localPath.Length, 0, 4);
            if (destination != Vector3.zero && Vector3.Distance(destination, transform.position) > 1 && PlayerUIManager.UIenabled)
            {
                destination = (destination - (transform.position - arrowCustom.transform.forward)).normalized;
                if (!arrowCustom.activeSelf)
                {
                    arrowCustom.SetActive(true);
                }
                arrowCustom.transform.rotation = lastRotCustom;
                arrowCustom.transform.rotation = Quaternion.RotateTowards(arrowCustom.transform.rotation, Quaternion.LookRotation(destination), Time.deltaTime * arrowSpeed);
                lastRotCustom = arrowCustom.transform.rotation;
            }
            else if (arrowCustom.activeSelf)
            {
                arrowCustom.SetActive(false);
            }
        }
        else if (arrowCustom.activeSelf)
        {
            arrowCustom.SetActive(false);
        }
    }


    /// <summary>
    /// World rotations the two arrows had after their last turn; LateUpdate restores them before
    /// each turn.
    /// </summary>
    private Quaternion lastRotQuest;
    private Quaternion lastRotCustom;

    /// <summary>
    /// Flips crouching, tells the animator, and lowers the aim and wall-check height from 1.5 to
    /// 0.8. moveSpeed only drops once UpdateMoveSpeed runs.
    /// </summary>
    public void ToggleCrouch()
    {
        isCrouching = !isCrouching;
        anim.SetBool("Crouch", isCrouching);
        if (isCrouching)
        {
            currentHeight = 0.8f;
        }
        else
        {
            currentHeight = 1.5f;
        }
    }

    /// <summary>
    /// Walk wins over sprint, giving 2, 8 or 5, and crouching overrides all three with 1.5; walking
    /// while crouched also gives 1.5. LookAtPoint and CharacterMotion treat any speed above 2 as
    /// too fast to aim.
    /// </summary>
    public void UpdateMoveSpeed()
    {
        anim.SetBool("Walk", walk);
        if (walk)
        {
            moveSpeed = 2;
        }

        else if (sprint)
        {
            moveSpeed = 8;
        }
        else
        {
            moveSpeed = 5;
        }

        if (isCrouching)
        {
            moveSpeed = 1.5f;
        }
        moveSpeed = Mathf.Clamp(moveSpeed, 0.5f, 8);
    }

    /// <summary>
    /// Steps through slots by value and wraps past either end to the far end, not by modulo. With
    /// inventorySize 3 and slot 2 current, +1 gives 0 and +2 also gives 0; from slot 0, -1 gives 2.
    /// A value of 0 does nothing.
    /// </summary>
    public void SwitchItem(int value)
    {
        if (value != 0)
        {
            value += currentItemIndex;
            if (value >= inventorySize)
            {
                value = 0;
            }
            else if (value < 0)
            {
                value = inventorySize - 1;
            }
            SwitchToItem(value);
        }

    }
    public void SwitchToItem(int index)
    {
        // Choosing the index that is already current does nothing.
        if (index == currentItemIndex)
        {
            return;
        }
        int fromIndex = currentItemIndex;
        // If an earlier switch is still running and has not holstered yet, the old item is still
        // out, so its source index is kept instead of the interrupted target.
        if (switchingItem && !holsterd && switchItemCoroutine != null)
        {
            fromIndex = switchFromIndex;
        }
        switchingItem = true;
        if (switchItemCoroutine != null)
        {
            StopCoroutine(switchItemCoroutine);
        }
        holsterd = false;
        switchFromIndex = fromIndex;
        switchItemCoroutine = SwitchItem(fromIndex, index);
        // StartCoroutine runs the coroutine up to its first yield before currentItemIndex is
        // updated below, so the coroutine's currentItem check still sees the item being switched
        // away from.
        StartCoroutine(switchItemCoroutine);
        currentItemIndex = index;
        
    }


    /// <summary>
    /// Drives the animator through the holster pose on layer 2. WeaponType is set to the target's
    /// animation type, or 0 for an empty slot, and each frame the loop waits for the Hands state to
    /// disable the old item and enable the new one. It ends once a holding state follows the
    /// holster, or right at Hands when the target slot is empty.
    /// </summary>
    private IEnumerator SwitchItem(int fromIndex, int toIndex)
    {
        if (toIndex >= 0 && items[toIndex] != null)
        {
            // When the old and new items share an animation type, setting WeaponType to that same
            // value would not leave the holding state. So WeaponType is first set to 0, and the
            // old item is disabled once layer 2 reaches Hands.
            if (currentItem != null && currentItem.weaponAnimationType == items[toIndex].weaponAnimationType)
            {
                anim.SetInteger("WeaponType", 0);
                while (true)
                {
                    stateInfo = anim.GetCurrentAnimatorStateInfo(2);

                    if (stateInfo.fullPathHash == animHashes.Hands)
                    {
                        holsterd = true;
                        if (fromIndex >= 0 && items[fromIndex] != null)
                        {
                            items[fromIndex].Disable();
                        }
                        break;
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            anim.SetInteger("WeaponType", (int)items[toIndex].weaponAnimationType);
        }
        else
        {
            anim.SetInteger("WeaponType", 0);
            // An empty target slot also clears walk.
            walk = false;
        }

        while (true)
        {
            stateInfo = anim.GetCurrentAnimatorStateInfo(2);


            if (stateInfo.fullPathHash == animHashes.Hands)
            {
                holsterd = true;
                if (fromIndex >= 0 && items[fromIndex] != null)
                {
                    items[fromIndex].Disable();
                }

                if (toIndex >= 0 && items[toIndex] != null)
                {
                    items[toIndex].Enable();
                }
                else
                {
                    switchingItem = false;
                    holsterd = false;
                    break;
                }
            }
            // Ending requires holsterd, so a holding state seen before Hands was reached does not
            // finish the switch.
            if (animHashes.IsHoldingItem(stateInfo))
            {
                if (holsterd)
                {
                    switchingItem = false;
                    holsterd = false;
                    break;
                }
            }

            yield return null;
        }
    }
    public void UnEquipItem(CharacterItem item)
    {
        if (item == null)
        {
            return;
        }
        item.UnEquip(this);
    }
    /// <summary>
    /// Items already owned by a character are left alone; item must not be null, since its
    /// parentCharacter is read directly.
    /// </summary>
    public void EquipItem(CharacterItem item)
    {
        if (item.parentCharacter != null)
        {
            return;
        }
        item.Equip(this);
    }

    /// <summary>
    /// Hands the whole swap to the new item and passes it the item being replaced.
    /// </summary>
    public void SwapItem(CharacterItem itemOld, CharacterItem itemNew)
    {
        itemNew.SwapItem(this, itemOld);
    }

    public void ActivetItemAnim()
    {
        anim.SetTrigger("ActivateItem");
    }

    /// <summary>
    /// Ignored while dashing, empty-handed or mid-switch. Otherwise it sets walk, which
    /// UpdateMoveSpeed turns into speed 2 so the character slows while using the item, and then
    /// calls the item's activation.
    /// </summary>
    public void ActivateItem()
    {
        if (isDashing || currentItem == null || switchingItem)
        {
            return;
        }

        walk = true;
        currentItem.ActivatItem();
    }

    public void ActivateItemOnce()
    {
        if (isDashing || currentItem == null || switchingItem)
        {
            return;
        }

        walk = true;
        currentItem.ActivatItemOnce();
    }

    /// <summary>
    /// Clears walk even with no current item, undoing the slowdown that the activation methods set.
    /// </summary>
    public void DeActivateItem()
    {
        if (currentItem != null)
        {
            currentItem.DeActivatItem();
        }
        walk = false;
    }

    /// <summary>
    /// Only a true value sets walk; a false value is passed to the item without clearing walk.
    /// </summary>
    public void ActivatAltItem(bool value)
    {
        if (isDashing || currentItem == null || switchingItem)
        {
            return;
        }
        if (value)
        {
            walk = true;
        }
        currentItem.ActivatAlt(value);
    }

    /// <summary>
    /// isDashing stays true until AnimateDash ends. Until then CharacterMotion neither rotates nor
    /// moves the controller, and the activation methods are ignored.
    /// </summary>
    public void Dash()
    {
        isDashing = true;
        anim.SetTrigger("Dash");
        StartCoroutine(AnimateDash());
    }

    /// <summary>
    /// Fixes the dash direction from the motion at the start, then faces that direction at the end
    /// of each frame. While layer 0 is in the Dashing state it moves the controller at the
    /// animator's speed. It clears isDashing only after that state is left and more than 0.5
    /// seconds have passed, so the check cannot end the dash before the triggered state has begun.
    /// </summary>
    private IEnumerator AnimateDash()
    {
        dashDir = currentMotion.normalized;
        float t = 0;
        while (true)
        {
            yield return new WaitForEndOfFrame();
            transform.rotation = Quaternion.LookRotation(dashDir);
            t += Time.deltaTime;
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == animHashes.Dashing)
            {
                if (characterController.enabled)
                {
                    characterController.Move(dashDir * anim.velocity.magnitude * Time.deltaTime);
                }
            }
            else if (t > 0.5f)
            {
                isDashing = false;
                break;
            }
        }
    }

    private Vector3 lastMotion;
    private float deadZone;
    /// <summary>
    /// Takes a world-space direction and the aim rotation, and does nothing while stunned. The
    /// direction is normalized, so its length never changes the speed, which comes only from
    /// moveSpeed.
    /// </summary>
    public void CharacterMotion(Vector3 input, Quaternion targetRot)
    {
        if (stunded)
        {
            return;
        }
        input = input.normalized;
        if (input != Vector3.zero)
        {
            // Remembering the last non-zero direction keeps the character facing where it last
            // moved after input stops.
            lastMotion = input;
        }
        // Local direction for the Speed and HSpeed parameters, taken before scaling so the
        // animator gets values between -1 and 1.
        Vector3 motion = transform.InverseTransformDirection(input);
        input *= moveSpeed;

        if (!isDashing)
        {
            // With no item, with bare hands, or above walking speed, the body turns toward the
            // movement direction at up to rotSpeed degrees per second.
            if ((currentItem == null || currentItem.weaponAnimationType == WeaponAnimationType.Hands || moveSpeed > 2) && lastMotion != Vector3.zero)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lastMotion), rotSpeed * Time.deltaTime);
                // AngleDir returns only -1, 0 or 1, so AngularSpeed tells which side of the facing
                // worldDir lies on, and AngularSpeedFloat is that sign damped over 0.6 seconds.
                angle = AngleDir(transform.forward, worldDir, transform.up);
                FindAngle(transform.forward, targetRot.eulerAngles.normalized - transform.position, transform.up);
                anim.SetFloat("AngularSpeed", (int)angle);
                anim.SetFloat("AngularSpeedFloat", angle, 0.6f, Time.deltaTime);
            }
            else
            {
                // Otherwise the character is aiming. It turns only its yaw toward targetRot, and
                // only while moving or once the aim is more than 60 degrees off, so small aim
                // changes while standing still do not rotate the body.
                deadZone = Quaternion.Angle(transform.rotation, targetRot);
                if(deadZone > 60 ||input.z != 0 || input.x != 0)
                {
                    transform.eulerAngles = Vector3.up * Mathf.MoveTowardsAngle(transform.eulerAngles.y, targetRot.eulerAngles.y, rotSpeed * Time.deltaTime);
                angle = AngleDir(transform.forward, worldDir, transform.up);
                FindAngle(transform.forward, targetRot.eulerAngles.normalized - transform.position, transform.up);
                anim.SetFloat("AngularSpeed", (int)angle);
                anim.SetFloat("AngularSpeedFloat", angle, 0.6f, Time.deltaTime);
                }
                
            }
        }

        anim.SetFloat("Speed", motion.z, 0.1f, Time.deltaTime);
        anim.SetFloat("HSpeed", motion.x, 0.1f, Time.deltaTime);

        //Add gravity
        if (transform.position.y > -11)
        {
            input.y = -9.81f;
        }
        if (characterController.enabled && isDashing == false)
        {
            characterController.Move(input * Time.deltaTime);
            
            // Inside a station and off ramps, both navigation agents are kept at the character's
            // position.
            if (PlayerData.currentStation != null && inRamp == false)
            {
                navAgentCustom.nextPosition = transform.position;
                navAgentQuest.nextPosition = transform.position;
            }
        }
        // Falling below -10 deals 200 damage on every call until the position is back above it.
        if (transform.position.y < -10)
        {
            this.health.ApplyDamage(new Damage(Vector3.zero, 200, new RaycastHit(), new List<DamageType>() { DamageType.Ap }, 0, null));
        }
    }

    /// <summary>
    /// Old locomotion system where animator is driving the character
    /// </summary>
    public void CharacterMotionAnim()
    {
        if (stunded)
        {
            return;
        }
        // Uses world-space velocity since the last call, so Speed and HSpeed here follow world x
        // and z, not the local axes that CharacterMotion uses. The first call measures from the
        // zero vector.
        Vector3 worldDeltaPosition = ((transform.position - lastPos) / Time.deltaTime);
        anim.SetFloat("Speed", worldDeltaPosition.z, 0.1f, Time.deltaTime);
        anim.SetFloat("HSpeed", worldDeltaPosition.x, 0.1f, Time.deltaTime);

        float angle = AngleDir(transform.forward, worldDir, transform.up);
        anim.SetFloat("AngularSpeed", (int)angle);
        anim.SetFloat("AngularSpeedFloat", angle, 0.6f, Time.deltaTime);

        lastPos = transform.position;
    }

    private float angle;
    private Vector3 lastPos;
    /// <summary>
    /// Rotate towards mouseposition
    /// </summary>
    /// <param name="lookPos"></param>
    public void TorsoLookAt(Vector3 lookPos)
    {
        if (stunded)
        {
            return;
        }
        Vector3 lookFromPos = transform.position;

        lookFromPos.y += 0.5f;
        // For the player, the camera's perspective correction at the current eye height is added
        // to the target; for any other input, the target's y is set to currentHeight as an
        // absolute height.
        if (input != null && input.GetType() == typeof(InputPlayer))
        {
            lookPos += CameraController.PerspectiveCorrection(currentHeight);
        }
        else
        {
            lookPos.y = currentHeight;
        }
        // lookDir is flattened for CheckForWall, while the full target, height included, goes to
        // LookAtPoint.
        lookDir = (lookPos - lookFromPos).normalized;
        lookDir.y = 0;
        Vector3 lookPosTmp = lookPos;
        lookPosTmp.y = transform.position.y;
        LookAtPoint(lookPos);
    }

    /// <summary>
    /// Signed angle from fromVector to toVector around upVector, in radians. It is positive when
    /// their cross product points along up, and a zero target gives 0.
    /// </summary>
    private float FindAngle(Vector3 fromVector, Vector3 toVector, Vector3 upVector)
    {

        if (toVector == Vector3.zero)
            return 0f;

        float angle = Vector3.Angle(fromVector, toVector);
        Vector3 normal = Vector3.Cross(fromVector, toVector);
        angle *= Mathf.Sign(Vector3.Dot(normal, upVector));
        angle *= Mathf.Deg2Rad;
        return angle;
    }

    /// <summary>
    /// Gives only the side targetDir lies on. With fwd along +z and up along +y, a target along +x
    /// gives a cross product along +y and so 1, one along -x gives -1, and parallel or opposite
    /// directions give 0.
    /// </summary>
    public static float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        if (dir > 0.0f)
        {
            return 1.0f;
        }
        else if (dir < 0.0f)
        {
            return -1.0f;
        }
        else
        {
            return 0.0f;
        }
    }

    /// <summary>
    /// Casts 1.5 units along LookDir from 0.2 below eye height and 0.2 to the right, against
    /// checkForWalMask, and draws the ray in the editor. The result raises the HoldWeapon animator
    /// flag and blocks aim IK in LookAtPoint.
    /// </summary>
    public void CheckForWall()
    {
        Debug.DrawRay(transform.position + Vector3.up * (currentHeight - 0.2f) + transform.right * 0.2f, LookDir * 1.5f, Color.blue);
        Ray ray = new Ray(transform.position + Vector3.up * (currentHeight - 0.2f) + transform.right * 0.2f, LookDir);
        facingWall = Physics.Raycast(ray, 1.5f, checkForWalMask);
    }

    public LayerMask checkForWalMask;

    /// <summary>
    /// layerWeight is the blend between animator layers 4 and 2, and currentWeight is the aim IK
    /// weight; both stay between 0 and 1.
    /// </summary>
    private float layerWeight;
    private float currentWeight;

    /// <summary>
    /// Rate per second for both blends; at 2, a full fade takes half a second.
    /// </summary>
    public float blendSpeed;
    /// <summary>
    /// set ik aim target
    /// </summary>
    protected void LookAtPoint(Vector3 target)
    {
        if (anim == null)
        {
            return;
        }

        // HoldWeapon is raised in the cases that also fade out aim IK below: facing a wall,
        // dashing, moving above walking speed, or holdWeapon being set.
        anim.SetBool("HoldWeapon", (facingWall || isDashing || moveSpeed > 2 || holdWeapon));
        if (!bipedIK)
        {
            return;
        }

        // weight sets which way the aim IK fades. +1 raises it for pistols and rifles; -1 lowers
        // it for blocked states and for hands, swords and grenades; 0 holds it for any other
        // animation type.
        int weight = 0;
        if (currentItem == null || facingWall || isDashing || moveSpeed > 2 || holdWeapon || currentItem.reloading || switchingItem)
        {
            weight = -1;
        }
        else
        {
            switch (currentItem.weaponAnimationType)
            {
                case WeaponAnimationType.Pistol:
                case WeaponAnimationType.Rifle:
                    weight = 1;
                    break;
                case WeaponAnimationType.Hands:
                case WeaponAnimationType.Sword:
                case WeaponAnimationType.Grenade:
                    weight = -1;
                    break;
                default:
                    break;
            }
        }
        int layerWeightTo = -1;
        if (currentItem == null)
        {
            layerWeightTo = 1;
        }

        // The two blends take turns. Layers move only once aim IK is fully off, and aim IK moves
        // only once the layer blend has reached 0. Going from a rifle to no item therefore fades
        // aim out first and then blends layer 4 in, and picking a weapon up runs the reverse.
        if (currentWeight == 0)
        {
            layerWeight += layerWeightTo * (Time.deltaTime * blendSpeed);
            layerWeight = Mathf.Clamp01(layerWeight);
            anim.SetLayerWeight(4, layerWeight);
            anim.SetLayerWeight(2, 1 - layerWeight);
        }

        if (layerWeight == 0)
        {
            currentWeight += weight * (Time.deltaTime * blendSpeed);
            currentWeight = Mathf.Clamp01(currentWeight);
            bipedIK.solvers.aim.IKPositionWeight = currentWeight;
        }



        // A target closer than 1.5 units horizontally scales aiming down and overrides the blended
        // weight for that frame: 1 unit gives 0.5, and anything within 0.5 units gives 0. This
        // applies only while aiming is being raised.
        distance = Vector3.Distance(transform.position, new Vector3(target.x, transform.position.y, target.z));
        if (distance < 1.5f)
        {
            distance = Mathf.Clamp01(distance - 0.5f);
            if (weight > 0)
            {
                bipedIK.solvers.aim.IKPositionWeight = distance;
            }
        }
        // Both IK targets are set on every call, even when the weights are 0.
        bipedIK.solvers.aim.IKPosition = target;
        bipedIK.solvers.lookAt.IKPosition = target;
    }

    private float distance;


    /// <summary>
    /// Uses only the first nearby target, preferring ship objects, then NPCs, then buttons; its
    /// pop-up is removed before it is triggered with the given input.
    /// </summary>
    public void UseObject(InputObject _input)
    {
        if (shipTriggerObjects.Count > 0)
        {
            WorldPopUp.instance.RemovePopUP(shipTriggerObjects[0].GetInstanceID());
            shipTriggerObjects[0].Trigger(_input);
        }
        else if (npcTriggerObjects.Count > 0)
        {
            WorldPopUp.instance.RemovePopUP(npcTriggerObjects[0].npcDataObject.persistentID);
            npcTriggerObjects[0].Trigger(_input);
        }
        else if (buttonTriggerObjects.Count > 0)
        {
            WorldPopUp.instance.RemovePopUP(buttonTriggerObjects[0].GetInstanceID());
            buttonTriggerObjects[0].Trigger(_input);
        }
    }
    public void OnEnterPortal(ShipBase otherShip, Vector3 portalPos)
    {
        // A change of kind, to or from Ship, swaps which roof is shown, reparents the character,
        // and updates station state with OnExitStation or OnEnterStation; any type other than Ship
        // is cast to Station. Moving to a different instance of the same kind only swaps roofs and
        // parent, with no events.
        if (otherShip != null && (currentShip == null || otherShip.GetType() != currentShip.GetType()))
        {
            if (currentShip != null)
            {
                currentShip.ToggleRoof(Station.StationOclusionState.Outside);
            }
            currentShip = otherShip;
            currentShip.ToggleRoof(Station.StationOclusionState.CharacterInside);
            transform.SetParent(currentShip.transform);
            if (currentShip.GetType() == typeof(Ship))
            {
                inStation = false;
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnExitStation);
                PlayerData.currentStation = null;
            }
            else
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnEnterStation);
                inStation = true;
                // currentStation becomes null when the station has no root station.
                PlayerData.currentStation = ((Station)otherShip).rootStation != null ? ((Station)otherShip).rootStation.sceneObjectData : null;
            }
        }
        else if (otherShip != null)
        {
            if (otherShip.GetType() == currentShip.GetType() && otherShip.GetInstanceID() != currentShip.GetInstanceID())
            {
                if (currentShip != null)
                {
                    currentShip.ToggleRoof(Station.StationOclusionState.Outside);
                }
                currentShip = otherShip;
                currentShip.ToggleRoof(Station.StationOclusionState.CharacterInside);
                transform.SetParent(currentShip.transform);
            }

        }

    }


    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "CharacterTrigger")
        {
            ShipObject shipObject = other.transform.GetComponent<ShipObject>();
            if (shipObject != null)
            {
                shipTriggerObjects.Add(shipObject);
                AddShipObjectPopUp(shipObject);
            }
        }
        if (other.tag == "CharacterDamage")
        {
            // Counts overlapping damage triggers so that Update keeps dealing damage until the
            // last one is left; entering also deals 35 at once.
            inDamageZones++;

            health.ApplyDamage(new Damage(Vector3.zero, 35, new RaycastHit(), new List<DamageType>() { DamageType.Ap }, 0, null));
        }
        if (other.tag == "CharacterPortal")
        {
            if (inStation)
            {
                if (navAgentCustom.hasPath || navAgentCustom.pathPending)
                {
                    navAgentCustom.isStopped = true;
                }
                if (navAgentQuest.hasPath || navAgentQuest.pathPending)
                {
                    navAgentQuest.isStopped = true;
                }
            }
            OnEnterPortal(other.transform.root.GetComponent<ShipBase>(), other.transform.position);
            // Crossing a portal also stores a checkpoint at the current position and yaw.
            PlayerData.characterCheckpoint = transform.position;
            PlayerData.characterCheckpointRot = transform.eulerAngles.y;
        }
        if (other.tag == "CharacterCheckpoint")
        {
            PlayerData.characterCheckpoint = transform.position;
            PlayerData.characterCheckpointRot = transform.eulerAngles.y;
        }
        if (other.tag == "NPC")
        {
            NPC tmpnpc = other.transform.GetComponent<NPC>();
            // Only NPCs marked Intractable get a pop-up and can be used; OnTriggerExit removes
            // NPCs whether or not they were added.
            if (tmpnpc != null && tmpnpc.npcDataObject.Intractable)
            {
                npcTriggerObjects.Add(tmpnpc);
                AddNPCPopUp(tmpnpc);
            }
        }
        if (other.tag == "InteractableButton")
        {
            InteractableButton button = other.transform.GetComponent<InteractableButton>();
            if (button != null)
            {
                buttonTriggerObjects.Add(button);
                AddShipObjectPopUp(button);
            }
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter: removes each object from its list and removes its pop-up by the same
    /// ID used when it was added.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "CharacterTrigger")
        {
            ShipObject shipObject = other.transform.GetComponent<ShipObject>();
            if (shipObject != null)
            {
                shipTriggerObjects.Remove(shipObject);
                WorldPopUp.instance.RemovePopUP(shipObject.GetInstanceID());
            }
        }
        if (other.tag == "CharacterDamage")
        {
            inDamageZones--;
        }
        if (other.tag == "NPC")
        {
            NPC tmpnpc = other.transform.GetComponent<NPC>();
            if (tmpnpc != null)
            {
                npcTriggerObjects.Remove(tmpnpc);
                WorldPopUp.instance.RemovePopUP(tmpnpc.npcDataObject.persistentID);
            }
        }
        if (other.tag == "InteractableButton")
        {
            InteractableButton button = other.transform.GetComponent<InteractableButton>();
            if (button != null)
            {
                buttonTriggerObjects.Remove(button);
                WorldPopUp.instance.RemovePopUP(button.GetInstanceID());
            }
        }
    }

    /// <summary>
    /// Pop-up IDs are instance IDs for ship objects and buttons and persistentID for NPCs, and
    /// UseSelected looks them up by the same keys. The preview image is passed only when one is
    /// set.
    /// </summary>
    private void AddShipObjectPopUp(ShipObject shipObject)
    {
        if (shipObject.previewImage)
        {
            WorldPopUp.instance.AddPopUp(shipObject.GetInstanceID(), shipObject.transform, 0, "F", shipObject.previewImage, UseSelected);
        }
        else
        {
            WorldPopUp.instance.AddPopUp(shipObject.GetInstanceID(), shipObject.transform, 0, "F", null, UseSelected);
        }
    }
    private void AddShipObjectPopUp(InteractableButton button)
    {
        if (button.previewImage)
        {
            WorldPopUp.instance.AddPopUp(button.GetInstanceID(), button.transform, 0, "F", button.previewImage, UseSelected);
        }
        else
        {
            WorldPopUp.instance.AddPopUp(button.GetInstanceID(), button.transform, 0, "F", null, UseSelected);
        }
    }
    /// <summary>
    /// Matches exact types only. Shops are registered with 2, and plain NPCs and job boards with 1;
    /// any other NPC subclass gets no pop-up.
    /// </summary>
    private void AddNPCPopUp(NPC npc)
    {
        if (npc.GetType() == typeof(NPCShop) || npc.GetType() == typeof(NPCPartShop))
        {
            WorldPopUp.instance.AddPopUp(npc.npcDataObject.persistentID, npc.transform, 2, "F", null, UseSelected);
        }
        if (npc.GetType() == typeof(NPC) || npc.GetType() == typeof(JobBoard))
        {
            WorldPopUp.instance.AddPopUp(npc.npcDataObject.persistentID, npc.transform, 1, "F", null, UseSelected);
        }
    }

    /// <summary>
    /// Pop-up callback. It searches ship objects, then NPCs, then buttons for the ID and triggers
    /// the first match with PlayerData.player, not with this character's input.
    /// </summary>
    public void UseSelected(int id)
    {
        for (int i = 0; i < shipTriggerObjects.Count; i++)
        {
            if (shipTriggerObjects[i].GetInstanceID() == id)
            {
                WorldPopUp.instance.RemovePopUP(shipTriggerObjects[i].GetInstanceID());
                shipTriggerObjects[i].Trigger(PlayerData.player);
                return;
            }
        }
        for (int i = 0; i < npcTriggerObjects.Count; i++)
        {
            if (npcTriggerObjects[i].npcDataObject.persistentID == id)
            {
                WorldPopUp.instance.RemovePopUP(npcTriggerObjects[i].npcDataObject.persistentID);
                npcTriggerObjects[i].Trigger(PlayerData.player);
                return;
            }
        }
        for (int i = 0; i < buttonTriggerObjects.Count; i++)
        {
            if (buttonTriggerObjects[i].GetInstanceID() == id)
            {
                WorldPopUp.instance.RemovePopUP(buttonTriggerObjects[i].GetInstanceID());
                buttonTriggerObjects[i].Trigger(PlayerData.player);
                return;
            }
        }
    }

    public Vector3 LastPortalPos;
    /// <summary>
    /// Number of damage triggers currently overlapped; Update deals damage while it is above 0.
    /// </summary>
    public int inDamageZones;
    private bool inStation;
    /// <summary>
    /// True while the ground below is tagged Ramp, as set by SetParent; the navigation agents are
    /// not synced then.
    /// </summary>
    public bool inRamp;

    /// <summary>
    /// Compares a with b using the event-tree operator; an operator not handled here returns false.
    /// </summary>
    public bool CheckValue(float a, float b, EventTreeSystem.EventTree.IntCondition.type typeMath)
    {
        switch (typeMath)
        {
            case EventTreeSystem.EventTree.IntCondition.type.Equal:
                if (a == b)
                {
                    return true;
                }
                break;
            case EventTreeSystem.EventTree.IntCondition.type.LessThan:
                if (a < b)
                {
                    return true;
                }
                break;
            case EventTreeSystem.EventTree.IntCondition.type.GreaterThan:
                if (a > b)
                {
                    return true;
                }
                break;
            case EventTreeSystem.EventTree.IntCondition.type.LessThanOrEqual:
                if (a <= b)
                {
                    return true;
                }
                break;
            case EventTreeSystem.EventTree.IntCondition.type.GreaterThanOrEqual:
                if (a >= b)
                {
                    return true;
                }
                break;

        }
        return false;
    }

    public bool InStation
    {
        get
        {
            return inStation;
        }
    }


    /// <summary>
    /// The Check coroutines invoke this when they stop on a result, after their final callback.
    /// </summary>
    public delegate void CheckShipStatsDelegate();
    /// <summary>
    /// Polls a room of the player's owned ship and passes the callback whether that room's hp, as a
    /// percentage of maxHP, compares true against roomHp. With wait false it checks once and ends.
    /// With waitForFalse false it ends on the first true. With both set it reports true every frame
    /// and ends on the first false.
    /// </summary>
    public IEnumerator CheckRoomHP(int room, int roomHp, EventTreeSystem.EventTree.IntCondition.type typeMath, CheckShipStatsDelegate dele, Action<bool> callback, bool wait, bool waitForFalse)
    {
        while (true)
        {
            // Without an owned ship it waits for one when wait is set; otherwise it reports false
            // and ends.
            while (PlayerData.player.ownedShip == null)
            {

                if (!wait)
                {
                    callback(false);
                    dele();
                    yield break;
                }
                yield return null;
            }
            // room is zero-based here, unlike the one-based tile room numbers. An index past the
            // list ends the coroutine without a callback.
            if (room >= PlayerData.player.ownedShip.shipGrid.rooms.Count)
            {
                yield break;
            }
            float wantedValue = (PlayerData.player.ownedShip.shipGrid.rooms[room].roomHealth.hp / PlayerData.player.ownedShip.shipGrid.rooms[room].roomHealth.maxHP) * 100;

            bool returnVal = CheckValue(wantedValue, roomHp, typeMath);
            callback(returnVal);
            if (returnVal)
            {
                if (!waitForFalse)
                {
                    dele();
                    yield break;
                }
            }
            // Trace with wait and waitForFalse both true: a true result skips the first exit and
            // yields, and a later false ends here. With wait false, every path ends after one
            // check.
            if (!wait || (!returnVal && waitForFalse))
            {
                dele();
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Same polling and exit rules as CheckRoomHP, applied to the whole ship's hp as a percentage
    /// of maxHP.
    /// </summary>
    public IEnumerator CheckShipHP(int HP, EventTreeSystem.EventTree.IntCondition.type typeMath, CheckShipStatsDelegate dele, Action<bool> callback, bool wait, bool waitForFalse)
    {
        while (true)
        {
            while (PlayerData.player.ownedShip == null)
            {

                if (!wait)
                {
                    callback(false);
                    dele();
                    yield break;
                }
                yield return null;
            }
            float wantedValue = (PlayerData.player.ownedShip.shipHealth.hp / PlayerData.player.ownedShip.shipHealth.maxHP) * 100;
            bool returnVal = CheckValue(wantedValue, HP, typeMath);
            callback(returnVal);
            if (returnVal)
            {
                if (!waitForFalse)
                {
                    dele();
                    yield break;
                }
            }
            if (!wait || (!returnVal && waitForFalse))
            {
                dele();
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Same polling and exit rules as CheckShipHP, applied to the ship's shield.
    /// </summary>
    public IEnumerator CheckShieldHP(int HP, EventTreeSystem.EventTree.IntCondition.type typeMath, CheckShipStatsDelegate dele, Action<bool> callback, bool wait, bool waitForFalse)
    {
        while (true)
        {
            while (PlayerData.player.ownedShip == null)
            {

                if (!wait)
                {
                    callback(false);
                    dele();
                    yield break;
                }
                yield return null;
            }
            float wantedValue = (PlayerData.player.ownedShip.shield.hp / PlayerData.player.ownedShip.shield.maxHP) * 100;
            bool returnVal = CheckValue(wantedValue, HP, typeMath);
            callback(returnVal);
            if (returnVal)
            {
                if (!waitForFalse)
                {
                    dele();
                    yield break;
                }
            }
            if (!wait || (!returnVal && waitForFalse))
            {
                dele();
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// With waitForFalse false it reports true as soon as a crate with this ID exists. With it
    /// true and wait set, nothing is reported while the crate exists, and false is reported once
    /// it is gone; without wait it reports whether the crate exists.
    /// </summary>
    public IEnumerator CheckInventory(int id, CheckShipStatsDelegate dele, Action<bool> callback, bool wait, bool waitForFalse)
    {
        while (true)
        {
            while (PlayerData.player.ownedShip == null)
            {

                if (!wait)
                {
                    callback(false);
                    dele();
                    yield break;
                }
                yield return null;
            }
            // Unlike the HP checks, the callback runs only once, at the end. A matching crate with
            // waitForFalse false ends the coroutine at once; otherwise the scan only records
            // exists.
            List<Crate> crates = PlayerData.player.ownedShip.getInventory();
            bool exists = false;
            for (int i = 0; i < crates.Count; i++)
            {
                if (crates[i].ID == id)
                {
                    if (!waitForFalse)
                    {
                        callback(true);
                        dele();
                        yield break;
                    }
                    else
                    {
                        exists = true;
                    }
                }
            }
            // With wait false and no crate, this reports false. With wait set and waitForFalse
            // false, a missing crate keeps the loop polling with no callback.
            if (!wait || (wait && waitForFalse && !exists))
            {
                callback(exists);
                dele();
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }
}
