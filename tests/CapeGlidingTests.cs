/*
 * Covers cape gliding from a ledge. Cliff builds the core scene and gives the player a rigidbody,
 * a capsule and a disabled CapeGlidingControl wired to the rig, wind anchors, audio and cape. It
 * places a launch trigger above a ledge, ground and an optional tree, then stands the player two
 * units short of the trigger. Launch walks him forward until the log shows the start and reports
 * whether the glider took over. The facts check the launch with and without the cape, cape growth,
 * landing, deaths by tree and by tilt, turning input, the wind gusts and the head-roll push.
 */
using UnityEngine;
using Xunit;

public class CapeGlidingTests : GameTest
{
    CoreScene s;
    CapeGlidingControl glider;
    Rigidbody body;
    CapsuleCollider capsule;
    AudioSource launchSound;
    /// <summary>
    /// This is the centre eye anchor, whose local roll the push tests set.
    /// </summary>
    Transform head { get { return s.PlayerRig.centerEyeAnchor; } }

    /// <summary>
    /// The player rig with the (disabled) glider, a launch trigger on a ledge 20 up, the ground
    /// below and, when asked, a tree 8 ahead. The player stands just behind the trigger.
    /// </summary>
    void Cliff(bool cape, bool tree = false)
    {
        s = CoreScene.Build();
        GameObject p = s.Player;
        body = p.AddComponent<Rigidbody>();
        capsule = p.AddComponent<CapsuleCollider>();
        glider = p.AddComponent<CapeGlidingControl>();
        glider.enabled = false;
        glider.m_rrhOVRPlayerController = s.PlayerController;
        glider.m_rigidbody = body;
        glider.m_capsuleCollider = capsule;
        glider.m_characterController = s.CharacterController;
        glider.m_ovrCameraRig = s.PlayerRig;
        glider.m_windAnchor = CoreScene.Child(p, "WindAnchor", new Vector3(0, 1, 0)).transform;
        glider.m_counterWindAnchor = CoreScene.Child(p, "CounterWindAnchor", new Vector3(0, 1, 0)).transform;
        glider.m_audioSource = CoreScene.Child(p, "CapeAudio", Vector3.zero).AddComponent<AudioSource>();
        glider.m_windAudioClip = CoreScene.Clip("wind", 0.5f);
        glider.m_dyingAudioClip = CoreScene.Clip("dying", 1f);
        glider.m_cape = CoreScene.Child(p, "Cape", Vector3.zero).transform;
        glider.m_cape.localScale = Vector3.one * 5;

        var launch = new GameObject("LaunchTrigger");
        // The trigger object stays inactive until its collider, sound and m_capeGlidingControl are
        // in place.
        launch.SetActive(false);
        launch.transform.position = new Vector3(300, 20, 0);
        launch.AddComponent<BoxCollider>().isTrigger = true;
        var trigger = launch.AddComponent<CapeGlidingTrigger>();
        trigger.m_audioSource = launchSound = launch.AddComponent<AudioSource>();
        launchSound.clip = CoreScene.Clip("no cape", 1f);
        CoreScene.Set(trigger, "m_capeGlidingControl", glider);
        launch.SetActive(true);
        // The ledge top is at 19.2, just under the trigger at height 20. The ground below has its
        // top at 0.5.
        Box("Ledge", new Vector3(300, 19, 0), new Vector3(4, 0.4f, 4));
        Box("Ground", new Vector3(300, 0, 0), new Vector3(200, 1, 200));
        // The tree spans z 7.5 to 8.5 and height 0 to 20, right across the glide path along +z.
        // That is why the tree test expects him past z 7.
        if (tree) Box("Tree", new Vector3(300, 10, 8), new Vector3(10, 20, 1)).tag = "Tree";

        Engine.Run(0.5f);
        // HasCape is set before the player is placed and switched on next to the trigger.
        GaymeVariables.HasCape = cape;
        p.transform.position = new Vector3(300, 20, -2);
        p.SetActive(true);
        Engine.Step();
        Assert.False(glider.IsCapeGlidingEnabled());
    }

