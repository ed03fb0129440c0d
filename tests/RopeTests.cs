/*
 * These tests drive the pull gesture with GameTest's Touch, Drag and Release helpers. Each
 * Scenes.Levels spec gives, as At and Win read it, a circle centre, a radius, a start angle,
 * degrees per step and the step count to the dock. The tests check bending round pins and coming
 * off them, length limits between linked ropes, and reeling back on release. They also check that
 * only the right route wins, with its events and screen, plus the tutorial flow, the demo loop and
 * the speed field.
 */
using System.Linq;
using MoreMountains.NiceVibrations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RopeTests : GameTest
{
    [Fact]
    public void PullingBendsTheRopeRoundEachPinAndOffAgain()
    {
        Play(2);
        var spec = Scenes.Levels[1][0];
        var rope = Rope();
        // This touch is 0.9 to the side of the handle, so it misses. The drag moves nothing and
        // the line stays hidden.
        Commands.Touch(At(spec, 0, spec[2]) + new Vector3(0.9f, 0.5f));
        Commands.Drag(At(spec, 1, spec[2] + 0.4f));
        Release();
        Assert.False(rope.LineRenderer.enabled);

        // Pulling 1.6 steps round the outside wraps the rope on the first pin: the pin turns on, a
        // light pulse fires, and the line gets extra points. The gauge is partly filled.
        Pull(spec, 1.6f, false);
        var first = Find("Pin").GetComponent<Pin>();
        Assert.True(first.IsOn);
        Assert.Contains(HapticTypes.LightImpact, MMVibrationManager.Pulses);
        Assert.True(rope.ConnectedPoints.Length > 2);
        Assert.InRange(Find("Gauge").GetComponent<Image>().fillAmount, 0.01f, 0.99f);

        // Dragging onto the circle itself at step 2 shows Range. Dragging back to step 0.2 unwinds
        // the rope: the pin goes off, only the two end points remain, and Range goes away.
        Commands.Drag(At(spec, 2, spec[2]));
        Assert.True(Find("Range").activeSelf);
        Commands.Drag(At(spec, 1, spec[2] + 0.4f));
        Commands.Drag(At(spec, 0.2f, spec[2] + 0.4f));
        Assert.False(first.IsOn);
        Assert.Equal(2, rope.ConnectedPoints.Length);
        Assert.Null(Find("Range"));
    }

    [Fact]
    public void ARopeStopsAtTheLengthItSharesWithItsLinkedRope()
    {
        Play(3);
        var linked = Scenes.Levels[2];
        // The second rope is docked first. The first rope is then dragged far away, and it must
        // stop near the shared length with an empty gauge.
        Pull(linked[1], linked[1][5]);
        Assert.True(Rope(1).IsDocked);

        Commands.Touch(At(linked[0], 0, linked[0][2]) + Vector3.up * 0.5f);
        Commands.Drag(new Vector3(2.5f, -4.5f));
        Host.Run(1);
        Assert.InRange(Rope(0).CalculateDistToCursor(), RopeLength() - 0.3f, RopeLength() + 0.05f);
        Assert.Equal(0, Find("Gauge").GetComponent<Image>().fillAmount);
    }

    [Fact]
    public void ARopeWhoseLinkedRopeWasNeverTouchedReachesTheWholeSharedLength()
    {
        Play(3);
        var upper = Scenes.Levels[2][0];
        Pull(upper, upper[5], false);
        // Here the linked rope is never touched, so the upper rope alone may use close to the
        // whole shared length.
        Commands.Drag(new Vector3(-2.8f, -4.9f));
        Host.Run(1);
        Assert.InRange(Rope(0).CalculateRopeLength(Rope(0).ConnectedPoints), RopeLength() - 0.3f, RopeLength() + 0.05f);
    }

    private static float RopeLength()
    {
        // Each spec adds its per-step chord, 2·r·sin(stepDegrees/2), times its step count, which
        // is the polygon length along its circle. The sum is then scaled by 1.4. For example,
        // radius 2 with 60° steps gives a chord of 2·2·sin 30° = 2 per step.
        return Scenes.Levels[2].Sum(spec => spec[2] * 2 * (float)System.Math.Sin(spec[4] * System.Math.PI / 360) * spec[5]) * 1.4f;
    }

    [Fact]
    public void LettingGoAwayFromADockReelsTheRopeBackAndTheTutorialDemoReturns()
    {
        Start(false);
        var demo = Object.FindObjectOfType<Tutorial>().gameObject;
        // Touching the rope hides the tutorial demo. The undocked pull leaves the pin on.
        Pull(Scenes.Levels[0][0], 1.6f, false);
        Assert.False(demo.activeSelf);
        Assert.True(Find("Pin").GetComponent<Pin>().IsOn);

        Release();
        // The wait stops as soon as the demo returns, with at most 180 frames allowed for the rope
        // to reel back.
        for (int frame = 0; frame < 180 && !demo.activeSelf; frame++)
            Host.Frame();
        Assert.Equal(2, Rope().ConnectedPoints.Length);
        Assert.False(Rope().LineRenderer.enabled);
        Assert.False(Find("Pin").GetComponent<Pin>().IsOn);
        Assert.True(demo.activeSelf);
    }

    [Fact]
    public void DockingTheRightRouteWinsTheLevel()
    {
        Play(2);
        // Win docks by the route through the pins. Apart from the light pin pulses, only a heavy
        // pulse and then a success pulse may fire.
        Win(2);
        Assert.True(Rope().IsDocked);
        Assert.All(Rope().requiredPins, pin => Assert.True(pin.GetComponent<Pin>().IsOn));
        Assert.Equal(new[] { HapticTypes.HeavyImpact, HapticTypes.Success }, MMVibrationManager.Pulses.Where(p => p != HapticTypes.LightImpact));
        var completed = Sdk.Analytics.Events.Last();
        Assert.Equal("missionCompleted", completed.name);
        // The completion event reports the scene as missionID, one try, no hint, no skip and one
        // string.
        Assert.Equal(new object[] { "2", 1, 0, 0, 1 }, new[] { "missionID", "tryCounter", "useHint", "skippedLevel", "numberOfStrings" }.Select(k => completed.data[k]));
        Assert.NotNull(Find("Illustration"));
        // The win screen shows the illustration named after the scene and removes the Level
        // object. The achievementWon ad location is shown, and Skip is fully visible and
        // clickable.
        Assert.Equal("Illustration 2", Find("Illustration").GetComponent<Image>().material.mainTexture.name);
        Assert.Null(Find("Skip").GetComponent<Image>().material.mainTexture);
        Assert.Null(GameObject.Find("Level"));
        Assert.Contains("achievementWon", Sdk.LocationManager.Shown);
        var next = Find("Skip").GetComponent<CanvasGroup>();
        Assert.Equal(1, next.alpha);
        Assert.True(next.interactable);
    }

    [Fact]
    public void DockingByAWrongRouteDoesNotWin()
    {
        Play(2);
        var spec = Scenes.Levels[1][0];
        Commands.Touch(At(spec, 0, spec[2]) + Vector3.up * 0.5f);
        // Dragging straight along the circle to the last step docks the rope without going round
        // the pins. The rope is docked, but the level stays.
        Commands.Drag(At(spec, spec[5], spec[2]));
        Host.Run(0.5f);
        Release();
        Host.Run(3);
        Assert.True(Rope().IsDocked);
        Assert.Null(Find("Illustration"));
        Assert.NotNull(GameObject.Find("Level"));

        // Nor does the right route where a part of the shape has its collider off the WinCheck layer.
        Commands.Touch(At(spec, spec[5], spec[2]));
        // Dragging to the origin and releasing undocks the rope before the second attempt.
        Commands.Drag(Vector3.zero);
        Release();
        Host.Run(3);
        // The third Pins box is rebuilt with the same centre and size on a new, separate object.
        // So the shape matches, but the collider no longer sits on Pins.
        var box = GameObject.Find("Pins").GetComponents<BoxCollider>()[2];
        var stray = new GameObject("Stray").AddComponent<BoxCollider>();
        stray.center = box.center;
        stray.size = box.size;
        Object.Destroy(box);
        Win(2);
        Assert.True(Rope().IsDocked);
        Assert.Null(Find("Illustration"));
    }

    [Fact]
    public void NextSavesTheLevelAndMovesOnFromTheTutorialThenBackToTheGrid()
    {
        Start(false);
        // Winning the tutorial and pressing Skip sets bit 0 of Level0 and loads Level 1 without
        // the tutorial.
        Win(1);
        Assert.True(Click("Skip"));
        Host.Run(1);
        Assert.Equal(1, PlayerPrefs.GetInt("Level0"));
        Assert.Equal("Level 1", Find("LevelText").GetComponent<Text>().text);
        Assert.Null(Object.FindObjectOfType<Tutorial>());

        // Winning Level 1 marks the tutorial done and returns to the grid with Slot1 shown as
        // completed. The ad locations come in the asserted order.
        Win(2);
        Assert.True(Click("Skip"));
        Host.Run(1);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial"));
        Assert.Equal(new[] { "achievementWon", "preLevel", "achievementWon", "postLevel" }, Sdk.LocationManager.Shown);
        Assert.Null(Find("LevelText"));
        Assert.True(Find("Completed").transform.parent.name == "Slot1");
    }

    [Fact]
    public void TheTutorialDemoBendsRoundPinsHoldsAndLoopsUntilARopeIsTouched()
    {
        Start(false);
        var demo = Object.FindObjectOfType<Tutorial>();
        // After 2 s the demo has bent round pins and the fourth pin is on. By 3 s it is straight
        // again, and by 4.5 s it is bending once more, so it loops.
        Host.Run(2);
        Assert.True(demo.ConnectedPoints.Length > 2);
        Assert.True(Find("Pin", 4).GetComponent<Pin>().IsOn);
        Host.Run(1);
        Assert.Equal(2, demo.ConnectedPoints.Length);
        Host.Run(1.5f);
        Assert.True(demo.ConnectedPoints.Length > 2);

        // Touching the real rope hides the demo. It comes back within a second of letting go.
        Commands.Touch(Rope().transform.position + Vector3.up * 0.1f);
        Assert.False(demo.gameObject.activeSelf);
        Release();
        Host.Run(1);
        Assert.True(demo.gameObject.activeSelf);
    }

    [Fact]
    public void TheSpeedFieldShowsAndSetsTheRopeSpeed()
    {
        Play(2);
        var field = Find("SpeedModifier").GetComponent<TMP_InputField>();
        // The field starts at 8 and is set to 40.
        Assert.Equal("8", field.text);
        field.text = "40";
        var handle = Rope().LineRenderer.transform;
        var start = handle.position;
        Commands.Touch(start);
        // Host.Move takes a screen point, so the world target 4 units below is converted first.
        // Within 0.1 s the handle must move more than 3 units.
        Host.Move(Camera.main.WorldToScreenPoint(start + Vector3.up * -4));
        Host.Run(0.1f);
        Assert.True(Vector3.Distance(start, handle.position) > 3f);
    }
}
