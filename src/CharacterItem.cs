using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character item is a generic item with a weaponAnimationType, a parendCharacter
/// that the item is currently 'attached' to, and timers
/// </summary>
public class CharacterItem : MonoBehaviour
{
    public Transform muzzlePoint;
    public WeaponAnimationType weaponAnimationType;
    public Character parentCharacter;
    public float range;
    public SlotIndex slotIndex;
    public bool reloading;
    public GameObject projectilePrefab;
    public float crouchTime;
    public float suppressionAmount;
    public float fireAngle;
    public List<Projectile> projectiles = new List<Projectile>();
    private Projectile projectileScript;
    public float soundTriggerRadius;
    public bool heavy = true;
    public float ammo = 30;
    public float ammoDrain = 1;


    public List<Character> targets = new List<Character>();
    public float hitChanceNormal = 90;
    public float hitChanceInCover = 30;
    public float missAngle = 2;
    public List<Character> inCoverTargets = new List<Character>();
    public List<Character> normalTargets = new List<Character>();

    public List<Character> GetTargets
    {
        get
        {
            // Destroyed characters compare equal to null in Unity, so they are pruned here before
            // every read; callers never see a dead target.
            targets.RemoveAll(item => item == null);
            return targets;
        }
    }

    public virtual void ActivatItem()
    { }
    public virtual void DeActivatItem()
    { }
    public virtual void ActivatItemOnce()
    { }
    public virtual void ActivatAlt(bool value)
    { }

