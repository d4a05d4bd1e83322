/*
 * Panel for a dead pilot. SetInfo stores the pilot, shows the money amount and shows the fragments
 * group only when keyFragment is true; OnClick loots the stored pilot, so SetInfo must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeadPilotUI : MonoBehaviour
{
    public Text money;
    public Transform fragmentsParent;
    private DeadPilot currentPilot;

    public Color unlocking;
    public Color unlocked;
    public Color locked;
    
    public void SetInfo(DeadPilot currentPilot, int money, bool keyFragment)
    {
        this.currentPilot = currentPilot;
        this.money.text = "Ѥ: " + money;
        fragmentsParent.gameObject.SetActive(keyFragment);
    }

    public void OnClick()
    {
        currentPilot.LootPilot();
    }
}
