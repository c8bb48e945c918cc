/*
 * Builds a kitchen around the player and drives it through simulated frames, clicks and button
 * presses. The tests check door gaze and swings, the unlock, open and slam steps with and without
 * the key, and the wolf's kill and the retry after it. KitchenRig creates each object inactive,
 * wires its fields and only then activates it, so each component is enabled with its references
 * already set. The doors sit ahead of the player along +z, the wolf 6 units along +x and both wolf
 * zones 10 units behind. The tests then only step the engine and read hints, the spoken clip, door
 * state and transitions, each on a rig built fresh on GameTest's reset world.
 */
using UnityEngine;
using Xunit;

/// <summary>The core scene with the player in the world; the kitchen doors ahead of him, the wolf to
/// his right, the wolf zones behind him.</summary>
class KitchenRig
{
    /// <summary>
    /// WolfPos is PlayerPos plus 6 along +x, so Face(Wolf.transform.position) turns the player to
    /// his right, away from the doors at z = 3 and z = 6.
    /// </summary>
    public static readonly Vector3 PlayerPos = new Vector3(200, 0, 0), WolfPos = new Vector3(206, 0, 0);
    public CoreScene S;
    public KitchenScene K;
    public DoorBehaviour Door1, Door2;
    public WolfBehavior Wolf;
    public GameObject Cloths, Granny;

    /// <summary>
    /// Per this table, kitchenAttack leads from IDLE_KITCHEN to KITCHEN_ATTACK, given 1.5 s, then
    /// to KITCHEN_ATTACK_ATTACK and back to IDLE, while reset and kitchenIdle reach their states
    /// from any state; the scene test waits for KITCHEN_ATTACK by name.
    /// </summary>
    public static AnimatorTable WolfTable()
    {
        return new AnimatorTable("Base Layer.IDLE").On(AnimatorTable.AnyState, "reset", "Base Layer.IDLE")
            .On(AnimatorTable.AnyState, "kitchenIdle", "Base Layer.IDLE_KITCHEN")
            .On("Base Layer.IDLE_KITCHEN", "kitchenAttack", "Base Layer.KITCHEN_ATTACK")
            .State("Base Layer.KITCHEN_ATTACK", 1.5f).Then("Base Layer.KITCHEN_ATTACK", "Base Layer.KITCHEN_ATTACK_ATTACK")
            .Then("Base Layer.KITCHEN_ATTACK_ATTACK", "Base Layer.IDLE")
            .On("Base Layer.IDLE", "omiTranse", "Base Layer.OMI_TRANSE")
            .State("Base Layer.OMI_TRANSE", 2.5f).Then("Base Layer.OMI_TRANSE", "Base Layer.OMI_SCREAM");
    }

    /// <summary>
    /// The wolf stays inactive until its player, audio source and both granny objects are assigned;
    /// the granny objects are handed out so KitchenScene can be given the same instances.
    /// </summary>
    public static WolfBehavior MakeWolf(CoreScene s, out GameObject cloths, out GameObject granny)
    {
        var go = new GameObject("Wolf");
        go.SetActive(false);
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<Animator>().table = WolfTable();
        var w = go.AddComponent<WolfBehavior>();
        w.m_playerTransform = s.Player.transform;
        w.m_myAudioSource = go.AddComponent<AudioSource>();
        w.m_grannyCloths = cloths = new GameObject("GrannyCloths");
        w.m_grannyHerself = granny = new GameObject("Granny");
        go.SetActive(true);
        return w;
    }

