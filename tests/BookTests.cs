/*
 * Exercises the core scene's book menu and its transition into play through simulated keys, a
 * gamepad shoulder, mouse drags, a held mouse press and head gaze. The facts check the active page
 * index and which checkpoint textures and page render texture are shown. They also check the rim
 * shader glow, the cutoff on the press progress indicator, the sun shafts ramp and where the
 * player ends up. Mouse and OpenOnFirstPage are input shortcuts. Animator builds a table-driven
 * Animator so the last two facts can wire the older BookJohi and BookCheckpointTransition by hand
 * onto the core scene's objects.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BookTests : GameTest
{
    /// <summary>
    /// Each call moves the pointer to (x, 200), sets the left button and runs exactly one frame, so
    /// a drag is a run of calls.
    /// </summary>
    static void Mouse(bool down, float x = 200) { Input.SetMousePosition(new Vector3(x, 200, 0)); Input.SetMouseButton(0, down); Engine.Step(); }

    /// <summary>Opens the book at the start and turns to the first page.</summary>
    static CoreScene OpenOnFirstPage()
    {
        CoreScene s = CoreScene.Build();
        Engine.Run(3.2f);
        // At 3.2 s the pause is over. The first press opens to the cover, -1, and after the 0.6 s
        // flip the second turns to page 0, as the cover test shows step by step.
        for (int i = 0; i < 2; ++i) { Press(KeyCode.Alpha2); Engine.Run(0.6f); }
        return s;
    }

    [Fact]
    public void KeysShouldersAndSwipesBrowseTheSavedPages()
    {
        CoreScene s = Loop.Walking();
        Loop.Enter(s, s.Checkpoints[1]);
        Loop.Enter(s, s.Checkpoints[2]);
        s.Transition.GoToMenu(BackToBookReason.AliveBack);
        Engine.Run(3f);
        // Two entered checkpoints leave the book at index 3 after three seconds. Alpha1 steps back
        // to 2, which must show checkpoint 2's text and render into m_pageRT[0].
        Assert.Equal(3, s.Book.ActivePageIndex);
        Press(KeyCode.Alpha1);
        Assert.Equal(2, s.Book.ActivePageIndex);
        Assert.Same(s.Checkpoints[2].m_text, s.Book.m_textImage.texture);
        Assert.Same(s.Book.m_pageRT[0], s.Book.m_pageRTCamera.targetTexture);

        // Each turn is given 0.6 s to finish before the next input.
        Engine.Run(0.6f);
        string shoulder = OVRGamepadController.ButtonNames[(int)OVRGamepadController.Button.RightShoulder];
        // Holding the right shoulder for 0.7 s and releasing it turns back exactly one page, to 1,
        // which shows checkpoint 1's screenshot.
        Input.SetButton(shoulder, true);
        Engine.Run(0.7f);
        Input.SetButton(shoulder, false);
        Engine.Run(0.6f);
        Assert.Equal(1, s.Book.ActivePageIndex);
        Assert.Same(s.Checkpoints[1].m_screenShot, s.Book.m_checkpointImage.texture);

        // Each swipe presses at x 200 and moves three frames by dx. With +100 it reaches 500 and
        // turns forward to 2; with -100 it reaches -100 and turns back to 1.
        foreach (float dx in new[] { 100f, -100f })
        {
            Mouse(true);
            for (int i = 1; i <= 3; ++i) Mouse(true, 200 + dx * i);
            if (dx < 0) Mouse(true, 200 + dx * 3); // rests before release: an ended drag
            Mouse(false, 200 + dx * 3);
            Engine.Run(0.6f);
            Assert.Equal(dx > 0 ? 2 : 1, s.Book.ActivePageIndex);
        }
    }

    [Fact]
    public void TheBookOpensToTheCoverAfterThePauseOnceAtRestAndGlowsWhileGazedAt()
    {
        CoreScene s = CoreScene.Build();
        Engine.Run(1f);
        // At one second the book's own material instance already uses the rim shader, the glow
        // shown while it is gazed at. Turning the menu head 90 degrees away must put Standard
        // back.
        Assert.Same(s.RimShader, s.BookInteraction.m_bookRenderer.materials[0].shader);
        Press(KeyCode.Alpha2);
        // Before the pause ends, a press leaves the book closed at -2.
        Assert.Equal(-2, s.Book.ActivePageIndex);
        Engine.Run(2.2f);
        Press(KeyCode.Alpha2);
        // Two presses in the same moment turn the book only once, to the cover at -1.
        Press(KeyCode.Alpha2);
        Assert.Equal(-1, s.Book.ActivePageIndex);
        Engine.Run(0.6f);
        Press(KeyCode.Alpha2);
        Assert.Equal(0, s.Book.ActivePageIndex);

        s.MenuRig.centerEyeAnchor.localRotation = Quaternion.Euler(0, 90, 0);
        Engine.Step();
        Assert.Equal("Standard", s.BookInteraction.m_bookRenderer.materials[0].shader.name);
    }

    [Fact]
    public void AHeldPressLoadsTheFirstCheckpointThroughTheShafts_ASecondRequestIsIgnored()
    {
        CoreScene s = OpenOnFirstPage();
        // He is placed off the origin so the later zero check shows that the load moved him.
        s.Player.transform.position = new Vector3(7, 0, 7);
        Input.SetMouseButton(0, true);
        Engine.Run(0.4f);
        // After 0.4 s of holding, the progress indicator's _Cutoff sits between 0.4 and 0.6 and no
        // transition has started yet. It must start within another half second.
        Assert.InRange(s.BookInteraction.m_progressIndicator.m_material.GetFloat("_Cutoff"), 0.4f, 0.6f);
        Assert.False(s.Transition.IsInTransition);
        Assert.True(Engine.RunUntil(() => s.Transition.IsInTransition, 0.5f));
        Input.SetMouseButton(0, false);

        Engine.Run(0.5f);
        Assert.True(s.SunShafts.enabled && s.SunShafts.sunShaftIntensity > 0.8f && s.SunShafts.sunShaftIntensity < 1.2f);
        // Both calls arrive during the transition and must be ignored. The checks below still find
        // checkpoint 1 active and the player at the origin. After 1.5 s more, nothing has moved
        // him or left a back-to-book checkpoint.
        s.Transition.LoadCheckpoint(0);
        s.Transition.GoToMenu(BackToBookReason.AliveBack);
        Engine.Run(0.72f);
        Assert.True(!s.SunShafts.enabled && s.CheckpointManager.Started && s.Checkpoints[1].gameObject.activeSelf);
        Assert.Equal(Vector3.zero, s.Player.transform.position);
        Assert.True(Engine.RunUntil(() => s.Player.activeSelf, 0.1f));
        Assert.False(s.MenuController.activeSelf || s.Menu.activeSelf);
        Assert.Equal(Color.white, s.PlayerFader.fadeColor);

        s.Player.transform.position = new Vector3(3, 0, 3);
        Engine.Run(1.5f);
        Assert.Equal(new Vector3(3, 0, 3), s.Player.transform.position);
        Assert.Null(s.CheckpointManager.m_backToBookCheckpoint);
    }

    [Fact]
    public void APressLoadsThePressedPageThoughTheBookFlipsDuringTheShafts()
    {
        CoreScene s = Loop.Walking();
        s.CheckpointManager.StartGame();
        Loop.Enter(s, s.Checkpoints[1]);
        Loop.Enter(s, s.Checkpoints[2]);
        s.Transition.GoToMenu(BackToBookReason.AliveBack);
        Engine.Run(3f);
        // Two presses of Alpha1 from index 3 reach page 1, which belongs to Checkpoints[1].
        for (int i = 0; i < 2; ++i) { Press(KeyCode.Alpha1); Engine.Run(0.6f); }
        Assert.Same(s.Checkpoints[1], s.Book.GetCheckpointForActivePage());
        Input.SetMouseButton(0, true);
        Assert.True(Engine.RunUntil(() => s.Transition.IsInTransition, 1f));
        Input.SetMouseButton(0, false);
        Engine.Run(0.3f);
        // Turning to page 2 while the shafts run changes the active page, but the load still uses
        // the page that was pressed. He lands on checkpoint 1, and the next checkpoint is 2.
        Press(KeyCode.Alpha2);
        Assert.Same(s.Checkpoints[2], s.Book.GetCheckpointForActivePage());
        Assert.True(Engine.RunUntil(() => !s.Transition.IsInTransition, 2f));
        Assert.Equal(s.Checkpoints[1].transform.position, s.Player.transform.position);
        Assert.Same(s.Checkpoints[2], s.CheckpointManager.GetNextCheckpoint());
    }

    /// <summary>
    /// t holds triples of trigger, state and following state, with "" for none. Each trigger leads
    /// from any state into its state, and a non-empty third entry is chained after it with Then.
    /// With "OpenBook", "Opening", "Opened", firing OpenBook enters Opening, which is followed by
    /// Opened. rest names both the child object holding the Animator and the state passed to the
    /// table's constructor.
    /// </summary>
    static Animator Animator(GameObject parent, string rest, params string[] t)
    {
        var table = new AnimatorTable("Base Layer." + rest);
        for (int i = 0; i < t.Length; i += 3)
        {
            table.On(AnimatorTable.AnyState, t[i], "Base Layer." + t[i + 1]).State("Base Layer." + t[i + 1], 0.3f);
            if (t[i + 2] != "") table.Then("Base Layer." + t[i + 1], "Base Layer." + t[i + 2]);
        }
        var a = CoreScene.Child(parent, rest, Vector3.zero).AddComponent<Animator>();
        a.table = table;
        return a;
    }

    [Fact]
    public void TheOlderBookOpensFlipsAndClosesOnKeysTwoAndOne()
    {
        CoreScene s = CoreScene.Build();
        var go = new GameObject("OldBook");
        var book = go.AddComponent<BookJohi>();
        book.m_bookAnimator = Animator(go, "Closed", "OpenBook", "Opening", "Opened", "CloseBook", "Closing", "Closed");
        // Flipping left stays in FlipToLeft, flipping right is chained back to Right, and
        // ResetToRight goes straight to Right.
        string[] page = { "FlipToTheLeft", "FlipToLeft", "", "FlipToTheRight", "FlipToRight", "Right", "ResetToRight", "Right", "" };
        book.m_pageAnimatorA = Animator(go, "Right", page);
        book.m_pageAnimatorB = Animator(go, "Right", page);
        book.m_pageRTCamera = go.AddComponent<Camera>();
        book.m_pageRT = s.Book.m_pageRT;
        book.m_checkpointImage = s.Book.m_checkpointImage;
        book.m_textImage = s.Book.m_textImage;
        // The left pair reuses the core book's quad and the right pair is a new Standard quad, so
        // page 2's front side has a material to check.
        book.m_page0backSide = book.m_page1frontSide = s.Book.m_page0backSide;
        book.m_page1backSide = book.m_page2frontSide = CoreScene.Quad(go, "RightPair", Vector3.zero, Shader.Find("Standard"));

        // These are the expected indices after each press. Four presses of Alpha2 open the book
        // and turn forward to 2; four of Alpha1 turn back and close it to -2. Each press gets 0.7
        // s.
        int[] pages = { -1, 0, 1, 2, 1, 0, -1, -2 };
        for (int i = 0; i < pages.Length; ++i)
        {
            Press(i < 4 ? KeyCode.Alpha2 : KeyCode.Alpha1);
            Engine.Run(0.7f);
            Assert.Equal(pages[i], book.ActivePageIndex);
            // Even pages use m_pageRT[0] and odd ones m_pageRT[1], so page 1 gives 1 % 2 = 1.
            if (pages[i] >= 0) Assert.Same(book.m_pageRT[pages[i] % 2], book.m_page2frontSide.material.mainTexture);
            if (pages[i] >= 0) Assert.Same(book.m_pageRT[pages[i] % 2], book.m_pageRTCamera.targetTexture);
        }
        // Closing ends in Closed, the state chained after Closing.
        Assert.Equal("Base Layer.Closed", book.m_bookAnimator.CurrentStateName);
    }

    [Fact]
    public void TheOlderTransitionRampsTheShaftsAndPlacesTheStoryController()
    {
        CoreScene s = CoreScene.Build();
        var t = new GameObject("OldTransition").AddComponent<BookCheckpointTransition>();
        t.m_mainMenuCharacterController = s.MenuController;
        t.m_redRidingHoodCharacterController = s.Player;
        t.m_sunShafts = new[] { s.SunShafts };
        t.m_screenFader = new[] { s.PlayerFader };
        // Both curves rise linearly from 0 at time 0 to 5 at time 1. At half a second the blur
        // radius should therefore be near 2.5, inside the 2 to 3 range checked.
        t.m_sunShaftBlurRadiusCurve = t.m_sunSahftIntensityCurve = AnimationCurve.Linear(0, 0, 1, 5);
        t.m_playerController = s.PlayerController;
        // One frame lets the new component start up before the load is requested.
        Engine.Step();

        t.LoadCheckpoint(2);
        Engine.Run(0.5f);
        Assert.InRange(s.SunShafts.sunShaftBlurRadius, 2f, 3f);
        Assert.True(s.SunShafts.enabled && s.SunShafts.CurrentBookEffect == BookEffects.AllFX && s.PlayerController.HaltUpdateMovement);
        Engine.Run(0.75f);
        // After 1.25 s in all, the shafts are off, the menu controller is hidden and movement is
        // free again. The player must stand at checkpoint 2 with a white fade colour.
        Assert.False(s.SunShafts.enabled || s.MenuController.activeSelf || s.PlayerController.HaltUpdateMovement);
        Assert.Equal(s.Checkpoints[2].transform.position, s.Player.transform.position);
        Assert.Equal(Color.white, s.PlayerFader.fadeColor);
    }
}
