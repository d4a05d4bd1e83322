/*
 * Builds a list of key binding rows from Rewired: for the configured player and controller type,
 * it instantiates one row per action element map and fills in the action's name and bound key.
 * AssignTimer is a coroutine that counts down once per second from SecondsToMapKey while
 * assigningNewKey stays true, and clears that flag when the count reaches zero.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Keybindings : MonoBehaviour {
    public ControllerType typeToMap;
    private Player player;
    public int PlayerId;
    public int SecondsToMapKey;
    public Transform keyCodeButton;
    public Transform content;

    public Transform assignKeyWindow;

    public Text assignKeyWindowActionName;
    public Text assignKeyWindowActionTimer;

    private bool assigningNewKey;
    private int TimeToAssign;

    public List<keyButton> buttons = new List<keyButton>();

    private void Start() {
        player = ReInput.players.GetPlayer(PlayerId);

        int actionCount = 0;
        foreach (ControllerMap controllerMap in player.controllers.maps.GetMaps(typeToMap, 0)) {

            foreach (ActionElementMap actionElement in controllerMap.AllMaps) {

                InputAction ac = ReInput.mapping.GetAction(actionElement.actionId);

                Transform button = Instantiate(keyCodeButton, content);
                keyButton kB = new keyButton();
                kB.button = button;
                kB.Initiate();

                // Axis actions have a name for each direction, so the row uses the negative or
                // positive name that matches this element's axis contribution.
                if (ac.type == InputActionType.Axis) {
                    if (actionElement.axisContribution == Pole.Negative) {
                        kB.actionName.text = ac.negativeDescriptiveName;
                    } else {
                        kB.actionName.text = ac.positiveDescriptiveName;
                    }
                } else {
                    kB.actionName.text = ac.descriptiveName;
                }

                kB.actionMapping.text = actionElement.keyCode.ToString();
                actionCount++;

                buttons.Add(kB);
            }
        }
    }

    IEnumerator AssignTimer() {
        TimeToAssign = SecondsToMapKey;
        assignKeyWindowActionTimer.text = "To cancel, wait " + TimeToAssign + " seconds...";
        while (assigningNewKey) {
            yield return new WaitForSeconds(1);
            TimeToAssign--;
            if (TimeToAssign <= 0) {
                assigningNewKey = false;
            }
        }
    }
}

public class keyButton {
    public Text actionName;
    public Text actionMapping;
    public Transform button;

    /// <summary>
    /// Expects the row's first child to hold the action name Text and the second the binding Text.
    /// It must run after button is assigned.
    /// </summary>
    public void Initiate() {
        actionName = button.transform.GetChild(0).GetComponent<Text>();
        actionMapping = button.transform.GetChild(1).GetComponent<Text>();
    }
}
