/*
 * Plays the finale zone under both endings. Build puts the player in the world and makes the wolf
 * with a child trigger tagged Finale. It wires a Finale component onto a trigger box 10 units
 * ahead of the player, with a spawn point 50 beyond it, and runs one frame. Without the time
 * change, entering sends the wolf from the spawn point after the player with the bad-ending
 * sounds. With GaymeVariables.HasModifiedTime set, the tests expect the good ending, closing clips
 * chosen by where the player looks, and a load of level one. The helper properties read the wolf's
 * distance from spawn, the back-to-book reason and the narration clip's name.
 */
using UnityEngine;
using Xunit;

public class EndingTests : GameTest
{
    /// <summary>
    /// Where the wolf is expected to stand once it hides after the bad ending.
    /// </summary>
    static readonly Vector3 Hidden = new Vector3(-187.7f, 46f, -166.1f);
    CoreScene S;
    Finale F;
    WolfBehavior Wolf;
    GameObject Cloths, Granny;

    /// <summary>The player in the world, the finale zone 10 ahead of him, its spawn point 50 further,
    /// and the wolf carrying a "Finale" bite.</summary>
    void Build()
    {
        S = KitchenRig.InWorld(new Vector3(300, 0, 0), false);
        Wolf = KitchenRig.MakeWolf(S, out Cloths, out Granny);
        GameObject jaws = CoreScene.Child(Wolf.gameObject, "Bite", Vector3.zero);
        jaws.tag = "Finale";
        jaws.AddComponent<BoxCollider>().isTrigger = true;
        var go = new GameObject("Finale");
        // The zone stays inactive until every field is wired, then is activated and stepped once.
        go.SetActive(false);
        go.transform.position = new Vector3(300, 0, 10);
        go.AddComponent<BoxCollider>().isTrigger = true;
        F = go.AddComponent<Finale>();
        F.m_playerTransform = S.Player.transform;
        F.m_ovrGamepadController = S.Player.GetComponent<OVRGamepadController>();
        F.m_killMeChecker = S.KillMeChecker;
        F.m_wolfBehavior = Wolf;
        F.m_wolfAudioSource = Wolf.m_myAudioSource;
        F.m_finalHorrorAudioSource = go.AddComponent<AudioSource>();
        F.m_badEndingWolfLoopingSound = Clip("bad loop");
        F.m_badEndingWolfFinalSound = Clip("bad final");
        F.m_goodEndingWolfLoopingSound = Clip("good loop");
        F.m_goodEndingFinalSound = CoreScene.Clip("good final", 3f);
        F.m_grannyCloths = Cloths;
        F.m_grannyHerself = Granny;
        // A child at local (0, 0, 50), so 50 beyond the zone in z.
        F.m_spawnPos = CoreScene.Child(go, "Spawn", new Vector3(0, 0, 50)).transform;
        go.SetActive(true);
        Engine.Step();
    }

    static AudioClip Clip(string name) { return CoreScene.Clip(name, 0.5f); }
    void Walk(Vector3 to) { S.Player.transform.position = to; Engine.Step(); }
    float FromSpawn { get { return Vector3.Distance(F.m_spawnPos.position, Wolf.transform.position); } }
    BackToBookReason Reason { get { return S.CheckpointManager.m_backToBookCheckpoint.m_backToBookReason; } }
    string Narration { get { return S.Managers.GetComponent<AudioSource>().clip.name; } }

    [Fact]
    public void WithoutTheTimeChangeTheWolfRunsThePlayerDownThenHides()
    {
        Build();
        // On entry the wolf is placed at the spawn point with speed 10 and loops the bad loop
        // clip.
        Walk(F.transform.position);
        Assert.True(FromSpawn < 1f);
        Assert.Equal(10f, Wolf.GetComponent<NavMeshAgent>().speed);
        Assert.True(F.m_wolfAudioSource.isPlaying && F.m_wolfAudioSource.loop);
        Assert.Equal("bad loop", F.m_wolfAudioSource.clip.name);

        // Within 8 s the final sound plays, and the reason and narration are set for the bad
        // ending.
        Assert.True(Engine.RunUntil(() => F.m_finalHorrorAudioSource.isPlaying, 8f));
        Assert.Equal("bad final", F.m_finalHorrorAudioSource.clip.name);
        Assert.Equal(BackToBookReason.GameOverBadEnding, Reason);
        Assert.Equal("bad ending", Narration);
        // Within 2 s more the wolf is moved to Hidden with its agent off.
        Assert.True(Engine.RunUntil(() => Wolf.transform.position == Hidden, 2f));
        Assert.False(Wolf.GetComponent<NavMeshAgent>().enabled);

        // one ending per enable: walking in again starts none, re-enabling lets one start
        Assert.True(Engine.RunUntil(() => !S.Transition.IsInTransition, 1f));
        // The menu is closed and the player restored so walking can resume; each entry walks out
        // to the origin first.
        S.Menu.SetActive(false);
        S.Player.SetActive(true);
        Walk(Vector3.zero);
        Walk(F.transform.position);
        Assert.Equal(Hidden, Wolf.transform.position);
        // Toggling the zone re-arms it.
        F.gameObject.SetActive(false);
        F.gameObject.SetActive(true);
        Walk(Vector3.zero);
        Walk(F.transform.position);
        Assert.True(FromSpawn < 1f);
    }

