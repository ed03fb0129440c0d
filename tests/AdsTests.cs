/*
 * Drives the game through Host, advancing simulated time with Host.Run or single frames with
 * Host.Frame and clicking objects found by name. The checks then read what the Sdk fakes recorded:
 * rewarded ads shown, analytics events, rate-us shows, interstitial locations, banners and
 * billing. Several tests set a fake's flag first, such as NextAdUnwatched, AdReady, Reachability
 * or an owned item, and then act. The order of setup and calls matters, because each assertion
 * reads state left by the steps before it.
 */
using System.Linq;
using RSG;
using Tabtale;
using Tabtale.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsTests : GameTest
{
    /// <summary>
    /// The hint is absent at 9 seconds and fully shown by 11.5, so in level 4 it appears between
    /// those two times; the final 1.5 seconds let the click's result settle before callers check
    /// it.
    /// </summary>
    private static void WatchHint()
    {
        Play(4);
        Host.Run(9);
        Assert.Null(Find("Hint"));
        Host.Run(2.5f);
        Assert.Equal(1, Find("Hint").GetComponent<CanvasGroup>().alpha);
        Assert.True(Click("Hint"));
        Host.Run(1.5f);
    }

    [Fact]
    public void AWatchedHintVideoLightsTheHintedPinsAndUnlocksSkipLater()
    {
        WatchHint();
        Assert.Equal(1, Sdk.RewardedAds.ShownCount);
        Assert.Null(Find("Hint"));
        // Of pins 1 to 6, exactly pins 2 and 3 must carry a particle system named HintParticles.
        Assert.Equal(new[] { 2, 3 }, Enumerable.Range(1, 6).Where(n => Find("Pin", n).GetComponent<Pin>().GetComponentsInChildren<ParticleSystem>().Any(p => p.name == "HintParticles")));
        // Right after the hint, Skip cannot be clicked; 10.5 seconds later the ad icon is present
        // and Skip is interactable.
        Assert.False(Click("Skip"));
        Host.Run(10.5f);
        Assert.NotNull(Find("AdIcon"));
        Assert.True(Find("Skip").GetComponent<Button>().IsInteractable());
    }

    [Fact]
    public void SkippingAfterAHintCostsAVideoAndAFailedOneLetsSkipBeTriedAgain()
    {
        WatchHint();
        Host.Run(10.5f);
        // The first skip's video is marked unwatched, so Illustration is still absent half a
        // second later and Skip can be clicked again.
        Sdk.RewardedAds.NextAdUnwatched = true;
        Assert.True(Click("Skip"));
        Host.Run(0.5f);
        Assert.Null(Find("Illustration"));
        Assert.True(Click("Skip"));
        Host.Run(3);
        // Three videos in all: the hint, the unwatched skip and the second skip.
        Assert.Equal(3, Sdk.RewardedAds.ShownCount);
        Assert.NotNull(Find("Illustration"));
        // The last analytics event reports the skip with skippedLevel equal to 1.
        Assert.Equal(1, Sdk.Analytics.Events.Last().data["skippedLevel"]);
    }

    [Fact]
    public void OnAndroidTheGamesOwnRateUsPopupShowsOncePerRunUntilNever()
    {
        Start();
        // The platform is switched after Start and before the first request.
        Host.Platform = RuntimePlatform.Android;
        RateUsService.RequestRateUs();
        Assert.True(Click("Rate"));
        Assert.Null(Find("RateUsPopup"));
        Assert.Equal(new[] { true }, Sdk.RateUs.Shows);
        RateUsService.RequestRateUs();
        Assert.Null(Find("RateUsPopup"));

        // Clearing DidSeePopup lets the popup be asked for again. Later leaves it able to come
        // back, Never stops it, and the platform's own rate-us show is recorded only once, from
        // the Rate click.
        RateUsService.DidSeePopup = false;
        RateUsService.RequestRateUs();
        Assert.True(Click("Later"));
        RateUsService.DidSeePopup = false;
        RateUsService.RequestRateUs();
        Assert.True(Click("Never"));
        RateUsService.DidSeePopup = false;
        RateUsService.RequestRateUs();
        Assert.Null(Find("RateUsPopup"));
        Assert.Single(Sdk.RateUs.Shows);
    }

    [Fact]
    public void ElsewhereEveryFifteenthCompletionWithoutAnAdAsksPsdkToRate()
    {
        // (1 << 14) - 1 is 16383, with bits 0 to 13 set; together with the win of level 2 this
        // makes the fifteenth completion the test name speaks of.
        PlayerPrefs.SetInt("Level0", (1 << 14) - 1);
        Play(2);
        PSDKWrapper.SetDebugMode(true);
        Win(2);
        // The request goes to the platform's rate-us with false, and the game's own popup does not
        // open.
        Assert.Equal(new[] { false }, Sdk.RateUs.Shows);
        Assert.Null(Find("RateUsPopup"));
    }

    [Fact]
    public void RestoringPurchasesNeedsBillingAndTheNetworkAndDisablesTheButtonOnSuccess()
    {
        Start();
        // The button is searched for among inactive children too, since it starts hidden; the test
        // turns it on by hand.
        var button = Find("MainMenu").GetComponentInChildren<RestorePurchasesButton>(true).GetComponent<Button>();
        Assert.False(button.gameObject.activeSelf);
        button.gameObject.SetActive(true);
        Assert.True(button.interactable);

        // Without a network the click only logs a message; with a network but nothing owned the
        // button stays interactable, and only after owning noads does it turn off.
        Host.Reachability = NetworkReachability.NotReachable;
        Assert.True(Host.Click(button));
        Assert.Contains("No internet connection", Log.ToString());
        Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(Host.Click(button));
        Host.Run(0.2f);
        Assert.True(button.interactable);

        Sdk.Billing.Own("noads");
        Assert.True(Host.Click(button));
        Host.Run(0.2f);
        Assert.False(button.interactable);
    }

    [Fact]
    public void PsdkWrapperCallsGoThroughTheSdk()
    {
        Start();
        var psdk = PSDKWrapper.Instance;
        bool? watched = null;
        // Done runs when the promise resolves: a ready rewarded ad resolves true only after time
        // passes, while AdReady false resolves false at once.
        psdk.ShowRV().Done(result => watched = result);
        Assert.Null(watched);
        Host.Run(0.1f);
        Assert.True(watched);
        Sdk.RewardedAds.AdReady = false;
        psdk.ShowRV().Done(result => watched = result);
        Assert.False(watched);

        Assert.True(psdk.IsLocationReady(PSDKWrapper.PSDKLocation.fail));
        bool? closed = null;
        psdk.ShowInterstitialInScene().Done(result => closed = result);
        // One frame makes the interstitial visible, and 0.1 seconds closes it with true.
        Host.Frame();
        Assert.True(psdk.IsInterstitialVisible());
        Host.Run(0.1f);
        Assert.True(closed);
        Assert.False(psdk.IsInterstitialVisible());
        // Each call adds its location name in order to LocationManager.Shown, after the inScene
        // show from above.
        foreach (var show in new System.Func<IPromise<bool>>[] { psdk.ShowInterstitialMoreApps, psdk.ShowInterstitialMoreAppsInThisSeries,
            psdk.ShowInterstitialBackToMenu, psdk.ShowInterstitialSceneTransition, psdk.ShowInterstitialReplayLevel, psdk.ShowInterstitialPreLevel,
            psdk.ShowInterstitialPostLevel, psdk.ShowInterstitialFail, psdk.ShowInterstitialRetry })
            show();
        Assert.Equal("inScene moreApps moreAppsInThisSeries backToMainMenu sceneTransitions replayLevel preLevel postLevel fail retry",
            string.Join(" ", Sdk.LocationManager.Shown));
        Assert.Contains("PSDK.LocationManager.ShowLocation: retry", Sdk.CrashMonitoring.BreadCrumbs);

        psdk.ToggleBanners(true);
        // While debug mode is on, banners are hidden, a rewarded ad reports ready and the fail
        // interstitial resolves false at once; turning debug mode off brings the banners back.
        PSDKWrapper.SetDebugMode(true);
        Assert.False(Sdk.Banners.Visible);
        Assert.True(psdk.IsRVReady());
        psdk.ShowInterstitialFail().Done(result => closed = result);
        Assert.False(closed);
        PSDKWrapper.SetDebugMode(false);
        Assert.True(Sdk.Banners.Visible);

        PurchaseResult bought = null;
        // A purchase is in progress at once; for an unowned item it fails after 0.1 seconds, and
        // after Own the same purchase succeeds with the item's id.
        psdk.PurchaseItem("coins").Done(result => bought = result);
        Assert.True(psdk.IsPurchaseInProgress());
        Host.Run(0.1f);
        Assert.False(bought.success || psdk.IsPurchased("coins"));
        Sdk.Billing.Own("coins");
        psdk.PurchaseItem("coins").Done(result => bought = result);
        Host.Run(0.1f);
        Assert.True(bought.success && psdk.IsPurchased("coins"));
        Assert.Equal("coins", bought.id);
        psdk.RequestRestorePurchases().Done(result => bought = result);
        Assert.True(psdk.IsRetoreInProgress());
        Host.Run(0.1f);
        Assert.True(bought.success);

        Sdk.Billing.AddItem("gems", true, "$1.99", "USD", 1.99m);
        // The item's price string, currency, price and consumable flag come back as added; an item
        // without these details gives empty strings, 0 and false.
        Assert.Equal(("$1.99", "USD", 1.99m, true), (psdk.GetLocalizedPriceString("gems"), psdk.GetISOCurrencySymbol("gems"), psdk.GetPriceInLocalCurrency("gems"), psdk.IsConsumable("gems")));
        Assert.Equal(("", "", 0m, false), (psdk.GetLocalizedPriceString("coins"), psdk.GetISOCurrencySymbol("coins"), psdk.GetPriceInLocalCurrency("coins"), psdk.IsConsumable("coins")));
        psdk.ClearTransactions();

        // The request with true records one show; after NeverShow the large satisfaction point
        // answers false.
        psdk.RequestRateUs(true);
        Assert.True(psdk.RequestRateUsLargeSatisfactionPoint());
        psdk.RequestRateUsNeverShow();
        Assert.False(psdk.RequestRateUsLargeSatisfactionPoint());
        Assert.Equal(new[] { true }, Sdk.RateUs.Shows);
        psdk.AddBreadCrumb("crumb");
        Assert.Equal("crumb", Sdk.CrashMonitoring.BreadCrumbs.Last());
    }

    [Fact]
    public void MissionEventsCarryTheirFieldsAndTheLevelsRopes()
    {
        Play(3);
        var started = Sdk.Analytics.Events.Last();
        Assert.Equal("missionStarted", started.name);
        // The missionStarted event names level 3 as both its ID and its name, and marks it as new
        // and not a tutorial.
        Assert.Equal(new object[] { "levels", "3", "3", "new", false },
            new[] { "missionType", "missionID", "missionName", "missionStartedType", "isTutorial" }.Select(k => started.data[k]));
        SendDeltaEvent.LogMissionCompleted("3", 0, 1, 0, 5);
        var completed = Sdk.Analytics.Events.Last().data;
        // The arguments give tryCounter 5, useHint 1 and skippedLevel 0, while numberOfStrings is
        // 2, which no argument passes in.
        Assert.Equal(new object[] { 5, 1, 0, 2 }, new[] { "tryCounter", "useHint", "skippedLevel", "numberOfStrings" }.Select(k => completed[k]));

        // After LoadLevel(0, 2, false) and half a second, the same call for "2" reports
        // numberOfStrings 1.
        GameManager.Instance.LoadLevel(0, 2, false);
        Host.Run(0.5f);
        SendDeltaEvent.LogMissionCompleted("2", 0, 0, 0, 0);
        Assert.Equal(1, Sdk.Analytics.Events.Last().data["numberOfStrings"]);
    }
}