    /// <summary>
    /// Gives every door and zone the same 1.5 x 3 x 0.2 box collider and leaves the object
    /// inactive, so the caller can set fields before activating it.
    /// </summary>
    static T Inactive<T>(string name, Vector3 pos) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = pos;
        go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 3f, 0.2f);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Places the door at height 1.6, z units ahead of the player, with two materials so the gaze
    /// test can check that each one is swapped to the rim shader and comes back as Wood then Metal.
    /// The private fields set here are the 90 degree target yaw the swing asserts compare against,
    /// the rig used for gaze, and the rim shader.
    /// </summary>
    DoorBehaviour Door(string name, float z)
    {
        var d = Inactive<DoorBehaviour>(name, PlayerPos + new Vector3(0, 1.6f, z));
        d.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Wood")), new Material(Shader.Find("Metal")) };
        CoreScene.Set(d, "m_DoorLocalTargetRot", new Vector3(0, 90, 0));
        CoreScene.Set(d, "m_OVRCameraRig", S.PlayerRig);
        CoreScene.Set(d, "m_rimShader", S.RimShader);
        d.gameObject.SetActive(true);
        return d;
    }

    /// <summary>
    /// The zone is left inactive; the tests show the scene switching both zones on after the halt
    /// and off again on death. Its action on trigger is Hidden, and entering it disables the wolf's
    /// NavMeshAgent.
    /// </summary>
    WolfTrigger Zone(string name)
    {
        var t = Inactive<WolfTrigger>(name, PlayerPos + new Vector3(0, 0, -10));
        t.GetComponent<BoxCollider>().isTrigger = true;
        t.m_wolfBehavior = Wolf;
        t.m_triggeredAudioSource = new GameObject(name + " sound").AddComponent<AudioSource>();
        t.m_triggeredAudioSource.clip = CoreScene.Clip(name, 1f);
        t.m_wolfActionOnTrigger = WolfBehaviorState.Hidden;
        return t;
    }

    /// <summary>
    /// Names shorter than 7 characters get 0.5 s clips. For example "cant 1", "unlock" and "slam"
    /// are 0.5 s, while "hi grandma" (10) and "glass smash" (11) are 1 s, which is why the refusal
    /// loop waits 0.6 s between tries.
    /// </summary>
    static AudioClip Clip(string name) { return CoreScene.Clip(name, name.Length < 7 ? 0.5f : 1f); }

    /// <summary>
    /// The core scene runs 0.5 s with its menu before the player is moved and shown.
    /// delayCheckpoints goes into the first checkpoint, and the scene test sees Checkpoints[1] stay
    /// off until the slam.
    /// </summary>
    public static CoreScene InWorld(Vector3 at, bool delayCheckpoints)
    {
        CoreScene s = CoreScene.Build();
        s.Checkpoints[0].m_delayNextValidCheckpointsActivation = delayCheckpoints;
        Engine.Run(0.5f);
        s.Menu.SetActive(false);
        s.Player.transform.position = at;
        s.Player.SetActive(true);
        return s;
    }

    /// <summary>
    /// With enableScene false only the doors and wolf are live, as the gaze test needs. Otherwise
    /// the scene is activated last and runs 0.1 s, so the wolf already stands at WolfPos with the
    /// cloths shown when the test starts.
    /// </summary>
    public KitchenRig(bool enableScene = true)
    {
        S = InWorld(PlayerPos, true);
        Wolf = MakeWolf(S, out Cloths, out Granny);
        Door1 = Door("Door1", 3f);
        Door2 = Door("Door2", 6f);

        var go = new GameObject("KitchenScene");
        go.SetActive(false);
        K = go.AddComponent<KitchenScene>();
        K.m_playerController = S.PlayerController;
        K.m_playerTransform = S.Player.transform;
        K.m_wolfBehavior = Wolf;
        K.m_kitchenPos = WolfPos;
        K.m_kitchenRot = new Vector3(0, -90, 0);
        K.m_grannyCloths = Cloths;
        K.m_grannyHerself = Granny;
        K.m_Door01 = Door1;
        K.m_Door02 = Door2;
        K.m_kitchenSceneAudioSource = go.AddComponent<AudioSource>();
        K.m_cantOpenAudioClips = new[] { Clip("cant 1"), Clip("cant 2") };
        K.m_hiGrandmaAudioClip = Clip("hi grandma");
        K.m_wolfSaysHiAudioClip = Clip("wolf says hi");
        K.m_wolfGlasSmashAudioClip = Clip("glass smash");
        // Children of the scene object at its origin, used for the door audio source and the three
        // hints.
        System.Func<string, GameObject> child = n => CoreScene.Child(go, n, Vector3.zero);
        K.m_doorSoundsAudioSource = child("DoorSounds").AddComponent<AudioSource>();
        K.m_unlockDoorAudioClip = Clip("unlock");
        K.m_openDoorAudioClip = Clip("open");
        K.m_slamDoorAudioClip = Clip("slam");
        K.m_howToUnlockHint = child("UnlockHint");
        K.m_howToOpenHint = child("OpenHint");
        K.m_slamDoorHint = child("SlamHint");
        K.m_wolfTrigger01 = Zone("WolfZone1");
        K.m_wolfTrigger02 = Zone("WolfZone2");
        go.SetActive(enableScene);
        Engine.Run(0.1f);
    }

    /// <summary>
    /// Quaternion.LookRotation needs a non-zero direction, so p must differ from the player's
    /// position.
    /// </summary>
    public void Face(Vector3 p) { S.Player.transform.rotation = Quaternion.LookRotation(p - S.Player.transform.position); }

    /// <summary>
    /// Null while the voice source is silent, so tests can tell "nothing said" apart from a clip
    /// name.
    /// </summary>
    public string Voice { get { return K.m_kitchenSceneAudioSource.isPlaying ? K.m_kitchenSceneAudioSource.clip.name : null; } }

    /// <summary>
    /// Follows the keyed path up to the slam prompt: key, a click that opens Door1 within 3 s,
    /// another click, then facing the wolf until the slam hint shows. Nothing is clicked after
    /// that, which leaves the wolf free to kill.
    /// </summary>
    public void RunToSlamHint()
    {
        GaymeVariables.HasKey = true;
        // One frame lets the scene see HasKey before the click; the scene test shows the open hint
        // appearing after such a frame.
        Engine.Step();
        GameTest.Click();
        Assert.True(Engine.RunUntil(() => Door1.IsDoorOpen, 3f));
        Engine.Step();
        GameTest.Click();
        Face(Wolf.transform.position);
        Assert.True(Engine.RunUntil(() => K.m_slamDoorHint.activeSelf, 3f));
    }
}

