/*
 * Plays a staged ship explosion: rooms are visited in order, and each one gets a random burst of
 * pooled small, medium or large effects placed near its centre, with random pauses between rooms.
 * An optional final blast then goes off at the ship's origin and pushes nearby rigidbodies away.
 * Every spawned effect is kept in one list so a reset coroutine can detach them, wait six seconds
 * and hand them back to the pool. The room cursor and that list are fields, so a new sequence
 * should only start after the previous reset has cleared them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplosionSequence : MonoBehaviour {
    /// <summary>
    /// Effects spawned by the current sequence. The list is emptied only at the end of Reset, so a
    /// non-empty list means a sequence or its cleanup is still running.
    /// </summary>
    List<FX> explosions = new List<FX>();
    float finalExplosionScale = 0;
    /// <summary>
    /// Next room to explode. It persists across yields and is set back to 0 only in Reset.
    /// </summary>
    int index = 0;
    WaitForSeconds shortTime = new WaitForSeconds(0.1f);
    WaitForSeconds mediumTime = new WaitForSeconds(0.2f);
    WaitForSeconds longTime = new WaitForSeconds(0.3f);
    public int roomCount = 0;
    public float explosionForce = 1f;
    ShipHealth shipH;
    FX current;
    public bool test = false;

    void Start() {
        // The room count is read once here, so rooms added to ShipHealth later are not visited.
        shipH = GetComponentInParent<ShipHealth>();
        roomCount = shipH.roomsHealth.Count;
    }

    void Update() {
        // The test flag only fires when no earlier sequence is still holding effects.
        if (test && explosions.Count == 0) {
            test = false;
            StartCoroutine(Explosion(true));
        }
    }

    public IEnumerator Explosion(bool final) {
        if(shipH.ship.shipSizeX > shipH.ship.shipSizeZ) {
            finalExplosionScale = shipH.ship.shipSizeX;
        } else {
            finalExplosionScale = shipH.ship.shipSizeZ;
        }
        while (index < roomCount) {
            // The roll is split over 0..99: below 30 (30%) gives four small blasts 0.1s apart,
            // 30..79 (50%) gives two medium blasts 0.2s apart, and 80..99 (20%) gives one large
            // blast with no wait.
            int random = Random.Range(0, 100);
            if (random < 30) {
                for (int i = 0; i < 4; i++) {
                    current = ImpactPool.instance.GetFromPool(ImpactPool.ImpactTypes.shipExplosionSmall);
                    current.transform.SetParent(this.transform);
                    // Integer Random.Range excludes its maximum, so the offset is -6..5 on X and
                    // Z, lifted 3 units above the room centre.
                    current.transform.localPosition = shipH.roomsHealth[index].room.CalculateLocalRoomCenter() + new Vector3(Random.Range(-6, 6), 3, Random.Range(-6, 6));
                    explosions.Add(current);
                    yield return shortTime;
                }
            }
            else if (random < 80) {
                for (int i = 0; i < 2; i++) {
                    current = ImpactPool.instance.GetFromPool(ImpactPool.ImpactTypes.shipExplosionMedium);
                    current.transform.SetParent(this.transform);
                    current.transform.localPosition = shipH.roomsHealth[index].room.CalculateLocalRoomCenter() + new Vector3(Random.Range(-6, 6), 3, Random.Range(-6, 6));
                    explosions.Add(current);
                    yield return mediumTime;
                }
            }
            else {
                current = ImpactPool.instance.GetFromPool(ImpactPool.ImpactTypes.shipExplosionLarge);
                current.transform.SetParent(this.transform);
                current.transform.localPosition = shipH.roomsHealth[index].room.CalculateLocalRoomCenter() + new Vector3(Random.Range(-6, 6), 3, Random.Range(-6, 6));
                explosions.Add(current);
            }
            index++;
            // A second roll picks the pause before the next room with the same 30/50/20 split:
            // 0.1s, 0.2s or 0.3s.
            random = Random.Range(0, 100);
            if (random < 30) {
                yield return shortTime;
            }
            else if (random < 80) {
                yield return mediumTime;
            }
            else {
                yield return longTime;
            }
        }

        if (final) {
            current = ImpactPool.instance.GetFromPool(ImpactPool.ImpactTypes.shipExplosionFinal);
            current.transform.SetParent(this.transform);
            current.transform.localPosition = Vector3.zero;
            explosions.Add(current);
            // Only colliders on layer 21 within 200 units are tested, and those sharing this
            // ship's root are skipped.
            Collider[] cols = Physics.OverlapSphere(transform.position, 200.0f, 1 << 21);
            for (int a = 0; a < cols.Length; a++) {
                if (cols[a].transform.root != transform.root) {
                    if (cols[a].attachedRigidbody) {
                        // VelocityChange ignores the target's mass, so the push depends only on
                        // this ship's mass: a mass of 500 gives a 5 units/s kick away from the
                        // blast.
                        cols[a].attachedRigidbody.AddForce((cols[a].transform.position - this.transform.position).normalized * shipH.ship.rigid.mass * 0.01f, ForceMode.VelocityChange);
                    }
                }
            }
            yield return shortTime;
        }
        StartCoroutine(Reset());
    }

    IEnumerator Reset() {
        for (int a = 0; a < explosions.Count; a++) {
            // Detaching lets the effects stay where they are in the world instead of moving with
            // the ship during the six-second wait.
            explosions[a].transform.SetParent(null);
        }
        yield return new WaitForSeconds(6f);
        index = 0;
        for (int a = 0; a < explosions.Count; a++) {
            ImpactPool.instance.SetInPool(explosions[a]);
        }
        explosions.Clear();
    }
}
