/*
 * Tests GestureManager and its double-tap and pinch interpreters. The constructor builds them on
 * one inactive object, wires GesturesTest to both interpreters, activates it and runs a frame.
 * Mouse sets position and button 0 and steps one frame, so each call is one frame of the gesture,
 * and Tap is a press frame then a release frame. Results are read per gesture index: a press
 * within the tap distance, a drag beyond it, tap, flick or drag-ended on release, and a long press
 * after a hold, with released gestures gone a frame later. Fingers writes finger data through
 * reflection and calls the pinch interpreter directly.
 */
using System;
using System.Linq;
using System.Reflection;
using Gestures;
using UnityEngine;
using Xunit;

public class GestureTests : GameTest
{
    GestureManager gm;
    DoubleTapGestureInterpreter dt;
    PinchGestureInterpreter pinch;

    // The scene as a scene file would hold it: the manager, both interpreters and GesturesTest.
    public GestureTests()
    {
        var go = new GameObject("Gestures");
        go.SetActive(false);
        gm = go.AddComponent<GestureManager>();
        dt = go.AddComponent<DoubleTapGestureInterpreter>();
        pinch = go.AddComponent<PinchGestureInterpreter>();
        var log = go.AddComponent<GesturesTest>();
        log.m_dtgi = dt;
        log.m_pgi = pinch;
        go.SetActive(true);
        Engine.Step();
    }

    /// <summary>
    /// A 1/60 s frame makes velocity the pixels moved per step times 60.
    /// </summary>
    static void Mouse(float x, float y, bool down = true, float dt = 1f / 60f)
    {
        Input.SetMousePosition(new Vector3(x, y, 0));
        Input.SetMouseButton(0, down);
        Engine.Step(dt);
    }

    void Tap(float x, float y) { Mouse(x, y); Mouse(x, y, false); }

