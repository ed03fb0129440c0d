/*
 * Runs one loaded level scene: InitializeData, called by GameManager after the scene loads, stores
 * the group and scene index and applies the board skin. Start logs the mission and, from scene 4
 * on, fades in a hint button once a rewarded video is ready. A watched hint starts HintSystem and
 * later offers a skip button. After EndScreen calls LevelCompleted, that skip button becomes a
 * next button that records the level and returns to the menu or, in the tutorial, goes to scene 2.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Tabtale;
using Tabtale.Analytics;

public class LevelManager : MonoBehaviour, TabTale.IBackButtonHandler
{
    [SerializeField]
    private Text _levelTxt;

    [SerializeField]
    private CanvasGroup m_skipButton;

    [SerializeField]
    private CanvasGroup m_hintButton;

    [SerializeField]
    private Image m_background;

    [SerializeField]
    private MeshRenderer m_block;

    [UnityEngine.Serialization.FormerlySerializedAs("_tutorial")]
    public GameObject tutorial;

    [SerializeField]
    private GameObject m_backButton;

    [SerializeField]
    private Image m_blockShadow;

    [SerializeField]
    private Image m_topShadow;

    [SerializeField]
    private Image m_shapeBackground;

    [SerializeField]
    private RectTransform m_illustration;

    bool m_hintClicked;
    bool m_skipClicked;

    int pullCount;

    /// <summary>
    /// Both stay -1 until InitializeData runs; m_levelIdx is a scene build index, not a level
    /// number.
    /// </summary>
    private int m_groupIndex = -1;
    private int m_levelIdx = -1;

    private static System.Action<bool> bu;

    private void Awake()
    {
        m_backButton.SetActive(PlayerPrefs.GetInt("Tutorial", 0) != 0);
    }

    public void InitializeData(int groupIndex, int levelIndex)
    {
        m_groupIndex = groupIndex;
        m_levelIdx = levelIndex;
        var data = GameManager.Instance.boardSkins.GetSkin(PlayerPrefs.GetInt("BoardSkin", 0));
        m_background.sprite = data.background;
        m_block.material = data.material;
        m_topShadow.color = data.topShadow;
        m_shapeBackground.color = m_blockShadow.color = data.shadowColor;
        Color32 col = m_shapeBackground.color;
        col.a = 56;
        m_shapeBackground.color = col;
    }

    private IEnumerator Start()
    {
        SendDeltaEvent.LogMissionStarted(m_levelIdx.ToString());
        // A width over height of at most 0.5 means a tall screen, for example 1080 by 2340 gives
        // about 0.46, which gets the larger camera and resized shadow and illustration.
        if((float)Screen.width / Screen.height <= 0.5f)
        {
            Camera.main.orthographicSize = 4.8f;
            m_blockShadow.rectTransform.anchoredPosition = new Vector2(4.35f, -444f);
            m_blockShadow.rectTransform.sizeDelta = new Vector2(525.1f, 581.9f);
            m_illustration.sizeDelta = Vector2.one * 500;
        }

        // The label is one less than the build index, so scene 3 reads "Level 2".
        _levelTxt.text = "Level " + (m_levelIdx - 1);
        if(GameManager.Instance.LevelsCompleted > 5)
        {
            PSDKWrapper.Instance.ToggleBanners(true);
        }

        if (m_levelIdx < 4) {
            yield break;
        }

        yield return new WaitForSeconds(10);
        yield return new WaitUntil(() => PSDKWrapper.Instance.IsRVReady());
        m_hintButton.gameObject.SetActive(true);
        m_hintButton.interactable = true;
        float t = 0;
        // Alpha climbs by frame time for about a second; the last value set inside the loop stays
        // under 1, so it is set to 1 afterwards.
        while (t < 1)
        {
            m_hintButton.alpha = t;
            t = t + Time.deltaTime;
            yield return null;
        }
        m_hintButton.alpha = 1;
    }

    /// <summary>
    /// Counts consecutive calls with 1; any other value resets it to 0, and the final count goes to
    /// the completion event.
    /// </summary>
    public void UpdatePullCount(int _pullcount)
    {
        if (_pullcount == 1)
            pullCount++;
        else
            pullCount = 0;
    }

    public void LevelCompleted()
    {
        // Stops a pending hint or skip reveal from Start or ShowSkip so neither button comes back
        // after completion.
        StopAllCoroutines();
        m_hintButton.gameObject.SetActive(false);
        m_skipButton.gameObject.SetActive(false);
        m_skipButton.alpha = 0;

        SendDeltaEvent.LogMissionCompleted(m_levelIdx.ToString(), 0, (m_hintClicked ? 1 : 0), (m_skipClicked ? 1 : 0), pullCount);

        // Cleared after logging so that LoadNextLevel takes the plain NextClicked path once the
        // level is done.
        m_hintClicked = m_skipClicked = false;
        StartCoroutine(LevelCompleteCoro());
    }

    public void SkipClicked()
	{
        if(!m_skipClicked)
		{
            m_skipClicked = true;
			LoadNextLevel();
		}
	}

    public void LoadNextLevel()
    {
        // After a hint, skipping costs a rewarded video: success shows the end screen, failure
        // clears m_skipClicked so the button works again.
        if (m_hintClicked)
        {
            PSDKWrapper.Instance.ShowRV().Done((result) =>
            {
                if (result)
                {
                    FindObjectOfType<EndScreen>().ShowEndScreen();
                }
                else
                {
                    m_skipClicked = false;
                }
            });
        }   
        else
        {
            NextClicked();
        }
    }

    private void NextClicked() {
        int levelPassedBitvector = PlayerPrefs.GetInt("Level" + m_groupIndex, 0);
        // Bit m_levelIdx - 1 marks the level, so scene 3 adds 4; checking first keeps a replay
        // from adding the bit twice, which would carry into the next bit.
        if (!GameManager.Instance.IsBitSet(levelPassedBitvector, m_levelIdx - 1))
        {
            levelPassedBitvector += (1 << (m_levelIdx - 1));
            PlayerPrefs.SetInt("Level" + m_groupIndex, levelPassedBitvector);
        }
        // Scene 1 on a first play goes straight to scene 2; any later scene, or a set tutorial
        // flag, marks the tutorial done and returns to the menu after the post-level interstitial.
        if (m_levelIdx >= 2 || PlayerPrefs.GetInt("Tutorial", 0) == 1)
        {
            PlayerPrefs.SetInt("Tutorial", 1);
            LoadingCanvas.Toggle(true);
            PSDKWrapper.Instance.ShowInterstitialPostLevel().Done((result) =>
            {
                LoadingCanvas.Toggle(false);
                GameManager.Instance.LoadMainMenu();
            });
            return;
        }
        GameManager.Instance.LoadLevel(0, 2, true);
    }

    public void LoadPrevLevel()
    {
        GameManager.Instance.LoadMainMenu();
    }

    public void HintClicked()
    {
        // m_hintClicked is set only after a successful video, so a failed video leaves the hint
        // available.
        if (!m_hintClicked)
        {
            PSDKWrapper.Instance.ShowRV().Done(success =>
            {
                if (success) {
                    FindObjectOfType<HintSystem>().StartHints();
                    m_hintClicked = true;
                    StartCoroutine(ShowSkip());
                }
            });
        }
    }

    private IEnumerator ShowSkip()
    {
        m_skipButton.gameObject.SetActive(true);
        m_hintButton.interactable = false;
        float t = 0;
        while (t < 1)
        {
            m_hintButton.alpha = 1 - t;
            t = t + Time.deltaTime;
            yield return null;
        }
        m_hintButton.gameObject.SetActive(false);

        yield return new WaitForSeconds(10);
        yield return new WaitUntil(() => PSDKWrapper.Instance.IsRVReady());
        m_skipButton.transform.GetChild(0).gameObject.SetActive(true);
        m_skipButton.interactable = true;
        t = 0;
        while (t < 1)
        {
            m_skipButton.alpha = t;
            t = t + Time.deltaTime;
            yield return null;
        }
        m_skipButton.alpha = 1;
    }

    private IEnumerator LevelCompleteCoro()
    {
        yield return new WaitForSeconds(1.5f);

        bool interstitialDone = false;
        LoadingCanvas.Toggle(true);
        PSDKWrapper.Instance.ShowLocation(PSDKWrapper.PSDKLocation.achievementWon, false).Done((result) =>
        {
            interstitialDone = true;
            try
            {
                if(!result)
                {
                    // On a false result, rate-us is requested every fifteenth level; the +1 counts
                    // the current level, whose bit NextClicked writes later, so 14 stored levels
                    // make 15.
                    if ((GameManager.Instance.LevelsCompleted + 1) % 15 == 0)
                        RateUsService.RequestRateUs();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        });
        float startTime = Time.time;
        // Waits for the ad callback for at most 3 seconds, so the flow goes on even if it never
        // fires.
        while (!interstitialDone && Time.time - startTime < 3)
        {
            yield return null;
        }
        LoadingCanvas.Toggle(false);

        if (GameManager.Instance.LevelsCompleted + 1 >= 5)
        {
            PSDKWrapper.Instance.ToggleBanners(true);
        }
        m_skipButton.gameObject.SetActive(true);
        m_skipButton.alpha = 0;
        m_skipButton.interactable = true;
        m_skipButton.transform.GetChild(0).gameObject.SetActive(false);
        float t = 0;
        while(t < 1)
		{
            m_skipButton.alpha = t;
            m_hintButton.alpha = 1 - t;
            t = t + Time.deltaTime;
            yield return null;
        }
        m_skipButton.alpha = 1;
    }

    private void OnEnable()
    {
        TabTale.BackButtonService.Register(this);
    }

    private void OnDisable()
    {
        TabTale.BackButtonService.Unregister(this);
    }

    /// <summary>
    /// Returns true when the back press was used; per Awake, the back button is only active once
    /// the tutorial flag is set.
    /// </summary>
    public bool HandleBackButton()
    {
        if(m_backButton.activeInHierarchy)
        {
            LoadPrevLevel();
            return true;
        }

        return false;
    }
}
