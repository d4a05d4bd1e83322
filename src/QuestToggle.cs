/*
 * Journal row for one quest. UpdateStatus picks the status mark, and RemoveQuest calls RemoveJob
 * on active jobs that share the row's questID.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestToggle : MonoBehaviour 
{

	public Sprite completed;
	public Sprite failed;
	public Toggle toggle;
	public Image statusMark;
	public Image tracking;
	public Text label;
	public Button removeButton;

	public int questID;

	public void UpdateStatus( bool completed, bool failed )
	{
		// Failure takes priority over completion. A state whose sprite is unassigned falls
		// through, and with neither shown the mark is hidden.
		if (failed && this.failed != null) 
		{
			statusMark.enabled = true;
			statusMark.sprite = this.failed;
			statusMark.color = GameData.uiColor.failed;
			return;
		}

		if (completed && this.completed != null) 
		{
			statusMark.enabled = true;
			statusMark.sprite = this.completed;
			statusMark.color = GameData.uiColor.completed;
			return;
		}

		statusMark.enabled = false;
	}

	public void RemoveQuest()
	{

		// The loop keeps going after a match instead of returning at the first one.
		for (int i = 0; i < PlayerData.activeJobs.Count; i++)
		{
			if (PlayerData.activeJobs[i].persistentID == questID)
			{
				PlayerData.activeJobs[i].RemoveJob();
			}
		}
	}

}
