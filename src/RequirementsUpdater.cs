using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A group's header in the level grid: completed levels against the group's requirement, and a lock
/// until it is met.
/// </summary>
public class RequirementsUpdater : MonoBehaviour
{
    [SerializeField]
    private Text m_requirementsText;
    [SerializeField]
    private GameObject m_lock;

    public void UpdateInfo(LevelData.GroupData group, int mostUnlockedLevel)
    {
        m_requirementsText.text = Mathf.Min(mostUnlockedLevel, group.requiredLevels) + "/" + group.requiredLevels;
        m_lock.SetActive(mostUnlockedLevel < group.requiredLevels);
    }
}
