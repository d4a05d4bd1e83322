/*
 * Recycles impact effects by type: SetInPool parks an FX under this object, far above the scene
 * and disabled, and GetFromPool reuses the oldest parked one or instantiates a fresh copy. The
 * static pool is shared by every instance and outlives scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ImpactPool : MonoBehaviour {

	public static ImpactPool instance;

	public static Dictionary<ImpactTypes, List<FX>> pool = new Dictionary<ImpactTypes, List<FX>>();

    public List<FX> prefabs;

    private FX temp;

	// Use this for initialization
	public void Start () {

        StartCoroutine(DelayedStart());
        DontDestroyOnLoad(gameObject);
    }

    IEnumerator DelayedStart () {
        // Polls once per frame, so instance stays null until assets finish loading.
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }
        instance = this;

    }

    public void SetInPool (FX fx) {

        fx.transform.SetParent(transform);
        fx.transform.position = Vector3.up * 10000;
        fx.enabled = false;

        if (pool.ContainsKey(fx.type)) {
            pool[fx.type].Add(fx);
        }
        else {
            pool.Add(fx.type, new List<FX>() { fx });
        }
    }

    public FX GetFromPool (ImpactTypes type) {

        if (pool.ContainsKey(type) && pool[type].Count > 0) {
            // Takes the oldest entry; RemoveAt(0) shifts the rest forward.
            temp = pool[type][0];
            pool[type].RemoveAt(0);

            temp.transform.SetParent(null);
            temp.enabled = true;

            return temp;
        }
        else {
            return IntantiateImpact(type);
        }  
        
    }

    public FX IntantiateImpact (ImpactTypes type) {

        // Prefabs are indexed by enum value, so their order must match ImpactTypes; for example,
        // RockSmall (6) uses prefabs[6].
        return Instantiate(prefabs[(int)type]);

    }

    public enum ImpactTypes {

        ShieldSmall,
        ShieldMedium,
        Shieldlarge,

        ArmorSmall,
        ArmorMedium,
        ArmorLarge,

        RockSmall,
        RockMedium,
        RockLarge,

        LaserImpact,
        CruiseMissileImpact,
        RailgunImpact,
        FlakImpact,

        shipExplosionSmall,
        shipExplosionMedium,
        shipExplosionLarge,
        shipExplosionFinal

    }

}
