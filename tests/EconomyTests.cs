/*
 * Tests of trading goods and parts, the utility shop, the job board, repair, looting a dead pilot
 * and the debug console, all driven through the spawned player's real UI screens. The EconomyTests
 * constructor runs the loader's data, template and placeable steps (the last two reached by
 * reflection), then spawns the player and adds a crate pool and an inactive ship whose 4-slot
 * Generic hold becomes the player's ship. Make builds each extra scene object inactive, lets Wire
 * fill its empty public UI, GameObject and Transform fields with child objects, runs the caller's
 * setup and only then activates it. Most tests open a screen with UseAt, click its controls one
 * frame apart and check money, cargo and trader stock. RepairBayTests instead runs the full
 * asynchronous loader and flies a spawned ship into a repair bay.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Trade goods and parts, the utility shop, the job board, repair, looting pilots and
/// the debug console (hacking a wreck is in the story walk-through). The player is spawned on the
/// station with its UI, as the game spawns it; the crate pool and the audio controller stand as the
/// station scene holds them.
/// </summary>
public class EconomyTests : GameTest
{
    /// <summary>
    /// Flags for LoadAssets' non-public static members, which the constructor reads and invokes by
    /// reflection.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    /// <summary>
    /// Parent of prefab-like objects such as the crate; because the holder is inactive, everything
    /// under it stays inactive in the hierarchy.
    /// </summary>
    readonly Transform prefabs;
    readonly PlayerUIManager ui;
    readonly InputPlayer player;
    readonly Ship ship;
    /// <summary>
    /// The player ship's only container; the trade tests read its inventory as a list of item IDs.
    /// </summary>
    readonly Container hold;

    public EconomyTests()
    {
        // The loader's data steps, then its template and part steps.
        Assets.ClearData();
        LoadAssets.LoadData();
        // The enum field gets every ShipPlaceableObjectType value, and then the two private static
        // load steps are invoked with a null target and no arguments.
        typeof(LoadAssets).GetField("shipPlaceableObjectTypes", Private).SetValue(null, Enum.GetValues(typeof(ShipPlaceableObjectType)));
        typeof(LoadAssets).GetMethod("LoadTemplateAssets", Private).Invoke(null, null);
        typeof(LoadAssets).GetMethod("LoadPlaceablesAssets", Private).Invoke(null, null);

        GameObject holder = new GameObject("Prefabs");
        // Deactivated before use, so children added later are never live scene objects.
        holder.SetActive(false);
        prefabs = holder.transform;

        // Left inactive; one voice clip and an AudioSource are assigned by hand, and it is
        // published as the static instance.
        AudioController audio = Make<AudioController>("Audio", null, false);
        audio.male_1_h = new[] { new AudioClip() };
        audio.voiceSrc = audio.gameObject.AddComponent<AudioSource>();
        AudioController.instance = audio;

        // The player is spawned before the crate pool and the ship exist, and PlayerData.player is
        // read only once spawning has run.
        ui = SpawnPlayer();
        player = PlayerData.player;

        // The setup runs while the pool is still inactive, so its single Generic manifest entry
        // and its empty Generic group are in place before it is enabled.
        Make<CratePool>("CratePool", null, true, pool =>
        {
            // The crate is parented under the inactive holder, so it serves only as the manifest's
            // prefab.
            Crate crate = Make<Crate>("Crate", prefabs);
            crate.indicateCrate = crate.gameObject.AddComponent<IndicateCrate>();
            pool.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { crate } });
            pool.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new System.Collections.Generic.List<Crate>()));
        });

        // The ship stays inactive; the tests only use its container list and its fields.
        ship = Make<Ship>("PlayerShip", null, false);
        hold = Make<Container>("Hold", ship.transform);
        // Four slots: this caps the goods slider at 4 even when the trader has more in stock.
        hold.inventorySize = 4;
        hold.crateFilter = CrateType.Generic;
        ship.containers.Add(hold);

        player.ownedShip = ship;
        // One frame, so the objects activated above get their first update before a test starts.
        Host.Step();
    }

    /// <summary>
    /// A scene object: made inactive, its empty UI references filled with plain controls, set up,
    /// then switched on, as a scene loads it.
    /// </summary>
    internal static T Make<T>(string name, Transform parent = null, bool active = true, Action<T> setup = null) where T : Component
    {
        GameObject go = new GameObject(name);
        // Deactivating before AddComponent holds back T's Awake and OnEnable until wiring and
        // setup are done.
        go.SetActive(false);
        // With worldPositionStays false the local transform is kept; a null parent leaves the
        // object at the scene root.
        go.transform.SetParent(parent, false);
        T component = go.AddComponent<T>();
        // Depth 2 wires T's own fields and the public fields of the controls created for it, and
        // goes no deeper.
        Wire(component, 2);
        setup?.Invoke(component);
        // Awake and OnEnable run here when active is true; with false the component stays dormant
        // until a test turns it on.
        go.SetActive(active);
        return component;
    }

    /// <summary>
    /// Each level creates one child per qualifying field and recurses into the new control only
    /// while depth is above 1.
    /// </summary>
    static void Wire(Component component, int depth)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            // Any Component type from the UnityEngine.UI namespace qualifies, so Text, Image,
            // Slider and Toggle fields are all filled.
            bool ui = type.Namespace == "UnityEngine.UI" && typeof(Component).IsAssignableFrom(type);
            // Fields of other types are skipped, as are fields that already hold an object; the
            // cast to UnityEngine.Object uses Unity's equality, so a destroyed object counts as
            // empty.
            if (!(ui || type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)) || field.GetValue(component) as UnityEngine.Object != null)
            {
                continue;
            }
            // The child always gets a RectTransform, which UI controls need, and is named after
            // the field.
            GameObject child = new GameObject(field.Name, typeof(RectTransform));
            child.transform.SetParent(component.transform, false);
            if (type == typeof(GameObject))
            {
                field.SetValue(component, child);
            }
            else if (typeof(Transform).IsAssignableFrom(type))
            {
                // Transform and RectTransform fields both receive the child's transform, which is
                // a RectTransform.
                field.SetValue(component, child.transform);
            }
            else
            {
                // The control type is added by reflection, so any UI component type the field
                // declares works.
                Component control = child.AddComponent(type);
                field.SetValue(component, control);
                if (depth > 1)
                {
                    Wire(control, depth - 1);
                }
            }
        }
    }

    /// <summary>A station NPC of the scene, with its trigger tagged NPC.</summary>
    static T Npc<T>(int id, Action<T> setup = null) where T : NPC
    {
        // Activated immediately, after the setup has assigned the NPC data by id, the NPC tag and
        // a trigger collider, plus any extra setup from the caller.
        T npc = Make<T>("Npc" + id, null, true, n =>
        {
            n.npcDataObject = GameData.GetNpc(id);
            n.tag = "NPC";
            n.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            setup?.Invoke(n);
        });
        // One frame, so the NPC has run its first update before the player walks up to it.
        Host.Step();
        return npc;
    }

    /// <summary>The part screens' tabs are Avionics, Combat and Auxiliary; the fuel tank heads the last.</summary>
    const int Auxiliary = 2;

    static InventoryButton Button(ShopUI shop, int id, bool trader)
    {
        // The parent check separates the trader's list (children of traderContent) from the
        // player's list; First throws if no button matches.
        return shop.inventoryButtons.First(b => b.ID == id && (b.transform.parent == shop.traderContent) == trader);
    }

    [Fact]
    public void TradeGoodsAtTheTradersPrices()
    {
        NPCShop trader = Npc<NPCShop>(2001);
        PlayerData.GiveMoney(2000);

        UseAt(trader);
        ShopUI shop = ui.shopUI;
        Assert.True(shop.gameObject.activeSelf);
        Assert.Same(trader, shop.npcTrader);

        // Electronics: base value 330, the trader sells at 1.5 and buys at 0.5.
        Click(Button(shop, 101, true).toggle);
        // The trader starts with 5 (2 remain after 3 are bought), so the cap of 4 comes from the
        // hold's four empty slots.
        Assert.Equal(4, shop.amountSlider.maxValue);
        shop.amountSlider.value = 3;
        Click(shop.buy);
        // 3 × 495 = 1485, leaving 515.
        Assert.Equal(2000 - 3 * 495, PlayerData.Money);
        Assert.Equal(new[] { 101, 101, 101 }, hold.inventory);
        Assert.Equal(2, trader.NpcDataObject.GetTradeItem(101).amount);

        Click(Button(shop, 101, false).toggle);
        shop.amountSlider.value = 1;
        Click(shop.sell);
        // 515 + 165 = 680, and the sold unit goes back into the trader's stock.
        Assert.Equal(2000 - 3 * 495 + 165, PlayerData.Money);
        Assert.Equal(2, hold.inventory.Count);
        Assert.Equal(3, trader.NpcDataObject.GetTradeItem(101).amount);

        Click(shop, "close");
        // Closing the shop returns control to the character screen.
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
        Assert.False(shop.gameObject.activeSelf);
    }

    [Fact]
    public void AnotherTraderDoesNotSellAtThePreviousTradersPrice()
    {
        NPCShop first = Npc<NPCShop>(2001);
        NPCShop second = Npc<NPCShop>(2002);
        PlayerData.GiveMoney(2000);

        UseAt(first);
        Click(Button(ui.shopUI, 101, true).toggle);
        Click(ui.shopUI, "close");
        // The item selected at the first trader must not carry over to the second trader's screen.
        UseAt(second);
        Host.Step();

        Assert.Same(second, ui.shopUI.npcTrader);
        // With nothing selected, the amount controls are hidden and buying is disabled.
        Assert.False(ui.shopUI.amountGroup.activeSelf);
        Assert.False(ui.shopUI.buy.interactable);
    }

    [Fact]
    public void TradePartsAtTheTradersPricesAndRestock()
    {
        // Setting both event times to 1 removes the random spread of the restock timer, so the
        // Host.Run(70) below restores stock within the test.
        NPCPartShop trader = Npc<NPCPartShop>(2003, n => n.minTimeToEvent = n.maxTimeToEvent = 1);
        PartShopUI shop = ui.partShopUI;
        Host.Step();
        PlayerData.GiveMoney(5000);

        UseAt(trader);
        Assert.True(shop.gameObject.activeSelf);
        // The trader lists two fuel tanks, at the head of the Auxiliary tab.
        Assert.Equal(2, shop.traderSubGroup[Auxiliary].toggles[0].amount);

        // The fuel tank costs 1000; the trader sells at 1.5 and buys at 0.5.
        Click(shop.traderToggles[Auxiliary]);
        Click(shop.traderSubGroup[Auxiliary].toggles[0].toggle);
        Assert.Equal("Fuel Tank", shop.partStats.partName.text);
        shop.amountSlider.value = 2;
        Click(shop.buy);
        // 2 × 1500 = 3000 paid, leaving 2000.
        Assert.Equal(5000 - 2 * 1500, PlayerData.Money);
        Assert.Equal(2, PlayerData.AmountOfParts(1201));
        // Both tanks were bought, so the trader's entry now shows 0.
        Assert.Equal(0, shop.traderSubGroup[Auxiliary].toggles[0].amount);

        Click(shop.inventoryToggles[Auxiliary]);
        Click(shop.inventorySubGroup[Auxiliary].toggles[0].toggle);
        // Selecting the player's stack presets the slider to the whole stack of 2.
        Assert.Equal(2, shop.amountSlider.value);
        shop.amountSlider.value = 1;
        Click(shop.sell);
        // Selling one at 500 brings the money to 2500.
        Assert.Equal(5000 - 2 * 1500 + 500, PlayerData.Money);
        Assert.Equal(1, PlayerData.AmountOfParts(1201));
        Assert.Equal(1, trader.NpcDataObject.GetTradeItem(1201).amount);
        // The trader's data asset keeps the stock it was written with.
        Assert.Equal(2, trader.NpcDataObject.supplierListBase.Single(i => i.itemID == 1201).amount);

        // After 70 frames the restock event has put the stock back to the asset's base amount of
        // 2.
        Host.Run(70);
        Assert.Equal(2, trader.NpcDataObject.GetTradeItem(1201).amount);
        Click(shop, "close");
        Assert.False(shop.gameObject.activeSelf);
    }

    [Fact]
    public void UtilityShopSellsFuelAndDefenceAmmo()
    {
        // A hand-built grid holding one fuel tank instance gives the utility shop a tank to fill.
        ship.shipGrid = new ShipGrid();
        FuelDevice tank = (FuelDevice)UnityEngine.Object.Instantiate(Assets.GetShipObjectPlaceable(1201), ship.transform);
        ship.shipGrid.shipObjects.Add(new EventTreeSystem.ShipObjectData { ID = 1201, shipObject = tank });
        ship.maxDefenceAmmo = 50;
        NPCShop utility = Npc<NPCShop>(2002, n => n.type = ShopType.utility);
        UtilityShopUI shop = ui.utilityShopUI;
        PlayerData.GiveMoney(1000);

        UseAt(utility);
        Host.Step();
        Assert.Equal(PlayerUIManager.ActiveUI.ShopUtilityUI, ui.currentUI);
        // The empty tank takes 100, and ammo is capped by maxDefenceAmmo.
        Assert.Equal(100, shop.fuelSlider.maxValue);
        Assert.Equal(50, shop.ammoSlider.maxValue);

        shop.fuelSlider.value = 40;
        Host.Step();
        // 40 fuel costs 120, which is 3 per unit.
        Assert.Equal("Refuel cost: 120", shop.refuelCostText.text);
        Click(shop.refuelButton);
        Assert.Equal(880, PlayerData.Money);
        Assert.Equal(40, tank.fuelAmount);

        shop.ammoSlider.value = 50;
        Host.Step();
        Click(shop.restockAmmoButton);
        // 50 ammo costs 100, which is 2 per unit: 880 − 100 = 780.
        Assert.Equal(780, PlayerData.Money);
        Assert.Equal(50, ship.defenceAmmo);

        Host.Step();
        // The fuel cap drops to 100 − 40 = 60, and restocking turns off because the ammo is full.
        Assert.Equal(60, shop.fuelSlider.maxValue);
        Assert.False(shop.restockAmmoButton.interactable);

        // Buying needs the money: 50 pays for 16 fuel (48) but not 25 (75) nor 30 ammo (60).
        PlayerData.TakeMoney(730);
        // 780 − 730 leaves 50; with 20 ammo on board, 30 more would fit.
        ship.defenceAmmo = 20;
        Host.Step();
        shop.fuelSlider.value = 25;
        shop.ammoSlider.value = 30;
        Host.Step();
        Click(shop.refuelButton);
        Click(shop.restockAmmoButton);
        // Neither purchase went through, so the money stays at 50.
        Assert.Equal(50, PlayerData.Money);
        shop.fuelSlider.value = 16;
        Host.Step();
        // 16 × 3 = 48 is within 50, so refuelling becomes possible again.
        Assert.True(shop.refuelButton.interactable);
        Click(shop, "close");
        Assert.False(shop.gameObject.activeSelf);
    }

    [Fact]
    public void DebugConsoleOpensOnF1AndCheatsAfterThePassword()
    {
        // The listeners are added in setup because wired controls have no persistent events; the
        // two item sliders get their upper bounds here.
        DebugConsole cheats = Make<DebugConsole>("DebugConsole", ui.transform, true, c =>
        {
            c.debugPassword.onValueChanged.AddListener(c.SetText);
            c.timeScale.onValueChanged.AddListener(c.TimeScale);
            c.itemAmount.maxValue = 100;
            c.tradeAmount.maxValue = 4;
        });
        Host.Step();
        // The console panel starts hidden.
        Assert.False(cheats.console.activeSelf);

        // F1 is held for a single frame.
        Input.SetKey(KeyCode.F1, true);
        Host.Step();
        Input.SetKey(KeyCode.F1, false);
        Assert.True(cheats.console.activeSelf);

        // The password must match exactly; a different case or a missing character leaves the
        // cheats locked.
        cheats.debugPassword.text = "hacks";
        Assert.False(cheats.debug.activeSelf);
        cheats.debugPassword.text = "Hacks!";
        Assert.True(cheats.debug.activeSelf);
        Assert.True(DebugConsole.debugMode);

        cheats.GiveMoney();
        // The player starts with no money, so the full grant of 10000 shows.
        Assert.Equal(10000, PlayerData.Money);
        // Dropdown indices are found by persistent ID, so the test does not depend on the order of
        // the lists.
        cheats.items.value = Assets.partPaths.FindIndex(p => p.persistentID == 1201);
        cheats.itemAmount.value = 3;
        cheats.GiveItems();
        Assert.Equal(3, PlayerData.AmountOfParts(1201));
        cheats.templates.value = Assets.templatePaths.FindIndex(t => t.persistentID == 1);
        Assert.False(PlayerData.HasTemplate(1));
        cheats.GiveTemplate();
        Assert.True(PlayerData.HasTemplate(1));
        cheats.tradeItems.value = GameData.itemNames.FindIndex(i => i.persistentID == 101);
        cheats.tradeAmount.value = 2;
        cheats.GiveTrade();
        // Trade goods go into the hold as item IDs, one entry per unit.
        Assert.Equal(new[] { 101, 101 }, hold.inventory);
        cheats.UnlockAll();
        Assert.All(PlayerData.partsInventory, p => Assert.Equal(100, p.amount));
        Assert.All(PlayerData.templatesInventory, t => Assert.True(t.unlocked && t.build));

        cheats.timeScale.value = 0.46f;
        // The slider value is snapped, so 0.46 becomes a time scale of 0.5.
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void JobBoardOffersBountiesAndAcceptingOneSendsItsFleet()
    {
        // Sector 1 is Haven, which the job screen shows as the job's location.
        PlayerData.SectorID = 1;
        // Left inactive; the test only reads its fleet list.
        FleetManager.instance = Make<FleetManager>("FleetManager", null, false);
        Make<ShipPool>("ShipPool");
        JobBoard board = Npc<JobBoard>(2004);
        JobBoardUI screen = ui.jobBoardUI;
        // The station lists the board, so RestockShops fills it with three jobs.
        StationSceneObject station = Make<StationSceneObject>("Haven Station", null, false, s => s.jobBoards.Add(board));
        station.RestockShops();
        Assert.Equal(3, board.jobs.Count);

        UseAt(board);
        Host.Step();
        EventTreeSystem.Job job = board.jobs[1];
        // The second toggle under jobsContent selects jobs[1].
        Click(screen.jobsContent.GetChild(1).GetComponent<Toggle>());
        Host.Step();
        Assert.Equal("Bounty: Pirate Fleet", screen.jobName.text);
        Assert.Equal(job.reward.ToString(), screen.jobReward.text);
        Assert.Equal("Haven", screen.jobLocationSector.text);
        // The picked job's reward part and template show as the pool's icons; accepting it picks
        // the next job, whose rewards take their place.
        Func<(int, int)> rewards = () => (Assert.Single(screen.partReward.GetComponentsInChildren<PartButtonBuilder>()).id, Assert.Single(screen.templateReward.GetComponentsInChildren<TemplateButton>()).id);
        Assert.Equal((job.partReward, job.templateReward), rewards());

        Click(screen.acceptButton);
        Host.Step();
        // After accepting, selectedJob points at a remaining job, and the icons follow it.
        Assert.Equal((board.jobs[screen.selectedJob].partReward, board.jobs[screen.selectedJob].templateReward), rewards());
        // Accepting removes the job from the board (3 → 2), makes it active with its quest, and
        // registers its fleet.
        Assert.Equal(2, board.jobs.Count);
        Assert.Same(job, PlayerData.activeJobs.Single());
        Assert.Same(job.quest, PlayerData.activeQuests[job.persistentID]);
        Assert.Same(job.fleet, FleetManager.instance.fleets.Single());

        Click(screen, "closeButton");
        Assert.False(screen.gameObject.activeSelf);
        // A restock fills the board back to three without offering the accepted job again.
        station.RestockShops();
        Assert.Equal(3, board.jobs.Count);
        Assert.DoesNotContain(job, board.jobs);
    }

    [Fact]
    public void APartBoughtSellsBackAtALoss()
    {
        NPCPartShop trader = Npc<NPCPartShop>(2003, n =>
        {
            // Random stock from tier 0 only.
            n.sellRandom = true;
            n.shopTiers = new[] { 0 };
        });
        PartShopUI shop = ui.partShopUI;
        Host.Step();
        PlayerData.GiveMoney(5000);
        UseAt(trader);

        Click(shop.traderToggles[Auxiliary]);
        Click(shop.traderSubGroup[Auxiliary].toggles[0].toggle);
        // Buy and sell use the slider's default amount, one unit each way.
        Click(shop.buy);
        Click(shop.inventoryToggles[Auxiliary]);
        Click(shop.inventorySubGroup[Auxiliary].toggles[0].toggle);
        Click(shop.sell);
        Assert.Equal(0, PlayerData.AmountOfParts(1201));
        // The player ends with no tanks and some money lost, neither nothing nor everything.
        Assert.InRange(PlayerData.Money, 1, 4999);

        // A part the trader does not list: it sells at 110% and buys at 90% of the part's cost.
        Assert.Equal(1100, trader.NpcDataObject.GetSellCost(1101));
        Assert.Equal(900, trader.NpcDataObject.GetBuyCost(1101));
    }

    [Fact]
    public void ShopsOnlySellWhatThePlayerCanPayFor()
    {
        NPCShop trader = Npc<NPCShop>(2001);
        PlayerData.GiveMoney(990);
        UseAt(trader);

        Click(Button(ui.shopUI, 101, true).toggle);
        ui.shopUI.amountSlider.value = 2;
        Host.Step();
        // 2 × 495 = 990 is exactly affordable; 3 × 495 = 1485 is not, so the cost turns red.
        Assert.True(ui.shopUI.buy.interactable);
        ui.shopUI.amountSlider.value = 3;
        Host.Step();
        Assert.False(ui.shopUI.buy.interactable);
        Assert.Equal(Color.red, ui.shopUI.costText.color);

        // A full hold leaves nothing to buy.
        hold.inventorySize = 0;
        // The toggle is switched off first, so the click re-selects it and the screen refreshes
        // for the now full hold.
        Button(ui.shopUI, 101, true).toggle.isOn = false;
        Click(Button(ui.shopUI, 101, true).toggle);
        Assert.True(ui.shopUI.cargoFull.activeSelf);
        Assert.Equal(0, ui.shopUI.amountSlider.maxValue);
    }

    [Fact]
    public void RepairBayHealsPassingAiShipsAtItsOwnRate()
    {
        // Sets the static repair range used by every bay.
        RepairBay.repairAmount = new Vector2(15, 50);
        Make<RepairBay>("Repair Bay", null, true, bay =>
        {
            // Ties the bay to the first station of sector 1.
            bay.gameObject.AddComponent<SceneObject>().sceneObjectData = GameData.universeData.sectors[1].GetSceneObject(SceneObject.Types.Stations)[0];
            bay.bounds = new Vector3(400, 50, 400);
        });
        // The ship stays inactive while its health component is active at 10 of 100 HP.
        Ship trader = Make<Ship>("Trader", null, false);
        trader.shipHealth = Make<ShipHealth>("Health", trader.transform, true, h =>
        {
            h.ship = trader;
            h.maxHP = 100;
            h.hp = 10;
        });
        // The bay finds ships through the static sensor list.
        Sensors.allShipsInScene.Add(trader);

        // 420 frames are enough to heal the missing 90 HP all the way to full.
        Host.Run(420);
        Sensors.allShipsInScene.Remove(trader);
        Assert.Equal(100, trader.shipHealth.hp);
    }

    /// <summary>A pirate wreck's hull: level 0, one key fragment, built from the Scout template.</summary>
    static Ship Wreck()
    {
        Ship wreck = Make<Ship>("Wreck", null, false);
        wreck.shipGrid = new ShipGrid { templateID = 1 };
        wreck.keyFragments = 1;
        return wreck;
    }

    [Fact]
    public void DeadPilotIsLootedForMoneyAndItsKeyFragment()
    {
        DeadPilotUI screen = ui.deadPilotUI;
        Ship wreck = Wreck();
        // The prefab from Resources is used, with its trigger collider, placed 6 units behind the
        // origin.
        DeadPilot pilot = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Misc/DeadPilots/DeadPilot")).GetComponent<DeadPilot>();
        pilot.transform.position = new Vector3(0, 0, -6);
        pilot.Init(wreck);
        // Set after Init, so the fragment is certain whatever Init decides.
        pilot.hasKeyFragment = true;

        UseAt(pilot);
        Assert.Equal(PlayerUIManager.ActiveUI.DeadPilotUI, ui.currentUI);
        Assert.True(screen.fragmentsParent.gameObject.activeSelf);
        // 10 to 40 percent of the money stat at level 1 (1000).
        int money = int.Parse(screen.money.text.Substring(3));
        Assert.InRange(money, 100, 400);

        Click(screen, "lootButton");
        // Starting from 0, the player holds exactly the amount shown.
        Assert.Equal(money, PlayerData.Money);
        Assert.Equal(1, wreck.collectedKeyFragments);
        // Once looted, the pilot's trigger is off and it is gone from the player's triggers, so it
        // cannot be used again.
        Assert.False(pilot.triggerCol.enabled);
        Assert.Empty(player.character.shipTriggerObjects);
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
    }

    [Fact]
    public void ShipyardRepairRestoresTheTemplatesStoredHp()
    {
        // The shipyard's repair panel, in the ship builder.
        RepairUI screen = ui.shipBuilderUI.repairUI;
        // The Scout's one room of 3 tiles holds 225 HP and gives the hull 247.
        EventTreeSystem.Template scout = PlayerData.GetTempalte(1);
        // Hull 47 of 247 is 200 short, and the room is 225 short and marked broken.
        scout.shipStats.hpHull = 47;
        scout.shipStats.hpRooms[0] = 0;
        scout.shipStats.brokenRooms[0] = true;
        Ship design = Make<Ship>("Design", null, false);
        design.shipGrid = new ShipGrid { templateID = 1 };
        PlayerData.GiveMoney(1000);

        // The builder's screen shows its repair panel (the builder itself stays off, as no ship is
        // in it); the slider's event passes its value on.
        ui.shipBuilderUI.enabled = false;
        ui.shipBuilderUI.gameObject.SetActive(true);
        screen.currentShip = design;
        screen.amount.value = 100;
        // (200 + 225) / 2 = 212 in integer division, paid in full at amount 100.
        Assert.Equal(((200 + 225) / 2).ToString(), screen.cost.text);
        Assert.True(screen.repairButton.interactable);

        Click(screen.repairButton);
        Assert.Equal(1000 - (200 + 225) / 2, PlayerData.Money);
        Assert.Equal(247, scout.shipStats.hpHull);
        Assert.Equal(225, scout.shipStats.hpRooms[0]);
        Assert.False(scout.shipStats.brokenRooms[0]);
    }
}

/// <summary>
/// Repair at a station: the loader reads the data and prefabs, the ShipBuildController builds the
/// player's ship into fly mode, and the station's repair bay heals it once it has flown in, hailed
/// the station from its sensors and paid.
/// </summary>
public class RepairBayTests : GameTest
{
    [Fact]
    public void HailedRepairBayHealsRoomsAndHullForMoney()
    {
        // Events are kept from starting so the flight is undisturbed.
        LoadAssets.activateEventsOnStart = false;
        ShipBuildController.buildOrders.Clear();
        ShipBuildController.complete = true;
        new GameObject("LoadAssets").AddComponent<LoadAssets>();
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController"));
        Stopwatch clock = Stopwatch.StartNew();
        // Steps until the loader reports Loaded, with a 60 s real-time limit.
        do Host.Step(); while (!LoadAssets.Loaded && clock.Elapsed.TotalSeconds < 60);

        PlayerData.SectorID = 1;
        PlayerUIManager ui = SpawnPlayer();
        RepairUI screen = ui.repairUI;
        // Haven's repair bay stands at the station; the damaged ship waits 500 units short of it.
        SceneObjectData station = GameData.universeData.sectors[1].GetSceneObject(SceneObject.Types.Stations)[0];
        // Make from EconomyTests is reused for the bay and the spawner.
        EconomyTests.Make<RepairBay>("Repair Bay", null, true, bay =>
        {
            bay.gameObject.AddComponent<SceneObject>().sceneObjectData = station;
            bay.bounds = new Vector3(400, 50, 400);
            bay.transform.position = station.position;
        });
        SpawnShip spawn = EconomyTests.Make<SpawnShip>("Spawn", null, true, s =>
        {
            s.shipNames = new[] { "Starter" };
            s.templateID = 1;
            s.faction = PlayerData.faction;
            s.transform.position = station.position + new Vector3(0, 0, -500);
        });
        // Spawning can take up to 600 frames.
        for (int i = 0; i < 600 && spawn.ship == null; i++) Host.Step();
        Ship ship = PlayerData.player.ownedShip = spawn.ship;
        RoomHealth room = ship.shipGrid.rooms[0].roomHealth;
        room.hp = room.maxHP / 2;
        ship.shipHealth.hp = ship.shipHealth.maxHP / 2;
        PlayerData.GiveMoney(2000);
        // Entering the cockpit switches to the ship screen.
        UseAt(ship.GetComponentInChildren<CockpitObject>());
        Assert.Equal(PlayerUIManager.ActiveUI.ShipUI, ui.currentUI);
        // The station cannot be hailed until the ship is inside the bay.
        Assert.False(station.canBeHailed);

        // The player flies into the bay and stops there.
        var pad = Rewired.ReInput.players.GetPlayer(0);
        pad.SetAxis("Throttle", 1);
        // Full throttle until the station can be hailed, then 120 frames to come to a stop.
        for (int i = 0; i < 600 && !station.canBeHailed; i++) Host.Step();
        pad.SetAxis("Throttle", 0);
        Host.Run(120);

        // The station is listed in the sensors; picked, its hail button opens the repair screen.
        SignatureGraphic target = Assert.Single(ui.shipUI.activeSensorToggles, t => t.label.text == station.name);
        Click(target.toggle);
        Host.Run(30);
        Assert.Equal(station.name, ui.shipUI.targetShipLayout.shipName.text);
        Click(ui.shipUI.targetShipLayout.hailButton);
        Assert.Equal(PlayerUIManager.ActiveUI.Repair, ui.currentUI);
        Assert.Same(ship, screen.currentShip);
        // Half of the missing HP: the hull's and the room's halves.
        int cost = (int)((ship.shipHealth.maxHP + room.maxHP) / 2) / 2;
        Assert.Equal(cost.ToString(), screen.cost.text);
        Click(screen.repairButton);
        Assert.Equal(2000 - cost, PlayerData.Money);
        Assert.Equal(PlayerUIManager.ActiveUI.ShipUI, ui.currentUI);

        // The repair heals over time; once it is done, the bay reports that it cannot repair.
        Host.Run(600);
        Assert.Equal(room.maxHP, room.hp);
        Assert.Equal(ship.shipHealth.maxHP, ship.shipHealth.hp);
        Assert.False(RepairBay.canRepair);
        // The host log must contain no exceptions.
        NoErrors();
    }
}
