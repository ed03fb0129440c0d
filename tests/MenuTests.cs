/*
 * Menu tests drive the game through the shared GameTest helpers. Each starts a run, clicks buttons
 * or runs commands by name, and advances time with Host.Run. It then asserts on the objects it
 * finds, on saved prefs, and on the SDK stubs' recorded counts, events and shown ad locations.
 * They cover the first-run tutorial, the level grid's locks and refresh, picking a level with its
 * ads, the back key's handler order, the quit popup and the loading canvas kept across scenes.
 */
using System.Linq;
using Tabtale;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// A null result means no LevelText object was found, which the tests read as the grid showing
    /// rather than a level. Unity's bool test on the object is false for destroyed objects as well
    /// as null.
    /// </summary>
    private static string LevelText()
    {
        var text = Find("LevelText");
        return text ? text.GetComponent<Text>().text : null;
    }

    [Fact]
    public void AFirstRunPlaysTheTutorialAndLaterRunsOpenOnTheGrid()
    {
        Start(false);
        Assert.True(PSDKWrapper.Instance.IsPsdkReady);
        Assert.Equal(1, Sdk.AppIsReadyCount);
        Assert.Equal("Level 0", LevelText());
        Assert.NotNull(Object.FindObjectOfType<Tutorial>());
        Assert.Null(Find("MainMenu"));

        // Resetting the host and registering scenes again repeats the constructor's setup, so the
        // second Start is a fresh run. Start's default marks the tutorial done, so this run must
        // open on the grid.
        Host.Reset();
        Scenes.Register();
        Start();
        Assert.Null(LevelText());
        Assert.NotNull(Find("MainMenu"));
        Assert.NotNull(Find("LevelButton(Clone)"));
    }

    [Fact]
    public void TheGridLocksAGroupUntilEnoughLevelsAreDoneAndRefreshesOnReturn()
    {
        // 0b0011 sets bits 0 and 1, so two levels count as done. The requirement row then reads
        // 2/3, short of three, and the third slot stays locked.
        PlayerPrefs.SetInt("Level0", 0b0011);
        Start();
        var content = Find("Content").transform;
        Assert.Equal(new[] { "LevelButton(Clone)", "LevelButton(Clone)", "Requirements(Clone)", "LevelButton(Clone)" },
            Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).name));
        Assert.Equal("2/3", Find("Text").GetComponent<Text>().text);
        Assert.NotNull(Find("Lock"));
        Assert.Equal("Slot1", Find("Completed").transform.parent.name);
        Assert.Null(Find("Completed", 2));
        Assert.Equal(new[] { "1", "2", "3", "4" }, Enumerable.Range(1, 4).Select(n => Find("Number", n).GetComponent<Text>().text));
        Assert.False(Find("Slot1", 3).GetComponent<Button>().IsInteractable());
        // A ScrollRect at 1 is scrolled to the top.
        Assert.Equal(1, Find("Scroll").GetComponent<ScrollRect>().verticalNormalizedPosition);

        // The second DebugToggle unlocks the locked slot. Clicking it again restores the lock, so
        // the refresh below is checked against real progress only.
        Assert.True(Click("DebugToggle", 2));
        Assert.True(Find("Slot1", 3).GetComponent<Button>().IsInteractable());
        Assert.True(Click("DebugToggle", 2));

        // 0b1111 sets four bits, enough to pass 3/3. After the main menu reloads, the grid still
        // has four children, so the rebuilt rows replace the old ones rather than adding to them.
        PlayerPrefs.SetInt("Level0", 0b1111);
        GameManager.Instance.LoadMainMenu();
        Host.Run(0.2f);
        Assert.Equal(4, content.childCount);
        Assert.Equal("3/3", Find("Text").GetComponent<Text>().text);
        Assert.Null(Find("Lock"));
        Assert.True(Find("Slot1", 3).GetComponent<Button>().IsInteractable());
        Assert.Equal(2f / 3, Find("Scroll").GetComponent<ScrollRect>().verticalNormalizedPosition, 3);
    }

    [Fact]
    public void PickingALevelShowsAPreLevelAdThenLoadsItAndAnAdLevelNeedsAVideo()
    {
        Start();
        Assert.True(Click("Slot1"));
        // Root is the loading canvas's root (see the loading canvas test). It shows at once, and
        // the preLevel ad and the level load only after the half-second run.
        Assert.NotNull(Find("Root"));
        Host.Run(0.5f);
        Assert.Equal(new[] { "preLevel" }, Sdk.LocationManager.Shown);
        Assert.Null(Find("Root"));
        Assert.Equal("Level 1", LevelText());
        Assert.Equal("Wood", Find("Background").GetComponent<Image>().sprite.name);
        // The missionID is the scene number, one more than the level number on the label.
        Assert.Equal(("missionStarted", "2"), (Sdk.Analytics.Events.Last().name, Sdk.Analytics.Events.Last().data["missionID"]));

        Assert.True(Click("Back"));
        Host.Run(0.5f);
        // With the debug unlock on, the locked third slot opens only after one rewarded video is
        // shown. The level loads after a further half second.
        Assert.True(Click("DebugToggle", 2));
        Assert.True(Click("Slot1", 3));
        Assert.Equal(1, Sdk.RewardedAds.ShownCount);
        Host.Run(0.5f);
        Assert.Equal("Level 4", LevelText());
    }

    [Fact]
    public void TheBackKeyGoesToTheNewestHandlerFirst()
    {
        Play(2);
        // The rate-us popup registers its back handler after the level's. So the first back closes
        // only the popup, and the second leaves the level for the grid.
        GameManager.Instance.ShowRateUs();
        Commands.Run("back");
        Assert.Null(Find("RateUsPopup"));
        Assert.Equal("Level 1", LevelText());
        Commands.Run("back");
        Host.Run(0.5f);
        Assert.Null(LevelText());
        Assert.NotNull(Find("MainMenu"));
    }

    [Fact]
    public void TheBackKeyDoesNothingInTheTutorial()
    {
        Start(false);
        Commands.Run("back");
        Host.Run(0.5f);
        Assert.Equal("Level 0", LevelText());
    }

    [Fact]
    public void TheQuitPopupShowsClosesAndQuits()
    {
        // Yes only sets Host.QuitRequested, so the test process keeps running.
        Start();
        Assert.True(Click("Quit"));
        Assert.True(Click("No"));
        Assert.Null(Find("QuitPopUp"));
        GameManager.Instance.ShowQuitPopUp();
        Assert.True(Click("Yes"));
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void TheLoadingCanvasIsMadeOnceAndKeptAcrossScenes()
    {
        Play(2);
        LoadingCanvas.Toggle(true);
        // The Root sits under the LoadingCanvas clone. After the main menu load the same object is
        // found again, and at the end exactly one LoadingCanvas exists.
        var root = Find("Root");
        Assert.Equal("LoadingCanvas(Clone)", root.transform.parent.name);
        GameManager.Instance.LoadMainMenu();
        Host.Run(0.5f);
        Assert.Same(root, Find("Root"));
        LoadingCanvas.Toggle(false);
        Assert.Null(Find("Root"));
        Assert.Single(Object.FindObjectsOfType<LoadingCanvas>());
    }
}
