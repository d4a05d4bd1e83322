/*
 * A component wrapper that exposes one PatrolPath: a list of points and a loop flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class PatrolPathClass : MonoBehaviour
{

    public PatrolPath patrolPath = new PatrolPath();

}

public class PatrolPath
{
    public bool loopPatrol;
    public List<Vector3> path = new  List<Vector3>();
}
