/*
 * Fills a part tooltip: a header with icon, name, localized description and signed resource
 * badges, plus a list of labelled stat sliders. SetStats(int) looks the part up by ID.
 * SetStats(part) can show a [Q]/[E] page counter, then picks a Set overload by the part's exact
 * runtime type. Any WeaponObject subclass other than LaserCannon goes to the weapon layout, and
 * unknown types go to the generic one. Each Set overload fills the leading sliders it needs,
 * scaling many maxima to GameData stats at the top ship level.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PartStats : MonoBehaviour {

	/// <summary>
	/// ID of the part last shown; it is set on every SetStats(part) call before dispatch.
	/// </summary>
	public int currentID;

	public Image partIcon;
	public Text partName;
	public Text partDescription;
	public GameObject powerObject;
	public Image powerIcon;
	public Text powerAmount;

	public GameObject fuelObject;
	public Image fuelIcon;
	public Text fuelAmount;

	public GameObject heatObject;
	public Image heatIcon;

	public GameObject ammoObject;
	public Image ammoIcon;

	public Text indexAmount;
		
	[System.Serializable]
	public class StatSlider {
		public Text name;
		public Text number;
		public Slider slider;

		public void SetStats(string name, float min, float max, float amount){
			this.name.text = name;

			this.number.text = amount.ToString();
			this.slider.minValue = min;
			this.slider.maxValue = max;
			this.slider.value = amount;

			slider.gameObject.SetActive(true);
			this.number.gameObject.SetActive(true);
			this.name.gameObject.SetActive(true);

		}
	}

	public List<StatSlider> statSlider = new List<StatSlider>();

	/// <summary>
	/// Returns false and leaves the display unchanged for a negative ID or when Assets finds no
	/// part; otherwise shows the part without a page counter.
	/// </summary>
	public bool SetStats(int partID){
		if(partID >= 0){
			ShipObjectPlaceable sop = Assets.GetShipObjectPlaceable(partID);

			if(sop != null){
				SetStats(sop);
				return true;
			}
		}
		return false;
	}

	public void SetStats(ShipObjectPlaceable part, int amount = 0, int max = 0){

		// The page counter appears only when max exceeds 1; amount 2 with max 3 shows "[Q] ◄ 2/3 ►
		// [E]".
		if(max > 1){
			indexAmount.text = "[Q] ◄ "+amount+ "/" + max +" ► [E]";
			indexAmount.gameObject.SetActive(true);
		}else if(indexAmount != null){
			indexAmount.gameObject.SetActive(false);
		}

		currentID = part.ID;
		// These are exact type comparisons: a subclass of ShieldObject, CockpitObject, HeatObject
		// or EngineObject does not match here and falls through to the later checks.
		if(part.GetType() == typeof(ShieldObject)){
			Set((ShieldObject)part);
			return;
		}
		if(part.GetType() == typeof(CockpitObject)){
			Set((CockpitObject)part);
			return;
		}
		if(part.GetType() == typeof(HeatObject)){
			Set((HeatObject)part);
			return;
		}
		if(part.GetType() == typeof(EngineObject)){
			Set((EngineObject)part);
			return;
		}

		// Tested before the weapon branch, so a LaserCannon always gets the aim-speed and angle
		// layout.
		if(part.GetType() == typeof(LaserCannon)){
			Set((LaserCannon)part);
			return;
		}
		// Catches WeaponObject itself and any subclass not matched above.
		if(part.GetType() == typeof(WeaponObject) || part.GetType().IsSubclassOf(typeof(WeaponObject))){
			Set((WeaponObject)part);
			return;
		}

		// Fallback for every other type: header only, with all sliders hidden.
		Set(part);
	}

	/// <summary>
	/// Heat sink layout: one row scaled against the Heatsink stat at the maximum ship level, with
	/// rows 1 onward hidden. Each Set overload starts with SetColor, passing zero ammo and heat so
	/// those badges hide unless a later call changes them.
	/// </summary>
	public void Set(HeatObject part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("HEAT_DISSIPATION","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.Heatsink), part.heatDissipationMod);

		for(int i = 1; i < statSlider.Count; i++){
			statSlider[i].slider.gameObject.SetActive(false);
			statSlider[i].number.gameObject.SetActive(false);
			statSlider[i].name.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shield layout: added HP against the max-level Shield stat, and the part's level on a fixed
	/// 0–10 scale under the combat-slots label.
	/// </summary>
	public void Set(ShieldObject part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("SHIELD","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.Shield), part.addedHP);
		statSlider[1].SetStats(Language.Get("COMBAT_SLOTS","TOOLTIPS"),0, 10f, part.level);

		for(int i = 2; i < statSlider.Count; i++){
			statSlider[i].slider.gameObject.SetActive(false);
			statSlider[i].number.gameObject.SetActive(false);
			statSlider[i].name.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Combat slots use a fixed 0–180 scale rather than a GameData stat.
	/// </summary>
	public void Set(CockpitObject part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("COMBAT_SLOTS","TOOLTIPS"),0, 180, part.combatSlots);

		for(int i = 1; i < statSlider.Count; i++){
			statSlider[i].slider.gameObject.SetActive(false);
			statSlider[i].number.gameObject.SetActive(false);
			statSlider[i].name.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The weapon layout writes rows 0–5, so the list must hold at least six sliders; rows from 6
	/// on are hidden.
	/// </summary>
	public void Set(WeaponObject part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("DPS","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.DPS), part.DPS);
		// The damage maximum spreads max-level DPS over single hits: DPS times damageMod, divided
		// by shots per trigger and by muzzle count, then times rate of fire. E.g. DPS 100,
		// damageMod 1, multiFireAmount 2, 2 muzzles, rate 4 gives 100/2/2*4 = 100. The muzzle
		// count is clamped to at least one, so a weapon with no muzzles counts as one.
		statSlider[1].SetStats(Language.Get("DAMAGE","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.DPS)*part.damageMod /part.multiFireAmount /Mathf.Clamp(part.muzzlePoints.Length,1, 10000) * part.rateOfFire, part.Damage);
		statSlider[2].SetStats(Language.Get("RATE_OF_FIRE","TOOLTIPS"),0, 16f, part.rateOfFire);
		// Shots per trigger times muzzles; 3 shots from 2 muzzles show 6.
		statSlider[3].SetStats(Language.Get("PROJECTILES","TOOLTIPS"),0, 12f, part.multiFireAmount * Mathf.Clamp(part.muzzlePoints.Length,1, 10000));

		if(part.weapontype == WeaponType.Ammo){
			statSlider[4].SetStats(Language.Get("AMMO","TOOLTIPS"),0, 10f, part.maxAmmo);
			// This second SetColor call redoes the whole header, now with the ammo badge following
			// the sign of part.ammo.
			SetColor(part.Power, part.fuel,part.ammo, 0, part);
		}else{
			// Heat per shot is measured against the max-level heat stat divided by rate of fire.
			// The -1 below always shows the heat badge in the negative colour.
			statSlider[4].SetStats(Language.Get("HEAT_GENERATION","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.HeatWeaponGeneration)/part.rateOfFire, part.HeatGeneration);
			SetColor(part.Power, part.fuel,part.ammo, -1, part);
		}

		statSlider[5].SetStats(Language.Get("COMBAT_SLOTS","TOOLTIPS"),0, 10f, part.level);

		for(int i = 6; i < statSlider.Count; i++){
			statSlider[i].slider.gameObject.SetActive(false);
			statSlider[i].number.gameObject.SetActive(false);
			statSlider[i].name.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Fills rows 0–5 like the weapon layout and leaves any later rows as they were.
	/// </summary>
	public void Set(LaserCaster part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("DPS","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.DPS), part.DPS);
		statSlider[1].SetStats(Language.Get("DAMAGE","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.DPS)*part.damageMod /part.multiFireAmount /Mathf.Clamp(part.muzzlePoints.Length,1, 10000) * part.rateOfFire, part.Damage);
		statSlider[2].SetStats(Language.Get("RATE_OF_FIRE","TOOLTIPS"),0, 16f, part.rateOfFire);
		statSlider[3].SetStats(Language.Get("PROJECTILES","TOOLTIPS"),0, 12f, part.multiFireAmount * Mathf.Clamp(part.muzzlePoints.Length,1, 10000));

		if(part.weapontype == WeaponType.Ammo){
			statSlider[4].SetStats(Language.Get("AMMO","TOOLTIPS"),0, 10f, part.maxAmmo);
			SetColor(part.Power, part.fuel,part.ammo, 0, part);
		}else{
			statSlider[4].SetStats(Language.Get("HEAT_GENERATION","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.HeatWeaponGeneration)/part.rateOfFire, part.HeatGeneration);
			SetColor(part.Power, part.fuel,part.ammo, -1, part);
		}

		statSlider[5].SetStats(Language.Get("COMBAT_SLOTS","TOOLTIPS"),0, 10f, part.level);
	}

	/// <summary>
	/// Aim speed on a 0–100 scale and maximum angle on 0–90.
	/// </summary>
	public void Set(LaserCannon part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("AIM_SPEED","TOOLTIPS"),0, 100f, part.aimSpeed);
		statSlider[1].SetStats(Language.Get("ANGLE","TOOLTIPS"),0, 90f, part.maxAngle);

		for(int i = 2; i < statSlider.Count; i++){
			statSlider[i].slider.gameObject.SetActive(false);
			statSlider[i].number.gameObject.SetActive(false);
			statSlider[i].name.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Turret layout differs from the weapon one: it has no damage row, rate of fire runs 0–10,
	/// ammo runs 0–1000, and the heat maximum multiplies by rate of fire instead of dividing. Rows
	/// after 4 are left as they were.
	/// </summary>
	public void Set(Turret part){
		SetColor(part.Power, part.fuel,0, 0, part);

		statSlider[0].SetStats(Language.Get("DPS","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.DPS), part.DPS);
		statSlider[1].SetStats(Language.Get("RATE_OF_FIRE","TOOLTIPS"),0, 10f, part.rateOfFire);
		statSlider[2].SetStats(Language.Get("PROJECTILES","TOOLTIPS"),0, 12f, part.multiFireAmount * Mathf.Clamp(part.muzzlePoints.Length,1, 10000));
		if(part.weapontype == WeaponType.Ammo){
			statSlider[3].SetStats(Language.Get("AMMO","TOOLTIPS"),0, 1000f, part.maxAmmo);
			SetColor(part.Power, part.fuel,part.ammo, 0, part);
		}else{
			statSlider[3].SetStats(Language.Get("HEAT_GENERATION","TOOLTIPS"),0, GameData.shipClasses.GetStat(GameData.shipClasses.maxLVL,ShipClasses.StatModType.HeatWeaponGeneration)*part.rateOfFire, part.HeatGeneration);
			SetColor(part.Power, part.fuel,part.ammo, -1, part);
		}

		statSlider[4].SetStats(Language.Get("COMBAT_SLOTS","TOOLTIPS"),0, 10f, part.level);
	}

	/// <summary>
	/// Engine layout writes eight rows, so the list must hold at least eight. Reverse values are
	/// shown as magnitudes via Mathf.Abs. Top speeds are multiplied by 10 against 0–1000 (0–3000
	/// for cruise), so a topSpeed of 25 shows 250.
	/// </summary>
	public void Set(EngineObject part){
		SetColor(part.Power, part.fuel,0, 0,part);

		statSlider[0].SetStats(Language.Get("FTHRUST","TOOLTIPS"),0, 500f, part.forwardThrustPower);
		statSlider[1].SetStats(Language.Get("RTHRUST","TOOLTIPS"),0, 500f, Mathf.Abs(part.backwardThrustPower));
		statSlider[2].SetStats(Language.Get("STHRUST","TOOLTIPS"),0, 500f, part.sideThrustPower);
		statSlider[3].SetStats(Language.Get("TORQUE","TOOLTIPS"),0, 500f, part.torquePower);
		statSlider[4].SetStats(Language.Get("FTOP","TOOLTIPS"),0, 1000f, part.topSpeed * 10);
		statSlider[5].SetStats(Language.Get("RTOP","TOOLTIPS"),0, 1000f, Mathf.Abs(part.topReverse) * 10);
		statSlider[6].SetStats(Language.Get("STOP","TOOLTIPS"),0, 1000f, part.topSide * 10);
		statSlider[7].SetStats(Language.Get("CTOP","TOOLTIPS"),0, 3000f, part.topCruise * 10);
	}

	public void Set(ShipObjectPlaceable part){
		SetColor(part.Power, part.fuel,0, 0,part);

		for(int i = 0; i < statSlider.Count; i++){
			statSlider[i].slider.gameObject.SetActive(false);
			statSlider[i].number.gameObject.SetActive(false);
			statSlider[i].name.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fills the header and the four resource badges by sign: positive uses the positive colour,
	/// negative the negative colour, and zero hides the badge. Only power and fuel show a number;
	/// heat and ammo show just an icon. The description is partName looked up in the PARTS table,
	/// while the name text shows partName unchanged.
	/// </summary>
	public void SetColor(int power, int fuel, int ammo, int heat, ShipObjectPlaceable part){
		partDescription.text = Language.Get(part.partName,"PARTS");
		partIcon.sprite = part.previewImage;
		partName.text = part.partName;

		powerAmount.text = power.ToString();
		if(power > 0){
			powerObject.SetActive(true);
			powerIcon.color = GameData.uiColor.resourcePositive;
			powerAmount.color = GameData.uiColor.resourcePositive;
		}else if(power < 0){
			powerObject.SetActive(true);
			powerIcon.color = GameData.uiColor.resourceNegaive;
			powerAmount.color = GameData.uiColor.resourceNegaive;
		}else{
			powerObject.SetActive(false);
		}

		fuelAmount.text = fuel.ToString();
		if(fuel > 0){
			fuelObject.SetActive(true);
			fuelIcon.color = GameData.uiColor.resourcePositive;
			fuelAmount.color = GameData.uiColor.resourcePositive;
		}else if(fuel < 0){
			fuelObject.SetActive(true);
			fuelIcon.color = GameData.uiColor.resourceNegaive;
			fuelAmount.color = GameData.uiColor.resourceNegaive;
		}else{
			fuelObject.SetActive(false);
		}

		if(heat > 0){
			heatObject.SetActive(true);
			heatIcon.color = GameData.uiColor.resourcePositive;
		}else if(heat < 0){
			heatObject.SetActive(true);
			heatIcon.color = GameData.uiColor.resourceNegaive;
		}else{
			heatObject.SetActive(false);
		}

		if(ammo > 0){
			ammoObject.SetActive(true);
			ammoIcon.color = GameData.uiColor.resourcePositive;
		}else if(ammo < 0){
			ammoObject.SetActive(true);
			ammoIcon.color = GameData.uiColor.resourceNegaive;
		}else{
			ammoObject.SetActive(false);
		}
	}
}