    static GameObject Box(string name, Vector3 at, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>Walks forward into the launch trigger; true when the glider took over.</summary>
    bool Launch()
    {
        Input.SetAxis("Vertical", 1);
        // The wait's own result is dropped; whether the glider is enabled afterwards is the
        // answer.
        Engine.RunUntil(() => Log.Contains("CAPE GLIDING START"), 1);
        Input.SetAxis("Vertical", 0);
        return glider.IsCapeGlidingEnabled();
    }

    /// <summary>
    /// Back in the book means the player is switched off within ten seconds.
    /// </summary>
    bool BackInBook() { return Engine.RunUntil(() => !s.Player.activeSelf, 10); }

    [Fact]
    public void WithTheCapeHeGlidesOffTheLedgeAndLandsOnTheGround()
    {
        Cliff(cape: true);
        // A box standing at the trigger's spot for one frame must not start gliding, and it is
        // then destroyed.
        GameObject wolf = Box("Wolf", new Vector3(300, 20, 0), Vector3.one);
        Engine.Step();
        Assert.False(glider.IsCapeGlidingEnabled());
        Object.Destroy(wolf);
        // A long footstep clip is left playing, and the launch must stop it.
        s.PlayerController.WalkingRunningAudioSource.clip = CoreScene.Clip("steps", 5);
        s.PlayerController.WalkingRunningAudioSource.Play();
        Assert.True(Launch());
        float start = Time.time;
        Assert.True(GaymeVariables.IsCapeGliding);
        Assert.Equal(start, GaymeVariables.LastTimeCapeGliding);
        Assert.False(s.PlayerController.WalkingRunningAudioSource.isPlaying);
        // The launch throws him upward and forward along +z.
        Assert.True(body.velocity.y > 0 && body.velocity.z > 0);
        // The trigger's no-cape sound stays silent when he has the cape.
        Assert.False(launchSound.isPlaying);

        Engine.Run(0.2f);
        // The cape grows from 5 to about 10 at 0.2 s, and to a full 15, three times its size, by
        // 0.45 s.
        Assert.InRange(glider.m_cape.localScale.x, 9, 11);
        Engine.Run(0.25f);
        Assert.Equal(15f, glider.m_cape.localScale.x);

        // the ledge he started on touched him at take-off; only the ground lands him
        Assert.True(Engine.RunUntil(() => !GaymeVariables.IsCapeGliding, 10));
        // The glide lasts over two seconds and ends below height 2, near the ground top at 0.5.
        Assert.True(Time.time > start + 2 && s.Player.transform.position.y < 2);
        Engine.Run(0.3f);
        // Landing swaps back to the character controller: the capsule is off, the body kinematic
        // and the glider disabled. The player is upright within a degree and the cape is back to
        // 5.
        Assert.True(s.CharacterController.enabled && s.PlayerController.enabled && !capsule.enabled && body.isKinematic);
        Assert.False(glider.enabled);
        Assert.InRange(Vector3.Angle(Vector3.up, s.Player.transform.up), 0, 1);
        Assert.Equal(5f, glider.m_cape.localScale.x);
        Assert.True(s.Player.activeSelf);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WithoutTheCapeTheTriggerOnlyPlaysItsSound()
    {
        Cliff(cape: false);
        Assert.False(Launch());
        Assert.True(launchSound.isPlaying);
        Assert.True(s.CharacterController.enabled && s.PlayerController.enabled);
    }

    [Fact]
    public void ATreeKillsAfterTheDyingClipAndReturnsToTheBook()
    {
        Cliff(cape: true, tree: true);
        Assert.True(Launch());
        // Hitting the tree first plays the one-second dying clip, and no GoToMenu is logged yet.
        Assert.True(Engine.RunUntil(() => glider.m_audioSource.clip == glider.m_dyingAudioClip, 10));
        Assert.True(glider.m_audioSource.isPlaying);
        // He must be past z 7, with the tree's near face at 7.5.
        Assert.True(s.Player.transform.position.z > 7);
        Assert.DoesNotContain(Log, l => l.Contains("GoToMenu"));

        Assert.True(BackInBook());
        Assert.Contains("TransitionManager GoToMenu: reason DeadCapeGliding", Log);
        Assert.True(s.CharacterController.enabled && s.PlayerController.enabled && !capsule.enabled && body.isKinematic);
        Assert.Equal(5f, glider.m_cape.localScale.x);
        Assert.True(s.Menu.activeSelf);
    }

    [Theory]
    [InlineData("Untagged")]
    [InlineData("Tree")]
    public void TiltingPastEightySixDegreesKillsAtTheNextContact(string groundTag)
    {
        Cliff(cape: true);
        // The ground is tagged Untagged or Tree, and either way the tilted glider must die on
        // touching it.
        GameObject.Find("Ground").tag = groundTag;
        Assert.True(Launch());
        Engine.Run(0.5f);
        // A roll of 87 degrees, one past the 86 the test name gives, ends gliding at once.
        s.Player.transform.rotation = Quaternion.Euler(0, 0, 87);
        Engine.Step();
        Assert.False(GaymeVariables.IsCapeGliding);
        Assert.NotSame(glider.m_dyingAudioClip, glider.m_audioSource.clip);   // waits for a contact

        Assert.True(BackInBook());
        Assert.Contains("TransitionManager GoToMenu: reason DeadCapeGliding", Log);
        // He dies on the ground, below height 1, and is set upright again within a degree.
        Assert.True(s.Player.transform.position.y < 1);
        Assert.Equal(0f, Vector3.Angle(Vector3.up, s.Player.transform.up), 1);
    }

    [Fact]
    public void QAndETurnByTheRatchetMouseAndRightStickSmoothly()
    {
        Cliff(cape: true);
        Assert.True(Launch());
        float Yaw() { return s.Player.transform.eulerAngles.y; }
        // This folds the yaw difference into -180 to 180. For a yaw of 315 and a target of -45,
        // (315 + 45 + 540) % 360 - 180 = 0.
        void Turned(float yaw) { Assert.InRange((Yaw() - yaw + 540) % 360 - 180, -0.5f, 0.5f); }
        // Q turns 45 degrees left at once, and two presses of E then land at +45.
        Press(KeyCode.Q);
        Turned(-45);
        Press(KeyCode.E);
        Press(KeyCode.E);
        Turned(45);

        s.PlayerController.SkipMouseRotation = false;
        Input.SetAxis("Mouse X", 1);
        Engine.Step();
        Input.SetAxis("Mouse X", 0);
        // One frame of Mouse X at 1 turns 1.5 × 3.25 = 4.875 degrees.
        Turned(45 + 1.5f * 3.25f);

        Input.SetAxis(OVRGamepadController.AxisNames[(int)OVRGamepadController.Axis.RightXAxis], -1);
        Engine.Run(1);
        // A full left stick for one second turns 90 degrees further left.
        Turned(45 + 1.5f * 3.25f - 90);
    }

    [Fact]
    public void AWindGustComesEverySecondAndHeadRollPushesSideways()
    {
        Cliff(cape: true);
        Assert.True(Launch());
        // Gusts are counted from their log lines.
        int Gusts() { return Log.FindAll(l => l == "Wind LEFT" || l == "Wind RIGHT").Count; }
        // The first gust comes within 1.1 s. None comes in the next 0.95 s and one within the 0.1
        // s after, a period of about a second.
        Assert.True(Engine.RunUntil(() => Gusts() == 1, 1.1f));
        Assert.Same(glider.m_windAudioClip, glider.m_audioSource.clip);
        Assert.True(glider.m_audioSource.isPlaying);
        Engine.Run(0.95f);
        Assert.Equal(1, Gusts());
        Engine.Run(0.1f);
        Assert.Equal(2, Gusts());

        // between gusts: a left roll and a right roll push opposite ways
        float Push(float roll)
        {
            head.localRotation = Quaternion.Euler(0, 0, roll);
            float v = body.velocity.x;   // he glides along +z
            Engine.Run(0.4f);
            return body.velocity.x - v;
        }
        // The two 0.4 s pushes, 0.8 s in all, must both fall before a third gust is logged. The
        // count is checked at 2 right after, so each change in x velocity is measured between
        // gusts.
        float left = Push(40), rightPush = Push(-40);
        Assert.Equal(2, Gusts());
        Assert.True(Mathf.Abs(left) > 0.2f && Mathf.Sign(left) == -Mathf.Sign(rightPush), left + " " + rightPush);
    }
}
