/*
 * Fills a panel of reusable rows either with a fleet's ship count per class or with a sector's
 * sensor-visible structures. SetInfoSize creates rows from the prefab on demand and never removes
 * them. Each fill hides every row, then activates and fills the first N rows in order.
 * SetFleetInfo tallies ships into classIndex and writes one row per class that has ships, tinted
 * by the fleet faction's status to the player. SetGenericInfo lists the sector's station objects
 * that show in sensors and are not gates, tinted with the structure colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FleetInfoUI : MonoBehaviour
{
    [System.Serializable]
    public struct Info
    {
        public GameObject root;
        public Image image;
        public Text text;

    }
    public List<Info> infos = new List<Info>();
    public RectTransform root;
    public GameObject prefab;
    /// <summary>
    /// One counter per ShipClassEnum name, indexed by the ship class cast to int; allocated on the
    /// first SetFleetInfo call and reused afterwards.
    /// </summary>
    int[] classIndex;
    public Text fleetName;

    private List<SceneObjectData> objects = new List<SceneObjectData>();
    private List<SceneObjectData> newObjects = new List<SceneObjectData>();

    private int amount;
    private int i;
    private int index;

    /// <summary>
    /// Grows infos until it holds at least value rows and never shrinks it. For example, with 3
    /// rows and value 5, two rows are instantiated; with value 2, nothing happens and the extra row
    /// is left for the caller to hide.
    /// </summary>
    private void SetInfoSize(int value)
    {
        while(infos.Count < value)
        {
            Info info = new Info();

            info.root = Instantiate(prefab, transform) as GameObject;
            // GetComponentInChildren also searches the root itself and returns the first match, so
            // the prefab should hold exactly one Text and one Image.
            info.text = info.root.GetComponentInChildren<Text>();
            info.image = info.root.GetComponentInChildren<Image>();

            infos.Add(info);
        }
    }

    public void SetFleetInfo(Fleet fleet)
    {
        if(classIndex == null)
        {
            // The tally below indexes this array directly, so every ship class value must be below
            // the number of enum names.
            classIndex = new int[System.Enum.GetNames(typeof(ShipClassEnum)).Length];
        }
        
        fleetName.text = fleet.name;

        amount = 0;
        index = 0;

        // The array is reused between calls, so counts from the previous fleet must be cleared
        // first.
        for (i = 0; i < classIndex.Length; i++)
        {
            classIndex[i] = 0;
        }

        for(i = 0; i < fleet.shipStats.Count; i++)
        {
            // Example: ships of class 1, 1 and 3 give classIndex {0,2,0,1,...}.
            classIndex[(int)fleet.shipStats[i].shipClass]++;
        }

        // amount is the number of distinct classes present, so the example above needs 2 rows.
        for(i = 0; i < classIndex.Length; i++)
        {
            if(classIndex[i] > 0)
            {
                amount++;
            }
        }

        SetInfoSize(amount);

        // Hides every row first, so rows left over from an earlier, larger fill do not stay
        // visible.
        for (i = 0; i < infos.Count; i++)
        {
            infos[i].root.SetActive(false);
        }

        // index advances only for classes with ships, so row k shows the k-th present class in
        // enum order. The same i also selects the class name and icon in GameData.shipClasses.
        for (i = 0; i < classIndex.Length; i++)
        {
            if (classIndex[i] > 0)
            {
                infos[index].root.SetActive(true);

                infos[index].text.text = " " + classIndex[i] + " Class " + GameData.shipClasses.shipClasses[i].name + " Vessels";
                infos[index].image.sprite = GameData.shipClasses.classIcons[i];

                // Icon and text both take the team colour for the fleet faction's status as seen
                // by the player.
                infos[index].image.color = GameData.uiColor.GetTeamColor(PlayerData.faction.GetFactionStatus(fleet.faction.factionID));
                infos[index].text.color = GameData.uiColor.GetTeamColor(PlayerData.faction.GetFactionStatus(fleet.faction.factionID));

                index++;
            }
        }
    }

    public void SetGenericInfo(Sector star)
    {
        fleetName.text = "Structures";

        // newObjects is cleared and refilled on each call. objects is replaced by whatever list
        // the sector returns.
        newObjects.Clear();
        objects = star.GetSceneObject(SceneObject.Types.Stations);

        for (int i = 0; i < objects.Count; i++)
        {
            if(objects[i].showInSensors && objects[i].type != SceneObject.Types.Gates)
            {
                newObjects.Add(objects[i]);
            }
        }

        SetInfoSize(newObjects.Count);

        // Uses the field i, while the loops around it declare their own local i.
        for (i = 0; i < infos.Count; i++)
        {
            infos[i].root.SetActive(false);
        }

        for (int i = 0; i < newObjects.Count; i++)
        {
            infos[i].root.SetActive(true);

            infos[i].text.text = " " + newObjects[i].name;
            infos[i].image.sprite = newObjects[i].icon;

            infos[i].image.color = GameData.uiColor.structure;
            infos[i].text.color = GameData.uiColor.structure;

        }
    }
}
