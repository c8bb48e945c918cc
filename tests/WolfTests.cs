/*
 * Drives the wolf's behaviour states through scenes built in code. WolfWorld builds the wolf, its
 * animator state table, the player, trees, trigger zones, and patrol and spawn areas; it wires
 * every field while each object is inactive and activates it last. Enter moves the player into a
 * trigger and steps once. Run advances the clock, records each animator state change and can stop
 * early on a condition. Tests then read the agent's speed and destination, the audio clip, the
 * head's direction and Hidden, and check Log and Errors.
 */
using System.Collections.Generic;
using UnityEngine;
using WolfVR;
using Xunit;
using static WolfWorld;

/// <summary>
/// The wolf's scene as the scene file builds it: the player tagged "Player" looking along +z; the
/// wolf with agent, animator (the controller's states and triggers), audio, head bone (forward
/// axis backwards) and tree-range trigger; trees as colliders on the tree layer.
/// </summary>
public class WolfWorld
{
    /// <summary>
    /// The layer holding the trees. The wolf's linecast mask and the sneak test's linecast use only
    /// this bit.
    /// </summary>
    public const int TreeLayer = 9;
    /// <summary>
    /// The prefix of every animator state name; tests strip it to compare short names.
    /// </summary>
    public const string B = "Base Layer.";
    public GameObject Player, Cloths;
    public WolfBehavior Wolf;
    public NavMeshAgent Agent;
    public Animator Animator;
    public AudioSource Audio;
    public Transform Head;
    public AudioClip Spawn = CoreScene.Clip("spawn", 1f), Walk = CoreScene.Clip("walk", 0.5f), Attention = CoreScene.Clip("attention", 1f);

    /// <summary>
    /// A ground-level point: y is 0, so x and z read as a map position.
    /// </summary>
    public static Vector3 At(float x, float z) { return new Vector3(x, 0, z); }

    public static WolfPatrolData Patrol(WolfPatrolArea area, float attack, float look)
    {
        return new WolfPatrolData { m_patrolArea = area, m_attackDistance = attack, m_lookTowardsPlayerDistance = look };
    }

    /// <summary>
    /// "reset" returns to IDLE from any state. startAttack leads through PREPARE_ATTACK and
    /// JUMP_ATTACK back to IDLE. Each rotation trigger enters its rotating state, which moves on to
    /// its _IDLE hold and returns to IDLE only on rotateBack. States joined by Then move on without
    /// a trigger.
    /// </summary>
    static AnimatorTable Table()
    {
        string I = B + "IDLE", L = B + "ROTATE_LEFT", R = B + "ROTATE_RIGHT", P = B + "PREPARE_ATTACK", J = B + "JUMP_ATTACK";
        return new AnimatorTable(I).On(AnimatorTable.AnyState, "reset", I)
            .On(I, "startAttack", P).State(P, 0.5f).Then(P, J).Then(J, I)
            .On(I, "rotateLeft", L).State(L, 0.5f).Then(L, L + "_IDLE").On(L + "_IDLE", "rotateBack", I)
            .On(I, "rotateRight", R).State(R, 0.5f).Then(R, R + "_IDLE").On(R + "_IDLE", "rotateBack", I);
    }