public class KitchenDoorTests : GameTest
{
    [Fact]
    public void GazeHighlightsTheDoorAndASwingTakesOneSecond()
    {
        // Built with the scene off, so only the door's own gaze and swing code act.
        var k = new KitchenRig(false);
        DoorBehaviour d = k.Door1;
        // Door1 is 3 units ahead: a reach of 2 misses it and 10 hits it, and the hit swaps every
        // material to the rim shader.
        Assert.False(d.HitDoor(2f));
        Assert.True(d.HitDoor(10f));
        Assert.All(d.GetComponent<Renderer>().materials, m => Assert.Same(k.S.RimShader, m.shader));
        // Turning to +x loses the gaze, and the miss restores the original shaders in their order.
        k.Face(KitchenRig.PlayerPos + Vector3.right);
        Assert.False(d.HitDoor(10f));
        Material[] mats = d.GetComponent<Renderer>().materials;
        Assert.Equal(new[] { "Wood", "Metal" }, new[] { mats[0].shader.name, mats[1].shader.name });

        Quaternion closed = d.transform.localRotation;
        // Toggle, 0.5 s, CloseDoor, toggle again: the door is still 35 to 55 degrees from closed
        // right after, so restarting the swing doesn't snap it shut, and it reaches 90 degrees
        // within the next 0.6 s.
        d.ToggleDoor();
        Engine.Run(0.5f);
        d.CloseDoor();
        d.ToggleDoor();
        Assert.InRange(Quaternion.Angle(closed, d.transform.localRotation), 35f, 55f);
        Engine.Run(0.6f);
        Assert.True(d.IsDoorOpen);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 90, 0), d.transform.localRotation), 2);
        // A close takes at most 1.1 s and lands exactly on the closed rotation.
        d.ToggleDoor();
        Engine.Run(1.1f);
        Assert.Equal(closed, d.transform.localRotation);
        d.ToggleDoor();
        Engine.Run(1.1f);
        // InstantOpen called 0.3 s into a close still leaves the door at 90 degrees after 1 s.
        d.ToggleDoor();
        Engine.Run(0.3f);
        d.InstantOpen();
        Engine.Run(1f);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 90, 0), d.transform.localRotation), 2);
    }
}

