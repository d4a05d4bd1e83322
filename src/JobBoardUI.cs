/*
 * Runs the job board. SetJobs hands in the list of offered jobs, and Update redraws the board
 * every frame from that list, so SetJobs has to run before the first Update. Toggle rows come from
 * a pool that only grows; rows beyond the job count are hidden. Selecting a row fills the detail
 * panel and takes reward icons from the shared icon pool, which are returned when the selection
 * changes or clears. Accept moves the selected job into the player's active jobs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class JobBoardUI : MonoBehaviour
{
  //Scrollbar items
  public GameObject prefab;
  public RectTransform jobsContent;
  List<JobBoardToggle> toggles = new List<JobBoardToggle>();
  public ToggleGroup toggleGroup;
  /// <summary>
  /// The job index the detail panel was last filled for; -1 forces a refill. It is reset on enable,
  /// after Accept and whenever nothing is selected.
  /// </summary>
  int lastID = -1;

  //Job information
	List<EventTreeSystem.Job> jobs;
	public Image jobImage;
	public Text jobName;
	public Text jobDescription;
	public Text jobReward;
	public Text jobLocationSector;
	public Text jobLocationGrid;
	public Button acceptButton;
	public Transform partReward;
	public Transform templateReward;
  public int selectedJob;

  //Rewards
  PartButtonBuilder partIcon;
  TemplateButton templateIcon;

  bool menuIsactive;
  string lastSelectedName;

  //Sets the new jobs
  public void SetJobs(List<EventTreeSystem.Job> jobs)
  {
    this.jobs = null;
    this.jobs = jobs;

    //Change any locked tempaltes reward to parts
    for (int a = 0; a < jobs.Count; a++)
    {
      // A job whose template reward the player already owns gets a new template from the loot
      // table, based on the job's difficulty.
      if(jobs[a].templateReward > 0 && PlayerData.HasTemplate(jobs[a].templateReward))
      {
        jobs[a].templateReward = GameData.lootTable.GetTemplateLoot(1, 300, jobs[a].difficulty);
      }
    }
  }

  //This is called from an button when you accept an quest
  public void Accept()
  {
    // The toggle is turned off first; after the job is removed, the rows move up and the next
    // Update redraws them.
    toggles[selectedJob].toggle.isOn = false;
    jobs[selectedJob].SpawnFleet();
    PlayerData.AddQuest(jobs[selectedJob].quest, jobs[selectedJob].persistentID);
    PlayerData.activeJobs.Add(jobs[selectedJob]);
    jobs.RemoveAt(selectedJob);
    // Setting this to -1 keeps a stale detail panel from being reused for whatever job now sits at
    // that index.
    lastID = -1;
  }

  //This is called from an button when you close an quest
  public void Close()
  {    
    PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
  }

  void OnEnable()
  {
    lastID = -1;
  }

  void Update()
  {
    UpdateJobBoard();
  }

  void UpdateJobBoard()
  {
    //There is to little buttons instantiate new
    while (toggles.Count < jobs.Count)
    {
      // Toggle rows are only ever created here and never destroyed, so the pool stays at its
      // largest size and hides any rows it does not need.
      JobBoardToggle tog = Instantiate(prefab).GetComponent<JobBoardToggle>();

      tog.toggle.transform.SetParent(jobsContent, false);
      tog.toggle.group = toggleGroup;

      toggles.Add(tog);
    }

    bool toggleActive = false;
    for (int a = 0; a < toggles.Count; a++)
    {
      //If they have an mission set active
      if (a < jobs.Count)
      {
        toggles[a].gameObject.SetActive(true);
        // The rank shown is difficulty plus one; for example, difficulty 0 reads "[R: 1]".
        toggles[a].jobName.text = "[R: " + (jobs[a].difficulty + 1) + "] " + jobs[a].quest.Name;
        toggles[a].jobReward.text = jobs[a].reward.ToString();
      }
      else
      {
        toggles[a].gameObject.SetActive(false);
      }

      //Look for if any toggles is active
      if (toggles[a].toggle.isOn && toggles[a].gameObject.activeSelf)
      {
        // Only rows that are on and visible count as selected; if more than one is on, the last
        // one wins.
        selectedJob = a;
        toggleActive = true;
      }
    }

    //An e.g. is active
    if(toggleActive)
    {
      // The panel and icons are rebuilt only when the selection changes, not on every frame.
      if(lastID != selectedJob)
      {
        // The old reward icons go back to the pool before new ones are fetched, so the pool gets
        // its icons back.
        if (partIcon != null)
        {
          PlayerData.player.playerUIManager.partIconPool.SetPart(partIcon);
          partIcon = null;
        }
        if (templateIcon != null)
        {
          PlayerData.player.playerUIManager.partIconPool.SetTemplate(templateIcon);
          templateIcon = null;
        }

        //Active UI
        jobName.text = jobs[selectedJob].quest.Name;
        jobDescription.text = jobs[selectedJob].quest.Discription;
        jobLocationSector.text = GameData.universeData.sectors[jobs[selectedJob].sector].sectorName;
        jobLocationGrid.text = jobs[selectedJob].gridLocation;
        jobReward.text = jobs[selectedJob].reward.ToString();
        acceptButton.interactable = true;
        jobImage.enabled = true;

        // A reward ID of 0 or less means there is no such reward, and no icon is fetched for it.
        if(jobs[selectedJob].partReward > 0)
        {
          partIcon = PlayerData.player.playerUIManager.partIconPool.GetPart(jobs[selectedJob].partReward);

          if(partIcon != null)
          {
            partIcon.transform.SetParent(partReward, false);
            partIcon.amount = 1;
          }
        }
        if(jobs[selectedJob].templateReward > 0)
        {
          templateIcon = PlayerData.player.playerUIManager.partIconPool.GetTemplate(jobs[selectedJob].templateReward);
          if(templateIcon != null)
            templateIcon.transform.SetParent(templateReward, false);
        }
        lastID = selectedJob;
      }
    }
    else
    {
      // With nothing selected, the icons go back to the pool and the panel is blanked, with Accept
      // disabled.
      if (partIcon != null)
      {
        PlayerData.player.playerUIManager.partIconPool.SetPart(partIcon);
        partIcon = null;
      }
      if (templateIcon != null)
      {
        PlayerData.player.playerUIManager.partIconPool.SetTemplate(templateIcon);
        templateIcon = null;
      }

			jobName.text = string.Empty;
			jobDescription.text = string.Empty;
			jobLocationSector.text = string.Empty;
			jobLocationGrid.text = string.Empty;
			jobReward.text = string.Empty;
			acceptButton.interactable = false;
			jobImage.enabled = false;
			lastID = -1;
    }
  }
}