    [Fact]
    public void MouseHeldInPlaceIsPressAndItsReleaseATapForOneFrame()
    {
        // The first frame opens one press for finger 0 at the cursor, stamped with this frame's
        // time.
        Mouse(100, 50);
        Assert.Equal(1, gm.GesturesCount);
        Assert.Equal(GestureType.Press, gm.GetGestureType(0));
        Assert.Equal(1, gm.PressCount);
        Assert.Equal(0, gm.GetFingerId(0));
        Assert.Equal(new Vector2(100, 50), gm.GetStartPosition(0));
        Assert.Equal(Time.time, gm.GetCurrentTimestamp(0));

        Mouse(110, 50); // 10 px: within 0.19 in at 72 dpi (13.68 px)
        Assert.Equal(GestureType.Press, gm.GetGestureType(0));
        Assert.Equal(10f, gm.GetTotalDistance(0), 3);

        // A release within the tap distance is a tap for that frame; IsOfGestureType matches any
        // flag in the mask.
        Mouse(110, 50, false);
        Assert.Equal(1, gm.TapCount);
        Assert.Equal(0, gm.PressCount);
        Assert.True(gm.IsOfGestureType(0, GestureType.Tap | GestureType.Flick));
        Assert.False(gm.IsLongTap(0));

        // One frame later the gesture is gone.
        Engine.Step();
        Assert.Equal(0, gm.GesturesCount);
        Assert.Equal(0, gm.TapCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void PassingTheTapDistanceIsADragFromTheLastStepAndAFastReleaseAFlick()
    {
        // The 5 px move stays a press; the step to 120 brings the total to 20 px, past 13.68, and
        // the drag restarts from the previous position (105, 100).
        Mouse(100, 100);
        Mouse(105, 100);
        Mouse(120, 100);
        Assert.Equal(GestureType.Drag, gm.GetGestureType(0));
        Assert.Equal(1, gm.DragCount);
        Assert.Equal(new Vector2(105, 100), gm.GetStartPosition(0));
        // Distance and velocity count from that restart: 15 px in one 1/60 s frame is 900 px/s.
        Assert.Equal(15f, gm.GetTotalDistanceX(0), 3);
        Assert.Equal(15f * 60f, gm.GetVelocity(0), 1);
        Assert.Equal(GestureMajorDirection.Right, gm.GetTotalMajorDirection(0));

        Mouse(120, 130); // still a drag
        Assert.Equal(GestureMajorDirection.Up, gm.GetDeltaMajorDirection(0));
        // Up is the per-frame move (0, 30), while the direction is the total from the restart,
        // (120, 130) − (105, 100) = (15, 30).
        Assert.Equal(new Vector2(15, 30), gm.GetDirection(0));

        // Released while moving, it is a flick and not drag-ended; counting by types adds up every
        // matching flag.
        Mouse(120, 130, false);
        Assert.Equal(1, gm.FlickCount);
        Assert.Equal(0, gm.DragEndedCount);
        Assert.Equal(1, gm.GetGestureCountByTypes(GestureType.Flick | GestureType.DragEnded));
        Assert.Equal(0, gm.GetGestureCountByTypes(GestureType.Tap | GestureType.Press));
        Engine.Step();
        Assert.Equal(0, gm.FlickCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ADragThatStopsEndsAsDragEndedAndDirectionTiesGoHorizontal()
    {
        Mouse(0, 0);
        // From the origin, |x| = |y| = 20, and the tie goes horizontal: Left.
        Mouse(-20, 20);
        Assert.Equal(GestureMajorDirection.Left, gm.GetTotalMajorDirection(0)); // tie
        // With no movement this frame, velocity is 0 and the per-frame direction still reads Left.
        Mouse(-20, 20); // no movement this frame
        Assert.Equal(GestureMajorDirection.Left, gm.GetDeltaMajorDirection(0));
        Assert.Equal(0f, gm.GetVelocity(0));

        // Released at rest, the drag ends as DragEnded.
        Mouse(-20, 20, false);
        Assert.Equal(1, gm.DragEndedCount);
        Assert.Equal(0, gm.FlickCount);
        Assert.True(gm.IsOfGestureType(0, GestureType.DragEnded));
    }

    [Fact]
    public void HoldingLongerThanTheThresholdIsALongPressThenALongTap()
    {
        // Counting the press frame, the long-press threshold falls between about 0.77 and 0.87 s
        // of holding; the release then makes a long tap and ends the long press.
        Mouse(10, 10);
        Engine.Run(0.75f);
        Assert.False(gm.IsLongPress(0));
        Engine.Run(0.1f);
        Assert.True(gm.IsLongPress(0));
        Mouse(10, 10, false);
        Assert.True(gm.IsLongTap(0));
        Assert.False(gm.IsLongPress(0));
    }

    [Fact]
    public void AnInvalidIndexLogsAnErrorAndAnswersTheNeutralValue()
    {
        // With no gestures, indices 0, −1 and 1 are all invalid; six calls yield five errors, the
        // second from GetFingerId, and each returns the neutral value shown.
        Assert.Equal(GestureType.None, gm.GetGestureType(0));
        Assert.Equal(GestureManager.NPOS, gm.GetFingerId(-1));
        Assert.Equal(GestureMajorDirection.None, gm.GetTotalMajorDirection(1));
        Assert.False(gm.IsLongPress(0));
        Assert.Equal(GestureManager.NPOS, gm.GetIndexForFirstGestureOfTypes(GestureType.Tap));
        gm.ResetGestureData(0);
        Assert.Equal(5, Errors.Count);
        Assert.Contains("GetFingerId", Errors[1]);
    }

    [Fact]
    public void ResetGestureDataRestartsTheGestureWhereItStands()
    {
        // The reset keeps the gesture at (30, 0) but makes it a press again with zero distance, so
        // the next 5 px move stays within the tap distance.
        Mouse(0, 0);
        Mouse(30, 0);
        gm.ResetGestureData(0);
        Assert.Equal(GestureType.Press, gm.GetGestureType(0));
        Assert.Equal(new Vector2(30, 0), gm.GetStartPosition(0));
        Assert.Equal(0f, gm.GetTotalDistance(0));

        Mouse(35, 0);
        Assert.Equal(GestureType.Press, gm.GetGestureType(0));
        Assert.Equal(5f, gm.GetTotalDistanceX(0), 3);
    }

    [Fact]
    public void TwoCloseQuickTapsAreOneDoubleTapLoggedInTheSecondTapsFrame()
    {
        // A second tap 5 px away, soon after the first, makes one double tap at the second tap's
        // position and timestamp, logged once.
        Tap(200, 200);
        Assert.False(dt.HasGesture);
        Tap(205, 200);
        Assert.Equal(1, dt.DoubleTapCount);
        Assert.Equal(new Vector2(205, 200), dt.GetPosition(0));
        Assert.Equal(gm.GetCurrentTimestamp(0), dt.GetTimestamp(0));
        Assert.Single(Log, m => m.StartsWith("Has double tap!"));

        // One frame later it is gone, no second log appears and no pinch was logged.
        Engine.Step();
        Assert.False(dt.HasGesture);
        Assert.Single(Log, m => m.StartsWith("Has double tap!"));
        Assert.DoesNotContain(Log, m => m.StartsWith("Has a pinch"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void TapsTooLateOrTooFarApartAreNoDoubleTapAlsoAfterTheBufferWraps()
    {
        // Each 0.4 s pause puts the taps too far apart in time to pair.
        for (int i = 0; i < 9; ++i) // more taps than the ring buffer holds
        {
            Tap(50, 50);
            Engine.Run(0.4f);
            Assert.False(dt.HasGesture);
        }
        Tap(50, 50);
        Assert.False(dt.HasGesture);
        // (65, 50) is 15 px from (50, 50), too far; (65, 60) is then 10 px from (65, 50) and pairs
        // with it.
        Tap(50 + 15, 50); // 15 px > 0.2 in (14.4 px)
        Assert.False(dt.HasGesture);
        Assert.Contains(Log, m => m.StartsWith("Not a double tap"));
        Tap(50 + 15, 60);
        Assert.Equal(1, dt.DoubleTapCount);
        // Index 1 is past the single double tap, which is the one expected error.
        dt.GetPosition(1);
        Assert.Single(Errors);
    }

    // The stand-in's mouse is one finger; a second one is put into the manager's data as the
    // touch input would, then the interpreter runs as the manager runs it after classification.
    void Fingers(params Vector2[] at)
    {
        // Slots 0 to n−1 get a position and Press type, are marked active and the active count is
        // set, so a shorter call drops the extra fingers.
        const BindingFlags F = BindingFlags.NonPublic | BindingFlags.Instance;
        var data = (Array)typeof(GestureManager).GetField("m_fingerData", F).GetValue(gm);
        var active = (int[])typeof(GestureManager).GetField("m_activeDataIndices", F).GetValue(gm);
        for (int i = 0; i < at.Length; ++i)
        {
            // GetValue returns a boxed copy if the elements are structs, which is why the changed
            // element is stored back.
            object d = data.GetValue(i);
            d.GetType().GetField("m_currentPos", F).SetValue(d, at[i]);
            d.GetType().GetField("m_gestureType", F).SetValue(d, GestureType.Press);
            data.SetValue(d, i);
            active[i] = i;
        }
        typeof(GestureManager).GetField("m_numActiveIndices", F).SetValue(gm, at.Length);
        pinch.Interpret();
    }

    [Fact]
    public void TwoFingersSpreadingApartAreAPinchAndOneFingerIsNone()
    {
        // One mouse finger: one touch counted and no pinch.
        Mouse(10, 10);
        Assert.False(pinch.HasGesture);
        Assert.Equal(1, pinch.TouchesCountNow);

        // Two fingers 20 px apart begin a pinch at scale 1.
        Fingers(new Vector2(90, 100), new Vector2(110, 100));
        Assert.True(pinch.HasGesture);
        Assert.Equal(PinchGestureInterpreter.State.Began, pinch.PinchState);
        Assert.Equal(1f, pinch.PinchScale);

        // Fingers now 40 px apart give a scale of 40/20 = 2; the origin stays the starting
        // midpoint (100, 100), while the position is the new midpoint (100, 120).
        Fingers(new Vector2(80, 120), new Vector2(120, 120));
        Assert.Equal(PinchGestureInterpreter.State.Changed, pinch.PinchState);
        Assert.Equal(2f, pinch.PinchScale, 3);
        Assert.Equal(new Vector2(100, 100), pinch.PinchOrigin);
        Assert.Equal(new Vector2(100, 120), pinch.PinchPosition);
        Assert.Equal(2, pinch.TouchesCountAtStart);

        // A third finger raises the current count to 3, while the start count stays 2.
        Fingers(new Vector2(80, 120), new Vector2(120, 120), new Vector2(100, 150));
        Assert.Equal(2, pinch.TouchesCountAtStart);
        Assert.Equal(3, pinch.TouchesCountNow);

        // One finger ends the pinch; a new pair begins afresh, with its origin at the midpoint (0,
        // 5).
        Fingers(new Vector2(80, 120));
        Assert.False(pinch.HasGesture);
        Fingers(new Vector2(0, 0), new Vector2(0, 10));
        Assert.Equal(PinchGestureInterpreter.State.Began, pinch.PinchState);
        Assert.Equal(new Vector2(0, 5), pinch.PinchOrigin);
    }
}
