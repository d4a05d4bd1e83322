/*
 * Drives one AI ship in combat or idle flight, choosing behaviour from a pilot type. Each frame,
 * UpdateTarget picks the most threatening hostile target and computes a lead aim point.
 * UpdateState then runs the chosen combat routine, or Idle when there is no target, which sets
 * thrust, steering, cruise mode and firing. Brawler and hit-and-run pilots switch between an
 * Engaging and a CreateDistance state, with timers and random angles stored in fields. A coroutine
 * started in the constructor rations cruise missile ammo for the ship's lifetime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PilotBehavior : AiBehavior{
	PilotType pilotType = PilotType.Swarmer;
	ShipTarget target;
	Vector3 startPos;
	public float minDistance = 300f;
	public float distance;
	/// <summary>
	/// Starts at 4 and counts up past 6, so the first firing-side heading is chosen about 2 s after
	/// combat begins, then every 6 s.
	/// </summary>
	float timer = 4;
	ShipBasic.ShipGunsSide currentSide;
	float wantedRot;
	public WeaponGroup selectedGroup;
	public float projectileSpeed;
	public float aimAngle;
	float maxRange;
	float minimalRange;
	Vector3 aimPos;
	Vector3 targetPos;
	Vector3 wayPoint = Vector3.zero;
	Vector3 dir;
	float stateTimer;
	/// <summary>
	/// Time limit for the current CreateDistance or too-close phase; it is re-rolled on each state
	/// change.
	/// </summary>
	float stateTimerRandom = 6;
	Vector3 evadeDir;
	/// <summary>
	/// Passed by ref into GetReadyWeapons and ticked in UpdateTarget.
	/// </summary>
	AIShipModules.BlackList blackList = new AIShipModules.BlackList();
	Vector3 steerDir;
	float weight;
	float threat;
	Vector3 shootSide;
	
	List<WeaponObject> weapons = new List<WeaponObject>();
	/// <summary>
	/// One shared 10 s wait, used between cruise missile reloads.
	/// </summary>
	WaitForSeconds wait = new WaitForSeconds(10);
	
	enum PilotState{
		Engaging,
		CreateDistance,
	}
	PilotState state;
	Vector3 lastDir;
	bool turbo;
	/// <summary>
	/// If the ship is missing or inactive, returns before setting sensor range or starting the
	/// reload coroutine.
	/// </summary>
	public PilotBehavior(InputAI inputAI,PilotType type){
		this.inputAI = inputAI;
		pilotType = type;
		if(inputAI == null || inputAI.ship == null || !inputAI.ship.gameObject.activeSelf){
			return;
		}
		inputAI.aiState = AiState.Idle;
		inputAI.ship.sensor.range=3000;
		inputAI.ship.StartCoroutine(ReloadCruiseMissiles());
	}
	/// <summary>
	/// Aims ahead using projectileSpeed from the previous GetReadyWeapons call. With no target,
	/// targetPos keeps its last value and is still sent to the weapons.
	/// </summary>
	public override void UpdateTarget(){
		GetTarget();
		if(target != null){
			if(target.ship != null){
				targetPos = target.ship.transform.position;
				aimPos = AIShipModules.AimAhead(inputAI.ship.rigid,target.ship.rigid,projectileSpeed);
			}else{
				targetPos = target.position;
				aimPos = targetPos;
			}
		}
		inputAI.ship.SetWeaponAimPos(targetPos,currentSide);
		blackList.Update();
	}
	public override void UpdateState(){
		if(inputAI.ship == null){
			return;
		}
		// Sets cruise thrust (300 for cruise boost engines, else 150) before the pilot routine,
		// which may overwrite it this frame.
		if(!inputAI.ship.physicsShip.inTransportLane && inputAI.currentMode == InputObject.ShipMode.Cruise){
			if(inputAI.ship.boostType == EngineObject.BoostType.Cruise){
				inputAI.ship.thrust = 300;
			}else{
				inputAI.ship.thrust = 150;
			}
		}
		// Cleared every frame; only Idle, when following a leader ship, sets it again.
		inputAI.ship.sideThrust = 0;
		switch(pilotType){
			case PilotType.Brawler:
				CombatTypeBrawler();
				break;
			case PilotType.Swarmer:
				CombatTypeSwarmer();
				break;
			case PilotType.HitAndRun:
				CombatTypeHitAndRun();
				break;
			case PilotType.Trucker:
				TruckerCombatAI();
				break;
		}
		// Trade hub fleets return here, so avoidance never runs for them from this method.
		if(inputAI.fleetData != null && inputAI.fleetData.type == SceneObject.Types.TradeHub){
			return;
		}
		AvoidObject();
	}
	/// <summary>
	/// Waits one frame, then polls every frame until at least one weapon object is collected from
	/// the ship's rooms.
	/// </summary>
	IEnumerator ReloadCruiseMissiles(){
		yield return null;
		while(weapons.Count == 0){
			for(int i = 0;i<inputAI.ship.shipGrid.rooms.Count;i++){
				if(inputAI.ship.shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Weapons)){
					for(int j = 0;j<inputAI.ship.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons).Count;j++){
						weapons.Add((WeaponObject)inputAI.ship.shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons)[j]);
					}
				}
			}
			yield return null;
		}
		// Launchers start empty.
		for(int i = 0;i<weapons.Count;i++){
			if(weapons[i].GetType() == typeof(CruiseMissileLauncher)){
				weapons[i].ammo = 0;
			}
		}
		// Afterwards each launcher gets one round in turn, with a 10 s wait after each, so with
		// two launchers each is refilled about every 20 s.
		while(true){
			for(int i = 0;i<weapons.Count;i++){
				if(weapons[i].GetType() == typeof(CruiseMissileLauncher)){
					weapons[i].ammo = 1;
					yield return wait;
				}
			}
			yield return null;
		}
	}
	/// <summary>
	/// Keeps the usable, targetable, hostile target with the highest threat. A surrendered ship
	/// selects nothing. Threat is then set to -1 so the next scan accepts any target with threat
	/// above -1.
	/// </summary>
	public void GetTarget(){
		target = null;
		for(int i = 0;i < inputAI.ship.targets.Count;i++){
			if(!inputAI.ship.shipHealth.surrendered && inputAI.ship.targets[i].inUse && inputAI.ship.targets[i].targetable && inputAI.ship.faction.GetFactionStatusCompared(inputAI.ship.targets[i].faction,inputAI.ship.targets[i].ship) == Faction.Status.Hostile && inputAI.ship.targets[i].threat > threat){
				target = inputAI.ship.targets[i];
				threat = target.threat;
			}
		}
		threat = -1;
	}
	public override void EndBehavior(){
		inputAI.ship.thrust = 0;
		inputAI.ship.torque = 0;
		inputAI.character.UseObject(inputAI);
		inputAI.ResetCurrentTask();
	}
	/// <summary>
	/// Closes on the target at top speed, then after passing within 200 units turns 40–99 degrees
	/// off the aim line and flies out. It re-engages once beyond 800 units or after 12 s.
	/// </summary>
	void CombatTypeHitAndRun(){
		if(target == null){
			Idle();
			return;
		}
		dir = aimPos - inputAI.ship.transform.position;
		dir.Normalize();
		distance = Vector3.Distance(targetPos,inputAI.ship.transform.position);
		// Beyond 2000 units the ship charges cruise. Nearer, it drops cruise and enters combat
		// mode.
		if(distance > 2000){
			inputAI.ship.ChargeCruiseMode();
		}else{
			inputAI.ship.ResetCruiseMode();
			inputAI.currentMode = InputObject.ShipMode.Combat;
		}
		currentSide = AIShipModules.GetReadyWeapons(inputAI.ship, ref projectileSpeed,ref aimAngle,ref maxRange,ref minimalRange,dir,distance,ref blackList);
		timer += Time.deltaTime;
		// Re-maps the ready weapon side to a heading offset: Right is 90, Left is -90.
		if(timer > 6){
			timer = 0;
			switch(currentSide){
				case ShipBasic.ShipGunsSide.Forward:
					wantedRot = 0;
					break;
				case ShipBasic.ShipGunsSide.Right:
					wantedRot = 90;
					break;
				case ShipBasic.ShipGunsSide.Back:
					wantedRot = 180;
					break;
				case ShipBasic.ShipGunsSide.Left:
					wantedRot = -90;
					break;
			}
		}
		switch(state){
			case PilotState.Engaging:
				if(distance > 200){
					// The turbo flag makes each Boost call happen once per phase: Boost(false) on
					// leaving, Boost(true) on returning.
					if(turbo){
						inputAI.ship.Boost(true);
						turbo = false;
					}
					inputAI.ship.thrust = inputAI.ship.stats.topSpeed;
					AIShipModules.SteerPhysicsShip(dir,0,inputAI.ship.physicsShip);
				}else{
					lastDir = Quaternion.AngleAxis(RandomAngle(), Vector3.up) * dir;
					state = PilotState.CreateDistance;
				}
				break;
			case PilotState.CreateDistance:
				if(distance < 800 && stateTimer < 12){
					stateTimer += Time.deltaTime;
					// Boost starts only once the ship has turned more than 45 degrees away from
					// the aim line.
					if(!turbo && Vector3.Angle(dir,inputAI.ship.transform.forward) > 45){
						inputAI.ship.Boost(false);
						turbo = true;
					}
					inputAI.ship.thrust = inputAI.ship.stats.topSpeed;
					AIShipModules.SteerPhysicsShip(lastDir,0,inputAI.ship.physicsShip);
				}else{
					stateTimer = 0;
					state = PilotState.Engaging;
				}
				break;
		}
		ShootWeapons();
	}
	void AvoidObject(){
		if(inputAI.fleetData != null && inputAI.fleetData.type == SceneObject.Types.TradeHub){
			inputAI.ship.thrust = 20;
			return;
		}
		if(inputAI.ship.physicsShip.inTransportLane){
			return;
		}
		AIShipModules.RaycastSweep(inputAI.ship);
	}
	/// <summary>
	/// Returns an integer from 40 to 99, negated half the time, so the ship breaks left or right.
	/// </summary>
	int RandomAngle(){
		if(Random.Range(0f,2f) > 1){
			return -Random.Range(40,100);
		}
		return Random.Range(40,100);
	}
	void CombatTypeBrawler(){
		if(target == null){
			Idle();
			return;
		}
		switch(state){
			case PilotState.Engaging:
				Engaging();
				break;
			case PilotState.CreateDistance:
				CreateDistance();
				break;
		}
	}
	/// <summary>
	/// Holds a distance band. Beyond 1300 it approaches at half speed. Between 800 and 1100 it
	/// backs off. Under 800 it hands over to hit-and-run. Between 1100 and 1300 it stops and turns
	/// the ready gun side toward the target.
	/// </summary>
	void CombatTypeSwarmer(){
		if(target == null){
			Idle();
			return;
		}
		dir = aimPos - inputAI.ship.transform.position;
		dir.Normalize();
		distance = Vector3.Distance(targetPos,inputAI.ship.transform.position);
		inputAI.currentMode = InputObject.ShipMode.Combat;
		currentSide = AIShipModules.GetReadyWeapons(inputAI.ship, ref projectileSpeed,ref aimAngle,ref maxRange,ref minimalRange,dir,distance,ref blackList);
		timer += Time.deltaTime;
		if(timer > 6){
			timer = 0;
			switch(currentSide){
				case ShipBasic.ShipGunsSide.Forward:
					wantedRot = 0;
					break;
				case ShipBasic.ShipGunsSide.Right:
					wantedRot = 90;
					break;
				case ShipBasic.ShipGunsSide.Back:
					wantedRot = 180;
					break;
				case ShipBasic.ShipGunsSide.Left:
					wantedRot = -90;
					break;
			}
		}
		if(distance > 1300){
			inputAI.ship.thrust = inputAI.ship.stats.topSpeed * 0.5f;
			AIShipModules.SteerPhysicsShip(dir,0,inputAI.ship.physicsShip);
		}else if(distance > 800 && distance < 1100){
			inputAI.ship.thrust = inputAI.ship.stats.topSpeed * 0.5f;
			AIShipModules.SteerPhysicsShip(-dir,0,inputAI.ship.physicsShip);
		}else if(distance < 800){
			// Hit-and-run recomputes dir and distance and also calls ShootWeapons, so firing is
			// checked twice this frame.
			CombatTypeHitAndRun();
		}else{
			inputAI.ship.thrust = 0;
			AIShipModules.SteerPhysicsShip(dir,wantedRot,inputAI.ship.physicsShip);
		}
		ShootWeapons();
	}
	void TruckerCombatAI(){ //Staying near
		// Only a target ship more than 1000 units away causes idling; a target with only a
		// position is still engaged.
		if(target == null || (target != null && target.ship != null && Vector3.Distance(target.ship.transform.position,inputAI.ship.transform.position) > 1000)){
			Idle();
			return;
		}
		CombatTypeBrawler();
	}
	/// <summary>
	/// Fires only when the aim direction is within aimAngle of the ready side's world vector,
	/// clamped to at least 5 degrees, and the target is inside maxRange. For example, with aimAngle
	/// 2 and Right ready, firing needs less than 5 degrees between dir and transform.right.
	/// </summary>
	void ShootWeapons(){
		switch(currentSide){
			case ShipBasic.ShipGunsSide.Forward:
				shootSide = inputAI.ship.transform.forward;
				break;
			case ShipBasic.ShipGunsSide.Right:
				shootSide = inputAI.ship.transform.right;
				break;
			case ShipBasic.ShipGunsSide.Back:
				shootSide = -inputAI.ship.transform.forward;
				break;
			case ShipBasic.ShipGunsSide.Left:
				shootSide = -inputAI.ship.transform.right;
				break;
		}
		Debug.DrawRay(inputAI.ship.transform.position, dir*100,Color.grey);
		Debug.DrawRay(inputAI.ship.transform.position, shootSide*100,Color.green);
		if(Vector3.Angle(dir,shootSide) < Mathf.Clamp(aimAngle,5,360) && distance < maxRange){
			inputAI.ship.FireWeapons(targetPos,false);
		}
	}
	/// <summary>
	/// Flies along lastDir at top speed with boost. After stateTimerRandom seconds it rolls 20–29 s
	/// for the next phase and returns to Engaging.
	/// </summary>
	void CreateDistance(){
		stateTimer += Time.deltaTime;
		if(!turbo){
			inputAI.ship.Boost(false);
			turbo = true;
		}
		if(stateTimer > stateTimerRandom){
			stateTimerRandom = Random.Range(20,30);
			inputAI.ship.Boost(true);
			turbo = false;
			stateTimer = 0;
			state = PilotState.Engaging;
		}
		AIShipModules.SteerPhysicsShip(lastDir,0,inputAI.ship.physicsShip);
		inputAI.ship.thrust = inputAI.ship.stats.topSpeed;
	}
	/// <summary>
	/// Uses fleet orders when present, otherwise wanders near the position first seen here.
	/// </summary>
	void Idle(){ //Flies next to fleet start
		if(inputAI.fleetData != null){ //Fleet orders
			Vector3 dir = inputAI.fleetData.destination - inputAI.ship.transform.position;
			if(inputAI.fleetData.followShip != null){
				if(inputAI.fleetData.followShip.physicsShip.inTransportLane){
					// Aims just ahead of the destination along the leader's facing: 3 units in a
					// transport lane, 10 otherwise.
					dir = (inputAI.fleetData.destination + (inputAI.fleetData.followShip.transform.forward * 3)) - inputAI.ship.transform.position;
				}else{
					dir = (inputAI.fleetData.destination + (inputAI.fleetData.followShip.transform.forward * 10)) - inputAI.ship.transform.position;
				}
				Vector3 relativeLocation = inputAI.fleetData.destination - inputAI.ship.transform.position;
				// Scales the local offset by 0.02. For example, a destination 25 units ahead and
				// 30 to the right gives z 0.5 and x 0.6, which sets thrustMod 0.5, thrust at half
				// the leader's top speed, and sideThrust 12.
				relativeLocation = inputAI.ship.transform.InverseTransformDirection(relativeLocation) * 0.02f;
				inputAI.ship.thrustMod = Mathf.Clamp(relativeLocation.z,0.1f,1.5f);
				inputAI.ship.thrust = inputAI.fleetData.followShip.stats.topSpeed * Mathf.Clamp(relativeLocation.z,-1f,1f);
				inputAI.ship.sideThrust = 20 * Mathf.Clamp(relativeLocation.x,-1f,1f);
				// Charges cruise when the leader is cruising or charging, or when the destination
				// is over 1500 units away.
				if(inputAI.fleetData.followShip.input != null && (inputAI.fleetData.followShip.input.currentMode == InputObject.ShipMode.Cruise || inputAI.fleetData.followShip.input.currentMode == InputObject.ShipMode.CruiseCharge || inputAI.fleetData.distanceToDestination > 1500)){
					inputAI.ship.ChargeCruiseMode();
				}else{
					inputAI.ship.ResetCruiseMode();
				}
				if(inputAI.fleetData.distanceToDestination > 200){ //Fly toward the fleet
					AIShipModules.SteerPhysicsShip(dir.normalized,0,inputAI.ship.physicsShip);
				}else{ //Near the fleet fly in the same direction as the leading fleet member
					AIShipModules.SteerPhysicsShip(inputAI.fleetData.followShip.transform.forward,0,inputAI.ship.physicsShip);
				}
			}else{
				// Once the fleet has arrived, the ship circles near random points within 400 units
				// of the destination. It picks a new point when within 100 units, and steers with
				// a 90 degree offset.
				if(inputAI.fleetData.distanceToDestination == 0){
					inputAI.currentMode = InputObject.ShipMode.Default;
					if(Vector3.Distance(inputAI.ship.transform.position,wayPoint) < 100 || wayPoint == Vector3.zero){
						// Only x and z are set, so waypoints keep y at 0.
						wayPoint.x = inputAI.fleetData.destination.x + Random.Range(-400,400);
						wayPoint.z = inputAI.fleetData.destination.z + Random.Range(-400,400);
					}
					dir = wayPoint - inputAI.ship.transform.position;
					inputAI.ship.thrust = 20;
					AIShipModules.SteerPhysicsShip(dir.normalized,90,inputAI.ship.physicsShip);
				}else{
					if(inputAI.fleetData.distanceToDestination > 1500){
						inputAI.ship.ChargeCruiseMode();
					}else{
						inputAI.ship.ResetCruiseMode();
					}
					// Half speed inside 1000 units of the destination, full speed beyond.
					if(inputAI.fleetData.distanceToDestination < 1000){
						inputAI.ship.thrust = inputAI.ship.stats.topSpeed * 0.5f;
					}else{
						inputAI.ship.thrust = inputAI.ship.stats.topSpeed;
					}
					dir = inputAI.fleetData.destination - inputAI.ship.transform.position;
					AIShipModules.SteerPhysicsShip(dir.normalized,0,inputAI.ship.physicsShip);
				}
			}
		}else{
			inputAI.currentMode = InputObject.ShipMode.Default;
			if(Vector3.Distance(inputAI.ship.transform.position,wayPoint) < 100 || wayPoint == Vector3.zero){
				if(startPos == Vector3.zero){
					startPos = inputAI.ship.transform.position;
				}
				wayPoint.x = startPos.x + Random.Range(-400,400);
				wayPoint.z = startPos.z + Random.Range(-400,400);
			}
			dir = wayPoint - inputAI.ship.transform.position;
			inputAI.ship.thrust = 20;
			AIShipModules.SteerPhysicsShip(dir.normalized,0,inputAI.ship.physicsShip);
		}
	}
	/// <summary>
	/// The brawler attack phase. It fires, then decides whether to break away and how to steer.
	/// </summary>
	void Engaging(){
		inputAI.ship.thrust = inputAI.ship.stats.topSpeed;
		Debug.DrawRay(aimPos, Vector3.up*30,Color.red);
		dir = aimPos - inputAI.ship.transform.position;
		dir.Normalize();
		distance = Vector3.Distance(targetPos,inputAI.ship.transform.position);
		if(distance > 2000){
			inputAI.ship.ChargeCruiseMode();
		}else{
			inputAI.ship.ResetCruiseMode();
			inputAI.currentMode = InputObject.ShipMode.Combat;
		}
		
		currentSide = AIShipModules.GetReadyWeapons(inputAI.ship, ref projectileSpeed,ref aimAngle ,ref maxRange,ref minimalRange,dir,distance,ref blackList);
		timer += Time.deltaTime;
		if(timer > 6){
			timer = 0;
			
			switch(currentSide){
				case ShipBasic.ShipGunsSide.Forward:
					wantedRot = 0;
					break;
				case ShipBasic.ShipGunsSide.Right:
					wantedRot = 90;
					break;
				case ShipBasic.ShipGunsSide.Back:
					wantedRot = 180;
					break;
				case ShipBasic.ShipGunsSide.Left:
					wantedRot = -90;
					break;
			}
		}
		ShootWeapons();
		// A ship with the forward side ready that is within 200 units breaks off for 10–14 s.
		// Steering below still runs this frame.
		if(currentSide == ShipBasic.ShipGunsSide.Forward && distance < 200){
			state = PilotState.CreateDistance;
			stateTimerRandom = Random.Range(10,15);
			stateTimer = 0;
			lastDir = Quaternion.AngleAxis(RandomAngle(), Vector3.up) * dir;
		}
		if(distance < maxRange){ //In range
			// Within minimal range, the ship breaks away only after staying too close for
			// stateTimerRandom + 5 seconds. The next break lasts 6–7 s.
			if(distance < minimalRange){ //Too close -> Fly away create some distance
				stateTimer += Time.deltaTime;
				if(stateTimer > stateTimerRandom+5){
					stateTimerRandom = Random.Range(6,8);
					stateTimer = 0;
					state = PilotState.CreateDistance;
					lastDir = Quaternion.AngleAxis(RandomAngle(), Vector3.up) * dir;
				}
			}
			// In range, the ship turns by wantedRot so the ready side faces the target. Out of
			// range it points its nose at the target and resets the too-close timer.
			AIShipModules.SteerPhysicsShip(dir,wantedRot,inputAI.ship.physicsShip);
		}else{ //Targt out of range
			stateTimer = 0;
			AIShipModules.SteerPhysicsShip(dir,0,inputAI.ship.physicsShip);
		}
	}
	public override void LateUpdateState(){
		if(inputAI.ship != null && inputAI.character != null){
			// Keeps the pilot's torso looking straight ahead, 10 units along the character's own
			// forward.
			inputAI.character.TorsoLookAt(inputAI.character.transform.position + inputAI.character.transform.forward * 10);
		}
	}
	public enum PilotType{
		Trucker,
		HitAndRun,
		Brawler,
		Swarmer,
	}
}
