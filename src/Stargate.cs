/*
 * Links a gate object to its gate visuals and sends ships through it. Each frame, Update copies
 * the gate state from the object's data into the GateControll and reapplies it when the two
 * differ. Player ships entering the trigger are warped to the matching gate in the destination
 * sector. Other ships are despawned and returned to their pools.
 */
using UnityEngine;
using UnityEngine.UI;

public class Stargate : SceneObject
{
    public GateControll gatePrefab;
    public GateControll currentGate;

	public override void Start()
	{
		base.Start();
	}

	public override void Update()
	{
        if(Application.isPlaying)
        {
            if(currentGate != null)
            {
                // Comparing first means SetState runs only on a change, not every frame.
                if(currentGate.gateState != sceneObjectData.GateState)
                {
                    currentGate.gateState = sceneObjectData.GateState;
                    currentGate.SetState();
                }
            }
        }
	}

	private void OnTriggerEnter(Collider other)
    {
        if (other != null && other.transform.root != null)
        {
            PhysicsShip p = other.transform.root.GetComponent<PhysicsShip>();
            if (p != null)
            {
                if (p.ship.shipHealth.isPlayerShip)
                {
                    if (currentGate != null)
                    {
                        // A player entering a gate whose in side is off is stopped here; with no
                        // gate visuals assigned, the jump goes ahead.
                        if(currentGate.gateState == GateControll.GateState.InOff || currentGate.gateState == GateControll.GateState.Off)
                        {
                            return;
                        }
                    }

                    Vector3 exitPos = Vector3.zero;

                    // Scans the destination sector's gates for the same laneId; the last match
                    // wins, and with no match exitPos stays at zero.
                    for (int i = 0; i < GameData.universeData.sectors[sceneObjectData.destinationStarId].GetSceneObject(SceneObject.Types.Gates).Count; i++)
                    {
                        if(GameData.universeData.sectors[sceneObjectData.destinationStarId].GetSceneObject(SceneObject.Types.Gates)[i].laneId == sceneObjectData.laneId)
                        {
                            exitPos = GameData.universeData.sectors[sceneObjectData.destinationStarId].GetSceneObject(SceneObject.Types.Gates)[i].position;
                        }
                    }

                    // The scene index is the star id plus one, and Warp later sets SectorID back
                    // to the id, so star 4 loads scene 5 and ends as sector 4. The offset uses
                    // this gate's right axis.
                    WarpSequence.warpCaller.WarpTo(sceneObjectData.destinationStarId + 1, exitPos - transform.right * 319.2f, p.ship, p.transform, -transform.forward);
                }
                else
                {
                    Ship ship = p.ship;
                    // Assumes non-player ships are driven by InputAI; any other input type throws
                    // InvalidCastException here.
                    InputAI input = (InputAI)ship.input;
                    input.fleetData.warping = true;

                    p.ship.shipHealth.onShipDespawn(ship);

                    input.fleetData.fleet.SetInPool(false);
                    ShipPool.instance.SetInPool(p.ship.lvl, p.ship);
                }
            }
        }
    }
}
