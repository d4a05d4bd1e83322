/*
 * Loads the GameLoader scene additively only once per process, guarded by a static flag, and on
 * every Start hides the editor camera and shows the background camera.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStarter : MonoBehaviour {

    public static bool gameIsLoaded;

    public GameObject editorCam;
    public GameObject backgroundCam;

    void Start()
    {
        if (!gameIsLoaded)
        {
            SceneManager.LoadScene("GameLoader", LoadSceneMode.Additive);
            gameIsLoaded = true;
        }

        editorCam.SetActive(false);
        backgroundCam.SetActive(true);
    }

    void Update()
    {

    }
}
