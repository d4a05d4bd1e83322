using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the job list, showing a job's name and reward.
/// </summary>
public class JobBoardToggle : MonoBehaviour
{
	public Text jobName;
	public Text jobReward;
	public Toggle toggle;

	public void Toggle(bool value)
	{
		// SetActive is called only when the state actually changes.
		if(toggle.gameObject.activeSelf != value)
			toggle.gameObject.SetActive(value);
	}

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
