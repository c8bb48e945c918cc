/*
 * Exercises the shared utility code through its public calls: easing curves and the Fader that
 * eases over time, the sorted MultiMap, list search helpers, check and logging helpers, game-time
 * and stopwatch timers, and Rect copies. Each test moves time with Engine.Run or Fader.Update and
 * then reads the captured messages. Log holds every message in order and Errors holds only the
 * errors.
 */
using System;
using System.Linq;
using UnityEngine;
using Utils.Collections;
using Utils.Collections.ExtensionFunctions;
using Utils.Convenience;
using Utils.DebugUtils;
using Utils.Math;
using Xunit;

public class UtilsTests : GameTest
{
    [Fact]
    public void EveryEasingRunsFromZeroToOneAndHalvesMeetInTheMiddle()
    {
        // Every value of the enum is walked, so an added easing is checked too. Only names ending
        // in InOut or OutIn must also pass through 0.5 at the midpoint.
        foreach (Ease.EasingType type in Enum.GetValues(typeof(Ease.EasingType)))
        {
            Assert.True(Mathf.Abs(0f.DoEase(type)) < 1e-3f, type + " at 0: " + 0f.DoEase(type));
            Assert.True(Mathf.Abs(1f.DoEase(type) - 1f) < 1e-3f, type + " at 1: " + 1f.DoEase(type));
            if (type.ToString().EndsWith("InOut") || type.ToString().EndsWith("OutIn"))
                Assert.True(Mathf.Abs(0.5f.DoEase(type) - 0.5f) < 1e-3f, type + " at 0.5: " + 0.5f.DoEase(type));
        }
        // QuadraticIn squares its input (0.25 gives 0.0625) and QuadraticOut mirrors it (1 − 0.75²
        // = 0.4375). BackIn dips below zero before it rises. Nrm(2, 6, 3) is expected to give
        // 0.25, which is (3 − 2) / (6 − 2).
        Assert.Equal(0.0625f, 0.25f.DoEase(Ease.EasingType.QuadraticIn));
        Assert.Equal(0.4375f, 0.25f.DoEase(Ease.EasingType.QuadraticOut));
        Assert.Equal(-0.375f, 0.5f.DoEase(Ease.EasingType.BackIn), 4);
        Assert.Equal(0.25f, Ease.Nrm(2, 6, 3));
    }

    [Fact]
    public void FaderRunsForwardInAndBackOutReversingWhereItStands()
    {
        var fader = new Fader();
        // A 2 s fade eased by QuadraticIn is set through CoreScene.Set. A new fader starts faded
        // out, and Update alone does not move it.
        CoreScene.Set(fader, "m_duration", 2f);
        CoreScene.Set(fader, "m_easingType", Ease.EasingType.QuadraticIn);
        Assert.Equal(Fader.FadeState.FadedOut, fader.State);
        fader.Update(1f);
        Assert.Equal(0f, fader.Factor);

        // After 1 s of the 2 s fade the progress is 0.5, which eases to 0.25.
        fader.FadeIn();
        fader.Update(1f);
        Assert.True(fader.IsFading);
        Assert.Equal(0.25f, fader.Factor);

        // Reversing keeps the current progress rather than restarting: 0.5 falls by 0.25 in half a
        // second to 0.25, which eases to 0.0625.
        fader.FadeOut();
        fader.Update(0.5f);
        Assert.Equal(Fader.FadeState.FadingOut, fader.State);
        Assert.Equal(0.0625f, fader.Factor);

        fader.FadeIn();
        // The update overshoots, so progress is clamped at 1 and the state settles on FadedIn.
        fader.Update(3f);
        Assert.Equal(Fader.FadeState.FadedIn, fader.State);
        Assert.False(fader.IsFading);
        Assert.Equal(1f, fader.Factor);

        fader.FadeOut();
        // From full, 1.5 s of fading out leaves a progress of 0.25 (0.0625 eased). The next second
        // passes zero and clamps there.
        fader.Update(1.5f);
        Assert.Equal(0.0625f, fader.Factor);
        fader.Update(1f);
        Assert.Equal(Fader.FadeState.FadedOut, fader.State);
        Assert.Equal(0f, fader.Factor);
    }

    [Fact]
    public void MultiMapKeepsValuesPerKeyInKeyOrder()
    {
        // Keys come back sorted whatever the insert order. Values are flattened key by key, and
        // each key keeps its own insertion order (3 gives c, then d).
        var map = new MultiMap<int, string>();
        Assert.True(map.IsEmpty);
        map.Add(3, "c");
        map.Add(1, "a");
        map.Add(3, "d");
        // Indexing an absent key gives a list the caller can add to, so map[2] creates key 2. On
        // the blank map, reading blank[1] still leaves IsEmpty true.
        map[2].Add("b");
        Assert.Equal(new[] { 1, 2, 3 }, map.Keys);
        Assert.Equal(new[] { "a", "b", "c", "d" }, map.Values);
        Assert.Empty(map[7]);
        Assert.False(map.IsEmpty);
        var blank = new MultiMap<int, string>();
        Assert.Empty(blank[1]);
        Assert.True(blank.IsEmpty);
    }

