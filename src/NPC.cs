/*
 * NPC kept in step with its NPCScriptableObject data. Start launches DelaydStart, which waits for
 * LoadAssets.Loaded and sets interactability from the event tree. Update does work only in play
 * mode, despite ExecuteInEditMode. It first times the speech balloon, so the balloon still clears
 * when update is false. It then syncs visibility, position and yaw from the data, cycles idle
 * animations and looks for the player to offer a welcome line.
 */
using UnityEngine;
using System.Collections;
using RootMotion.FinalIK;
using System.Collections.Generic;

[ExecuteInEditMode]
public class NPC : MonoBehaviour 
{
	public enum VoiceType
	{
		Male_1_Happy, Male_1_Neutral, Male_1_Angry, Male_1_Soldier, 
		Male_2_Happy, Male_2_Neutral, Male_2_Angry, Male_2_Soldier, 
		Male_3_Happy, Male_3_Neutral, Male_3_Angry, Male_3_Soldier, 
		Male_4_Happy, Male_4_Neutral, Male_4_Angry, Male_4_Soldier,
		Male_5_Happy, Male_5_Neutral, Male_5_Angry, Male_5_Soldier,
		Male_6_Happy, Male_6_Neutral, Male_6_Angry, Male_6_Soldier,
		Female_1_Happy, Female_1_Neutral, Female_1_Angry, Female_1_Soldier,
		Female_2_Happy, Female_2_Neutral, Female_2_Angry, Female_2_Soldier,
		Female_3_Happy, Female_3_Neutral, Female_3_Angry, Female_3_Soldier,
		Computer_1, Computer_2, No_voice
	}

	[System.NonSerialized]
	public InputPlayer inputPlayer;

    public NPCScriptableObject npcDataObject;

	public Sprite portrait;
	public Animator anim;
	protected float timer;

	public SceneObjectData stationData;
	public StationSceneObject station;

	public bool update = true;
	public float radius = 10;
	public float speechTimer;

	public bool needsReset;
	public bool hasTarget;

	public string speech;
	public List<string> welcomeMessages = new List<string>();
	public bool cameOveride;
	protected GameObject npcVisualObject;

	public VoiceType voiceType;
	protected Vector3 rot;
	Vector3 dir;
	public bool debug;

    public virtual void SetPosition(Vector3 pos, float rot)
	{
		transform.position = pos;
		transform.rotation = Quaternion.Euler(0, rot, 0);
	}

	public virtual void SetActive(bool value)
	{
		// The first child is taken as the visual object; with no children only the data's Active
		// flag changes.
		if (npcVisualObject == null && transform.childCount > 0)
			npcVisualObject = transform.GetChild(0).gameObject;

		if(npcVisualObject != null)
			npcVisualObject.SetActive(value);

        npcDataObject.Active = value;
	}

	public virtual void Start()
	{
		StartCoroutine(DelaydStart());
	}

	public virtual IEnumerator DelaydStart()
	{
		// Wait until data is loaded
		yield return new WaitUntil(() => LoadAssets.Loaded);

		// Random.Range with ints excludes the maximum, so the idle animation timer starts at 0 or
		// 1.
		timer = Random.Range(0, 2);

		// NPCs with an event tree trigger are made interactable and forced active; others keep
		// their stored Active flag but cannot be interacted with.
		if (GameData.eventTreeTriggerSystem.ContainsKey(npcDataObject.persistentID)) {
            npcDataObject.Intractable = true;
            npcDataObject.Active = true;
        } else
        {
            npcDataObject.Intractable = false;
        }

		if (npcVisualObject == null && transform.childCount > 0)
			npcVisualObject = transform.GetChild(0).gameObject;

		if(npcVisualObject != null)
			npcVisualObject.SetActive(npcDataObject.Active);
	}

	public void OnEnable()
	{
		
	}	

	public void OnDisable()
	{
		
	}

	public void OnDestroy()
	{
		
	}

	public virtual void Update()
	{
		if(Application.isPlaying)
		{
			if (!string.IsNullOrEmpty(speech))
			{
				// A zero timer marks a new speech, so the balloon is added once; it shows for 6
				// seconds, then the speech clears at 14 seconds and a new welcome can be picked.
				if(speechTimer == 0)
					WorldPopUp.instance.AddTextBalloon(npcDataObject.persistentID, speech, transform);
				
				speechTimer += Time.deltaTime;
				// With update off the balloon is removed on the same frame, though the timer still
				// runs on to clear the speech.
				if(speechTimer > 6 || !update)
					WorldPopUp.instance.RemoveTextBalloon(npcDataObject.persistentID);

				if(speechTimer > 14)
				{
					speechTimer = 0;
					speech = string.Empty;
				}
			}

			if(!update)
				return;

			if (npcVisualObject != null && npcVisualObject.activeSelf != npcDataObject.Active)
				SetActive(npcDataObject.Active);

			if(transform.position != npcDataObject.Pos)
				transform.position = npcDataObject.Pos;

			// Only yaw comes from the data; rot's x and z stay zero unless a subclass sets them.
			if(transform.eulerAngles.y != npcDataObject.Rot)
			{
				rot.y = npcDataObject.Rot;
				transform.eulerAngles = rot;
			}

			if(!npcDataObject.Active)
				return;

			if(anim != null)
			{
				timer += Time.deltaTime;
				// Every 2 seconds a new RandomAnimIndex from 0 to 3 is picked.
				if(timer > 2)
				{
					timer = 0;
					anim.SetInteger("RandomAnimIndex", Random.Range(0, 4));
				}
			}

			DetectPlayer();
		}
	}

	public void DetectPlayer()
	{
		if (PlayerData.player != null)
		{
			dir = (PlayerData.player.character.transform.position - transform.position).normalized;
			RaycastHit hit = new RaycastHit();

			if(debug)
				Debug.DrawRay(transform.position + (Vector3.up * 1.5f), dir, Color.green);
			
			// The ray starts 1.5 units up and sees the player only if the first thing hit within
			// radius is the character's own transform, so walls block it.
			if (Physics.Raycast(transform.position + (Vector3.up * 1.5f), dir, out hit, radius)) 
			{
				if(debug)
					Debug.Log(hit.transform.name);

				if (hit.transform == PlayerData.player.character.transform)
					hasTarget = true;
				else
					hasTarget = false;

			}
			else
				hasTarget = false;

			// A new welcome line is picked only once the previous speech has been cleared to
			// empty.
			if (speech == string.Empty && hasTarget && npcDataObject.WelcomeMessages.Count > 0) 
			{
				speech = npcDataObject.WelcomeMessages[Random.Range(0, npcDataObject.WelcomeMessages.Count)];
				speechTimer = 0;
			}
		}
	}

	public virtual void Trigger(InputObject input)
    {
        GameData.ActivateTrigger(npcDataObject.persistentID, input);

        AudioController.instance.PlayVoice(voiceType);
	}
}
