using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EventTreeSystem;

/// <summary>
/// Top-down plan of a ship in the UI, one RoomGraphic per room placed by its tiles (grid x to the
/// right, grid z up, so the bow points up). Rooms show live room health; with shipHp set (the ship
/// builder's template stats) they show those stored values instead.
/// </summary>
public class ShipLayout : MonoBehaviour
{
    public ShipBase currentShip;
    public Template.ShipHP shipHp;

    public Button hailButton;
    public Text shipName;
    public Image shipIcon;
    public GameObject hostileIcon;
    public Image hostileBracket;

    /// <summary>
    /// UI units per ship tile.
    /// </summary>
    const float tilePixels = 10f;

    /// <summary>
    /// Pixels per tile in a room sprite; the outer line is 1 pixel wide.
    /// </summary>
    const int spriteTileSize = 8;

    private List<RoomGraphic> roomGraphics = new List<RoomGraphic>();

    struct TileBounds
    {
        public int x, y, width, height;

        public TileBounds(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// Rebuilds the plan for ship; null leaves it empty. The hail button and hostile icon belong
    /// to the target view only, so they are hidden for the player's own ship.
    /// </summary>
    public void GenerateShipUi(ShipBase ship, bool isTarget)
    {
        ClearRooms();
        currentShip = ship;

        if (!isTarget)
        {
            if (hailButton != null)
                hailButton.gameObject.SetActive(false);
            if (hostileIcon != null)
                hostileIcon.SetActive(false);
        }

        Ship shipWithGrid = ship as Ship;
        if (shipWithGrid == null || shipWithGrid.shipGrid == null)
        {
            return;
        }

        ShipGrid grid = shipWithGrid.shipGrid;
        Vector2 gridSize = new Vector2(grid.tiles.GetLength(0), grid.tiles.GetLength(1));

        for (int i = 0; i < grid.rooms.Count; i++)
        {
            Room room = grid.rooms[i];
            if (room.tiles.Count == 0)
            {
                continue;
            }

            if (room.roomSprite == null)
            {
                room.roomSprite = GenerateRoomSprite(room);
            }

            TileBounds area = TileArea(room);
            RoomGraphic graphic = CreateRoomGraphic();
            graphic.image.sprite = room.roomSprite;
            graphic.image.rectTransform.sizeDelta = new Vector2(area.width, area.height) * tilePixels;
            // Rooms are placed relative to the centre of the ship grid.
            graphic.image.rectTransform.anchoredPosition = (new Vector2(area.x + area.width / 2f, area.y + area.height / 2f) - gridSize / 2f) * tilePixels;

            if (shipHp != null && i < shipHp.hpRooms.Count && i < shipHp.maxHpRooms.Count && shipHp.maxHpRooms[i] > 0)
            {
                graphic.hpRatio = Mathf.Clamp01(shipHp.hpRooms[i] / shipHp.maxHpRooms[i]);
            }
            else
            {
                graphic.roomHealth = room.roomHealth;
                if (room.roomHealth != null)
                {
                    room.roomHealth.roomGraphic = graphic;
                }
            }

            roomGraphics.Add(graphic);
        }
    }

    /// <summary>
    /// The room's outline: each tile is a faint square, and a white line runs along every tile side
    /// whose neighbour is not part of the room.
    /// </summary>
    public static Sprite GenerateRoomSprite(Room room)
    {
        TileBounds area = TileArea(room);
        HashSet<(int, int)> cells = new HashSet<(int, int)>();
        for (int i = 0; i < room.tiles.Count; i++)
        {
            cells.Add(((int)room.tiles[i].GridPos.x, (int)room.tiles[i].GridPos.z));
        }

        int width = area.width * spriteTileSize;
        int height = area.height * spriteTileSize;
        Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Point;

        Color fill = new Color(1f, 1f, 1f, 0.35f);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                int cellX = area.x + x / spriteTileSize;
                int cellZ = area.y + y / spriteTileSize;
                int px = x % spriteTileSize;
                int py = y % spriteTileSize;

                if (!cells.Contains((cellX, cellZ)))
                {
                    texture.SetPixel(x, y, Color.clear);
                    continue;
                }

                bool edge = (px == 0 && !cells.Contains((cellX - 1, cellZ)))
                    || (px == spriteTileSize - 1 && !cells.Contains((cellX + 1, cellZ)))
                    || (py == 0 && !cells.Contains((cellX, cellZ - 1)))
                    || (py == spriteTileSize - 1 && !cells.Contains((cellX, cellZ + 1)));

                texture.SetPixel(x, y, edge ? Color.white : fill);
            }
        }

        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Grid cells covered by the room's tiles: x and y are the lowest grid x and z.
    /// </summary>
    static TileBounds TileArea(Room room)
    {
        int minX = int.MaxValue, minZ = int.MaxValue, maxX = int.MinValue, maxZ = int.MinValue;
        for (int i = 0; i < room.tiles.Count; i++)
        {
            int x = (int)room.tiles[i].GridPos.x;
            int z = (int)room.tiles[i].GridPos.z;
            minX = Mathf.Min(minX, x);
            minZ = Mathf.Min(minZ, z);
            maxX = Mathf.Max(maxX, x);
            maxZ = Mathf.Max(maxZ, z);
        }
        return new TileBounds(minX, minZ, maxX - minX + 1, maxZ - minZ + 1);
    }

    RoomGraphic CreateRoomGraphic()
    {
        GameObject go = new GameObject("Room", typeof(RectTransform));
        go.transform.SetParent(transform, false);
        RoomGraphic graphic = go.AddComponent<RoomGraphic>();
        graphic.image = go.AddComponent<Image>();
        return graphic;
    }

    void ClearRooms()
    {
        for (int i = 0; i < roomGraphics.Count; i++)
        {
            Destroy(roomGraphics[i].gameObject);
        }
        roomGraphics.Clear();
    }
}
