/*
 * Drives the checkpoint loop of a built core scene through the engine and asserts what the
 * checkpoint manager, transition and book report. Loop holds the shared steps. Walking builds and
 * starts the scene with the player active. Enter puts the player on a component's position and
 * steps once so its trigger registers. Trigger drops a tagged trigger box into the world. Each
 * test then moves the player or runs time, and reads checkpoint visibility, the manager's next
 * checkpoint, logged errors and the back-to-book checkpoint. Every position change needs a step
 * before its effects can be asserted.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Small steps of the core loop shared by the checkpoint and book tests.</summary>
static class Loop
{
    /// <summary>The scene loads and the player walks from the first checkpoint, without the book.</summary>
    public static CoreScene Walking(int checkpoints = 4)
    {
        CoreScene s = CoreScene.Build(checkpoints);
        // Half a second of start-up runs while the player is still inactive, so checkpoints are
        // validated and hidden before any of them can be entered.
        Engine.Run(0.5f);
        s.Player.SetActive(true);
        // One step with the player active; CheckpointTests expects the second checkpoint to be
        // visible after this.
        Engine.Step();
        return s;
    }

    /// <summary>
    /// Hidden checkpoints have to be re-activated by the caller before this can trigger them, as
    /// the tests do.
    /// </summary>
    public static void Enter(CoreScene s, Component c)
    {
        s.Player.transform.position = c.transform.position;
        Engine.Step();
    }

    /// <summary>
    /// The object's name and tag are both the given tag, for lethal tags such as Wolf and Water or
    /// an untagged helper; the object is returned so a component can be added to it.
    /// </summary>
    public static GameObject Trigger(string tag, Vector3 position)
    {
        var go = new GameObject(tag) { tag = tag };
        go.transform.position = position;
        go.AddComponent<BoxCollider>().isTrigger = true;
        return go;
    }
}

/// <summary>
/// Errors, Log and Press come from the GameTest base; each test builds its own scene.
/// </summary>
public class CheckpointLoopTests : GameTest
{
    [Fact]
    public void StartValidatesHidesAllBeginsAtTheFirst_TheIndicatorFollowsAfterItsDelay()
    {
        CoreScene s = CoreScene.Build(5);
        // Pointing the last checkpoint back at the third closes a loop among checkpoints 2, 3 and
        // 4; start-up is expected to report exactly three errors mentioning "circular".
        s.Checkpoints[4].m_nextValidCheckpoints = new[] { s.Checkpoints[2] };
        s.Checkpoints[0].m_showIndicatorAfterSeconds = 2f;
        s.Player.transform.position = new Vector3(5, 0, 5);
        s.Player.transform.rotation = Quaternion.Euler(0, 90, 0);
        Engine.Run(0.5f);

        Assert.Equal(3, Errors.Count(e => e.Contains("circular")));
        // Only the first checkpoint's successor is left visible: the first is hidden as already
        // reached and the rest wait.
        Assert.Equal(new[] { false, true, false, false, false }, s.Checkpoints.Select(c => c.gameObject.activeSelf));
        Assert.Same(s.Checkpoints[1], s.CheckpointManager.GetNextCheckpoint());
        // The first checkpoint's saved position stays zero, although the player stands at (5, 0,
        // 5).
        Assert.Equal(Vector3.zero, s.Checkpoints[0].m_savedPosition);

        s.Player.SetActive(true);
        // Counting from the build, 0.5 + 1 = 1.5 s leaves the 2 s indicator delay unreached, and
        // 0.6 s more (2.1 s) passes it.
        Engine.Run(1f);
        Assert.False(s.Indicator.m_indicator.gameObject.activeSelf);
        Engine.Run(0.6f);
        Assert.True(s.Indicator.m_indicator.gameObject.activeSelf);
        // For the player placed and turned as above, the indicator is expected to sit left of
        // centre, below x = -1.
        Assert.True(s.Indicator.m_indicator.localPosition.x < -1f);
    }

    [Fact]
    public void ANonSuccessorIsAcceptedWithAnErrorAndDelayedSuccessorsWait()
    {
        CoreScene s = Loop.Walking(5);
        // Checkpoint 3 is shown by hand and made to hold back its successors, so entering it skips
        // checkpoints 1 and 2.
        s.Checkpoints[3].m_delayNextValidCheckpointsActivation = true;
        s.Checkpoints[3].gameObject.SetActive(true);

        Loop.Enter(s, s.Checkpoints[3]);

        // The out-of-order entry is still accepted but logs exactly one error, and the skipped
        // successor 1 is hidden.
        Assert.Single(Errors, e => e.Contains("NOT a successor"));
        Assert.False(s.Checkpoints[1].gameObject.activeSelf || s.Checkpoints[4].gameObject.activeSelf);
        // With the delay flag set, the manager already names checkpoint 4 as next, while 4 stays
        // hidden until ActivateNextValidCheckpoints is called.
        Assert.Same(s.Checkpoints[4], s.CheckpointManager.GetNextCheckpoint());
        s.CheckpointManager.ActivateNextValidCheckpoints();
        Assert.True(s.Checkpoints[4].gameObject.activeSelf);
    }

    [Fact]
    public void AWolfCheckpointSwitchesTheWolfOnceAndPlaysItsSound()
    {
        CoreScene s = Loop.Walking();
        // A minimal wolf: agent, animator, the player as target, one object for both granny
        // fields, and one audio source shared by the wolf and the checkpoint with a 2 s clip.
        var go = new GameObject("Wolf");
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<Animator>();
        var wolf = go.AddComponent<WolfBehavior>();
        wolf.m_playerTransform = s.Player.transform;
        wolf.m_grannyCloths = wolf.m_grannyHerself = new GameObject("granny");
        Checkpoint cp = s.Checkpoints[1];
        cp.m_triggeredAudioSource = wolf.m_myAudioSource = go.AddComponent<AudioSource>();
        cp.m_triggeredAudioSource.clip = CoreScene.Clip("howl", 2f);
        cp.m_wolfBehavior = wolf;
        cp.m_wolfActionOnTrigger = WolfBehaviorState.Hidden;

        Loop.Enter(s, cp);
        Assert.True(cp.m_triggeredAudioSource.isPlaying);
        // Moving away and running 2.5 s lets the 2 s clip finish before the checkpoint is entered
        // again.
        s.Player.transform.position = new Vector3(30, 0, 0);
        Engine.Run(2.5f);
        // Re-showing and re-entering the same checkpoint must neither replay the sound nor switch
        // the wolf again, so the log holds a single "state = Hidden" line.
        cp.gameObject.SetActive(true);
        Loop.Enter(s, cp);
        Engine.Step();

        Assert.False(cp.m_triggeredAudioSource.isPlaying);
        Assert.Single(Log, l => l.Contains("state = Hidden"));
    }

    [Fact]
    public void AWolfKillsOnceWithItsClipHaltedThenTheBookOpensOnTheDeathPage()
    {
        CoreScene s = Loop.Walking();
        int deaths = 0; bool backEvent = false;
        s.KillMeChecker.PlayerDied += tag => ++deaths;
        s.Transition.OnBackToMainMenu += () => backEvent = true;
        Loop.Enter(s, s.Checkpoints[1]);
        // A Wolf trigger at the player's feet starts the kill; a Water trigger a step later must
        // not add a second death.
        Loop.Trigger("Wolf", s.Player.transform.position);
        Engine.Step();
        Loop.Trigger("Water", s.Player.transform.position);
        Engine.Run(1f);
        // One second in, movement is halted and the kill sound plays, but PlayerDied has not fired
        // yet.
        Assert.True(s.PlayerController.HaltUpdateMovement && s.KillMeChecker.m_audioSource.isPlaying && deaths == 0);
        Assert.True(Engine.RunUntil(() => !s.Player.activeSelf, 1.5f));

        Checkpoint back = s.CheckpointManager.m_backToBookCheckpoint;
        // By the time the player is deactivated, exactly one death is reported, the back-to-menu
        // event has fired and movement is released.
        Assert.True(deaths == 1 && backEvent && !s.PlayerController.HaltUpdateMovement);
        Assert.Equal(BackToBookReason.DeadWolf, back.m_backToBookReason);
        Assert.Same(s.CheckpointManager.m_killedByWolfAudioText[0].m_audioClip, s.Managers.GetComponent<AudioSource>().clip);
        // The back-to-book checkpoint takes over the successor array of checkpoint 1, the last one
        // crossed.
        Assert.Same(s.Checkpoints[1].m_nextValidCheckpoints, back.m_nextValidCheckpoints);
        // The book opens on the fatality page for that checkpoint, with the menu active and the
        // fader set to black.
        Assert.True(s.Book.GetCheckpointForActivePage() == back && s.Book.IsFatalityPageCheckpoint && s.MenuController.activeSelf);
        Assert.Equal(Color.black, s.MenuFader.fadeColor);
    }

    [Fact]
    public void WaterWithinTwelveSecondsOfBalancingIsAFailedBalance()
    {
        // Running 20 s first keeps Time.time minus 12.1 s positive.
        Engine.Run(20f);
        // 11.9 s since balancing is inside the 12 s window, so Water counts as a failed balance;
        // at 12.1 s it is plain drowning.
        GaymeVariables.LastTimeBalancing = Time.time - 11.9f;
        Assert.Equal(BackToBookReason.DeadBalanceFailed, GaymeVariables.FatalTagToBookReason("Water"));
        GaymeVariables.LastTimeBalancing = Time.time - 12.1f;
        Assert.Equal(BackToBookReason.DeadDrowned, GaymeVariables.FatalTagToBookReason("Water"));
    }

    [Fact]
    public void EscapeGoesBackAliveOnlyOnceUnlockedAndEnabled_PageAfterTheCurrent()
    {
        CoreScene s = Loop.Walking();
        // Right after StartGame, Escape starts no transition, and it still starts none after an
        // EnableBackButtonTrigger has been entered and the button disabled.
        s.CheckpointManager.StartGame();
        Press(KeyCode.Escape);
        Assert.False(s.Transition.IsInTransition);
        Loop.Enter(s, Loop.Trigger("Untagged", new Vector3(0, 0, 10)).AddComponent<EnableBackButtonTrigger>());
        s.Transition.EnableBackButton(false);
        Press(KeyCode.Escape);
        Assert.False(s.Transition.IsInTransition);

        // Only with checkpoint 1 crossed and the button enabled does Escape take the player out
        // within 1 s.
        Loop.Enter(s, s.Checkpoints[1]);
        s.Transition.EnableBackButton(true);
        Press(KeyCode.Escape);
        Assert.True(Engine.RunUntil(() => !s.Player.activeSelf, 1f));

        Checkpoint back = s.CheckpointManager.m_backToBookCheckpoint;
        Assert.Equal(BackToBookReason.AliveBack, back.m_backToBookReason);
        // The book lists the back checkpoint right after the current checkpoint 1, pushing 2 and 3
        // down; page index 2 is that slot.
        Assert.Equal(new[] { s.Checkpoints[0], s.Checkpoints[1], back, s.Checkpoints[2], s.Checkpoints[3] },
            s.CheckpointManager.GetCheckpointBookData());
        Assert.Equal(2, s.Book.ActivePageIndex);
    }
}
