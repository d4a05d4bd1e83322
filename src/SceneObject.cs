/*
 * Base component for scene objects such as gates, stations, trade hubs, lanes and waypoints,
 * backed by a SceneObjectData asset. On Start it copies the faction from factionParent into both
 * itself and the data, and if a hail event tree file is set it parses it on a LoadXMLEventTree
 * job. The coroutine waits for the job, then stores the tree on the data and initialises it.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class SceneObject : MonoBehaviour {

	[HideInInspector]
	public Vector3 OrigenPos;
	public SceneObjectData sceneObjectData;
	public enum Types {All,SceneObject,Gates,Stations,TradeHub,TransportLane,Waypoint,AllPathfinder}
	public Sprite ingameIcon;
	public bool CreateUniverseData;
	public bool targetable;
    public bool canBeHailed;
    public TextAsset hailEventTreeFile;
    [HideInInspector]
    public FactionParent factionParent;
    [HideInInspector]
	public FactionInstance faction;
	public bool showInSensors;
	public Texture2D sceneEditorIcon;
	
	[HideInInspector]public bool dragging;
	[HideInInspector]public Rect iconPos;
	public float avoidRadius;
	public Vector3 avoidRadiusCenter;
		
	public Texture2D SceneEditorIcon
	{
		get
		{
			if(sceneEditorIcon == null)
			{
				// Lazily creates a blank 32×32 texture so the getter never returns null.
				sceneEditorIcon = new Texture2D(32,32);
			}
			return sceneEditorIcon;
		}
	}
	
	public virtual void Start () {
        if(hailEventTreeFile != null)
        {
            StartCoroutine(loadEventTree());
        }
        if(factionParent != null)
        {
            faction = factionParent.faction;
            sceneObjectData.faction = factionParent.faction;            
        }
	}

	public virtual void Update () {
	}

    private LoadXMLEventTree job; 
    public IEnumerator loadEventTree()
    {        
        job = new LoadXMLEventTree();
        job.data = hailEventTreeFile.text;
        job.Start();        
        // Resumes once job.Update() returns true.
        yield return new WaitWhile(()=>!job.Update());
        sceneObjectData.eventTree = job.eventTree;
        job.eventTree.InitEventTree();
        job = null;
    }
}
