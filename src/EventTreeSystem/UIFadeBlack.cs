/*
 * Fades the screen to black with optional text, then fades it back after a delay. Activate
 * registers OnFadeIn for the fade-to-black game event and starts the fade, and a timer later calls
 * Trigger, which fires eConnection and fades back. OnFadeIn fires onFadeIn and removes itself, and
 * Trigger also removes it.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class UIFadeBlack : EventTreeTrigger
    {
        public ConnectionData eConnection = new TriggerConnection();
        public ConnectionData onFadeIn = new TriggerConnection();
        public float delay;

        public string text;

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public UIFadeBlack()
        {
            name = "UI Fade Black";
        }



        public override void OnLoad()
        {

        }


        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
           
            if (eventTree.readyForTranslation && !string.IsNullOrEmpty(text))
            {
                text = Language.Get("[Fade Text] " + eventTree.persistentID + " " + persistentID, "Events");
            }
            // Registered before the fade starts, so an event raised during Fade is still caught.
            GameEvents.AddListner(GameEvents.EventType.OnFadeToBlack, OnFadeIn);

            PlayerUIManager.playerUIManager.Fade(true, text);

            // Outside play mode no timer is set, so the screen is not faded back from here.
            if (Application.isPlaying)
            {
                // The delay is clamped to 2 to 999 seconds, so 0 becomes 2 and 5 stays 5.
                LoadAssets.instance.DelayTimer(Mathf.Clamp(delay, 2, 999), Trigger);
            }
        }

        void Trigger()
        {
            eventTree.ActiveTrigger(eConnection);

            if (eventTree.readyForTranslation && !string.IsNullOrEmpty(text))
            {
                text = Language.Get("[Fade Text] " + eventTree.persistentID + " " + persistentID, "Events");
            }
            PlayerUIManager.playerUIManager.Fade(false, text);
            GameEvents.RemoveListner(GameEvents.EventType.OnFadeToBlack, OnFadeIn);
        }

        void OnFadeIn()
        {
            eventTree.ActiveTrigger(onFadeIn);
 
            GameEvents.RemoveListner(GameEvents.EventType.OnFadeToBlack, OnFadeIn);
        }

        public override void GetAllConnections()
        {
            connections.Clear();

            eConnection.fromPartIndex = persistentID;
            connections.Add(eConnection);

            onFadeIn.fromPartIndex = persistentID;
            connections.Add(onFadeIn);

        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }


}
