/*
 * Starts the Steam client once per run and keeps its host object alive across scene loads, while
 * any later copy deactivates itself. Each frame it runs the client's Update, and the instance that
 * created the client disposes it when destroyed.
 */
using Facepunch.Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SteamStart : MonoBehaviour
{
	private bool toggleInfo = false;
	private bool ownsClient = false;
	/// <summary>
	/// Static, so every instance can see that a client host already exists.
	/// </summary>
	public static bool running = false;

	private ServerList.Request serverRequest;
	private Leaderboard leaderBoard;

	// Use this for initialization
	void Start ()
    {
		if (!running)
		{
			transform.parent = null;
			DontDestroyOnLoad(gameObject);
			running = true;
			ownsClient = true;
		} else
		{
			gameObject.SetActive (false);
			return;
		}

		Config.ForUnity(Application.platform.ToString());
		new Client(794270);

		if (Client.Instance == null)
		{
			Debug.LogError ("Error starting Steam! Is the DLL missing?");
			return;
		}
	}

	void OnDestroy()
	{
		if (ownsClient && Client.Instance != null)
		{
			Client.Instance.Dispose ();
		}
	}

	// Update is called once per frame
	void Update ()
    {
		if (Input.GetKeyDown (KeyCode.F1))
		{
			if (!toggleInfo)
			{
				toggleInfo = true;
			} else {
				toggleInfo = false;
			}
			// The early return skips the client update on the frame F1 is pressed.
			return;
		}

		if (Client.Instance != null) {
			Client.Instance.Update ();
		}
	}
}
