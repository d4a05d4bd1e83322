/*
 * Job that reads a DataSaveLoad from the file at path through XmlParser; data is set when
 * ThreadFunction finishes, so path must be set first.
 */
using UnityEngine;
using EventTreeSystem;

public class LoadGame : ThreadedJob
{
	public DataSaveLoad data;	
	public string path;
	protected override void ThreadFunction()
	{		
		data = XmlParser.LoadData<DataSaveLoad>(path,false);
	}
	protected override void OnFinished()
	{		
	}	
}
