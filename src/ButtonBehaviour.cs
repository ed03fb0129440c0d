using System;
using UnityEngine;
using UnityEngine.UI;
using Tabtale;

/// <summary>
/// One grid button for a pair of levels; the second slot is hidden when a group ends on a single
/// level.
/// </summary>
public class ButtonBehaviour : MonoBehaviour
{
    [Serializable]
    public class LevelSlot
    {
        public Button button;
        public Image illustration;
        public Text number;
        public GameObject completedMark;
    }

    [SerializeField]
    private LevelSlot m_first;
    [SerializeField]
    private LevelSlot m_second;

    public bool levelCompleted { get; private set; }

    private int m_groupIndex;
    private int m_firstScene;
    private LevelData.GroupData.LevelConfig m_firstLevel;
    private LevelData.GroupData.LevelConfig m_secondLevel;

    private void Awake()
    {
        m_first.button.onClick.AddListener(() => LoadLevel(m_firstLevel, m_firstScene));
        m_second.button.onClick.AddListener(() => LoadLevel(m_secondLevel, m_firstScene + 1));
    }

    /// <summary>
    /// LevelManager shows scene n as "Level n-1", so level number k is scene k + 1, and its progress
    /// is bit k of the group's "Level" key.
    /// </summary>
    public void UpdateInfo(bool unlocked, int groupIndex, int levelsBefore, LevelData.GroupData.LevelConfig first, LevelData.GroupData.LevelConfig second)
    {
        m_groupIndex = groupIndex;
        m_firstLevel = first;
        m_secondLevel = second;
        m_firstScene = levelsBefore + 2;

        m_second.button.gameObject.SetActive(second != null);
        bool firstCompleted = UpdateSlot(m_first, first, levelsBefore + 1, unlocked);
        bool secondCompleted = second == null || UpdateSlot(m_second, second, levelsBefore + 2, unlocked);
        levelCompleted = firstCompleted && secondCompleted;
    }

    private bool UpdateSlot(LevelSlot slot, LevelData.GroupData.LevelConfig level, int number, bool unlocked)
    {
        bool completed = GameManager.Instance.IsBitSet(PlayerPrefs.GetInt("Level" + m_groupIndex, 0), number);
        slot.illustration.sprite = level.illustration;
        slot.number.text = number.ToString();
        slot.completedMark.SetActive(completed);
        slot.button.interactable = unlocked;
        return completed;
    }

    /// <summary>
    /// A level marked requiresAd loads only after a rewarded video is watched.
    /// </summary>
    private void LoadLevel(LevelData.GroupData.LevelConfig level, int scene)
    {
        if (!level.requiresAd)
        {
            GameManager.Instance.LoadLevel(m_groupIndex, scene, true);
            return;
        }
        PSDKWrapper.Instance.ShowRV().Done(success =>
        {
            if (success)
                GameManager.Instance.LoadLevel(m_groupIndex, scene, true);
        });
    }
}
