/*
 * Scene-wide singleton that boots the app, holds the skin and level configs, and loads level
 * scenes additively on top of this scene. Start sends a new player to scene 1 of group 0 and
 * everyone else to the main menu grid. Progress lives in PlayerPrefs as one bit mask per group
 * under "Level" plus the group index, which LevelsCompleted counts. m_loadedScene holds the build
 * index of the level scene on top, or 0 when none is loaded.
 */
using UnityEngine;
using Tabtale;
using Tabtale.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public MaterialSkin stringSkins;
    public MaterialSkin boardSkins;
    public PrefabSkin pinSkins;

    public LevelData levelsConfig;

    public EventSystem eventSystem;

    public GameObject mainMenuCanvas, uiRoot;

    /// <summary>
    /// The completed levels: the set bits of every group's "Level" key.
    /// </summary>
    public int LevelsCompleted { 
        // Sums the set bits of each group's mask, so two groups holding 0b101 and 0b1 give 3.
        get {
            int count = 0;
            for (int i = 0; i < levelsConfig.AllGroups.Count; i++)
                count += CountBits(PlayerPrefs.GetInt("Level" + i, 0));
            return count;
        } 
    }

    public GameObject RateUsPopup, QuitPopUp;

    private int m_loadedScene;

    private void Awake()
    {
        Application.targetFrameRate = 60;
        Instance = this;
        Vibrations.InitIphoneHaptic();
        PSDKWrapper.Setup();
    }

    private void Start()
    {
        bool tutorialCompleted = PlayerPrefs.GetInt("Tutorial", 0) != 0;
        if (!tutorialCompleted) {
            LoadLevel(0, 1, false);
        }
        else {
            SetMainMenu();
        }
        PSDKWrapper.AppIsReady();
    }

    private void SetMainMenu() {
        uiRoot.SetActive(true);
        mainMenuCanvas.SetActive(true);
        ShowGrid();
    }

    private void ShowGrid() {
        mainMenuCanvas.GetComponentInChildren<GridManager>(true).Show();
    }

    /// <summary>
    /// Each pass clears the lowest set bit, so the loop runs once per set bit: 11 (0b1011) becomes
    /// 10, then 8, then 0, giving 3.
    /// </summary>
    public int CountBits(int value) {
        int count = 0;
        while (value != 0) {
            count = count + 1;
            value &= value - 1;
        }
        return count;
    }

    public bool IsBitSet(int b, int pos) {
        return (b & (1 << pos)) != 0;
    }

    private bool m_loading;
    /// <summary>
    /// A user-started load shows the loading canvas and the pre-level interstitial first, and only
    /// loads once that callback fires.
    /// </summary>
    public void LoadLevel(int groupIndex, int levelIndex, bool userGenerated) {
        if(userGenerated) {
            LoadingCanvas.Toggle(true);
            PSDKWrapper.Instance.ShowInterstitialPreLevel().Done((result) =>
            {
                LoadLevel(groupIndex, levelIndex);
            });
        }
        else {
            LoadLevel(groupIndex, levelIndex);
        }
    }

    void LoadLevel(int groupIndex, int levelIndex)
    {
        SendDeltaEvent.ResetRopes();
        // A second request while a load is in flight is dropped; the flag clears in the completion
        // callback.
        if (m_loading)
            return;

        m_loading = true;
        if (m_loadedScene != 0)
            SceneManager.UnloadSceneAsync(m_loadedScene);
        LoadingCanvas.Toggle(true);
        SceneManager.LoadSceneAsync(levelIndex, LoadSceneMode.Additive).completed += (operation) =>
        {
            m_loadedScene = levelIndex;
            LoadingCanvas.Toggle(false);
            uiRoot.SetActive(false);
            FindObjectOfType<LevelManager>().InitializeData(groupIndex, levelIndex);
            m_loading = false;
        };
    }

    public void LoadMainMenu()
    {
        if (m_loadedScene != 0)
            SceneManager.UnloadSceneAsync(m_loadedScene).completed += (operation) =>
            {
                SetMainMenu();
            };
        else
        {
            SetMainMenu();
        }
        m_loadedScene = 0;
    }

    public void ShowRateUs()
    {
        this.RateUsPopup.SetActive(true);
    }

    public void ShowQuitPopUp()
    {
        this.QuitPopUp.SetActive(true);
    }
}