    public static WolfWorld Build(Vector3 wolfAt, GameObject player = null)
    {
        var w = new WolfWorld { Player = player };
        if (player == null) (w.Player = new GameObject("Player") { tag = "Player" }).AddComponent<CapsuleCollider>();
        var go = new GameObject("Wolf");
        // The wolf stays inactive while its components and fields are wired, so WolfBehavior only
        // runs once every reference is set at activation.
        go.SetActive(false);
        go.transform.position = wolfAt;
        w.Agent = go.AddComponent<NavMeshAgent>();
        (w.Animator = go.AddComponent<Animator>()).table = Table();
        w.Audio = go.AddComponent<AudioSource>();
        // This 25-unit trigger sphere is the wolf's tree-range trigger.
        go.AddComponent<SphereCollider>().radius = 25f;
        go.GetComponent<SphereCollider>().isTrigger = true;
        w.Head = CoreScene.Child(go, "Head", new Vector3(0, 1, 0.8f)).transform;
        // The head is turned 180° about y so that its forward axis points backwards. Tests
        // therefore treat -Head.forward as the direction the head looks.
        w.Head.localRotation = Quaternion.Euler(0, 180, 0);
        w.Cloths = new GameObject("GrannyCloths");
        w.Wolf = go.AddComponent<WolfBehavior>();
        WolfBehavior b = w.Wolf;
        b.m_playerTransform = w.Player.transform; b.m_headBone = w.Head; b.m_linecastLayerMask = 1 << TreeLayer;
        b.m_grannyCloths = w.Cloths; b.m_grannyHerself = new GameObject("Granny"); b.m_myAudioSource = w.Audio;
        b.m_spawnAudioClip = w.Spawn; b.m_walkingAudioClip = w.Walk; b.m_gotAttentionAudioClip = w.Attention;
        b.m_attackingAudioClip = CoreScene.Clip("attacking", 1f);
        go.SetActive(true);
        return w;
    }

    public static void Tree(Vector3 at)
    {
        var t = new GameObject("Tree") { tag = "Tree", layer = TreeLayer };
        t.transform.position = at;
        t.AddComponent<CapsuleCollider>().height = 10f;
    }

    /// <summary>
    /// Each `as` cast leaves null in every data field whose type does not match. A zone thus
    /// carries at most one kind of data, and data of the wrong type reaches the wolf as no data at
    /// all.
    /// </summary>
    public WolfTrigger Zone(Vector3 at, WolfBehaviorState state, object data)
    {
        var go = new GameObject("WolfZone");
        go.SetActive(false);
        go.transform.position = at;
        go.AddComponent<BoxCollider>().isTrigger = true;
        var z = go.AddComponent<WolfTrigger>();
        z.m_wolfBehavior = Wolf;
        (z.m_triggeredAudioSource = new GameObject("ZoneSound").AddComponent<AudioSource>()).clip = CoreScene.Clip("zone", 2f);
        z.m_wolfActionOnTrigger = state;
        z.m_wolfAggressiveAttackData = data as WolfAggressiveAttackData; z.m_wolfPatrolData = data as WolfPatrolData;
        z.m_wolfSneakData = data as WolfSneakTowardsPlayerData; z.m_wolfSuddenAppearanceData = data as WolfSuddenAppearanceData;
        go.SetActive(true);
        return z;
    }

    /// <summary>
    /// The single step lets the trigger see the player at its new position.
    /// </summary>
    public void Enter(Component zone)
    {
        Player.transform.position = zone.transform.position;
        Engine.Step();
    }

    /// <summary>
    /// The area is scaled to size by 10 by size around its position and holds two sets of patrol
    /// points, one from each array.
    /// </summary>
    public static WolfPatrolArea Area(Vector3 at, float size, Vector3[] set0, Vector3[] set1)
    {
        var go = new GameObject("PatrolArea");
        go.SetActive(false);
        go.transform.position = at;
        go.transform.localScale = new Vector3(size, 10, size);
        go.AddComponent<WolfPatrolArea>().m_wolfPatrolPoints = new[] { Set(set0), Set(set1) };
        go.SetActive(true);
        return go.GetComponent<WolfPatrolArea>();
    }

    static WolfPatrolPointsSet Set(Vector3[] points)
    {
        return new WolfPatrolPointsSet { m_wolfPatrolPoints = System.Array.ConvertAll(points, p =>
        {
            var point = new GameObject("PatrolPoint").AddComponent<WolfPatrolPoint>();
            point.transform.position = p;
            return point;
        }) };
    }

    /// <summary>
    /// The spawn points are children made while the area is inactive; the WolfSpawnArea component
    /// is added only after activation.
    /// </summary>
    public static WolfSpawnArea SpawnArea(params Vector3[] points)
    {
        var go = new GameObject("SpawnArea");
        go.SetActive(false);
        foreach (Vector3 p in points) CoreScene.Child(go, "SpawnPoint", p).AddComponent<WolfSpawnPoint>();
        go.SetActive(true);
        return go.AddComponent<WolfSpawnArea>();
    }

