using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PartButtonBuilder : PartButton
{
    public bool isPowerCore;
    public bool isCockPit;
    public int combatSlots;

    public override void SetColor()
    {
        if(amount == 0)
        {
            gameObject.SetActive(false);
            // Unchecking the hidden button means no part with zero left stays selected.
            toggle.isOn = false;
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
