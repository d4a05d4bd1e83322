/*
 * Tears down the current game and then loads the menu scene or scene "0", or quits the
 * application. One controller is kept in a static instance. DestroyAllObjects removes the player's
 * ship and every root object of the controller's scene, then the callers clear GameData and load a
 * scene in Single mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour
{
    public static MenuController instance;
    public string[] ignoreDestroy;

    void Start()
    {
        // DontDestroyOnLoad only works on root objects, so a nested controller stays in its scene.
        if (transform.root == transform)
        {
            DontDestroyOnLoad(gameObject);
        }
        // The newest controller wins, and an older one's object is destroyed.
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = this;
        }
        else
        {
            instance = this;
        }
    }

    public static void ResetDemo()
    {
        DestroyAllObjects(false);
        GameData.ClearData();
        SceneManager.LoadSceneAsync((0).ToString(), LoadSceneMode.Single);
    }

    public static void ToMainMenu()
    {
        PlayerUIManager.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.None);
        DestroyAllObjects(false);
        GameData.ClearData();
        SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Single);
        
    }

    public static void Quit()
    {
        Application.Quit();
    }

    public static void DestroyAllObjects(bool filterForReset)
    {
        Destroy(PlayerData.player.ownedShip.physicsShip.gameObject);
        Destroy(PlayerData.player.ownedShip.gameObject);
        // When Start has moved the controller out of its scene, this is the scene that holds
        // objects kept across loads.
        Scene scene = instance.gameObject.scene;
        GameObject[] temp = scene.GetRootGameObjects();

        if (filterForReset == true)
        {
            for (int i = 0; i < temp.Length; i++)
            {
                bool destroy = true;
                // Roots named in ignoreDestroy are kept. With an empty list the inner loop never
                // runs, so nothing is kept.
                for (int j = 0; j < instance.ignoreDestroy.Length; j++)
                {
                    if (temp[i] == instance.gameObject || temp[i].name == instance.ignoreDestroy[j] && destroy == true)
                    {
                        destroy = false;
                    }
                }
                if (destroy == true)
                {
                    Destroy(temp[i]);
                }
            }
        }
        else
        {
            Destroy(PlayerData.player.character.gameObject);
            Destroy(CameraController.camPoint.gameObject);
            Destroy(PlayerUIManager.playerUIManager.gameObject);
            for (int i = 0; i < temp.Length; i++)
            {
                Destroy(temp[i]);
            }
        }
    }
}
