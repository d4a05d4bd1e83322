using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The arcade cabinet's game. InputPlayer writes the stick and fire button into player while the
/// cabinet is in use; the ship moves inside the screen field and fires shots that fly up and
/// vanish at its edge.
/// </summary>
public class ArcadeGame_Main : MonoBehaviour
{
    [System.Serializable]
    public class ArcadePlayer
    {
        public Transform ship;
        public float speed = 5f;
        public bool dead;
        public float hor;
        public float ver;
        public bool fire;
    }

    public ArcadePlayer player = new ArcadePlayer();
    /// <summary>
    /// Half width and half height of the screen field, in the cabinet's local units.
    /// </summary>
    public Vector2 fieldExtents = new Vector2(4, 3);
    public Transform shotPrefab;
    public float shotSpeed = 8f;
    public float fireDelay = 0.25f;

    private List<Transform> shots = new List<Transform>();
    private float fireTimer;

    void Update()
    {
        fireTimer -= Time.deltaTime;

        if (!player.dead)
        {
            Vector3 pos = player.ship.localPosition;
            pos.x = Mathf.Clamp(pos.x + player.hor * player.speed * Time.deltaTime, -fieldExtents.x, fieldExtents.x);
            pos.y = Mathf.Clamp(pos.y + player.ver * player.speed * Time.deltaTime, -fieldExtents.y, fieldExtents.y);
            player.ship.localPosition = pos;

            if (player.fire && fireTimer <= 0)
            {
                fireTimer = fireDelay;
                Transform shot = Instantiate(shotPrefab, player.ship.parent);
                shot.localPosition = pos;
                shots.Add(shot);
            }
        }

        // Walks backwards so removing a shot does not skip the next one.
        for (int i = shots.Count - 1; i >= 0; i--)
        {
            shots[i].localPosition += Vector3.up * shotSpeed * Time.deltaTime;

            if (shots[i].localPosition.y > fieldExtents.y)
            {
                Destroy(shots[i].gameObject);
                shots.RemoveAt(i);
            }
        }
    }
}
