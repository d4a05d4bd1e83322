/*
 * Base component for placeable objects, plus the ErrorReport type pairing a name with a
 * GameObject. InitData creates a fresh PlaceableData, and UpdateData copies the instance ID,
 * sensor flag, name and world position into it, so InitData must run first or data is null. The
 * virtual hooks let subclasses add behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class ErrorReport
{
	public string name;
	public GameObject gameObject;

	public ErrorReport(string name, GameObject gameObject)
	{
		this.name = name;
		this.gameObject = gameObject;
	}
}

public class Placeable : MonoBehaviour {
	
	public Texture mapIcon;
	public bool showInSensors;
	[HideInInspector]public PlaceableData data;
	
	public virtual void InitData()
	{
		data = new PlaceableData();
	}
	
	public virtual void Start ()
	{
	}
	
	public virtual void Update () 
	{
	}
	
	public virtual bool UpdateObject()	{return true;}
	
	/// <summary>
	/// The base version adds nothing to error.
	/// </summary>
	public virtual void UpdateData(ref List<ErrorReport> error)
	{
		data.id = GetInstanceID();
		data.showInSensors = showInSensors;
		data.name = name;
		data.position = transform.position;
	}

}

[System.Serializable]
public class PlaceableData
{
	public int id;
	public bool showInSensors;
	public string name;
	public Sprite icon;
	public Vector3 position;
	
	public Sprite Icon
	{
		get{return icon;}
		set{
			icon = value;}
	}
}
