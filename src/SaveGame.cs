/*
 * Job that writes data to path as XML through XmlParser; nothing happens when it finishes.
 */
using UnityEngine;
using EventTreeSystem;

public class SaveGame : ThreadedJob
{
	public DataSaveLoad data;
	public string path;
	protected override void ThreadFunction()
	{		
		XmlParser.SaveData<DataSaveLoad>(data,path);
	}
	protected override void OnFinished()
	{
	}
}