    [Fact]
    public void WithTheTimeChangeTheTranceEndsInTheBookAndTheFinaleLoadsLevelOne()
    {
        Build();
        Transform eye = S.MenuRig.centerEyeAnchor;
        var target = new GameObject("LookTarget").transform;
        target.position = eye.position;
        target.rotation = Quaternion.LookRotation(Vector3.back);
        var spatial = new GameObject("Spatial").AddComponent<AudioSource>();
        // The look direction is a child 1 unit ahead of the centre eye, the target sits at the eye
        // facing back, and the four clips are named so the test can tell which one plays.
        S.CheckpointManager.m_gameOverData = new GameOverData
        {
            m_playerLookDirectio = CoreScene.Child(eye.gameObject, "LookDirection", Vector3.forward).transform,
            m_playerLookTarget = target,
            m_spatialAudioSource = spatial,
            m_audioClip01 = Clip("end 1"), m_audioClip02 = Clip("end 2"), m_audioClip03 = Clip("end 3"), m_audioClip04 = Clip("end 4"),
        };
        GaymeVariables.HasModifiedTime = true;
        Walk(F.transform.position);
        var gamepad = F.m_ovrGamepadController;
        // Within 8 s the gamepad controller is switched off, with the wolf held 13 to 15 units
        // from the player.
        Assert.True(Engine.RunUntil(() => !gamepad.enabled, 8f));
        Assert.InRange(Vector3.Distance(Wolf.transform.position, S.Player.transform.position), 13f, 15f);

        Assert.True(Engine.RunUntil(() => F.m_finalHorrorAudioSource.isPlaying, 1f));
        // Granny reappears between 0.9 and 1.1 s after the final sound starts.
        Engine.Run(0.9f);
        Assert.False(Granny.activeSelf);
        Engine.Run(0.2f);
        Assert.True(Granny.activeSelf);
        // Then the transition starts, the gamepad is back and the reason and narration are those
        // of the good ending.
        Assert.True(Engine.RunUntil(() => S.Transition.IsInTransition, 3f));
        Assert.True(gamepad.enabled);
        Assert.Equal(BackToBookReason.GameOverGoodEnding, Reason);
        Assert.Equal("good ending", Narration);

        // end 3 plays and is kept while the eye holds its pose; turning the eye 90 degrees
        // switches to end 4 within 0.05 s.
        Assert.True(Engine.RunUntil(() => spatial.isPlaying && spatial.clip.name == "end 3", 4f));
        Engine.Run(1f);
        Assert.Equal("end 3", spatial.clip.name);
        eye.localRotation = Quaternion.Euler(0, 90, 0);
        Engine.Run(0.05f);
        Assert.Equal("end 4", spatial.clip.name);
        Assert.True(Engine.RunUntil(() => Application.loadedLevel == 1, 1f));
        Assert.Single(Log, m => m.StartsWith("TransitionManager GoToMenu")); // the wolf stood still: no bite
    }

    [Fact]
    public void AFinaleBiteAfterTheTimeChangeCountsAsTheGoodEnding()
    {
        Build();
        GaymeVariables.HasModifiedTime = true;
        // Placing the wolf on the player lets its Finale bite trigger without entering the zone,
        // and after the time change that still counts as the good ending.
        Wolf.transform.position = S.Player.transform.position;
        Assert.True(Engine.RunUntil(() => S.Transition.IsInTransition, 1f));
        Assert.Equal(BackToBookReason.GameOverGoodEnding, Reason);
    }
}