public class KitchenSceneTests : GameTest
{
    [Fact]
    public void WithTheKeyBothDoorsOpenAndSlammingInTimeSurvives()
    {
        var k = new KitchenRig();
        Assert.Equal(KitchenRig.WolfPos, k.Wolf.transform.position);
        Assert.True(k.Cloths.activeSelf && !k.Granny.activeSelf);
        // With the key, one frame swaps the unlock hint for the open hint; the click speaks
        // "unlock", Door1 opens within 2 s and the key is used up.
        GaymeVariables.HasKey = true;
        Engine.Step();
        Assert.True(k.K.m_howToOpenHint.activeSelf && !k.K.m_howToUnlockHint.activeSelf);
        Click();
        Assert.Equal("unlock", k.Voice);
        Assert.True(Engine.RunUntil(() => k.Door1.IsDoorOpen, 2f));
        Engine.Step();
        Assert.False(GaymeVariables.HasKey);

        // Gamepad X is looked up by its name; one pressed frame halts the player's movement and
        // switches on both wolf zones.
        string x = OVRGamepadController.ButtonNames[(int)OVRGamepadController.Button.X];
        Input.SetButton(x, true);
        Engine.Step();
        Input.SetButton(x, false);
        Assert.True(k.S.PlayerController.HaltUpdateMovement);
        Assert.True(k.K.m_wolfTrigger01.gameObject.activeSelf && k.K.m_wolfTrigger02.gameObject.activeSelf);
        // While the scene holds the player, Escape starts no transition even with the back button
        // on; the same press at the end of this test does.
        GaymeVariables.BackToMainMenuButtonActivated = true;
        Press(KeyCode.Escape);
        Assert.False(k.S.Transition.IsInTransition);

        // Facing the wolf after 1.5 s makes him speak "hi grandma" within 0.05 s, and once he
        // reaches KITCHEN_ATTACK the cloths are hidden.
        Engine.Run(1.5f);
        k.Face(k.Wolf.transform.position);
        Engine.Run(0.05f);
        Assert.Equal("hi grandma", k.Voice);
        Assert.True(Engine.RunUntil(() => k.Wolf.GetComponent<Animator>().CurrentStateName == "Base Layer.KITCHEN_ATTACK", 2f));
        Assert.False(k.Cloths.activeSelf);
        // The slam hint appears between 0.6 and 0.8 s after the attack state is reached, and
        // checkpoint 1 is still off.
        Engine.Run(0.6f);
        Assert.False(k.K.m_slamDoorHint.activeSelf);
        Engine.Run(0.2f);
        Assert.True(k.K.m_slamDoorHint.activeSelf);
        Assert.False(k.S.Checkpoints[1].gameObject.activeSelf);

        // The slam click gives movement back and enables checkpoint 1, then the glass smash plays
        // and the scene deactivates itself.
        Click();
        Assert.False(k.S.PlayerController.HaltUpdateMovement);
        Assert.True(k.S.Checkpoints[1].gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => k.Voice == "glass smash", 2f));
        Assert.True(Engine.RunUntil(() => !k.K.gameObject.activeSelf, 2f));

