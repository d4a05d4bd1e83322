/*
 * Shows the down text when Value is true, otherwise the up text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowToggle : MonoBehaviour
{
  public Text up;
  public Text down;
  
  public void Toggle(bool Value)
  {
    up.enabled = !Value;
    down.enabled = Value;
  }
}
