using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One room in a ShipLayout. The image runs from red (broken) to white (full health) and flashes
/// red when the room is hit. With roomHealth set the health is read live; without it hpRatio is
/// shown as it was set.
/// </summary>
public class RoomGraphic : MonoBehaviour
{
    public Image image;
    public RoomHealth roomHealth;
    [Range(0, 1)]
    public float hpRatio = 1;
    /// <summary>
    /// Seconds a full flash takes to fade.
    /// </summary>
    public float flashTime = 0.5f;

    private float flash;

    /// <summary>
    /// Bigger impacts flash harder; even a tiny one gives a visible flash of a quarter.
    /// </summary>
    public void OnHit(float impactScale)
    {
        flash = Mathf.Clamp01(flash + Mathf.Max(impactScale, 0.25f));
    }

    void Update()
    {
        if (roomHealth != null)
        {
            hpRatio = Mathf.Clamp01(roomHealth.hp / roomHealth.maxHP);
        }

        flash = Mathf.Max(0, flash - Time.deltaTime / flashTime);

        image.color = Color.Lerp(Color.Lerp(Color.red, Color.white, hpRatio), Color.red, flash);
    }
}
