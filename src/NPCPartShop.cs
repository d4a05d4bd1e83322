using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class NPCPartShop : NPC
{
    public int[]        shopTiers;
    public bool         sellRandom;

    /// <summary>
    /// time since the last resupply
    /// </summary>
    private float       time;
    /// <summary>
    /// time till the next resupply, is assigned a random value between min and max time.
    /// </summary>
    private float       t;
    // in shop or not
    private bool        inShop;

    [HideInInspector]
    public bool         watchingMarket;
    // Time to next time skip Resupply, they sometimes seem to collide  and terribly wack out all parts in the shop

    public float        minTimeToEvent = 300;
    public float        maxTimeToEvent = 600;

    public NPCPartShopScriptableObject NpcDataObject
    {
        get { return (NPCPartShopScriptableObject)npcDataObject; }
        set { npcDataObject = value; }
    }

    // Delayed Start for NPCs
    public override IEnumerator DelaydStart()
    {
        yield return new WaitUntil(() => LoadAssets.Loaded);

        timer = Random.Range(0, 2);

        if(sellRandom)
        {
            SetRandomParts();
        }

        // Assign visual object, if no other object is set.
        if (npcVisualObject == null && transform.childCount > 0)
        {
            npcVisualObject = transform.GetChild(0).gameObject;
        }

        if (npcVisualObject != null)
        {
            npcVisualObject.SetActive(npcDataObject.Active);
        }
    }

    #region update
    public override void Update()
    {
        if (!Application.isPlaying)
        { 
        }
        if (Application.isPlaying)
        {

            #region speech
            if (!string.IsNullOrEmpty(speech))
            {
                if (speechTimer == 0)
                {
                    WorldPopUp.instance.AddTextBalloon(npcDataObject.persistentID, speech, transform);
                }

                speechTimer += Time.deltaTime;
                // The balloon goes after 6 seconds, but speech is kept until 14, so the nonzero
                // timer stops it from showing again.
                if (speechTimer > 6.0f || !update)
                {
                    WorldPopUp.instance.RemoveTextBalloon(npcDataObject.persistentID);
                }
                if (speechTimer > 14)
                {
                    speechTimer = 0;
                    speech = string.Empty;
                }
            }
            #endregion

            // Resupply timer
            time += Time.deltaTime;
            // t starts at 0, so the first played frame resupplies at once, then every 300 to 600
            // seconds by default.
            if(time >= t)
            {
                time = 0;
                t = Random.Range(minTimeToEvent, maxTimeToEvent);
                Resupply();
            }

            // Speech and resupply still run when update is off. Placement, animation and player
            // detection do not.
            if (!update) return;

            if (npcVisualObject != null)
            {
                if (npcVisualObject.activeSelf != npcDataObject.Active)
                {
                    SetActive(npcDataObject.Active);
                }
            }

            // The data object decides position and rotation, overriding any other move every
            // frame.
            if (transform.position != npcDataObject.Pos)
            {
                transform.position = npcDataObject.Pos;
            }

            if (transform.eulerAngles.y != npcDataObject.Rot)
            {
                rot.y = npcDataObject.Rot;
                transform.eulerAngles = rot;  
            }

            #region InGame Only

            if (!npcDataObject.Active) return;

            if(anim == null) return;

            timer += Time.deltaTime;
            if (timer > 2)
            {
                timer = 0;
                anim.SetInteger("RandomAnimIndex",Random.Range(0,4));
            }

            DetectPlayer();

            #endregion
        }
    }
    #endregion

    #region trigger

    public override void Trigger(InputObject input)
    {
        if(input != null)
        {
            inputPlayer = (InputPlayer)input;

            // The trader is set and the list refreshed even when the player owns no ship, and
            // before the switch below, because the screen reads its trader as soon as it is shown.
            input.playerUIManager.partShopUI.npcTrader = this;
            input.playerUIManager.partShopUI.updateInventoryList();

            if (inputPlayer.ownedShip)
            {
                if (!inShop)
                {
                    AudioController.instance.PlayVoice(voiceType);
                    input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.PartShopUI);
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

    #endregion

    public void SetRandomParts()
    {
        for (int i = 0; i < NpcDataObject.supplierList.Count; i++)
        {
            NpcDataObject.supplierList[i].buyPriceModifier = Random.Range(.8f, 1.2f);
            // Stock is cleared first so only this roll's picks are on sale.
            NpcDataObject.supplierList[i].amount = 0;
            NpcDataObject.supplierList[i].sellsItem = false;
        }

        for (int i = 0; i < shopTiers.Length; i++)
        {
            // Integer Random.Range excludes the upper bound, so each tier stocks 1 or 2 parts.
            int MAXITEMS = Random.Range(1, 3);
            // ii counts only parts actually stocked, while iii caps the draws at 200, so the loop
            // still ends when the loot table keeps returning nothing or only dear parts.
            for (int ii = 0, iii = 0; ii < MAXITEMS && iii < 200; iii++)
            {
                NpcPartStandardItem part = NpcDataObject.GetTradeItem(GameData.lootTable.GetPartsLoot(1, 100, shopTiers[i]));
                if (part != null)
                {
                    part.sellPriceModifier = Random.Range(.8f, 1.4f);
                    // The buy price stays at least .1 under the sell price; below a sell
                    // modifier of 1 the range would run backwards, so it is capped there.
                    part.buyPriceModifier = Mathf.Min(Random.Range(.9f, part.sellPriceModifier - .1f), part.sellPriceModifier - .1f);
                    // Only parts drawn with a sell modifier below 1.1 go on sale, about half of
                    // the draws (0.3 of the 0.6 range). Dearer parts stay listed with zero stock.
                    if(part.sellPriceModifier < 1.1f)
                    {       
                        part.amount = Random.Range(1,3);
                        part.sellsItem = true;
                        ii++;
                    }
                    else
                    {
                        part.amount = 0;
                        part.sellsItem = false;
                    }
                }
            }
        }

        // Every entry is bought from the player, whether or not it is sold.
        for (int i = 0; i < NpcDataObject.supplierList.Count; i++)
        {
            NpcDataObject.supplierList[i].buysItem = true;
        }
    }

    // Resupplies the part inventory for sale.
    public void Resupply()
    {
        if (sellRandom)
        {
            SetRandomParts();
        }
        else
        {
            for (int i = 0; i < NpcDataObject.supplierList.Count; i++)
            {
                // sets the max amount to the amount at start.
                if (NpcDataObject.supplierList[i].MaxAmount == 0)
                {
                    // A MaxAmount of 0 means unset, so the first resupply takes the current amount
                    // as the level to restock to. An entry that starts at 0 stays at 0.
                    NpcDataObject.supplierList[i].MaxAmount = NpcDataObject.supplierList[i].amount;
                }
                // Restocks all parts to max amount.
                NpcDataObject.supplierList[i].amount = NpcDataObject.supplierList[i].MaxAmount;
            }
        }
    }
}
