/*
 * These tests check smaller parts on their own: the vibration wrappers as recorded in
 * MMVibrationManager.Pulses, the FPS counter, skin choice, the promise timer, the enumerable
 * helpers, the subscription wrapper and AppsFlyer stub, and the bit helpers. Some tests start a
 * run first; others build the object directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.NiceVibrations;
using RSG;
using RSG.Promises;
using TabTale.Plugins.PSDK;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class PartsTests : GameTest
{
    [Fact]
    public void VibrationsPulseWhileVibrateIsOnAndInitialiseOnlyOnIphone()
    {
        // The seven wrappers must map, in order, to the seven haptic types asserted below.
        var pulses = new Action[] { Vibrations.LightVibration, Vibrations.MediumVibration, Vibrations.HeavyVibration,
            Vibrations.FailureVibration, Vibrations.SelectionVibration, Vibrations.SuccessVibration, Vibrations.WarningVibration };
        foreach (var pulse in pulses)
            pulse();
        Assert.Equal(new[] { HapticTypes.LightImpact, HapticTypes.MediumImpact, HapticTypes.HeavyImpact, HapticTypes.Failure,
            HapticTypes.Selection, HapticTypes.Success, HapticTypes.Warning }, MMVibrationManager.Pulses);
        // With Enabled off, every wrapper is silent and the count stays at the seven from the
        // first pass.
        Vibrations.Enabled = false;
        foreach (var pulse in pulses)
            pulse();
        Assert.Equal(7, MMVibrationManager.Pulses.Count);

        // The count is read as a baseline, because the constructor clears Pulses but not this
        // counter.
        int initialised = MMVibrationManager.iOSInitializeCount;
        Vibrations.InitIphoneHaptic();
        Assert.Equal(initialised, MMVibrationManager.iOSInitializeCount);
        // Only the IPhonePlayer platform makes InitIphoneHaptic raise the count, by exactly one.
        Host.Platform = RuntimePlatform.IPhonePlayer;
        Vibrations.InitIphoneHaptic();
        Assert.Equal(initialised + 1, MMVibrationManager.iOSInitializeCount);
    }

    [Fact]
    public void TheFpsCounterShowsTheAverageColouredByTheCurrentFrame()
    {
        Start();
        var label = Find("FPS").GetComponent<TextMeshProUGUI>();
        // One second at the default frame time shows an average of 60 in yellow. A single 0.1 s
        // frame (10 fps) pulls the average down to 55 and turns it red. A 0.01 s frame (100 fps)
        // turns it green, so the colour follows the current frame while the text shows the
        // average.
        Host.Run(1);
        Assert.Equal(("60", Color.yellow), (label.text, label.color));
        Host.FrameTime = 0.1f;
        Host.Frame();
        Assert.Equal(("55", Color.red), (label.text, label.color));
        Host.FrameTime = 0.01f;
        Host.Frame();
        Assert.Equal(Color.green, label.color);
    }

    [Fact]
    public void SkinsComeFromTheirSavedIndicesOrAtRandom()
    {
        // Saved index 1 picks the Stone board (background sprite and board material) and the green
        // string. No pin index is saved.
        PlayerPrefs.SetInt("BoardSkin", 1);
        PlayerPrefs.SetInt("StringSkin", 1);
        Play(2);
        Assert.Equal("Stone", Find("Background").GetComponent<Image>().sprite.name);
        Assert.Equal("Board Stone", GameObject.Find("Level").GetComponent<MeshRenderer>().material.name);
        Assert.Equal("String Green", Rope().LineRenderer.material.name);
        var pin = Find("Pin");
        Assert.Equal("PinModel(Clone)", pin.GetComponentInChildren<MeshRenderer>().transform.parent.name);
        Assert.Equal(Color.white, pin.GetComponentsInChildren<ParticleSystem>().Single().main.startColor);

        var boards = GameManager.Instance.boardSkins;
        // An index of -1 stands for no saved choice. For boards the result is only checked to be
        // one of the skins; for pins it must be the first skin's prefab.
        Assert.Contains(boards.GetSkin(-1).background, boards.Skins.Select(skin => skin.background));
        Assert.Equal(GameManager.Instance.pinSkins.Skins[0].prefab, GameManager.Instance.pinSkins.GetSkin(-1).prefab);
    }

    [Fact]
    public void PromiseTimersSettleOnUpdateAndAThrowingPredicateRejects()
    {
        var timer = new PromiseTimer();
        var waited = (Promise)timer.WaitFor(1);
        var whileTrue = (Promise)timer.WaitWhile(time => time.elapsedTime < 0.5f);
        var throwing = (Promise)timer.WaitUntil(time => throw new InvalidOperationException());
        // After 0.6 s, the WaitWhile predicate (elapsed < 0.5) is false, so that promise resolves.
        // WaitFor(1) stays pending, and the throwing predicate rejects its promise instead of
        // letting the exception escape. A further 0.5 s brings the total to 1.1 s, which resolves
        // WaitFor(1).
        timer.Update(0.6f);
        Assert.Equal((PromiseState.Pending, PromiseState.Resolved, PromiseState.Rejected), (waited.CurState, whileTrue.CurState, throwing.CurState));
        timer.Update(0.5f);
        Assert.Equal(PromiseState.Resolved, waited.CurState);
    }

    [Fact]
    public void EnumerableHelpersVisitEachItem()
    {
        var seen = new List<string>();
        new[] { "a", "b" }.Each(item => seen.Add(item));
        // The indexed overload passes a zero-based index, giving c0 and d1.
        new[] { "c", "d" }.Each((item, index) => seen.Add(item + index));
        // LazyEach does nothing until enumerated. So "e" is missing from seen at the first assert
        // and appears only after ToArray.
        var lazy = new[] { "e" }.LazyEach(item => seen.Add(item));
        Assert.Equal(new[] { "a", "b", "c0", "d1" }, seen);
        Assert.Equal(new[] { "e" }, lazy.ToArray());
        Assert.Equal("e", seen.Last());
        Assert.Empty(EnumerableExt.Empty<int>());
    }

    [Fact]
    public void TheSubscriptionWrapperMapsValuesAndStatuses()
    {
        // The purchase was 10 days ago with a 30-day period. So expiry is 30 days after purchase,
        // and about 20 days remain; the 19.9 to 20.1 range allows for clock drift during the test.
        var bought = DateTime.Now.AddDays(-10);
        var info = new SubscriptionItemInfoWrapper(new SubscriptionInfo("vip", bought, TimeSpan.FromDays(30), null, TimeSpan.FromDays(3)));
        Assert.Equal(("vip", bought, bought.AddDays(30)), (info.getProductId(), info.getPurchaseDate(), info.getExpireDate()));
        Assert.Equal(TimeSpan.FromDays(30), info.getSubscriptionPeriod());
        Assert.InRange(info.getRemainingTime().TotalDays, 19.9, 20.1);
        Assert.Equal(new[] { SubscriptionItemInfoResult.True, SubscriptionItemInfoResult.False, SubscriptionItemInfoResult.False,
                SubscriptionItemInfoResult.True, SubscriptionItemInfoResult.False, SubscriptionItemInfoResult.Unsupported },
            new[] { info.isSubscribed(), info.isExpired(), info.isCancelled(), info.isAutoRenewing(), info.isFreeTrial(), info.isIntroductoryPricePeriod() });

        // The stub returns itself as its implementation. Its purchase and start calls must record
        // no analytics events.
        var appsFlyer = new AppsFlyerStub();
        Assert.Same(appsFlyer, appsFlyer.GetImplementation());
        appsFlyer.ReportPurchase("1.99", "USD");
        appsFlyer.psdkStartedEvent();
        Assert.Empty(Sdk.Analytics.Events);
    }

    [Fact]
    public void BitHelpersCountAndTestBits()
    {
        Start();
        var game = GameManager.Instance;
        // 0b1011 has three set bits. -1 has all 32 bits set in two's complement, and 0 has none.
        Assert.Equal((3, 32, 0), (game.CountBits(0b1011), game.CountBits(-1), game.CountBits(0)));
        // 4 is 0b100, so index 2 is set and index 1 is not. Bit 32 of 1 reads as set, which
        // matches C# taking an int shift count modulo 32.
        Assert.Equal((true, false, true), (game.IsBitSet(4, 2), game.IsBitSet(4, 1), game.IsBitSet(1, 32)));
    }
}
