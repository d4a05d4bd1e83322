using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 9 to 15: trade goods and parts, the utility shop, the job board, repair, hacking wrecks and
/// looting pilots, and the debug console. The scene is built as the station scene holds it: the
/// player's UI with its screens, the HUD notifications, the crate pool and the audio controller.
/// </summary>
public class EconomyTests : GameTest
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    readonly Transform prefabs;
    readonly PlayerUIManager ui;
    readonly InputPlayer player;
    readonly Ship ship;
    readonly Container hold;

    public EconomyTests()
    {
        // The loader's data steps, then its template and part steps.
        Assets.ClearData();
        LoadAssets.LoadData();
        typeof(LoadAssets).GetField("shipPlaceableObjectTypes", Private).SetValue(null, Enum.GetValues(typeof(ShipPlaceableObjectType)));
        typeof(LoadAssets).GetMethod("LoadTemplateAssets", Private).Invoke(null, null);
        typeof(LoadAssets).GetMethod("LoadPlaceablesAssets", Private).Invoke(null, null);

        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        prefabs = holder.transform;

        AudioController audio = Make<AudioController>("Audio", null, false);
        audio.male_1_h = new[] { new AudioClip() };
        audio.voiceSrc = audio.gameObject.AddComponent<AudioSource>();
        AudioController.instance = audio;

        ui = Make<PlayerUIManager>("PlayerUI");
        ui.shopUI = Make<ShopUI>("ShopUI", ui.transform, false);
        ui.shopUI.buttonPrefab = Make<InventoryButton>("InventoryButton", prefabs);
        ui.shopUI.buttonGroupPrefab = Make<ContainerUIGroup>("ContainerGroup", prefabs);

        Make<Notifications>("Notifications", ui.transform, true, n =>
        {
            n.uiManager = ui;
            n.shipModeIcons = Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
            n.notificationPrefab = Make<Notification>("Notification", prefabs);
        });

        Make<CratePool>("CratePool", null, true, pool =>
        {
            Crate crate = Make<Crate>("Crate", prefabs);
            crate.indicateCrate = crate.gameObject.AddComponent<IndicateCrate>();
            pool.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { crate } });
            pool.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new System.Collections.Generic.List<Crate>()));
        });

        ship = Make<Ship>("PlayerShip", null, false);
        hold = Make<Container>("Hold", ship.transform);
        hold.inventorySize = 4;
        hold.crateFilter = CrateType.Generic;
        ship.containers.Add(hold);

        player = new InputPlayer { playerUIManager = ui, ownedShip = ship };
        ui.inputplayer = player;
        player.Start();
        Host.Step();
    }

    /// <summary>
    /// A scene object: made inactive, its empty UI references filled with plain controls, set up,
    /// then switched on, as a scene loads it.
    /// </summary>
    static T Make<T>(string name, Transform parent = null, bool active = true, Action<T> setup = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        T component = go.AddComponent<T>();
        Wire(component, 2);
        setup?.Invoke(component);
        go.SetActive(active);
        return component;
    }

    static void Wire(Component component, int depth)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            bool ui = type.Namespace == "UnityEngine.UI" && typeof(Component).IsAssignableFrom(type);
            if (!(ui || type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)) || field.GetValue(component) as UnityEngine.Object != null)
            {
                continue;
            }
            GameObject child = new GameObject(field.Name, typeof(RectTransform));
            child.transform.SetParent(component.transform, false);
            if (type == typeof(GameObject))
            {
                field.SetValue(component, child);
            }
            else if (typeof(Transform).IsAssignableFrom(type))
            {
                field.SetValue(component, child.transform);
            }
            else
            {
                Component control = child.AddComponent(type);
                field.SetValue(component, control);
                if (depth > 1)
                {
                    Wire(control, depth - 1);
                }
            }
        }
    }

    static NPC Npc<T>(int id) where T : NPC
    {
        T npc = Make<T>("Npc" + id, null, true, n => n.npcDataObject = GameData.GetNpc(id));
        Host.Step();
        return npc;
    }

    static InventoryButton Button(ShopUI shop, int id, bool trader)
    {
        return shop.inventoryButtons.First(b => b.ID == id && (b.transform.parent == shop.traderContent) == trader);
    }

    [Fact]
    public void TradeGoodsAtTheTradersPrices()
    {
        NPCShop trader = (NPCShop)Npc<NPCShop>(2001);
        PlayerData.GiveMoney(2000);

        trader.Trigger(player);
        ShopUI shop = ui.shopUI;
        Assert.True(shop.gameObject.activeSelf);
        Assert.Same(trader, shop.npcTrader);

        // Electronics: base value 330, the trader sells at 1.5 and buys at 0.5.
        Button(shop, 101, true).toggle.isOn = true;
        Assert.Equal(4, shop.amountSlider.maxValue);
        shop.amountSlider.value = 3;
        shop.Buy();
        Assert.Equal(2000 - 3 * 495, PlayerData.Money);
        Assert.Equal(new[] { 101, 101, 101 }, hold.inventory);
        Assert.Equal(2, trader.NpcDataObject.GetTradeItem(101).amount);

        Button(shop, 101, false).toggle.isOn = true;
        shop.amountSlider.value = 1;
        shop.Sell();
        Assert.Equal(2000 - 3 * 495 + 165, PlayerData.Money);
        Assert.Equal(2, hold.inventory.Count);
        Assert.Equal(3, trader.NpcDataObject.GetTradeItem(101).amount);

        shop.CloseShop();
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
        Assert.False(shop.gameObject.activeSelf);
    }

    [Fact]
    public void AnotherTraderDoesNotSellAtThePreviousTradersPrice()
    {
        NPCShop first = (NPCShop)Npc<NPCShop>(2001);
        NPCShop second = (NPCShop)Npc<NPCShop>(2002);
        PlayerData.GiveMoney(2000);

        first.Trigger(player);
        Button(ui.shopUI, 101, true).toggle.isOn = true;
        ui.shopUI.CloseShop();
        second.Trigger(player);
        Host.Step();

        Assert.Same(second, ui.shopUI.npcTrader);
        Assert.False(ui.shopUI.amountGroup.activeSelf);
        Assert.False(ui.shopUI.buy.interactable);
    }
}
