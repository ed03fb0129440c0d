using UnityEngine;

/// <summary>
/// Debug control that unlocks every level in the grid.
/// </summary>
public class DebugToggleLevels : MonoBehaviour
{
    public static bool showAllLevels;

    public void ToggleLevels()
    {
        showAllLevels = !showAllLevels;
        FindObjectOfType<GridManager>().Show();
    }
}
