/*
 * Drives the ship template picker. Each frame it finds the toggled template button, fills the info
 * panel with the template's text, icon and hull and room health, and sets the build button's label
 * and state from the player's money and unlock status. OnEnable shows only buttons whose template
 * is unlocked, and OnDisable clears the cached panel ID so the panel refills on the next open. Two
 * helpers draw ship outlines from a ShipGrid: a one-pixel-per-tile silhouette and a
 * twenty-pixel-per-tile room map with walls. Both rotate the tile matrix three times.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Rewired;

public class Templates : MonoBehaviour
{
    public List<RectTransform> groups;
    public GameObject buttonPrefab;
    public List<TemplateButton> templateButtons;
    public ToggleGroup toggleGroup;
    public TemplateInfo templateInfo;
    ShipTemplate template;
    public Button buildTemplate;
    public Text buildTemplateText;
    public bool nonActive;

    /// <summary>
    /// Called from Update every frame, so the panel is refilled only when the selected ID differs
    /// from templateInfo.ID.
    /// </summary>
    public void GetActiveInfo()
    {
        nonActive = true;
        for (int i = 0; i < templateButtons.Count; i++)
        {
            if (templateButtons[i].toggle.isOn == true)
            {
                // A selected button that UpdateInventoryAmount has hidden is switched off, so a
                // locked template cannot stay selected.
                if (templateButtons[i].gameObject.activeSelf == false)
                {
                    templateButtons[i].toggle.isOn = false;
                }
            }
            
            if (templateButtons[i].toggle.isOn == true && templateInfo.ID != templateButtons[i].id)
            {
                template = Assets.shipTemplates[templateButtons[i].id];
                templateInfo.ID = template.ID;
                templateInfo.description.text = template.description;
                templateInfo.titel.text = template.shipName;
                templateInfo.bigIcon.sprite = template.largeIcon;
                templateInfo.info.text = template.info;
                EventTreeSystem.Template tempTemplate = PlayerData.GetTempalte(template.ID);
                // Appends hull and per-room health; with two rooms, lines for Room 0 and Room 1
                // follow the hull line.
                templateInfo.info.text += string.Format("\n\nHull HP: {0}/{1}\n", tempTemplate.shipStats.hpHull, tempTemplate.shipStats.maxHpHull);
                for (int j = 0; j < tempTemplate.shipStats.hpRooms.Count; j++)
                {
                    templateInfo.info.text += string.Format("\n Room {0} HP: {1}/{2}   Broken: {3}", j, tempTemplate.shipStats.hpRooms[j], tempTemplate.shipStats.maxHpRooms[j], tempTemplate.shipStats.brokenRooms[j]);
                }

                if (buildTemplate != null)
                {
                    // The button works when the template is unlocked and either already built or
                    // affordable. For example, with a cost of 500 and 400 money it stays blocked
                    // unless the template is built.
                    buildTemplate.interactable = PlayerData.GetTempalte(template.ID).unlocked && (PlayerData.GetTempalte(template.ID).build || !(PlayerData.Money < template.cost));
                    buildTemplateText.color = Color.white;
                    // Built templates offer selection; unbuilt ones show their price, in red when
                    // the player has less money than the cost.
                    if(PlayerData.GetTempalte(template.ID).build)
                    {
                        buildTemplateText.text = "Select Template";
                    }
                    else
                    {
                        if (PlayerData.Money < template.cost)
                        {
                            buildTemplateText.color = Color.red;
                        }
                        buildTemplateText.text = "Unlock for: " + template.cost;
                    }
                }
            }

            if(templateButtons[i].toggle.isOn == true)
            {
                nonActive = false;
            }
        }

        // No toggle is on, so the panel is cleared and ID -1 marks that nothing is shown.
        if(nonActive == true)
        {
            template = null;
            templateInfo.ID = -1;
            templateInfo.description.text = string.Empty;
            templateInfo.info.text = string.Empty;
            templateInfo.titel.text = string.Empty;
            templateInfo.bigIcon.sprite = null;
        }  
        template = null;  
    }

    private void Start()
    {
    }

    public void OnDisable()
    {
        // Resetting the ID makes GetActiveInfo refill the panel when the picker opens again, even
        // for the same selection.
        templateInfo.ID = -1;
    }

    public void OnEnable()
    {
        UpdateInventoryAmount();
    }

    /// <summary>
    /// Changes only buttons with a matching inventory entry: each takes that entry's unlocked flag,
    /// recolors, and is shown or hidden by it.
    /// </summary>
    public void UpdateInventoryAmount()
    {
        for (int i = 0; i < templateButtons.Count; i++)
        {
            for (int j = 0; j < PlayerData.templatesInventory.Count; j++)
            {
                if (templateButtons[i].id == PlayerData.templatesInventory[j].ID)
                {
                    templateButtons[i].unlocked = PlayerData.templatesInventory[j].unlocked;
                    templateButtons[i].SetColor();
                    templateButtons[i].gameObject.SetActive(templateButtons[i].unlocked);
                }
            }
        }
    }

    private void Update()
    {
        GetActiveInfo();
    }

    public void UpdateInventory()
    {
    }

    Sprite CreateSmallIcon(ShipGrid shipGrid)
    {
        // tiles is indexed [x, y], and a roomNumber above zero counts as part of the ship.
        int width = shipGrid.tiles.GetLength(0);
        int height = shipGrid.tiles.GetLength(1);
        int[,] tiles = new int[width, height];

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tiles[x, y] = shipGrid.tiles[x, y].roomNumber;
            }
        }

        // Three counterclockwise turns equal one clockwise turn, so a grid 3 wide and 2 high comes
        // out 2 wide and 3 high.
        for (int i = 0; i < 3; i++)
        {
            tiles = RotateMatrixCounterClockwise(tiles);
        }

        width = tiles.GetLength(0);
        height = tiles.GetLength(1);
        Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Point;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // One pixel per tile: black for ship tiles and clear elsewhere.
                if (tiles[x, y] > 0)
                {
                    texture.SetPixel(x, y, Color.black);
                }
                else
                {
                    texture.SetPixel(x, y, Color.clear);
                }
            }
        }

        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(width / 2f, height / 2f));
    }

    Sprite CreateBigIcon(ShipGrid shipGrid)
    {
        int width = shipGrid.tiles.GetLength(0);
        int height = shipGrid.tiles.GetLength(1);
        // Each cell records whether it is inside the ship and which of its four sides border a
        // different room.
        roomForSprite[,] tiles = new roomForSprite[width, height];

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tiles[x, y] = new roomForSprite();
                tiles[x, y].inside = shipGrid.tiles[x, y].roomNumber > 0;
                // walls[0] faces x-1, walls[1] faces y-1, walls[2] faces x+1 and walls[3] faces
                // y+1. A side is a wall when the neighbor's roomNumber differs, e.g. room 2 beside
                // room 0 or room 3. Sides outside the grid stay false.
                for (int c = 0; c < 4; c++)
                {
                    switch (c)
                    {
                        case 0:
                            if (shipGrid.TileIsInBounds(x - 1, y) == true)
                            {
                                tiles[x, y].walls[c] = shipGrid.tiles[x, y].roomNumber != shipGrid.tiles[x - 1, y].roomNumber;
                            }
                            break;
                        case 1:
                            if (shipGrid.TileIsInBounds(x, y - 1) == true)
                            {
                                tiles[x, y].walls[c] = shipGrid.tiles[x, y].roomNumber != shipGrid.tiles[x, y - 1].roomNumber;
                            }
                            break;
                        case 2:
                            if (shipGrid.TileIsInBounds(x + 1, y) == true)
                            {
                                tiles[x, y].walls[c] = shipGrid.tiles[x, y].roomNumber != shipGrid.tiles[x + 1, y].roomNumber;
                            }
                            break;
                        case 3:
                            if (shipGrid.TileIsInBounds(x, y + 1) == true)
                            {
                                tiles[x, y].walls[c] = shipGrid.tiles[x, y].roomNumber != shipGrid.tiles[x, y + 1].roomNumber;
                            }
                            break;
                    }
                }
            }
        }

        for (int i = 0; i < 3; i++)
        {
            tiles = RotateMatrixCounterClockwise(tiles);
        }
        width = tiles.GetLength(0);
        height = tiles.GetLength(1);
        // Each tile becomes a 20x20 block. The 0, 1, 18 and 19 cases below assume this size and
        // must change with it.
        int pixelSize = 20;
        Texture2D texture = new Texture2D(width * pixelSize, height * pixelSize, TextureFormat.ARGB32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Point;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int a = 0; a < pixelSize; a++)
                {
                    for(int b = 0; b < pixelSize; b++)
                    {
                        // Later writes win. Each pixel starts clear, the top and bottom rows get a
                        // faint fill for inside tiles, and walls then draw two-pixel white lines
                        // over that. For the tile at x=1, y=0 the block covers pixels 20..39 by
                        // 0..19.
                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.clear);
                        switch(b)
                        {
                            case 0:
                                if (tiles[x, y].inside == true)
                                {
                                    texture.SetPixel(a + x * pixelSize, b + y * pixelSize, new Color(1f, 1f, 1f, .15f));
                                }
                                break;
                            case 19:
                                if (tiles[x, y].inside == true)
                                {
                                    texture.SetPixel(a + x * pixelSize, b + y * pixelSize, new Color(1f, 1f, 1f, .15f));
                                }
                                break;
                        }
                        switch (a)
                        {
                            // Columns 0 and 1 draw the walls[0] side and columns 18 and 19 the
                            // walls[2] side. Where there is no wall, the outer columns of inside
                            // tiles get the faint fill instead.
                            case 0:
                                {
                                    if(tiles[x,y].walls[0] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                    else if (tiles[x, y].inside == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, new Color(1f, 1f, 1f, .15f));
                                    }
                                }   
                                break;
                            case 1:
                                {
                                    if (tiles[x, y].walls[0] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                }
                                break;
                            case 18:
                                {
                                    if (tiles[x, y].walls[2] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                }
                                break;
                            case 19:
                                {
                                    if (tiles[x, y].walls[2] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                    else if (tiles[x, y].inside == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, new Color(1f, 1f, 1f, .15f));
                                    }
                                }
                                break;
                        }
                        // Rows 0 and 1 draw the walls[1] side and rows 18 and 19 the walls[3]
                        // side.
                        switch (b)
                        {
                            case 0:
                                {
                                    if (tiles[x, y].walls[1] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                }
                                break;
                            case 1:
                                {
                                    if (tiles[x, y].walls[1] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                }
                                break;
                            case 18:
                                {
                                    if (tiles[x, y].walls[3] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                }
                                break;
                            case 19:
                                {
                                    if (tiles[x, y].walls[3] == true)
                                    {
                                        texture.SetPixel(a + x * pixelSize, b + y * pixelSize, Color.white);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, width * pixelSize, height * pixelSize), new Vector2(width * pixelSize / 2f, height * pixelSize / 2f));
    }

    /// <summary>
    /// Moves each cell from (x, y) to (height-1-y, x) in a new matrix with the dimensions swapped.
    /// For example, in a 3x2 matrix the cell at (2, 0) goes to (1, 2).
    /// </summary>
    roomForSprite[,] RotateMatrixCounterClockwise(roomForSprite[,] oldMatrix)
    {
        roomForSprite[,] newMatrix = new roomForSprite[oldMatrix.GetLength(1), oldMatrix.GetLength(0)];
        int newColumn, newRow = 0;
        for (int oldColumn = oldMatrix.GetLength(1) - 1; oldColumn >= 0; oldColumn--)
        {
            newColumn = 0;
            for (int oldRow = 0; oldRow < oldMatrix.GetLength(0); oldRow++)
            {
                newMatrix[newRow, newColumn] = oldMatrix[oldRow, oldColumn];
                newColumn++;
            }
            newRow++;
        }

        // The cell objects are moved, not copied, so each walls list is turned once here. [w0, w1,
        // w2, w3] becomes [w3, w0, w1, w2], which keeps each flag on the side that now faces the
        // same neighbor.
        for (int x = 0; x < newMatrix.GetLength(0); x++)
        {
            for (int y = 0; y < newMatrix.GetLength(1); y++)
            {
                newMatrix[x, y].walls.Insert(0, newMatrix[x, y].walls[3]);
                newMatrix[x, y].walls.RemoveAt(4);
            }
        }
        return newMatrix;
    }

    /// <summary>
    /// Uses the same cell mapping as the overload above, for plain integers.
    /// </summary>
    int[,] RotateMatrixCounterClockwise(int[,] oldMatrix)
    {
        int[,] newMatrix = new int[oldMatrix.GetLength(1), oldMatrix.GetLength(0)];
        int newColumn, newRow = 0;
        for (int oldColumn = oldMatrix.GetLength(1) - 1; oldColumn >= 0; oldColumn--)
        {
            newColumn = 0;
            for (int oldRow = 0; oldRow < oldMatrix.GetLength(0); oldRow++)
            {
                newMatrix[newRow, newColumn] = oldMatrix[oldRow, oldColumn];
                newColumn++;
            }
            newRow++;
        }
        return newMatrix;
    }

    /// <summary>
    /// Per-tile drawing data; walls always holds four flags, all false until set.
    /// </summary>
    private class roomForSprite
    {
        public bool inside;
        public List<bool> walls;

        public roomForSprite()
        {
            List<bool> temp = new List<bool>();
            temp.Add(false);
            temp.Add(false);
            temp.Add(false);
            temp.Add(false);
            walls = temp;
        }
    }
}
