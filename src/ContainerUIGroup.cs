using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header of one container in the inventory and shop lists; its buttons are parented under it.
/// </summary>
public class ContainerUIGroup : MonoBehaviour
{
    public Text titel;
}