    [Fact]
    public void TopNAndBucketSearch()
    {
        int[] list = { 1, 3, 3, 5, 8 };
        // GetTopN returns the first N items, or the whole list when N exceeds its length.
        // FindBucketIndexForValue gives the index of the first element not below the value: 2
        // gives 1 (the 3), 3 gives 1 (the first duplicate), and 6 gives 4 (the 8). A value above
        // the last element, or any empty list, gives −1.
        Assert.Equal(new[] { 1, 3 }, list.GetTopN(2));
        Assert.Equal(list, list.GetTopN(9));
        Assert.Equal(0, list.FindBucketIndexForValue(0));
        Assert.Equal(1, list.FindBucketIndexForValue(3));
        Assert.Equal(1, list.FindBucketIndexForValue(2));
        Assert.Equal(4, list.FindBucketIndexForValue(6));
        Assert.Equal(-1, list.FindBucketIndexForValue(9));
        Assert.Equal(-1, new int[0].FindBucketIndexForValue(1));
    }

    [Fact]
    public void ChecksThrowOrLogThroughTheEngine()
    {
        // A failed check throws a plain Exception whose message is the given text. Checks that
        // pass log nothing.
        Assert.Equal("broken", Assert.Throws<Exception>(() => DebugUtils.Assert(false, "broken")).Message);
        Assert.Throws<Exception>(() => false.OrFail());
        DebugUtils.Assert(true, "fine");
        DebugUtils.ErrorIfNot(true, "no");
        DebugUtils.WarnIfNot(true, "no");
        Assert.Empty(Log);

        // Without a message, ErrorIfNot logs a default text. OrLogError and OrLogWarning return
        // the condition itself, so they can sit inside an if.
        DebugUtils.ErrorIfNot(false);
        Assert.False(false.OrLogError("bad value"));
        Assert.True(true.OrLogError("never"));
        Assert.Equal(new[] { "Condition is not met", "bad value" }, Errors);

        Assert.False(false.OrLogWarning("odd value"));
        DebugUtils.WarnIfNot(false);
        // Warnings reach Log but not Errors: Log holds four entries in call order, while Errors
        // still holds two.
        Assert.Equal(new[] { "Condition is not met", "bad value", "odd value", "Condition is not met" }, Log);
        Assert.Equal(2, Errors.Count);
    }

    [Fact]
    public void TimersReportWhatTheyMeasured()
    {
        // Advancing the clock first gives the timer a non-zero start time.
        Engine.Run(1f);
        Measure.TicTime("walk");
        Engine.Run(0.5f);
        Assert.Equal(0.5f, Measure.TocTime(), 2);
        Assert.StartsWith("walk took 0.5", Log.Single());

        // Starting a new game-time timer while one runs closes and logs the running one. The
        // TocTime that follows then closes "second" after no elapsed time.
        Measure.TicTime("first");
        Engine.Run(0.25f);
        Measure.TicTime("second");
        Assert.StartsWith("first took 0.25", Log[1]);
        Assert.Equal(0f, Measure.TocTime());
        Assert.StartsWith("second took 0.0000", Log[2]);

        // Two stopwatches are open at once. After the single TocStopwatch both have been logged in
        // start order, in whole milliseconds.
        Measure.TicStopwatch("load");
        Measure.TicStopwatch("save");
        Measure.TocStopwatch();
        Assert.Matches("^load took \\d+ms$", Log[3]);
        Assert.Matches("^save took \\d+ms$", Log[4]);
    }

    [Fact]
    public void ConvenienceFormatsLogsByDestinationAndMovesRects()
    {
        Assert.Equal("3 of 4", "{0} of {1}".Format(3, 4));
        // Log returns its receiver, so calls can chain. Messages sent only to File never reach
        // Log. Log therefore gets info, warn, err2 and the exception's text, and err2 and the
        // exception are the two errors.
        Assert.Equal("kept", "kept".Log(LogDestination.File));
        "info".Log();
        "warn".LogWarning(LogDestination.UnityDebug | LogDestination.File);
        "err".LogError(LogDestination.File);
        "err2".LogError();
        var ex = new InvalidOperationException("boom");
        Assert.Same(ex, ex.LogException(LogDestination.File));
        ex.LogException();
        Assert.Equal(new[] { "info", "warn", "err2" }, Log.Take(3));
        Assert.Contains("boom", Log[3]);
        Assert.Equal(4, Log.Count);
        Assert.Equal(2, Errors.Count);

        // Each helper returns a copy with fields replaced. RectWithLeft and RectWithTop set x and
        // y, RectWithWidth sets the width, and every other field stays as 1, 2, 3, 4.
        var r = new Rect(1, 2, 3, 4);
        Assert.Equal(new Rect(9, 2, 3, 4), r.RectWithLeft(9));
        Assert.Equal(new Rect(1, 9, 3, 4), r.RectWithTop(9));
        Assert.Equal(new Rect(1, 2, 9, 4), r.RectWithWidth(9));
        Assert.Equal(new Rect(8, 2, 9, 4), r.RectWithLeftAndWidth(8, 9));
    }
}