        // leaving by a wolf zone hands the wolf its state once
        k.S.Player.transform.position = k.K.m_wolfTrigger01.transform.position;
        // One entry switches the zone off, plays its sound and disables the wolf's NavMeshAgent.
        Engine.Run(0.1f);
        Assert.False(k.K.m_wolfTrigger01.gameObject.activeSelf);
        Assert.True(k.K.m_wolfTrigger01.m_triggeredAudioSource.isPlaying);
        Assert.False(k.Wolf.GetComponent<NavMeshAgent>().enabled);
        Press(KeyCode.Escape);
        Assert.True(k.S.Transition.IsInTransition);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WithoutTheKeyRefusalsPlayInOrderAndTheMenuBlocksTheDoor()
    {
        // Without the key the unlock hint shows instead of the open hint.
        var k = new KitchenRig();
        Assert.True(k.K.m_howToUnlockHint.activeSelf && !k.K.m_howToOpenHint.activeSelf);
        var heard = new System.Collections.Generic.List<string>();
        // Each round clicks, records the clip, clicks again and waits 0.6 s, past the 0.5 s
        // refusal clip. The refusals run "cant 1", "cant 2" and then stay on the last one, and the
        // door never opens.
        for (int i = 0; i < 3; ++i)
        {
            Click();
            heard.Add(k.Voice);
            Click();
            Engine.Run(0.6f);
        }
        Assert.Equal(new[] { "cant 1", "cant 2", "cant 2" }, heard);
        Assert.False(k.Door1.IsDoorOpen);

        // While the menu is active a click does nothing even with the key: no clip is spoken and
        // no open hint is shown.
        k.S.Menu.SetActive(true);
        GaymeVariables.HasKey = true;
        Click();
        Assert.Null(k.Voice);
        Assert.False(k.K.m_howToOpenHint.activeSelf);
    }

    [Fact]
    public void WithoutASlamTheWolfKillsAndTheRetryStartsWithDoorOneOpen()
    {
        // Without a slam the death starts a transition with reason DeadWolf; the scene then
        // deactivates itself and restores the menu, the wolf at WolfPos and the cloths.
        var k = new KitchenRig();
        k.RunToSlamHint();
        Assert.True(Engine.RunUntil(() => k.S.Transition.IsInTransition, 3f));
        Assert.Equal(BackToBookReason.DeadWolf, k.S.CheckpointManager.m_backToBookCheckpoint.m_backToBookReason);
        Assert.True(Engine.RunUntil(() => !k.K.gameObject.activeSelf, 3f));
        Assert.True(k.S.Menu.activeSelf);
        Assert.Equal(KitchenRig.WolfPos, k.Wolf.transform.position);
        Assert.True(k.Cloths.activeSelf);
        // the death gives back control and the back button, and switches the wolf zones off
        Assert.False(k.S.PlayerController.HaltUpdateMovement);
        Assert.False(k.K.m_wolfTrigger01.gameObject.activeSelf || k.K.m_wolfTrigger02.gameObject.activeSelf);
        // Once the death transition ends, the back button starts a new transition.
        Assert.True(Engine.RunUntil(() => !k.S.Transition.IsInTransition, 1f));
        GaymeVariables.BackToMainMenuButtonActivated = true;
        Press(KeyCode.Escape);
        Assert.True(k.S.Transition.IsInTransition);
        Assert.True(Engine.RunUntil(() => !k.S.Transition.IsInTransition, 3f));

        // Re-entering the world, Door1 is already open and can't be gazed at, Door2 is closed and
        // no unlock hint shows; one click opens Door2.
        k.S.Menu.SetActive(false);
        k.S.Player.SetActive(true);
        k.Face(KitchenRig.PlayerPos + Vector3.forward);
        k.K.gameObject.SetActive(true);
        Assert.True(k.Door1.IsDoorOpen && !k.Door2.IsDoorOpen);
        Assert.False(k.Door1.HitDoor(10f));
        Engine.Run(0.1f);
        Assert.False(k.K.m_howToUnlockHint.activeSelf);
        Click();
        Assert.True(Engine.RunUntil(() => k.Door2.IsDoorOpen, 2f));
    }
}
