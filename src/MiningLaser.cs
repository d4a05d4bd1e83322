/*
 * Holds scene references for a mining laser's turrets, beams, satellites and satellite turrets,
 * plus beam height offsets; its Start and Update are empty, so it has no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiningLaser : MonoBehaviour
{
    public List<GameObject> turrets = new List<GameObject>();
    public List<LineRenderer> beams = new List<LineRenderer>();
    public List<GameObject> sattellites = new List<GameObject>();
    public List<GameObject> sattelliteTurrets = new List<GameObject>();
    [HideInInspector]
    public List<float> satTurretDir = new List<float>{0,0,0,0};

    public float beamStartOffY = 10;
    public float beamEndOffY = 10;


    void Start()
    {

    }


    void Update()
    {
       
    }
}
