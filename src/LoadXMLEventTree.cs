/*
 * Job that deserializes the XML text in data into an EventTree, left in eventTree; SceneObject
 * starts it and polls its Update.
 */
using UnityEngine;

public class LoadXMLEventTree : ThreadedJob
{
	public EventTreeSystem.EventTree eventTree;
	public string data;
	protected override void ThreadFunction()
	{
		eventTree = XmlParser.DeSerializeData<EventTreeSystem.EventTree>(data);
	}
	protected override void OnFinished()
	{
	}
}
