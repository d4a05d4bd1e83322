using System.Linq;
using UnityEngine.UI;

public static class ToggleGroupExtensions
{
    /// <summary>
    /// The toggle of the group that is switched on, or null when none is.
    /// </summary>
    public static Toggle GetActive(this ToggleGroup group)
    {
        return group.ActiveToggles().FirstOrDefault();
    }
}
