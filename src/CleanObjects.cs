using UnityEngine;

public class CleanObjects : MonoBehaviour {
	public CleanObjects()
	{
	}

	// Use this for initialization
	void Start()
	{
		GameEvents.AddListner(GameEvents.EventType.onGameReset, DestroyOnReload);
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void OnDestroy()
	{
		// Unsubscribing stops a later reset from calling into this already destroyed object.
		GameEvents.RemoveListner(GameEvents.EventType.onGameReset, DestroyOnReload);
	}

	public void DestroyOnReload()
	{
		Object.Destroy(this.gameObject);
	}
}
