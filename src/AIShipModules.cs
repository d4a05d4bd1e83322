/*
 * Static steering, aiming and weapon-selection helpers for AI ships. SteerShip and
 * SteerPhysicsShip turn a wanted direction into a steer value, a steer direction and a thrust.
 * PredictPosition and the two AimAhead overloads compute lead points for projectiles.
 * GetReadyWeapons scores weapon groups, activates one, writes that group's stats into its ref
 * parameters and returns the side that should face the target. RaycastSweep pushes the ship away
 * from nearby colliders. The BlackList passed in by the caller carries state between calls:
 * GetReadyWeapons adds to it on each call, and its Update must run every frame for benched groups
 * to come back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class AIShipModules  {

    /// <summary>
    /// Returns the dot of targetDir with sideDir, which is in -1..1 for unit vectors. It snaps to
    /// -1 or 1 when the target lies against sideDir rotated -90° about Y; for sideDir = right, that
    /// rotated vector is forward. Example: targetDir (0,0,-1) and sideDir (1,0,0) give a rotated
    /// vector of (0,0,1) and a dot of -1 with it. The raw dot is 0, which is not below zero, so 1
    /// is returned.
    /// </summary>
    public static float SteerShip(Vector3 targetDir, Vector3 sideDir)
    {
        float dst = Vector3.Dot(targetDir, sideDir);
        if (Vector3.Dot(targetDir, Quaternion.Euler(0, -90, 0) * sideDir) < 0)      
        {

            if (dst < 0)
            {
                dst = -1;
            }
            else
            {
                dst = 1;
            }
        }

        return dst;
    }

    /// <summary>
    /// Sets the steer direction to targetDir yawed by rot degrees. Beyond 20° from the nose, thrust
    /// scales linearly from full top speed at 20° down to zero at 180°; 100° gives topSpeed *
    /// 80/160, half speed. Within 20°, thrust keeps its old value. Ships in a transport lane are
    /// left untouched.
    /// </summary>
    public static void SteerPhysicsShip (Vector3 targetDir, float rot, PhysicsShip rigid)
    {
        if (rigid.inTransportLane == true)
            return;
        rigid.steerDir = Quaternion.Euler(new Vector3(0, rot,0)) * targetDir;

        float angle = Vector3.Angle(rigid.steerDir, rigid.transform.forward);
        if (angle > 20)
        {
            rigid.ship.thrust = rigid.ship.stats.topSpeed * (angle - 180) / (-160);
        }
    }

    /// <summary>
    /// First-order lead: the time of flight is the current distance divided by bullet speed, and
    /// the target moves along its current velocity for that long. Example: a target 100 units away,
    /// a bullet at 50/s and a velocity of (10,0,0) give a point 20 units along x from the target.
    /// </summary>
    public static Vector3 PredictPosition(Rigidbody targetRigid, Vector3 position, float bulletSpeed)
    {
        Vector3 _targetPos = targetRigid.position;
        Vector3 _targetVel = targetRigid.velocity;

        float _dist = (_targetPos - position).magnitude;
        return _targetPos + (_dist / bulletSpeed) * _targetVel;
    }

    public static Vector3 AimAhead(Rigidbody gun, Rigidbody target, float muzzleV)
    {
        // A missing target yields the world origin, not the gun position.
        if (target == null)
            return Vector3.zero;

        Vector3 P = target.position - gun.position; // Vector from P1 to P2
        Vector3 V = target.velocity - gun.velocity; // Vector for relative velocity. If we set the reference frame on the bullet, target's speed would be relative to bullet's velocity.
        
        // Solving |P + V t| = muzzleV t for t gives a t² + b t + c = 0 with these coefficients. a
        // is negative when the projectile is faster than the relative target speed.
        float a = Vector3.Dot(V, V) - muzzleV * muzzleV;
        float b = 2f * Vector3.Dot(V, P);
        float c = Vector3.Dot(P, P);
        float d = b * b - 4 * a * c;
        
        // Only a positive discriminant gives a lead; a discriminant of exactly zero also falls
        // through to the unled position.
        if (d > 0f)     
        { // If d is 0, then the bullet is just fast enough to hit the target, but unlikely to hit at all since tiny changes in velocity will cause misses
            // 2c/(√d - b) is the root (-b - √d)/(2a) rewritten without dividing by a. With a < 0
            // and c > 0, √d exceeds |b|, so this t is positive. With a = 0 and a closing target (b
            // < 0), it reduces to the straight-line time -c/b.
            return target.position + (2f * c / (Mathf.Sqrt(d) - b)) * V; // If d is more than 0, then we get the best solution which is the faster velocity
        } 
        else 
            return target.position; // If d is less than 0, then the bullet cannot reach the target
    }

    /// <summary>
    /// Same intercept solution as the Rigidbody overload, for a target given only as a position and
    /// a velocity.
    /// </summary>
    public static Vector3 AimAhead(Rigidbody gun, Vector3 targetP, Vector3 targetV, float muzzleV)
    {
       
        Vector3 P = targetP - gun.position; // Vector from P1 to P2
        Vector3 V = targetV - gun.velocity; // Vector for relative velocity. If we set the reference frame on the bullet, target's speed would be relative to bullet's velocity.

        float a = Vector3.Dot(V, V) - muzzleV * muzzleV;
        float b = 2f * Vector3.Dot(V, P);
        float c = Vector3.Dot(P, P);
        float d = b * b - 4 * a * c;

        if (d > 0f)
        { // If d is 0, then the bullet is just fast enough to hit the target, but unlikely to hit at all since tiny changes in velocity will cause misses
            return targetP + (2f * c / (Mathf.Sqrt(d) - b)) * V; // If d is more than 0, then we get the best solution which is the faster velocity
        }
        else
            return targetP; // If d is less than 0, then the bullet cannot reach the target
    }


    /// <summary>
    /// Picks one weapon group for a target in direction targetDir at the given distance and returns
    /// the side whose ready weapons should face it. The ref outputs come from the chosen group's
    /// first weapon: projectile speed, max AI range as the optimal range, minimal AI range, and
    /// random angle as the aim spread. Needs at least one weapon group, because Max on an empty
    /// list throws.
    /// </summary>
    public static ShipBasic.ShipGunsSide GetReadyWeapons(Ship ship, ref float projectileSpeed,ref float aimAngle, ref float optimalRange, ref float minimalRange, Vector3 targetDir, float distance, ref BlackList blackList)
    {
        // res tallies ready weapons per side in the order Forward, Right, Back, Left, Omni,
        // matching the final switch.
        int[] res = new int[5];
        int[] temp = new int[ship.shipGrid.weaponGroups.Count];
        var side = ShipBasic.ShipGunsSide.Forward;

        float angle = Vector3.Dot(targetDir, ship.transform.right);
        float frontAngle = Vector3.Angle(targetDir, ship.transform.forward);
        // A target within 45° of the nose, including exactly 45° or 135°, stays Forward. Between
        // 45° and 135°, the sign of the dot with right picks Left (zero included) or Right. Beyond
        // 135° is Back.
        if (frontAngle > 45f && frontAngle < 135f)
        {
            if (angle <= 0)
            {
                side = ShipBasic.ShipGunsSide.Left;
            }
            else
            {
                side = ShipBasic.ShipGunsSide.Right;
            }
        }
        else if (frontAngle > 135f)
        {
            side = ShipBasic.ShipGunsSide.Back;
        }



        // Every group is deactivated first, so only the winner ends up active, and blacklisted
        // groups keep a score of zero. Each left, right and mid mount adds 1 when the distance is
        // strictly inside the first weapon's AI range band and the mount is off cooldown (or not
        // overheated, for heat weapons). It adds 2 more when the mount faces the target side; mid
        // counts as facing for Forward targets or Omni-overridden weapons. Example: a target on
        // the Left with the left and mid mounts ready scores 3 + 1 = 4.
        for (int i = 0; i < ship.shipGrid.weaponGroups.Count; i++)
        {
            ship.shipGrid.weaponGroups[i].active = false;
            if (blackList.InBlackList(i) == false)
            {

                if (ship.shipGrid.weaponGroups[i].currentCooldownLeft >= 0f 
                            && distance > ship.shipGrid.weaponGroups[i].weapons[0].minimalAIRange
                            && distance < ship.shipGrid.weaponGroups[i].weapons[0].maxAIRange)
                {
                    if ((ship.shipGrid.weaponGroups[i].leftIsOnCooldown == false && ship.shipGrid.weaponGroups[i].usesHeat == false)
                                    || (ship.shipGrid.weaponGroups[i].leftIsOverheated == false && ship.shipGrid.weaponGroups[i].usesHeat == true))
                    {
                        temp[i]++;
                        if (side == ShipBasic.ShipGunsSide.Left)
                        {
                            temp[i] += 2;
                        }
                    }
                }
                if (ship.shipGrid.weaponGroups[i].currentCooldownRight >= 0f
                            && distance > ship.shipGrid.weaponGroups[i].weapons[0].minimalAIRange
                            && distance < ship.shipGrid.weaponGroups[i].weapons[0].maxAIRange)
                {

                    if ((ship.shipGrid.weaponGroups[i].rightIsOnCooldown == false && ship.shipGrid.weaponGroups[i].usesHeat == false)
                        || (ship.shipGrid.weaponGroups[i].rightIsOverheated == false && ship.shipGrid.weaponGroups[i].usesHeat == true))
                    {
                        temp[i]++;
                        if (side == ShipBasic.ShipGunsSide.Right)
                        {
                            temp[i] += 2;
                        }
                    }

                }
                if (ship.shipGrid.weaponGroups[i].currentCooldownMid >= 0f
                            && distance > ship.shipGrid.weaponGroups[i].weapons[0].minimalAIRange
                            && distance < ship.shipGrid.weaponGroups[i].weapons[0].maxAIRange)
                {

                    if ((ship.shipGrid.weaponGroups[i].midIsOnCooldown == false && ship.shipGrid.weaponGroups[i].usesHeat == false)
                        || (ship.shipGrid.weaponGroups[i].midIsOverheated == false && ship.shipGrid.weaponGroups[i].usesHeat == true))
                    {
                        temp[i]++;
                        if (ship.shipGrid.weaponGroups[i].weapons[0].overideSide == ShipBasic.ShipGunsSide.Omni)
                        {
                            temp[i] += 2;
                        }
                        else if (side == ShipBasic.ShipGunsSide.Forward)
                        {
                            temp[i] += 2;
                        }
                    }

                }
            }
        }
        var list = temp.ToList();
        // IndexOf returns the first maximum, so ties go to the lowest index. If every score is
        // zero, group 0 is chosen even when it is blacklisted.
        int index = list.IndexOf(list.Max());
        // Each selection adds to this group's accumulated use time in the blacklist.
        blackList.Add(index);
        ship.shipGrid.weaponGroups[index].active = true;
        var temp2 = ship.shipGrid.weaponGroups[index];

        projectileSpeed = temp2.weapons[0].projectileSpeed;
        optimalRange = temp2.weapons[0].maxAIRange;
        minimalRange = temp2.weapons[0].minimalAIRange;
        aimAngle = temp2.weapons[0].randomAngle;

        // Only weapons off cooldown in unbroken rooms vote. Each votes for its override side if
        // one is set, otherwise its own side. A vote is worth 3 when that side matches the target
        // side and 1 otherwise; Omni always gets 1. Example: a Left target with two Left weapons
        // and one Forward weapon gives Left 6 and Forward 1.
        for (int i = 0; i < temp2.weapons.Count; i++)
        {
            var weapon = temp2.weapons[i];
            if (weapon.onCooldown == false 
                && weapon.parentRoom.roomHealth.broken== false)
            {
                ShipBasic.ShipGunsSide weaponSide = weapon.side;
                  if (weapon.overideSide != ShipBasic.ShipGunsSide.None)
                {
                    weaponSide = weapon.overideSide;
                }
                switch (weaponSide)
                {
                    case ShipBasic.ShipGunsSide.Forward:
                        if (side == ShipBasic.ShipGunsSide.Forward)
                        {
                            res[0] += 3; break;
                        }
                        else
                        {
                            res[0]++; break;
                        }
                    case ShipBasic.ShipGunsSide.Right:
                        if (side == ShipBasic.ShipGunsSide.Right)
                        {
                            res[1] += 3; break;
                        }
                        else
                        {
                            res[1]++; break;
                        }
                    case ShipBasic.ShipGunsSide.Back:
                        if (side == ShipBasic.ShipGunsSide.Back)
                        {
                            res[2] += 3; break;
                        }
                        else
                        {
                            res[2]++; break;
                        }
                    case ShipBasic.ShipGunsSide.Left:
                        if (side == ShipBasic.ShipGunsSide.Left)
                        {
                            res[3] += 3; break;
                        }
                        else
                        {
                            res[3]++; break;
                        }
                    case ShipBasic.ShipGunsSide.Omni:
                        res[4]++; break;
                    default:
                        break;
                }
            }
        }

        var list2 = res.ToList();
        // Ties resolve in the order Forward, Right, Back, Left, Omni, so a group with no ready
        // weapons returns Forward.
        int max = list2.IndexOf(list2.Max());
        switch (max)
        {
            case 0:
                return ShipBasic.ShipGunsSide.Forward;               
            case 1:
                return ShipBasic.ShipGunsSide.Right;                        
            case 2:
                return ShipBasic.ShipGunsSide.Back;
            case 3:
                return ShipBasic.ShipGunsSide.Left;               
            case 4:
                // For Omni, the aim angle output becomes 360, whatever the weapon's own spread.
                aimAngle = 360;
                return ShipBasic.ShipGunsSide.Omni;
            default:
                break;
        }
        return ShipBasic.ShipGunsSide.None;

    }

    /// <summary>
    /// Finds colliders on layers 21 and 22 around a point a quarter second ahead of the ship. The
    /// search radius is the ship's speed clamped to 100..300. Colliders belonging to this ship or
    /// its physics ship are ignored.
    /// </summary>
    public static void RaycastSweep(Ship ship)
    {
        //decide side
        float weaponRange = Mathf.Clamp(ship.rigid.velocity.magnitude, 100f, 300f);
        var colliders = Physics.OverlapSphere(ship.transform.position + ship.rigid.velocity * 0.25f, weaponRange, (1 << 22) | (1 << 21));
        var rayDir = Vector3.zero;
        var angle = 0f;
        var avoidDir = Vector3.zero;
        var steerSum = Vector3.zero;
        var forward = ship.transform.forward;
        foreach (var c in colliders)
        {
            var colliderPos = c.transform.position;
            // Only the collider's height is flattened to zero; the ship's own height stays in the
            // direction.
            colliderPos.y = 0;
            if (c.transform.root != ship.transform && c.transform.root != ship.physicsShip.transform.root)
            {
                rayDir = (colliderPos - ship.transform.position).normalized;
                // avoidDir sums the directions to every foreign collider in range, whatever its
                // bearing, and later drives side thrust.
                avoidDir += rayDir;
                angle = Vector3.Angle(forward, rayDir.normalized);
                // Only obstacles within 60° of the nose add a steering ray. For a level ship, an
                // obstacle on the left or dead ahead gives a ray that swings from the ship's right
                // (obstacle at 0°) to straight ahead (obstacle at 60°). At 20° the rotation is
                // -120°, about (0.87, 0, 0.5) in ship space. Obstacles on the right get the mirror
                // image toward the left, because Reflect about forward flips only the forward
                // part.
                if (angle < 60)
                {
                    Debug.DrawRay(ship.transform.position, rayDir * weaponRange, Color.red);
                    var rayAngle = -Mathf.Clamp(Vector3.Dot(rayDir, ship.transform.right), -1, 1);
                    if (rayAngle >= 0)
                    {
                        rayDir = Quaternion.Euler(0, -90 - angle * 1.5f, 0) * -forward;
                    }
                    else
                    {
                        rayDir = Vector3.Reflect(Quaternion.Euler(0, 90 - angle * 1.5f, 0) * -forward, forward);
                    }
                    Debug.DrawRay(ship.transform.position, rayDir * weaponRange, Color.cyan);
                    steerSum += rayDir;
                }
            }
        }

        if (avoidDir != Vector3.zero)
        {
            Debug.DrawRay(ship.transform.position, -avoidDir.normalized * 100f, Color.magenta);
            // Side thrust scales with the local x of the direction away from the obstacles.
            // Obstacles straight to the right give -1, full side speed toward local -x.
            ship.sideThrust = ship.stats.sideTopSpeed * ship.transform.InverseTransformDirection(-avoidDir.normalized).x;
        }

        if (steerSum != Vector3.zero)
        {
            ship.physicsShip.steerDir = steerSum.normalized;
            // The reverse check comes second, so when local forward speed is below 1 it overrides
            // the 30% forward thrust set for a blocked path.
            if (!ship.PathClear())
            {
                ship.thrust = ship.stats.topSpeed * 0.3f;
            }
            if (ship.physicsShip.locVel.z < 1f)
            {
                ship.thrust = -ship.stats.topSpeed * 0.3f;
            }
        }
    }

    /// <summary>
    /// Rotates the offset of point from pivot by the given Euler angles. Example: point (1,0,0),
    /// pivot at the origin and angles (0,90,0) give (0,0,-1).
    /// </summary>
    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        var dir = point - pivot;
        dir = Quaternion.Euler(angles) * dir;
        point = dir + pivot;
        return point;
    }

#region used classes 

    /// <summary>
    /// A serializable position and direction pair.
    /// </summary>
    [Serializable]
    public class RaycastSweap
    {
        public Vector3 pos;
        public Vector3 dir;

        public RaycastSweap(Vector3 pos, Vector3 dir)
        {
            this.pos = pos;
            this.dir = dir;
        }

    }

    /// <summary>
    /// Tracks use per index and benches weapon groups used too long. Add accumulates time until it
    /// passes 15 seconds, which puts the index on cooldown. Update then drains the same time each
    /// frame and releases the index once it drops below zero. So a group picked for about 15
    /// seconds of frames is skipped for about 15 seconds.
    /// </summary>
    public class BlackList
    {
        Dictionary<int, Data> data = new Dictionary<int, Data>();

        public void Add(int index)
        {
            if (!data.ContainsKey(index))
            {
                // The first Add only creates the entry with zero time; accumulation starts on the
                // next call.
                data.Add(index, new Data());
            }
            else
            {
                // Calls made during cooldown change nothing. Time is added per call, so it
                // reflects seconds only if Add runs once per frame.
                if (data[index].onCooldown == false)
                {
                    data[index].time += Time.deltaTime;
                    if (data[index].time > 15)
                    {
                        data[index].onCooldown = true;

                    }
                }
            }
        }

        public void Update()
        {
            // Data is a class, so changing its fields inside foreach does not modify the
            // dictionary or break the enumeration.
            foreach (var d in data)
            {
                if (d.Value.onCooldown)
                {
                    d.Value.time -= Time.deltaTime;
                    if (d.Value.time < 0)
                    {
                        // Time is left slightly below zero, and the next accumulation starts from
                        // there.
                        d.Value.onCooldown = false;
                    }
                }
            }
        }

        public bool InBlackList (int index)
        {
            if (data.ContainsKey(index))
            {
                return data[index].onCooldown;

            }
            // Unknown indices are never blacklisted.
            return false;
        }

        public string GetDebug(int index)
        {
            if (data.ContainsKey(index))
            {
                // Gives "True" or "False" from bool.ToString for known indices, and an empty
                // string otherwise.
                return (data[index].onCooldown.ToString());

            }
            return string.Empty;
        }

        public class Data
        {
            public float time;
            public bool onCooldown;
        }
    }
    #endregion

}
