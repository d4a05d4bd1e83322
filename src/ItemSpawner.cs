/*
 * Instantiates itemPrefab at this object's position whenever the accumulated time exceeds
 * spawnTime. With spawnOnce set, the component disables itself on its first spawn, which stops
 * further Update calls.
 */
using UnityEngine;

public class ItemSpawner : MonoBehaviour {

    public GameObject itemPrefab;
    public float spawnTime;
    private float currentSpawnTime;
    public bool spawnOnce;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        currentSpawnTime += Time.deltaTime;
        if (currentSpawnTime > spawnTime)
        {
            if (spawnOnce)
            {
                enabled = false;
            }
            currentSpawnTime = 0;
            // Disabling the component above does not cancel this spawn, because the current Update
            // call still runs to its end.
            Instantiate(itemPrefab, transform.position, Quaternion.identity);
        }
    }
}