    /// <summary>
    /// Dissables the item
    /// </summary>
    public virtual void Disable()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enables the item
    /// </summary>
    public virtual void Enable()
    {
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reload the item
    /// </summary>
    public virtual void Reload()
    {
    }

    /// <summary>
    /// Sets the Items active state
    /// </summary>
    /// <param name="value"></param>
		public virtual void SetItemActive(bool value)
    {
        reloading = false;
        this.gameObject.SetActive(value);
    }

    /// <summary>
    /// Equips the item to the PC
    /// </summary>
    /// <param name="player">character that we wish to equip the item to</param>
    public virtual void Equip(Character player)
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
            transform.SetParent(player.gunPoint);
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;

            //hide the item if it is not the currently selected one
            if (player.currentItemIndex != (int)slotIndex)
            {
                this.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// UnEquips the item from PC 
    /// </summary>
    /// <param name="player">character that we wish to unequip the item from</param>
    public virtual void UnEquip(Character player) // weapon dropping
    {
        reloading = false;
        parentCharacter = null;
        transform.SetParent(null);
        player.items[(int)slotIndex] = null;

        //wapeon displayed on playermodel
        player.anim.SetInteger("WeaponType", 0);
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Swaps items
    /// </summary>
    /// <param name="player">character swapping items</param>
    /// <param name="itemOld">weapon index to be swapped out.</param>
    public virtual void SwapItem(Character player, CharacterItem itemOld)
    {
        reloading = false;
        itemOld.UnEquip(player);
        Equip(player);
    }

    private void OnTriggerEnter(Collider other)
    {
        var newParentCharacter = other.GetComponent<Character>();
        if (!newParentCharacter)
        {
            return;
        }
        if (parentCharacter == null && parentCharacter == null)
        {
            newParentCharacter.itemOnGround = this;
        }
        else if (newParentCharacter != parentCharacter && !targets.Contains(newParentCharacter))
        {
            targets.Add(newParentCharacter);
        }

    }
    
    /// <summary>
    /// Sets the item to no longer be 'on the ground' once
    /// the attached character has left the area.
    ///     On Trigger Exit
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        var newParentCharacter = other.GetComponent<Character>();

        //return if it is not a character
        if (!newParentCharacter)
        {
            return;
        }

        //checks if the item is on the ground and no longer needs
        //to be tied to the character
        if (parentCharacter == null)
        {
            newParentCharacter.itemOnGround = null;
        }
        else if (targets.Contains(newParentCharacter))
        {
            targets.Remove(newParentCharacter);
        }


    }

    /// <summary>
    /// Picks one target to hit, or null for a miss. Open targets get the first roll; covered ones
    /// are rolled only if that roll fails or there are none, so with 90 and 30 a lone covered
    /// target is hit about 30% of the time.
    /// </summary>
    private Character CalculateHit()
    {
        
        inCoverTargets.Clear();
        normalTargets.Clear();

        foreach (var target in GetTargets)
        {
            // The ray runs from the target back toward the shooter, starting 0.8 up; anything
            // within 2 units on that line counts as cover.
            Vector3 direction = (parentCharacter.transform.position - target.transform.position).normalized;
            Ray ray = new Ray(target.transform.position + new Vector3(0, 0.8f, 0), direction);
            // This raycast uses no layer mask, so any collider, the shooter included, can mark a
            // target as covered when within 2 units.
            if (Physics.Raycast(ray, 2))
            {
                inCoverTargets.Add(target);
            }
            else
            {
                normalTargets.Add(target);
            }
        }

        if (normalTargets.Count > 0)
        {
            // The index is drawn before the hit roll, so a failed roll still consumes a random
            // value.
            int rNu = Random.Range(0, normalTargets.Count);
            
            // Random.Range with ints excludes 100, so the roll is 0 to 99 and a chance of 100 or
            // more always hits.
            if (Random.Range(0, 100) < hitChanceNormal)
            {
                return normalTargets[rNu];
            }
        }
        if (inCoverTargets.Count > 0)
        {
            int rNu = Random.Range(0, inCoverTargets.Count);
            
            if (Random.Range(0, 100) < hitChanceInCover)
            {
                return inCoverTargets[rNu];
            }
        }

        return null;
    }

    /// <summary>
    /// Fires a projectile in the supplied direction and position
    /// </summary>
    /// <param name="rot">direction the projectile is fired in.</param>
    /// <param name="pos">position of the starting point of the projectile.</param>
    /// <returns>RETURNS: the newly created projectile.</returns>
    public Projectile FireProjectile(Quaternion rot, Vector3 pos)
    {
        var p = GetProjectile();

        p.fromCharacter = parentCharacter;

        p.transform.position = pos;
        var hit = CalculateHit();
        if(hit != null)
        {
            Vector3 translation = (hit.transform.position - transform.position).normalized;
            p.transform.rotation = Quaternion.LookRotation(translation);
            // Hits still spread by up to fireAngle in pitch and yaw, so a wide fireAngle can turn
            // a rolled hit into a visual miss.
            p.transform.eulerAngles += new Vector3(UnityEngine.Random.Range(-fireAngle, fireAngle), UnityEngine.Random.Range(-fireAngle, fireAngle));
        }
        else
        {
            p.transform.rotation = rot;
            // Misses keep the caller's rotation with a smaller missAngle spread.
            p.transform.eulerAngles += new Vector3(UnityEngine.Random.Range(-missAngle, missAngle), UnityEngine.Random.Range(-missAngle, missAngle));
        }
        

        // The projectile starts under the shooter's current ship; parentCharacter and currentShip
        // must both be set when firing.
        StartCoroutine(p.ToggleActive(parentCharacter.currentShip.transform, null, Vector3.zero));

        return p;
    }

    /// <summary>
    /// Gets a projectile from the list of pooled projectiles that are available
    /// </summary>
    /// <returns>RETURNS: the newly pulled projectile</returns>
    Projectile GetProjectile()
    {
        // Pooled projectiles are reused when readyForUse; the last ready one in the list wins, and
        // a new one is made only when none are ready.
        Projectile p = null;

        //remove all null bullets
        projectiles.RemoveAll(item => item == null);

        //search all existing projectiles for an available one to creat a new projectile if we do not find one .
        foreach (var projectile in projectiles)
        {
            if (projectile != null)
            {
                if (projectile.readyForUse)
                {
                    p = projectile;
                }
            }
        }

        //if we don't find an avalable projectile we create a new one
        if (p == null)
        {
            // Cleared so a failed instantiate leaves p null rather than a previous bullet.
            projectileScript = null;
            NewBullet();
            p = projectileScript;
        }

        //return the found projectile
        return p;
    }

    /// <summary>
    /// Makes a new bullet and assignes that bullet is 
    /// the projectile
    /// </summary>
    void NewBullet()
    {
        GameObject projectile = Instantiate(projectilePrefab);
        projectileScript = projectile.GetComponent<Projectile>();
        // New bullets share the shooter's parent so they move with it; a shooter without a parent
        // leaves them at scene root.
        if (parentCharacter.transform.parent != null)
        {
            projectileScript.transform.SetParent(parentCharacter.transform.parent);
        }
        projectiles.Add(projectileScript);
    }

    /// <summary>
    /// Trigger a sound event for noise in the area for AI. 
    /// </summary>
    public void SoundTrigger()
    {
        // Only layer 10 is searched; each hit gets AddSoundTarget with the shooter, and objects
        // without that method are ignored.
        var hits = Physics.SphereCastAll(transform.position, soundTriggerRadius, Vector3.up, soundTriggerRadius, 1 << 10);

        foreach (var hit in hits)
        {
            hit.transform.BroadcastMessage("AddSoundTarget", parentCharacter, SendMessageOptions.DontRequireReceiver);
        }


    }

}
