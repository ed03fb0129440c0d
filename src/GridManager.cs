/*
 * Builds a scrollable level-select grid from the level configuration and keeps it in step with the
 * player's progress. PopulateList creates a requirements header for every group after the first
 * and one button for each pair of levels, and keeps both in lists. Show builds the grid once, then
 * walks the same groups in the same order and refreshes each stored element by its position.
 * CenterOnCurrentLevel then scrolls so the button before the first incomplete one is centered.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Tabtale;

public class GridManager : MonoBehaviour
{
    [SerializeField]
    private ButtonBehaviour m_levelPrefab = null;
    [SerializeField]
    private RequirementsUpdater m_requirementsPrefab = null;
    [SerializeField]
    private RectTransform m_gridContent;

    /// <summary>
    /// Headers are kept in creation order, so entry i-1 belongs to group i, because the first group
    /// gets none.
    /// </summary>
    private List<RequirementsUpdater> requirementsUpdaters = new List<RequirementsUpdater>();
    private List<ButtonBehaviour> buttonLevels = new List<ButtonBehaviour>();

    public void PopulateList()
    {
        // Groups are sorted by requiredLevels, lowest first, so index i here and in Show names the
        // same group as long as the config does not change.
        var orderedGroups = GameManager.Instance.levelsConfig.AllGroups.OrderBy(x => x.requiredLevels).ToList();

        int mostUnlockedLevel = GameManager.Instance.LevelsCompleted;

        int totalLevelsAdded = 0;
        for (int i = 0; i < orderedGroups.Count; i++)
        {
            var group = orderedGroups[i];

            // Makes sure a stored value exists for each group, defaulting to 0. It is keyed by the
            // sorted index, not by any group identifier.
            if (!PlayerPrefs.HasKey("Level" + i))
                PlayerPrefs.SetInt("Level" + i, 0);

            if(i != 0)
            {
                var requirementsUpdater = Instantiate(m_requirementsPrefab, m_gridContent, false);
                requirementsUpdater.UpdateInfo(group, mostUnlockedLevel);
                requirementsUpdaters.Add(requirementsUpdater);
            }

            // Levels go two per button. A group of 5 levels gives g = 0, 2, 4, that is pairs (0,1)
            // and (2,3) and a single 4, which adds 2+2+1 to totalLevelsAdded.
            for (int g = 0; g <= group.AllLevels.Count - 1; g += 2)
            {
                var isSingle = (g + 1 >= group.AllLevels.Count);
                var buttonLevel = Instantiate(m_levelPrefab, m_gridContent, false);
                // A group counts as unlocked once LevelsCompleted reaches its requiredLevels.
                // totalLevelsAdded passes the running index of this button's first level.
                buttonLevel.UpdateInfo(mostUnlockedLevel >= group.requiredLevels, i, totalLevelsAdded, group.AllLevels[g], isSingle ? null : group.AllLevels[g + 1]);
                buttonLevels.Add(buttonLevel);
                totalLevelsAdded += isSingle ? 1 : 2;
            }
        }
    }

    public IEnumerator CenterOnCurrentLevel()
    {
        // Waits one frame before reading button states and positions.
        yield return null;

        var selectedLevelButton = buttonLevels.FirstOrDefault(l => !l.levelCompleted);
        // If every level is completed, FirstOrDefault yields null, IndexOf returns -1 and the next
        // line clamps the index to 0.
        var buttonIndex = buttonLevels.IndexOf(selectedLevelButton);
        // Steps back one button: a first incomplete button at index 3 centers button 2, and one at
        // index 0 stays at 0.
        selectedLevelButton = buttonLevels[Mathf.Max(buttonIndex - 1, 0)];

        if (selectedLevelButton != null)
            GetComponentInChildren<ScrollRectEnsureVisible>().CenterOnItem(selectedLevelButton.GetComponent<RectTransform>());
    }

    public void Show()
    {
        if (buttonLevels.Count == 0)
            PopulateList();

        var orderedGroups = GameManager.Instance.levelsConfig.AllGroups.OrderBy(x => x.requiredLevels).ToList();

        int mostUnlockedLevel = GameManager.Instance.LevelsCompleted;

        // buttonIndex must advance exactly as PopulateList added buttons, because buttons are
        // looked up by position.
        int buttonIndex = 0;
        int totalLevelsAdded = 0;
        for (int i = 0; i < orderedGroups.Count; i++)
        {
            var group = orderedGroups[i];

            if (i != 0)
                requirementsUpdaters[i - 1].UpdateInfo(group, mostUnlockedLevel);

            for (int g = 0; g <= group.AllLevels.Count - 1; g += 2)
            {
                var isSingle = (g + 1 >= group.AllLevels.Count);
                // Unlike PopulateList, the showAllLevels debug flag can unlock every group here.
                // Show runs this pass right after populating, so the flag applies on the first
                // display too.
                buttonLevels[buttonIndex].UpdateInfo(mostUnlockedLevel >= group.requiredLevels || DebugToggleLevels.showAllLevels, i, totalLevelsAdded, group.AllLevels[g], isSingle ? null : group.AllLevels[g + 1]);
                totalLevelsAdded += isSingle ? 1 : 2;
                buttonIndex++;
            }
        }

        StartCoroutine(CenterOnCurrentLevel());
    }
}
