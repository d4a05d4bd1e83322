/*
 * Instantiates itemPrefab at this object's position on a timer, and also whenever P is pressed if
 * spawnOnButton is set. spawnOnce and spawnOnStart limit only the timed spawns, and key presses
 * are never limited. Each spawn also starts updatePath, which waits one second.
 */
using UnityEngine;
using System.Collections;

public class PropSpawner : MonoBehaviour {

    public GameObject itemPrefab;
    public float spawnTime;
    private float currentSpawnTime;
    [SerializeField]
    private bool spawnOnce;
    [SerializeField]
    private bool spawnOnButton;
    private bool hasSpawned;
    [SerializeField]
    private bool spawnOnStart = true;


    // Use this for initialization
    void Start () {
        // With spawnOnStart false, hasSpawned is true from the start, so with spawnOnce set only
        // the P key can spawn.
        hasSpawned = !spawnOnStart;
    }
	
	// Update is called once per frame
	void Update () {
        if (spawnOnButton && Input.GetKeyDown(KeyCode.P))
        {
            SpawnObject();
        }


        currentSpawnTime += Time.deltaTime;
        if (currentSpawnTime > spawnTime)
        {
            if (spawnOnce && hasSpawned) { return; }
            hasSpawned = true;
            SpawnObject();
            currentSpawnTime = 0;
        }
    }

    public void SpawnObject()
    {
        GameObject g = Instantiate(itemPrefab, transform.position, Quaternion.identity) as GameObject;
        StartCoroutine(updatePath(g));
    }

    IEnumerator updatePath(GameObject g)
    {
        yield return new WaitForSeconds(1);
    }
}
