/*
 * An NPC that offers a list of randomly generated jobs. DelaydStart waits until assets are loaded,
 * then shows the visual child according to the data object's Active flag. While update is set,
 * Update copies active state, position and Y rotation from the data object, regenerates jobs on a
 * long timer and drives idle animations. Trigger opens the job board UI with the current list, or
 * switches back to the character UI if the board is already open.
 */
using UnityEngine;
using System.Collections.Generic;
using EventTreeSystem;

public class JobBoard : NPC {
    private float amountOfJobs = 3f;
    public List<Job> jobs = new List<Job>();
    public int minLvl;
    public int MaxLvl = 1;
    private float jobResetTimer;


    /// <summary>
    /// The getter casts npcDataObject, so it throws if that object is not a JobBoardDataObject.
    /// </summary>
    public JobBoardDataObject jobBoardDataObject { get { return (JobBoardDataObject)npcDataObject; } set { npcDataObject = value; } }

    public override System.Collections.IEnumerator DelaydStart()
    {
        yield return new WaitUntil(() => LoadAssets.Loaded);
        // The int overload excludes its maximum, so timer starts at 0 or 1.
        timer = Random.Range(0, 2);

        if (npcVisualObject == null && transform.childCount > 0) {
            npcVisualObject = transform.GetChild(0).gameObject;
        }

        if (npcVisualObject != null) {
            npcVisualObject.SetActive(npcDataObject.Active);
        }
    }

    public void ResetJobs() {
        jobs.Clear();
        for (int i = 0; i < amountOfJobs; i++) {
            // The int Random.Range excludes MaxLvl, so levels run from minLvl - 1 to MaxLvl - 1;
            // with the defaults of 0 and 1 that is -1 or 0.
            jobs.Add(new Job(Random.Range(minLvl - 1, MaxLvl), PlayerData.SectorID));
        }
    }

    public override void Update() {
        if (Application.isPlaying) {
            // for text balloon
            if (!string.IsNullOrEmpty(speech)) {
                if (speechTimer == 0) {
                    WorldPopUp.instance.AddTextBalloon(npcDataObject.persistentID, speech, this.transform);
                }

                speechTimer += Time.deltaTime;

                // The balloon is hidden after 6 seconds, or as soon as update is off. The speech
                // is only cleared at 14 seconds, so no new balloon is added before then.
                if (speechTimer > 6 || !update) {
                    WorldPopUp.instance.RemoveTextBalloon(npcDataObject.persistentID);
                }

                if (speechTimer > 14) {
                    speechTimer = 0;
                    speech = string.Empty;
                }
            }

            // check if player is close to
            if (update) {
                // switch active
                if (npcVisualObject != null && npcVisualObject.activeSelf != npcDataObject.Active) {
                    SetActive(npcDataObject.Active);
                }

                // update pos and rot
                if (transform.position != npcDataObject.Pos) {
                    transform.position = npcDataObject.Pos;
                }

                if (transform.eulerAngles.y != npcDataObject.Rot) {
					rot.y = npcDataObject.Rot;
                    transform.eulerAngles = rot;
                }

                if (npcDataObject.Active) {
                    // jobResetTimer starts at 0, so the first regeneration here happens once
                    // Time.time passes 36000 seconds, and then again every 36000 seconds.
                    if(PlayerData.player != null && Time.time - jobResetTimer > 36000)
                    {
                        jobResetTimer = Time.time;
                        ResetJobs();
                    }

                    // idle animation system
                    if (anim != null) {
                        timer += Time.deltaTime;
                        // Every 2 seconds an index from 0 to 3 is passed to the animator.
                        if (timer > 2) {
                            timer = 0;
                            anim.SetInteger("RandomAnimIndex", Random.Range(0, 4));
                        }

                        DetectPlayer();
                    }
                }
            }
        }
    }

    public override void Trigger(InputObject input) {
        if (input != null) {
            // The cast assumes the triggering input is an InputPlayer.
            inputPlayer = (InputPlayer)input;
            if (inputPlayer.ownedShip) {
                if (input.playerUIManager.currentUI != PlayerUIManager.ActiveUI.JobBoardUI) {
                    input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.JobBoardUI);
					input.playerUIManager.jobBoardUI.SetJobs(jobs);
                    AudioController.instance.PlayVoice(voiceType);
                }
                else {
                    input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
                }
            }
            else {
                Warning.warnPlayer("You do not own a ship (yet)!");
            }
        }
    }
}