    /// <summary>The animator states passed through, in order.</summary>
    public List<string> Run(float seconds, System.Func<bool> until = null)
    {
        // The list starts with the current state, and a name is appended only when it differs from
        // the last one, so repeats collapse. The condition is checked before each step, so a
        // condition that is already true returns without stepping.
        var seen = new List<string> { State };
        float end = Time.time + seconds;
        while (Time.time < end && (until == null || !until()))
        {
            Engine.Step();
            if (seen[seen.Count - 1] != State) seen.Add(State);
        }
        return seen;
    }

    /// <summary>
    /// Running stops at the first PREPARE_ATTACK, so whatever follows does not count.
    /// </summary>
    public bool Attacks(float seconds) { return Run(seconds, () => State == B + "PREPARE_ATTACK").Contains(B + "PREPARE_ATTACK"); }
    /// <summary>
    /// The wolf counts as hidden when its agent is switched off and it sits at this one fixed
    /// position.
    /// </summary>
    public bool Hidden { get { return !Agent.enabled && Wolf.transform.position == new Vector3(-187.7f, 46f, -166.1f); } }
    public string State { get { return Animator.CurrentStateName; } }
}

public class WolfTests : GameTest
{
    /// <summary>
    /// The wolf starts at z 30 and the player enters at z -5, within the attack range of 40. The
    /// zone must disable itself and play its own sound. The wolf must pass PREPARE_ATTACK before
    /// hiding, remove the cloths, and fade its audio to silence within a further 1.1 s, all without
    /// errors.
    /// </summary>
    [Fact]
    public void ZoneHandsTheWolfItsAttackOnceThenTheWolfAttacksFleesAndHides()
    {
        WolfWorld w = Build(At(0, 30));
        w.Cloths.SetActive(true);
        var zone = w.Zone(At(0, -5), WolfBehaviorState.PerformingAggressiveAttack, new WolfAggressiveAttackData { m_maxDist = 40 });
        w.Enter(zone);
        Assert.False(zone.gameObject.activeSelf);
        Assert.True(zone.m_triggeredAudioSource.isPlaying);
        Assert.Contains(B + "PREPARE_ATTACK", w.Run(30, () => w.Hidden));
        Assert.True(w.Hidden);
        Assert.False(w.Cloths.activeSelf);
        w.Run(1.1f);
        Assert.Equal(0f, w.Audio.volume, 2);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// The player is activated only after 0.5 s. The first checkpoint starts an aggressive attack,
    /// seen as running speed 8. Entering the Idle checkpoint must not start another behaviour, so
    /// the start message appears exactly once.
    /// </summary>
    [Fact]
    public void ACheckpointSwitchesTheWolfOnceAndIdleDoesNothing()
    {
        CoreScene s = CoreScene.Build();
        WolfWorld w = Build(At(30, 20), s.Player);
        Engine.Run(0.5f);
        s.Player.SetActive(true);
        Checkpoint c1 = s.Checkpoints[1], c2 = s.Checkpoints[2];
        c1.m_wolfBehavior = c2.m_wolfBehavior = w.Wolf;
        (c1.m_triggeredAudioSource = s.Managers.AddComponent<AudioSource>()).clip = CoreScene.Clip("howl", 2f);
        c1.m_wolfActionOnTrigger = WolfBehaviorState.PerformingAggressiveAttack;
        c1.m_wolfAggressiveAttackData = new WolfAggressiveAttackData { m_maxDist = 30 };
        c2.m_wolfActionOnTrigger = WolfBehaviorState.Idle;
        w.Enter(c1);
        Assert.True(c1.m_triggeredAudioSource.isPlaying);
        w.Run(0.5f);
        Assert.Equal(8f, w.Agent.speed);
        w.Enter(c2);
        Assert.Single(Log.FindAll(l => l.StartsWith("EndExistingBehaviorAndStartNewBehavior, state")));
        Assert.Empty(Errors);
    }

    /// <summary>
    /// The player stands at the origin. Of the patrol points, (10, 70) is the farthest, at about
    /// 70.7 against 51 for the others, so the wolf appears there and heads for (-10, 50) in the
    /// other set. It walks at speed 3 with the walk clip looping, then turns back towards x 10.
    /// </summary>
    [Fact]
    public void PatrolAppearsFarthestAndWalksBetweenTheTwoSetsWithItsSound()
    {
        WolfWorld w = Build(At(0, 200));
        var area = Area(At(0, 60), 30, new[] { At(-10, 50) }, new[] { At(10, 50), At(10, 70) });
        w.Enter(w.Zone(Vector3.zero, WolfBehaviorState.PatrollingInArea, Patrol(area, 10, 20)));
        Assert.True(Vector3.Distance(At(10, 70), w.Wolf.transform.position) < 0.1f);
        Assert.Equal(At(-10, 50), w.Agent.destination);
        w.Run(1);
        Assert.Equal(3f, w.Agent.speed);
        Assert.Equal(3f, w.Animator.GetFloat("navSpeed"), 1);
        Assert.True(w.Audio.isPlaying && w.Audio.loop && w.Audio.clip == w.Walk);
        w.Run(10, () => w.Agent.destination.x > 0);
        Assert.Equal(10f, w.Agent.destination.x);
    }

    /// <summary>
    /// With the player at (5, 66) inside the area, the wolf runs at speed 8 and attacks within 5.
    /// The player then leaves for (12, 40); after the awaited log entry and one more step, the
    /// wolf's destination is expected to be (10, 70).
    /// </summary>
    [Fact]
    public void PatrolRunsAtThePlayerInItsAreaAttacksAndHeadsForThePointNearestHim()
    {
        WolfWorld w = Build(At(0, 200));
        var area = Area(At(0, 60), 30, new[] { At(0, 50) }, new[] { At(-10, 70), At(10, 70) });
        w.Enter(w.Zone(At(5, 66), WolfBehaviorState.PatrollingInArea, Patrol(area, 5, 20)));
        w.Run(0.2f);
        Assert.Equal(8f, w.Agent.speed);
        Assert.True(w.Attacks(5));
        w.Player.transform.position = At(12, 40);
        w.Run(10, () => Log.Contains("f"));
        Engine.Step();
        Assert.Equal(At(10, 70), w.Agent.destination);
    }

    /// <summary>
    /// The player waits at z 30 with a look distance of 24. The wolf stops, plays the attention
    /// clip and turns right until its backward head axis is within 5° of the player. It stays put,
    /// moving z by under 0.1, until it sets off 3 to 3.6 s after stopping, and then attacks.
    /// </summary>
    [Fact]
    public void PatrolStopsTurnsAndLooksAtThePlayerInViewThenChasesAfterThreeSeconds()
    {
        WolfWorld w = Build(At(0, 200));
        var area = Area(At(0, 60), 30, new[] { At(0, 50) }, new[] { At(0, 70) });
        w.Enter(w.Zone(At(0, 30), WolfBehaviorState.PatrollingInArea, Patrol(area, 5, 24)));
        w.Run(10, () => w.Agent.isStopped);
        float seenAt = Time.time, z = w.Wolf.transform.position.z;
        Assert.Equal(w.Attention, w.Audio.clip);
        Assert.Contains(B + "ROTATE_RIGHT_IDLE", w.Run(1));
        Assert.True(Vector3.Angle(-w.Head.forward, w.Player.transform.position - w.Head.position) < 5);
        w.Run(5, () => !w.Agent.isStopped);
        Assert.InRange(Time.time - seenAt, 3f, 3.6f);
        Assert.InRange(w.Wolf.transform.position.z, z - 0.1f, z);
        Assert.True(w.Attacks(10));
    }

    /// <summary>Trees on the line from the wolf (z 40) to the player (origin), the nearest to the wolf first.</summary>
    static WolfWorld SneakScene(int trees, float attackDistance)
    {
        // Trees at z 33, 26 and 19 lie on the line from the wolf at z 40 to the player at the
        // origin. The scene steps once with the trees in place before the zone is entered.
        WolfWorld w = Build(At(0, 40));
        foreach (float z in new[] { 33f, 26f, 19f }) Tree(At(0, z));
        Engine.Step();
        w.Enter(w.Zone(Vector3.zero, WolfBehaviorState.SneakingTowardsThePlayer, new WolfSneakTowardsPlayerData { m_maxTreesToHideBehind = trees, m_aggressiveAttackDistance = attackDistance }));
        return w;
    }

    /// <summary>
    /// Each stop lies 0.5 beyond a tree on the side away from the player (33.5, 26.5, 19.5); the
    /// wolf then goes back through 26.5 and 33.5. Whenever the wolf is slower than 8 and at its
    /// stop, a linecast from the player to its head must hit a tree. The 60 s bound ends the loop
    /// if the wolf never hides.
    /// </summary>
    [Fact]
    public void SneakHidesBehindTreeAfterTreeTowardsThePlayerThenFleesBehindTreesAndHides()
    {
        WolfWorld w = SneakScene(3, 8);
        var stops = new List<float>();
        bool blocked = true;
        while (!w.Hidden && Time.time < 60)
        {
            Engine.Step();
            if (stops.Count == 0 || stops[stops.Count - 1] != w.Agent.destination.z) stops.Add(w.Agent.destination.z);
            if (w.Agent.speed < 8 && w.Agent.remainingDistance < 0.01f)
                blocked &= Physics.Linecast(w.Player.transform.position, w.Head.position, 1 << TreeLayer);
        }
        Assert.Equal(new[] { 33.5f, 26.5f, 19.5f, 26.5f, 33.5f }, stops.GetRange(0, 5));
        Assert.True(blocked);
        Assert.True(w.Hidden);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// With no tree to hide behind, the wolf is still expected to flee and hide without errors.
    /// </summary>
    [Fact]
    public void SneakWithNoTreeTowardsThePlayerFleesAndHides()
    {
        WolfWorld w = Build(At(0, 40));
        w.Enter(w.Zone(Vector3.zero, WolfBehaviorState.SneakingTowardsThePlayer, new WolfSneakTowardsPlayerData { m_maxTreesToHideBehind = 3, m_aggressiveAttackDistance = 8 }));
        w.Run(30, () => w.Hidden);
        Assert.True(w.Hidden);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SneakAttacksWhenThePlayerComesWithinItsDistanceThenFleesAndHides()
    {
        // An attack distance of 30 is first reached at the 26.5 stop, since 33.5 is too far. The
        // wolf attacks while its destination already lies below z 26.
        WolfWorld w = SneakScene(3, 30);
        Assert.True(w.Attacks(20));
        Assert.True(w.Agent.destination.z < 26);
        w.Run(30, () => w.Hidden);
        Assert.True(w.Hidden);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AttackLooksLeftAndRightWhereThePlayerWasLastSeenThenFlees()
    {
        // A tree at z -10 blocks the view once the player moves to z -20. The wolf stays within 3
        // of z 5, where it last saw him, and looks left and then right through the listed states.
        // It then flees at speed 8 and hides.
        WolfWorld w = Build(At(0, 40));
        Tree(At(0, -10));
        w.Enter(w.Zone(At(0, 5), WolfBehaviorState.PerformingAggressiveAttack, new WolfAggressiveAttackData { m_maxDist = 30 }));
        w.Player.transform.position = At(0, -20);
        var seen = w.Run(20, () => w.Agent.speed == 8 && Log.Contains("FleeOrRunAway START"));
        Assert.Equal(new[] { "IDLE", "ROTATE_LEFT", "ROTATE_LEFT_IDLE", "IDLE", "ROTATE_RIGHT", "ROTATE_RIGHT_IDLE", "IDLE" },
            seen.ConvertAll(n => n.Substring(B.Length)));
        Assert.True(Vector3.Distance(w.Wolf.transform.position, At(0, 5)) < 3);
        w.Run(10, () => w.Hidden);
        Assert.True(w.Hidden);
    }

    /// <summary>
    /// One zone starts the first state and a patrol zone at z 2 then replaces it. Only the attack
    /// case without an expected error gets attack data; every other case gets sudden-appearance
    /// data. The casts leave that data null for attack, sneak and patrol, so each of these logs
    /// exactly one error, while flee, search and hidden log none. The patrol must still bring the
    /// wolf past z 100, walking at speed 3.
    /// </summary>
    [Theory]
    [InlineData(WolfBehaviorState.PerformingAggressiveAttack, null)]
    [InlineData(WolfBehaviorState.FleeOrRunAway, null)]
    [InlineData(WolfBehaviorState.SearchingForSuddenAppearance, null)]
    [InlineData(WolfBehaviorState.Hidden, null)]
    [InlineData(WolfBehaviorState.PerformingAggressiveAttack, "no data in PerformAggressiveAttack")]
    [InlineData(WolfBehaviorState.SneakingTowardsThePlayer, "no data in SneakTowardsThePlayer")]
    [InlineData(WolfBehaviorState.PatrollingInArea, "no data in PatrolInArea")]
    public void AStateEndedByANewZoneLetsThePatrolStart(WolfBehaviorState first, string missingData)
    {
        WolfWorld w = Build(At(0, 20));
        var area = Area(At(0, 100), 20, new[] { At(0, 95) }, new[] { At(0, 105) });
        object data = first == WolfBehaviorState.PerformingAggressiveAttack && missingData == null ? new WolfAggressiveAttackData { m_maxDist = 30 } // flee, hidden: none
            : (object)new WolfSuddenAppearanceData { m_spawnArea = SpawnArea(At(0, -20)), m_minDelay = 1, m_maxDelay = 2 };
        w.Enter(w.Zone(At(0, -5), first, data));
        w.Run(0.5f);
        w.Enter(w.Zone(At(0, 2), WolfBehaviorState.PatrollingInArea, Patrol(area, 5, 5)));
        w.Run(15, () => w.Wolf.transform.position.z > 100);
        w.Run(1);
        Assert.Equal(3f, w.Animator.GetFloat("navSpeed"), 1);
        Assert.Equal(missingData == null ? new string[0] : new[] { missingData }, Errors);
    }

    [Fact]
    public void SuddenAppearanceSpawnsOutOfViewThenAttacksOrLogsTheFailure()
    {
        // The player enters at z 5 facing +z. One spawn point lies ahead at z 20 and one behind at
        // z -15. The wolf must appear behind him after the 1 to 2 s delay with the spawn clip,
        // loop the walk clip once the 1 s spawn clip ends, and attack.
        WolfWorld w = Build(At(0, 100));
        var area = SpawnArea(At(0, 20), At(5, -15));
        var data = new WolfSuddenAppearanceData { m_spawnArea = area, m_minDelay = 1, m_maxDelay = 2 };
        w.Enter(w.Zone(At(0, 5), WolfBehaviorState.SearchingForSuddenAppearance, data));
        w.Run(3, () => w.Wolf.transform.position.z < 0);
        Assert.InRange(Time.time, 1f, 2.1f);
        Assert.Equal(w.Spawn, w.Audio.clip);
        w.Run(1.1f);
        Assert.True(w.Audio.loop && w.Audio.clip == w.Walk);
        Assert.True(w.Attacks(10));
        Assert.Empty(Errors);

        // Turned to face -z at z 40, the player has both spawn points ahead of him, so spawning
        // fails and logs the error.
        w.Player.transform.Rotate(0, 180, 0);
        w.Enter(w.Zone(At(0, 40), WolfBehaviorState.SearchingForSuddenAppearance, data));
        w.Run(10, () => Errors.Count > 0);
        Assert.Contains("Failed to spawn wolf. Couldn't find a suitable position.", Errors);
    }
}
