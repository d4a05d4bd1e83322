/*
 * Quest notification whose button makes its quest the tracked quest. The button is disabled while
 * that quest is already tracked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EventTreeSystem;

public class QuestNotification : Notification 
{
    public Button button;
    Quest quest;

    public void TrackQuest()
    {
        Journal.TrackedQuest = quest;
        button.interactable = false;
    }

    public void SetQuestListner(Quest quest)
    {
        
        button.interactable =  !(quest == Journal.TrackedQuest);
        this.quest = quest;
        // Clearing first keeps one TrackQuest listener per button when it is reused.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>{TrackQuest();});
    }

    public void startNotification(Quest quest)
    {
        button.interactable = !(quest == Journal.TrackedQuest);
        this.quest = quest;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>{TrackQuest();});
        startNotification();
    }

}
