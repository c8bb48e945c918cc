/*
 * Checks the owl, deer and spider behaviours in small scenes made with the World helpers. Each
 * test steps the engine clock and reads audio, animator state, head rotation and whether objects
 * are active. The owl test records hoot start times, then moves and turns the player to bring on
 * the menace and stare phases. Deer builds a deer and its trigger and stores them in the m_ fields
 * for two tests, and a third test runs DeerBehavior on its own. Spider builds the spider trigger,
 * run once with a reachable target and once with an unreachable one.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static World;

public class WorldCreatureTests : GameTest
{
    [Fact]
    public void OwlCallsThenMenacesThenStaresWithGlowingEyes()
    {
        GameObject player = Go("Player", new Vector3(0, 1, 40));
        GameObject owl = Go("Owl", active: false);
        AudioSource hoot = Sound(owl, 1f), extra = Sound(Go("Extra", parent: owl), 2f);
        var o = owl.AddComponent<OwlBehavior>();
        o.m_playerTransform = player.transform;
        Transform head = o.m_headBone = Go("Head", Vector3.up, owl).transform;
        o.m_eyes = Go("Eyes", parent: owl);
        o.m_additionalAudioSource = extra;
        o.m_menaceSound = extra.clip;
        o.m_horrorSound = CoreScene.Clip("horror", 1f);
        owl.SetActive(true);
        var starts = new List<float> { 0f };
        // was starts true, so the hoot already playing at time 0 is not counted twice. A start is
        // recorded only on the step where playing switches on, and each interval spans one call
        // plus its pause.
        for (bool was = true; Time.time < 20f; was = hoot.isPlaying)
        {
            Engine.Step();
            if (hoot.isPlaying && !was) starts.Add(Time.time);
        }
        Assert.True(starts.Count >= 3); // 1 s call, 3 to 6 s pause
        for (int i = 1; i < starts.Count; i++) Assert.InRange(starts[i] - starts[i - 1], 3.98f, 7.03f);

        // At z 12 the menace sound plays on the extra source as 3D sound. At z 8 the owl waits for
        // the player to face it.
        player.transform.position = new Vector3(0, 1, 12);
        Engine.Step();
        Assert.True(extra.isPlaying && extra.spatialBlend == 1f);
        player.transform.position = new Vector3(0, 1, 8);
        Engine.Run(3f);
        Assert.False(o.m_eyes.activeSelf); // not looking at it
        // Facing -z, the player looks towards the owl. Two steps switch on the eyes, play the
        // horror sound as 2D and start turning the head.
        player.transform.rotation = Quaternion.LookRotation(Vector3.back);
        Quaternion before = head.rotation;
        Engine.Step(); Engine.Step();
        Assert.True(o.m_eyes.activeSelf && extra.clip == o.m_horrorSound && extra.spatialBlend == 0f);
        Assert.InRange(Quaternion.Angle(before, head.rotation), 1f, 4.01f); // 120°/s
        Engine.Run(2f);
        Assert.True(Vector3.Angle(head.up, player.transform.position - head.position) < 1f);
    }

    GameObject m_player, m_deer;
    Transform m_head;
    Animator m_anim;

    /// <summary>
    /// The deer stands at x 5 facing +x, with its trigger at z -50 and linecasts limited to layer
    /// 9. Its route runs to (5, 0, 30) and then (5, 0, 60). The hold-end state lasts 0.5 before it
    /// moves on.
    /// </summary>
    DeerTrigger Deer(Vector3 playerPos, bool dieAtTheEnd)
    {
        m_player = Player(playerPos);
        m_deer = Go("Deer", new Vector3(5, 0, 0));
        m_deer.transform.rotation = Quaternion.Euler(0, 90, 0);
        m_deer.AddComponent<NavMeshAgent>().speed = 20f;
        m_anim = m_deer.AddComponent<Animator>();
        m_anim.table = new AnimatorTable("Base Layer.idle").State("Base Layer.idle03HoldEnd", 0.5f)
            .On(null, "idle3HoldEnd", "Base Layer.idle03HoldEnd").On(null, "run", "Base Layer.run").On(null, "die", "Base Layer.die");
        Sound(m_deer, 1f).loop = true;
        m_head = Go("Head", new Vector3(0, 1.5f, 0.5f), m_deer).transform;
        m_head.localRotation = Quaternion.Euler(90, 0, 0); // head up = world +x
        var d = Zone<DeerTrigger>(new Vector3(0, 0, -50));
        Sound(d.gameObject, 1f);
        d.m_deer = m_deer;
        d.m_headBone = d.m_deerLinecastTransform = m_head;
        d.m_playerLinecastTransform = m_player.transform;
        d.m_eyesTransform = Go("Eyes", parent: m_deer);
        d.m_dieAtTheEnd = dieAtTheEnd;
        d.m_layerMaskLinecast = 1 << 9;
        d.m_navDestinations = new[] { Go("A", new Vector3(5, 0, 30)).transform, Go("B", new Vector3(5, 0, 60)).transform };
        d.gameObject.SetActive(true);
        return d;
    }

    /// <summary>
    /// A wall at x 12 on the linecast layer hides the player at (20, 1.5, 8), so the animator stays
    /// on. Once the wall is gone, the hold-end animation plays, the animator switches off, the
    /// trigger's sound starts and the head's up axis follows the player. With the player behind the
    /// head at x -10, the head returns to its start. At x 12, within flee distance, the head pose
    /// is reset, the animator returns and the deer runs off. It ends within 3 of the last
    /// destination, with both the deer and the trigger inactive.
    /// </summary>
    [Fact]
    public void DeerWatchesAPlayerInSightTurnsBackWhenHeIsBehindAndFleesWhenNear()
    {
        DeerTrigger d = Deer(new Vector3(20, 1.5f, 8), false);
        GameObject wall = Go("Wall", new Vector3(12, 1, 0));
        wall.layer = 9;
        wall.AddComponent<BoxCollider>().size = new Vector3(1, 10, 10);
        Quaternion initial = m_head.localRotation;
        Engine.Run(1f);
        Assert.True(m_anim.enabled); // the wall hides him
        wall.SetActive(false);
        Assert.True(Engine.RunUntil(() => !m_anim.enabled, 2f)); // after the hold-end animation
        Assert.True(d.GetComponent<AudioSource>().isPlaying);
        Engine.Run(0.5f);
        Assert.True(Vector3.Angle(m_head.up, m_player.transform.position - m_head.position) < 1f);

        m_player.transform.position = new Vector3(-10, 1.5f, 0); // behind the head
        Engine.Run(0.5f);
        Assert.True(Quaternion.Angle(initial, m_head.localRotation) < 1f);

        m_player.transform.position = new Vector3(12, 1.5f, 0); // within the flee distance
        Assert.True(Engine.RunUntil(() => m_anim.enabled, 1f));
        Assert.True(m_head.localPosition == new Vector3(0, 1.5f, 0.5f) && m_head.localRotation == initial);
        Assert.True(Engine.RunUntil(() => !m_deer.activeSelf, 10f));
        Assert.False(d.gameObject.activeSelf);
        Assert.True(Vector3.Distance(m_deer.transform.position, d.m_navDestinations[1].position) <= 3f);
    }

    /// <summary>
    /// The player first waits at z -40, outside the trigger, and then steps to its centre: the eyes
    /// appear and the deer runs. The trigger then deactivates, while the deer stays active exactly
    /// at the last waypoint in the die state, with its eyes hidden and its sound stopped.
    /// </summary>
    [Fact]
    public void DeerRunsWhenThePlayerEntersItsTriggerAndDiesAtTheLastWaypoint()
    {
        DeerTrigger d = Deer(new Vector3(0, 0, -40), true);
        Engine.Run(1f);
        m_player.transform.position = new Vector3(0, 0, -50);
        Engine.Step(); Engine.Step();
        Assert.True(d.m_eyesTransform.activeSelf && m_anim.CurrentStateName == "Base Layer.run");
        Assert.True(Engine.RunUntil(() => !d.gameObject.activeSelf, 10f));
        Assert.True(m_deer.activeSelf && m_deer.transform.position == d.m_navDestinations[1].position);
        Assert.Equal("Base Layer.die", m_anim.CurrentStateName);
        Assert.False(d.m_eyesTransform.activeSelf || m_deer.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void DeerBehaviorRunsToItsDestinationFromTheStart()
    {
        // The deer stays inactive until its destination is set. One step starts the run state, and
        // 4 s bring it exactly to z 10.
        GameObject deer = Go("Deer", active: false);
        deer.AddComponent<NavMeshAgent>();
        var anim = deer.AddComponent<Animator>();
        anim.table = new AnimatorTable("Base Layer.idle").On(null, "run", "Base Layer.run");
        Transform dest = deer.AddComponent<DeerBehavior>().m_destination = Go("Dest", new Vector3(0, 0, 10)).transform;
        deer.SetActive(true);
        Engine.Step();
        Assert.Equal("Base Layer.run", anim.CurrentStateName);
        Engine.Run(4f);
        Assert.True(deer.transform.position == dest.position);
    }

    /// <summary>
    /// The spider hangs 2 below the trigger at y 3, with its agent off and a two-point thread. One
    /// step runs with the trigger active before the player is created at the trigger's centre.
    /// </summary>
    SpiderTriggerAndBehavior Spider(Vector3 target)
    {
        var s = Zone<SpiderTriggerAndBehavior>(new Vector3(0, 3, 0));
        Sound(s.gameObject, 1f);
        s.m_spider = Go("Spider", new Vector3(0, -2, 0), s.gameObject);
        s.m_spider.AddComponent<NavMeshAgent>().enabled = false;
        s.m_spider.AddComponent<Animator>().table = new AnimatorTable("Base Layer.idle")
            .On(null, "crawl", "Base Layer.crawl").On(null, "run", "Base Layer.run");
        s.m_faden = Go("Faden", parent: s.gameObject).AddComponent<LineRenderer>();
        s.m_faden.positionCount = 2;
        s.m_targetToRunTo = Go("Target", target).transform;
        s.gameObject.SetActive(true);
        Engine.Step();
        Player(new Vector3(0, 3, 0));
        return s;
    }

    [Fact]
    public void SpiderDropsCrawlsRunsToItsTargetAndHides()
    {
        // The drop is eased and under way at 0.3 s, with the thread's end following the spider.
        // The sound and the crawl come by 0.65 s, and the agent switches on with the run state by
        // 3.2 s. The thread's end is back near y 0 by 3.8 s, and the spider then hides within 1.01
        // of the target.
        SpiderTriggerAndBehavior s = Spider(new Vector3(6, 1, 0));
        Assert.False(s.m_spider.activeSelf);
        Engine.Run(0.3f);
        float y = s.m_spider.transform.localPosition.y;
        Assert.True(y < -1.1f && y > -1.9f && y == s.m_faden.GetPosition(1).y); // eased
        Engine.Run(0.35f);
        var anim = s.m_spider.GetComponent<Animator>();
        Assert.True(s.GetComponent<AudioSource>().isPlaying);
        Assert.Equal("Base Layer.crawl", anim.CurrentStateName);
        Engine.Run(2.55f);
        Assert.True(s.m_spider.GetComponent<NavMeshAgent>().enabled);
        Assert.Equal("Base Layer.run", anim.CurrentStateName);
        Engine.Run(0.6f);
        Assert.InRange(s.m_faden.GetPosition(1).y, -0.1f, 0f);
        Assert.True(Engine.RunUntil(() => !s.m_spider.activeSelf, 2f));
        Assert.True(Vector3.Distance(s.m_spider.transform.position, s.m_targetToRunTo.position) < 1.01f);
    }

    [Fact]
    public void SpiderHidesFourSecondsAfterTheClimbWhenItCannotReachItsTarget()
    {
        // A target at x 200 is out of reach. The spider is still there at 7.0 s and gone by 7.2 s,
        // matching 0.6 + 2.5 s to the end of the climb plus 4 s, which is 7.1 s.
        SpiderTriggerAndBehavior s = Spider(new Vector3(200, 1, 0));
        Engine.Run(0.6f + 2.5f + 3.9f);
        Assert.True(s.m_spider.activeSelf);
        Engine.Run(0.2f);
        Assert.False(s.m_spider.activeSelf);
    }
}
