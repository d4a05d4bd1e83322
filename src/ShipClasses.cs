/*
 * A Unity component that holds the tuning numbers for how ship stats, money and costs grow with
 * level, plus a list of ship class entries chosen by tile count. The four-argument GetStat scales
 * a base value by the level raised to the square of a modifier. The two-argument GetStat picks
 * which base and modifier pair to use for a stat type. GetStatLvl walks levels upward until a
 * tile-weighted DPS or shield total reaches a target, and GetShipClass and GetShipLevel turn a
 * tile count into a class entry and a level.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipClasses : MonoBehaviour {
    public LayerMask allowedDecalLayers;
    public Sprite[] classIcons;
    public float turretBaseHP;
    public float turretHPMod;
    public float maxLVL;
    public float playerDamageReduction = 0.3f;
    public float AIDamageMod = 1.3f;
    public float tradeGoodBaseMoney = 200;
    public float tradeGoodMoneyMod = 0.33f;
    public float baseMoney = 1000;
    public float moneyMod = 1.45f;

    public float baseTemplateCost = 100;
    public float templateMod = 1f;
    //health
    public float shipBaseHP = 1;
    public float shipHpMod = 1.01f;
    public float shipTileHp = 75;
    public float shipHullHpMod = 1.1f;
    //shield
    public float baseshield = 300;
    public float shieldMod = 1.25f;
    public float baseDPS = 300;
    public float dpsMod = 1.45f;

    public float basePower = 4;
    public float powerMod = 1.17f;

    public float baseWeaponHeatGeneratin = 10;
    public float baseWeaponHeatDissipation = 3;

    public float baseHeatsinkDissipation = 6;
    public float heatWeaponMod = 1.45f;
    public float heatsinkMod = 1.5f;




    /// <summary>
    /// Indexed by level inside GetStatLvl, whose loops read only the first 20 of these entries.
    /// </summary>
    int[] levelTiles = new int[] {20,25,30,40,50,60,70,80,90,100,110,120,130,140,150,160,170,180,190,200,210,220,230,240,250,260 };

    /// <summary>
    /// Static fields are shared by every instance, and Unity does not serialize them, so they do
    /// not appear in the Inspector.
    /// </summary>
    public static float sideThrustMod = 7000;
    public static float forwardThrustMod = 7000;
    public static float torqueThrustMod = 2;

    public List<ShipClass> shipClasses = new List<ShipClass>();

    /// <summary>
    /// The exponent is mod squared. For example, level 2 with base 300 and mod 1.45 gives 300 ×
    /// 2^2.1025 ≈ 1288. Level 1 always returns the base, and level 0 returns 0.
    /// </summary>
    public float GetStat(float lvl, float baseValue, float mod) {
        return Mathf.Round(baseValue *  Mathf.Pow(lvl, mod * mod));
    }
    public enum StatModType { Money, TradeGoodCost, templateCost, shipHP, turretHP, Shield, DPS, Power, HeatWeaponDisipation, HeatWeaponGeneration, Heatsink }
    /// <summary>
    /// Every enum member has a case, so the default of 0 is reached only by values cast from
    /// outside the enum. Both weapon heat stats share heatWeaponMod.
    /// </summary>
    public float GetStat(float lvl, StatModType type) {
        switch (type)
        {
            case StatModType.DPS:
                return GetStat(lvl, baseDPS, dpsMod);
            case StatModType.Heatsink:
                return GetStat(lvl, baseHeatsinkDissipation, heatsinkMod);
            case StatModType.HeatWeaponGeneration:
                return GetStat(lvl, baseWeaponHeatGeneratin, heatWeaponMod);
            case StatModType.HeatWeaponDisipation:
                return GetStat(lvl, baseWeaponHeatDissipation, heatWeaponMod);
            case StatModType.shipHP:
                return GetStat(lvl, shipBaseHP, shipHpMod);
            case StatModType.Shield:
                return GetStat(lvl, baseshield, shieldMod);
            case StatModType.Money:
                return GetStat(lvl, baseMoney, moneyMod);
            case StatModType.TradeGoodCost:
                return GetStat(lvl, tradeGoodBaseMoney, tradeGoodMoneyMod);
            case StatModType.templateCost:
                return GetStat(lvl, baseTemplateCost, templateMod);
            case StatModType.Power:
                return GetStat(lvl, basePower, powerMod);
            case StatModType.turretHP:
                return GetStat(lvl, turretBaseHP, turretHPMod);
            default:
                return 0;
        }
        
    }

    //how many lvls until the entered amount is reached
    public int GetStatLvl(float amount, StatModType type) {
        switch (type)
        {
            case StatModType.DPS:
                for (int i = 0; i < 20; i++)
                {
                    // The tile count divided by 7 is truncated before multiplying. At level 1 that
                    // is (int)(25 / 7) = 3, times 300, which gives 900. At level 0 the stat is 0,
                    // so level 0 matches only when amount is 0 or less.
                    float shootStat = (int)(levelTiles[i] / 7f) * GetStat(i, baseDPS, dpsMod);
                    if (shootStat >= amount)
                    {
                        return i;
                    }
                }
                break;
            case StatModType.Shield:
                for (int i = 0; i < 20; i++)
                {
                    // The shield uses a divisor of 25. At level 0, 20 / 25 truncates to 0.
                    float shootStat = (int)(levelTiles[i] / 25f) * GetStat(i, baseshield, shieldMod);
                    if (shootStat >= amount)
                    {
                        return i;
                    }
                }
                break;
        }


        // This is reached when no level up to 19 meets the amount, or when the type is neither DPS
        // nor Shield. The result is 0, the same as a level-0 match.
        return 0;
    }
    /// <summary>
    /// The list is scanned from the end, so it must be sorted by ascending fromTiles. The
    /// comparison is strict: with an entry at 50, 50 tiles picks the earlier entry. Returns null if
    /// no entry lies below the tile count.
    /// </summary>
    public ShipClass GetShipClass(int tiles) {
        for (int i = shipClasses.Count - 1; i >= 0; i--)
        {
            if (tiles > shipClasses[i].fromTiles)
            {
                return shipClasses[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Anything above 100 tiles, however large, is level 10.
    /// </summary>
    public int GetShipLevel(int tiles) {
        if (tiles <= 25)
        {
            return 1;
        }
        if (tiles <= 30)
        {
            return 2;
        }
        if (tiles <= 40)
        {
            return 3;
        }
        if (tiles <= 50)
        {
            return 4;
        }
        if (tiles <= 60)
        {
            return 5;
        }
        if (tiles <= 70)
        {
            return 6;
        }
        if (tiles <= 80)
        {
            return 7;
        }
        if (tiles <= 90)
        {
            return 8;
        }
        if (tiles <= 100)
        {
            return 9;
        }
        return 10;
    }

}
[System.Serializable]
public class ShipClass
{
    public ShipClassEnum name;
    public int fromTiles;

    /// <summary>
    /// Range only limits the Inspector slider, not values set from code.
    /// </summary>
    [Range(1, 20)]
    public float aiTorqueMod;
    [Range(0, 2)]
    public float sideThrustMod = 1;
    [Range(0, 2)]
    public float forwardThrustMod = 1;
    [Range(0, 2)]
    public float torqueThrustMod = 1;
    [Range(0.01f, 0.5f)]
    public float aiSteerSpeed = 0.2f;
}
