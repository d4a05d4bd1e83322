/*
 * Shop NPC that opens a wholesale or utility trade screen when triggered and refills its stock on
 * a random timer. Each frame it also keeps its transform, visibility and idle animations in line
 * with its data asset. Update runs the speech balloon, then the restock timer, then the sync and
 * player detection; when update is off, everything after the restock is skipped. Stock lives in
 * the asset's supplier list, so shops that use the same asset share stock.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCShop : NPC {
    public ShopType type;
    [HideInInspector]
    public TradeItemData itemData;

    [HideInInspector]
    public List<NpcStandardItem> inventory = new List<NpcStandardItem>();

    /// <summary>
    /// Bounds in seconds for the restock interval; a new interval is drawn after each restock.
    /// </summary>
    public float minTimeToEvent = 300;
    public float maxTimeToEvent = 600;
    float time;
    /// <summary>
    /// Current restock interval; it is 0 until the first restock, so the first Update restocks at
    /// once.
    /// </summary>
    float t;
    bool inShop;
    [HideInInspector]
    public bool watchingMarket;

    /// <summary>
    /// Casts the base data object, which must be an NPCShopScriptableObject or the read throws.
    /// </summary>
    public new NPCShopScriptableObject NpcDataObject {
        get
        {
            return (NPCShopScriptableObject)npcDataObject;
        }
        set
        {
            npcDataObject = value;
        }
    }

    public override System.Collections.IEnumerator DelaydStart()
    {
        yield return new WaitUntil(() => LoadAssets.Loaded);
        // Integer Random.Range gives 0 or 1, offsetting when the first idle animation change
        // happens.
        timer = Random.Range(0, 2);
        Resupply();

        // The first child serves as the visual when none is assigned.
        if (npcVisualObject == null && transform.childCount > 0)
        {
            npcVisualObject = transform.GetChild(0).gameObject;
        }

        if (npcVisualObject != null)
        {
            npcVisualObject.SetActive(NpcDataObject.Active);
        }
    }

    public override void Update()
    {
        if (Application.isPlaying)
        {
            if (!string.IsNullOrEmpty(speech))
            {
                // The balloon appears on the first frame of a speech and is removed after 6 s or
                // when updates stop; the speech is cleared after 14 s.
                if (speechTimer == 0)
                {
                    WorldPopUp.instance.AddTextBalloon(npcDataObject.persistentID, speech, transform);
                }
                speechTimer += Time.deltaTime;
                if (speechTimer > 6 || !update)
                {
                    WorldPopUp.instance.RemoveTextBalloon(npcDataObject.persistentID);
                }
                if (speechTimer > 14)
                {
                    speechTimer = 0;
                    speech = string.Empty;
                }
            }

            time += Time.deltaTime;
            if (time >= t)
            {
                time = 0;
                t = Random.Range(minTimeToEvent, maxTimeToEvent);
                Resupply();
            }

            if (!update)
                return;

            if (npcVisualObject != null && npcVisualObject.activeSelf != NpcDataObject.Active)
            {
                SetActive(NpcDataObject.Active);
            }


            if (transform.position != NpcDataObject.Pos)
            {
                transform.position = NpcDataObject.Pos;
            }
            // Only the Y angle is synced, through the inherited rot vector, whose X and Z are
            // kept.
            if (transform.eulerAngles.y != NpcDataObject.Rot)
            {
                rot.y = NpcDataObject.Rot;
                transform.eulerAngles = rot;
            }
            if (!NpcDataObject.Active)
                return;
            if (anim == null)
                return;
            timer += Time.deltaTime;
            // Every 2 s one of four animation indices, 0 to 3, is picked at random.
            if (timer > 2)
            {
                timer = 0;
                anim.SetInteger("RandomAnimIndex", Random.Range(0, 4));
            }

            DetectPlayer();
        }
    }

    /// <summary>
    /// Toggles the shop: the first trigger opens the screen for the shop type and the next returns
    /// to the character screen. The inShop flag belongs to this NPC, not to a player. A player
    /// without a ship only gets a warning.
    /// </summary>
    public override void Trigger(InputObject input)
    {
        if (input != null)
        {
            inputPlayer = (InputPlayer)input;

            // Runs even for players who have no ship, and before the switch below, because the
            // screen reads its trader as soon as it is shown.
            switch (type)
            {
                case ShopType.wholesale:
                    input.playerUIManager.shopUI.npcTrader = this;
                    input.playerUIManager.shopUI.updateInventoryList();
                    break;
                case ShopType.utility:
                    input.playerUIManager.utilityShopUI.updateItemList(this);
                    break;
            }

            if (inputPlayer.ownedShip)
            {
                if (!inShop)
                {
                    AudioController.instance.PlayVoice(voiceType);


                    switch (type)
                    {
                        case ShopType.wholesale:
                            input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ShopWholesaleUI);

                            break;
                        case ShopType.utility:
                            input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ShopUtilityUI);
                            break;
                    }
                }
                else
                {
                    input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
                }
                inShop = !inShop;
            }
            else
            {
                Warning.warnPlayer("You do not own a ship (yet)!");
            }
        }
    }

    /// <summary>
    /// Refills every item the shop sells to its maximum; items it does not sell are left alone.
    /// </summary>
    public void Resupply()
    {

        for (int i = 0; i < NpcDataObject.supplierList.Count; i++)
        {
            if (NpcDataObject.supplierList[i].sellsItem)
            {
                // An item with MaxAmount 0 first takes its current amount as its maximum, e.g.
                // amount 12 with MaxAmount 0 sets both to 12.
                if (NpcDataObject.supplierList[i].MaxAmount == 0)
                {
                    NpcDataObject.supplierList[i].MaxAmount = NpcDataObject.supplierList[i].amount;
                }
                NpcDataObject.supplierList[i].amount = NpcDataObject.supplierList[i].MaxAmount;
            }
        }
    }
}
