/*
 * Checks the main-menu items end to end. Gaze swaps an item's material to the rim shader, a click
 * flies it over one second to one unit in front of the menu eye along the gaze, and a second click
 * sends it home. Over an opened book, that second click uses the item instead and starts a
 * transition. Each test builds a core scene, adds items as children of the menu at Home on the
 * interaction layer, turns the eye with Look and presses with Click, then checks positions at
 * fixed times. Item kinds take effect in the world through the spawn manager, and drawers and the
 * trunk trigger are checked the same way.
 */
using UnityEngine;
using Xunit;
using Kind = ItemSpawnManager.ItemType;

/// <summary>Menu items: gaze, grab and release, using them on the book, drawers, the trunk trigger.</summary>
public class MenuItemTests : GameTest
{
    // The menu eye stands at (-100, 1.6, 0) and looks along +z at the book, 1 unit ahead.
    static readonly Vector3 Eye = new Vector3(-100, 1.6f, 0), Home = new Vector3(-98.5f, 1.6f, 0);

    /// <summary>An item on the interaction layer at Home, 1.5 right of the eye.</summary>
    static T Item<T>(CoreScene s, Kind type, Vector3? at = null) where T : AbstractInteractableObject
    {
        // The item stays inactive until shader, renderer list, rig, a one-second move and its kind
        // are set by reflection, so its component starts with them.
        GameObject go = CoreScene.Child(s.Menu, typeof(T).Name, at ?? new Vector3(1.5f, 1.6f, 0));
        go.SetActive(false);
        go.layer = CoreScene.InteractionLayer;
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        Renderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        T item = go.AddComponent<T>();
        Set(item, "m_rimShader", s.RimShader);
        Set(item, "m_renderer", new[] { r });
        Set(item, "m_OVRCameraRig", s.MenuRig);
        Set(item, "m_moveDuration", 1f);
        Set(item, "m_itemType", type);
        go.SetActive(true);
        return item;
    }

    static void Set(object o, string field, object v) { CoreScene.Set(o, field, v); }

    /// <summary>Turns the menu eye to the yaw (0 looks at the book, 90 at the item) for a frame.</summary>
    static void Look(CoreScene s, float yaw)
    {
        // The Step lets gaze checks see the new rotation before the caller asserts.
        s.MenuRig.centerEyeAnchor.localRotation = Quaternion.Euler(0, yaw, 0);
        Engine.Step();
    }

    /// <summary>
    /// The highlight shows up as the first material's shader, which is why the tests compare it.
    /// </summary>
    static Shader ShaderOf(Component c) { return c.GetComponent<Renderer>().materials[0].shader; }

    [Fact]
    public void GazeSelectsClickPicksUpAndSecondClickPutsBack()
    {
        CoreScene s = CoreScene.Build();
        var item = Item<MainMenuInteractableObject>(s, Kind.Box);
        Shader original = ShaderOf(item);
        Look(s, 90);
        Assert.Same(s.RimShader, ShaderOf(item));
        // The highlight colour is (250, 255, 172) out of 255.
        Assert.Equal(new Color(250f / 255f, 1f, 172f / 255f), item.GetComponent<Renderer>().materials[0].GetColor("_RimColor"));
        Look(s, 0);
        Assert.Same(original, ShaderOf(item));
        // Grabbing at yaw 90: after 0.5 s the item is about half way from Home to Eye+right, and
        // after 1.1 s it is there, matching the one-second move.
        Look(s, 90);
        Click();
        Engine.Run(0.5f);
        Near(Vector3.Lerp(Home, Eye + Vector3.right, 0.5f), item.transform.position, 0.05f);
        Engine.Run(0.6f);
        Near(Eye + Vector3.right, item.transform.position);
        // Released while looking at the book, with no book opened, it heads home and is still more
        // than 0.1 away after 0.25 s.
        Look(s, 0);
        Click();
        Engine.Run(0.25f);
        Assert.True((item.transform.position - Home).magnitude > 0.1f);
        // A re-grab 0.25 s into the return, then a release 0.3 s later, still ends exactly at Home
        // with the original shader after 0.6 s.
        Look(s, 90);
        Click();
        Engine.Run(0.3f);
        Look(s, 0);
        Click();
        Engine.Run(0.6f);
        Assert.Equal(Home, item.transform.position);
        Assert.Same(original, ShaderOf(item));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ObjectInteractionPicksUpAndPutsBackWithoutTheBook()
    {
        CoreScene s = CoreScene.Build();
        // With the book's interaction off, an ObjectInteraction on the menu controller casts a
        // 3-unit ray from the menu rig against only the interaction layer, selected by the mask 1
        // << layer.
        s.BookInteraction.enabled = false;
        var oi = s.MenuController.AddComponent<ObjectInteraction>();
        Set(oi, "m_interactionLayer", (LayerMask)(1 << CoreScene.InteractionLayer));
        Set(oi, "m_rayCastLength", 3f);
        Set(oi, "m_OVRCameraRig", s.MenuRig);
        var item = Item<MainMenuInteractableObject>(s, Kind.Key);
        OpenBook();
        Look(s, 90);
        Assert.True(oi.InteractionObject == item && ShaderOf(item) == s.RimShader);
        Click();
        Assert.True(oi.HasActiveInteraction);
        // While held, the item follows the gaze to Eye+forward. Releasing it there, even with the
        // book open, still sends it home with no key, no transition and no highlight.
        Look(s, 0);
        Engine.Run(2f);
        Near(Eye + Vector3.forward, item.transform.position, 0.05f);
        Click();
        Engine.Run(0.6f);
        Assert.Equal(Home, item.transform.position);
        Assert.NotSame(s.RimShader, ShaderOf(item));
        Assert.False(oi.HasActiveInteraction || GaymeVariables.HasKey || s.Transition.IsInTransition);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ReadableAndClockFaceTheViewerAndTheClockSpinsItsHands()
    {
        CoreScene s = CoreScene.Build();
        var book = Item<MainMenuInteractableReadable>(s, Kind.Nothing);
        // The readable shows rim power 2, and 5 while it is being read.
        book.m_rimPower = 2; book.m_rimPowerReading = 5;
        // The clock sits 1.5 to the left of the eye, so it is gazed at with yaw -90.
        var clock = Item<MainMenuInteractableObjectClock>(s, Kind.Clock, new Vector3(-1.5f, 1.6f, 0));
        Transform minute = clock.m_minutenzeiger = CoreScene.Child(clock.gameObject, "Minute", Vector3.zero).transform;
        Transform hour = clock.m_stundenzeiger = CoreScene.Child(clock.gameObject, "Hour", Vector3.zero).transform;
        clock.m_animator = clock.gameObject.AddComponent<Animator>();
        // Idle, the minute hand's z angle tracks Time.time / 10 degrees, for example 1 degree at
        // 10 s; the hour hand later tracks Time.time / 120.
        Engine.Run(10f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, Time.time / 10), minute.localRotation) < 0.01f);
        // A grab raises _RimPow to 5 at once. Once held at Eye+right, the readable's forward turns
        // to -x, facing the eye.
        Look(s, 90);
        Click();
        Assert.Equal(5f, book.GetComponent<Renderer>().materials[0].GetFloat("_RimPow"));
        Engine.Run(1.2f);
        Near(Eye + Vector3.right, book.transform.position);
        Near(Vector3.left, book.transform.forward);
        // Release, then a re-grab after 0.05 s: 0.1 s later it is about 12% of the way out again.
        // A last release brings it home facing +z.
        Click();
        Engine.Run(0.05f);
        Click();
        Engine.Run(0.1f);
        Near(Vector3.Lerp(Home, Eye + Vector3.right, 0.12f), book.transform.position, 0.05f);
        Click();
        Engine.Run(0.6f);
        Near(Home, book.transform.position);
        Near(Vector3.forward, book.transform.forward);
        Look(s, -90);
        Quaternion h0 = hour.localRotation, m0 = minute.localRotation;
        // Grabbing the clock sets the animator's Anim bool and sweeps the minute hand more than
        // 150 degrees within 0.5 s. By 2.1 s Anim is off, the hour hand is 180 degrees from its
        // start and the clock faces +x, toward the eye.
        Click();
        Engine.Run(0.5f);
        Assert.True(clock.m_animator.GetBool("Anim"));
        Assert.True(Quaternion.Angle(m0, minute.localRotation) > 150f);
        Engine.Run(1.6f);
        Assert.False(clock.m_animator.GetBool("Anim"));
        Assert.True(Mathf.Abs(Quaternion.Angle(h0, hour.localRotation) - 180f) < 1f);
        Near(Vector3.right, clock.transform.forward);

        // On release the hour hand is 60 to 120 degrees from its start at 1 s; by 2.1 s it tracks
        // Time.time / 120 again and the clock is home.
        Click();
        Engine.Run(1f);
        Assert.InRange(Quaternion.Angle(h0, hour.localRotation), 60f, 120f);
        Engine.Run(1.1f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, Time.time / 120), hour.localRotation) < 0.01f);
        Near(new Vector3(-101.5f, 1.6f, 0), clock.transform.position);

        Click();
        Engine.Run(0.5f);
        // Disabling and re-enabling the clock mid-move clears Anim, and the hour hand goes back to
        // tracking time.
        clock.enabled = false;
        clock.enabled = true;
        Engine.Step();
        Assert.False(clock.m_animator.GetBool("Anim"));
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, Time.time / 120), hour.localRotation) < 0.01f);
        Click();
        Engine.Run(0.1f);
        Click();
        Engine.Run(0.6f);
        // After the last grab and release the clock's Rigidbody still has gravity off, and the
        // clock settles at home.
        Assert.False(clock.GetComponent<Rigidbody>().useGravity);
        Click();
        Engine.Run(0.6f);
        Near(new Vector3(-101.5f, 1.6f, 0), clock.transform.position);
        Assert.Empty(Errors);
    }

    /// <summary>Waits out the book's start pause and flips to the first checkpoint page.</summary>
    static void OpenBook()
    {
        Engine.Run(3.5f);
        Press(KeyCode.Alpha2);
        Engine.Run(0.6f);
        Press(KeyCode.Alpha2);
        Engine.Run(0.6f);
    }

    /// <summary>
    /// Grabs at yaw 90 and lets the item reach the eye (1.1 s), then turns to the book and gives it
    /// 1 s to follow. The item is still held on return; allowed sets m_canInteractWithBook.
    /// </summary>
    static MainMenuInteractableObject HoldOverBook(CoreScene s, Kind type, bool allowed = true)
    {
        var item = Item<MainMenuInteractableObject>(s, type);
        item.m_canInteractWithBook = allowed;
        Look(s, 90);
        Click();
        Engine.Run(1.1f);
        Look(s, 0);
        Engine.Run(1f);
        return item;
    }

    [Fact]
    public void ReleasingAnItemOverTheBookUsesItAndStartsTheTransition()
    {
        CoreScene s = CoreScene.Build();
        OpenBook();
        var item = HoldOverBook(s, Kind.Key);
        // An item held over the opened book turns on its particle and the sun shafts with the
        // ParticleFX effect. Looking away turns both off, and looking back turns the particle on
        // again.
        Assert.True(s.BookParticle.activeSelf && s.SunShafts.enabled);
        Assert.Equal(BookEffects.ParticleFX, s.SunShafts.CurrentBookEffect);
        Look(s, 90);
        Assert.False(s.BookParticle.activeSelf || s.SunShafts.enabled);
        Look(s, 0);
        Assert.True(s.BookParticle.activeSelf);

        // A release over the book sets HasKey and starts the transition at once. The item shrinks
        // to 0.7 to 0.8 scale by 0.5 s, outlives the transition, and is destroyed 0.8 s later.
        Click();
        Assert.True(GaymeVariables.HasKey && s.Transition.IsInTransition);
        Engine.Run(0.5f);
        Assert.InRange(item.transform.localScale.x, 0.7f, 0.8f);
        Assert.True(Engine.RunUntil(() => !s.Transition.IsInTransition, 3f));
        Assert.True(!s.Menu.activeSelf && item != null);
        Engine.Run(0.8f);
        Assert.True(item == null);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AnItemNotAllowedOrABookNotOpenPutsTheItemBack()
    {
        CoreScene s = CoreScene.Build();
        // The start pause has passed but no page has been turned, so no particle shows and the key
        // goes home unused.
        Engine.Run(3.5f);
        var key = HoldOverBook(s, Kind.Key);
        Assert.False(s.BookParticle.activeSelf);
        Click();
        Engine.Run(0.6f);
        Near(Home, key.transform.position);

        OpenBook();
        Object.Destroy(key.gameObject);
        // With the book open but m_canInteractWithBook false, the cape also shows no particle and
        // goes home, and no flag or transition is set.
        var cape = HoldOverBook(s, Kind.Cape, false);
        Assert.False(s.BookParticle.activeSelf);
        Click();
        Engine.Run(0.6f);
        Near(Home, cape.transform.position);
        Assert.False(GaymeVariables.HasKey || GaymeVariables.HasCape || s.Transition.IsInTransition);
        Assert.Empty(Errors);
    }

    static GameObject Thing(string name, bool active, Vector3 at = default(Vector3))
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.SetActive(active);
        return go;
    }

    [Fact]
    public void EachItemTakesEffectInTheWorldOnceTheTransitionHasEnded()
    {
        CoreScene s = CoreScene.Build();
        // Prefabs sit far below the scene; the box is kinematic so the test can see that its clone
        // comes out non-kinematic.
        GameObject box = Thing("BoxPrefab", true, Vector3.down * 500), apple = Thing("ApplePrefab", true, Vector3.down * 600);
        box.AddComponent<Rigidbody>().isKinematic = true;
        GameObject candle = Thing("Candle", false), cape = Thing("Cape", false), trunk = Thing("Trunk", false), keyIcon = Thing("KeyIcon", false);
        Thing("Hud", true).AddComponent<HasKeyChecker>().m_hasKeyElement = keyIcon;
        var sky = new Material(Shader.Find("Skybox/Blend"));
        // A lighting changer with no lights or cameras, doing a one-second crossfade to the blend
        // skybox, red ambient at 0.25 and blue fog from 3 to 30.
        var lighting = Thing("Dusk", true).AddComponent<LightingChanger>();
        lighting.m_crossfadingSkyboxMat = sky;
        lighting.m_ambientConfig = new AmbientConfig { m_colorTo = Color.red, m_intensityTo = 0.25f };
        lighting.m_fogConfig = new FogConfig { m_colorTo = Color.blue, m_fogStartTo = 3, m_fogEndTo = 30 };
        lighting.m_lightConfigs = new LightingConfig[0];
        lighting.m_cameraConfigs = new CameraConfig[0];
        lighting.m_crossfadeDuration = 1;
        foreach (var f in new[] { ("m_boxPrefab", box), ("m_applePrefab", apple), ("m_candleSceneObject", candle), ("m_capeSceneObject", cape), ("m_treeTrunkSceneObject", trunk) })
            Set(s.Items, f.Item1, f.Item2);
        Set(s.Items, "m_treeTrunkStartPos", Thing("TrunkStart", true, new Vector3(50, 6, 0)).transform);
        Set(s.Items, "m_treeTrunkEndPos", Thing("TrunkEnd", true, new Vector3(50, 0, 0)).transform);
        Set(s.Items, "m_optinalLightintChanger", lighting);
        // Balance starts disabled and is enabled only once the trunk lands.
        var balance = s.BalanceTrigger.GetComponent<Balance>();
        Engine.Step();
        Assert.False(balance.enabled);

        // With a transition running, every kind is spawned. Cape, HasModifiedTime and, a frame
        // later, the key icon take effect at once, while the candle, light, trunk, clones and
        // skybox wait for the transition to end.
        s.Transition.LoadCheckpoint(0);
        foreach (Kind t in System.Enum.GetValues(typeof(Kind)))
            s.Items.SpawnObjectInWorld(t);
        Assert.True(GaymeVariables.HasCape && cape.activeSelf && GaymeVariables.HasModifiedTime);
        Engine.Step();
        Assert.True(keyIcon.activeSelf);
        Engine.Run(0.5f);
        Assert.False(candle.activeSelf || trunk.activeSelf || GaymeVariables.HasLight);
        Assert.True(GameObject.Find("BoxPrefab(Clone)") == null && RenderSettings.skybox != sky);

        Assert.True(Engine.RunUntil(() => !s.Transition.IsInTransition, 3f));
        Engine.Step();
        Assert.True(candle.activeSelf && GaymeVariables.HasLight);
        // Clones spawn 5 up and 5 ahead of the player rig at 0.1 scale, with gravity on and
        // kinematic off.
        Vector3 spawn = s.PlayerRig.transform.position + Vector3.up * 5 + s.PlayerRig.transform.forward * 5;
        foreach (string name in new[] { "BoxPrefab(Clone)", "ApplePrefab(Clone)" })
        {
            Transform t = GameObject.Find(name).transform;
            Assert.Equal(Vector3.one * 0.1f, t.localScale);
            Near(spawn, t.position, 0.01f);
            Assert.True(t.GetComponent<Rigidbody>().useGravity && !t.GetComponent<Rigidbody>().isKinematic);
        }
        Assert.True(trunk.activeSelf && RenderSettings.skybox == sky);
        Engine.Run(0.6f);
        // The trunk drops from y = 6 to y = 0: it is between 2.5 and 3.5 at 0.6 s and at its end
        // by 1.25 s, when Balance is enabled. The box has fallen more than 1 unit, and the
        // lighting object is off with its targets applied.
        Assert.True(trunk.transform.position.y > 2.5f && trunk.transform.position.y < 3.5f && !balance.enabled);
        Assert.True(GameObject.Find("BoxPrefab(Clone)").transform.position.y < spawn.y - 1f);
        Engine.Run(0.65f);
        Assert.True(trunk.transform.position == new Vector3(50, 0, 0) && balance.enabled);
        Assert.True(RenderSettings.ambientSkyColor == Color.red && RenderSettings.fogEndDistance == 30 && !lighting.gameObject.activeSelf);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ADrawerSlidesOpenAndShutOnClicksAtItOrItsHandle()
    {
        CoreScene s = CoreScene.Build();
        // The drawer is 1.5 right of the eye, with a handle 0.4 along z and the letter just below
        // it.
        GameObject drawer = CoreScene.Child(s.Menu, "Drawer", new Vector3(1.5f, 1.6f, 0));
        GameObject handle = CoreScene.Child(drawer, "Handle", new Vector3(0, 0, 0.4f));
        foreach (GameObject go in new[] { drawer, handle })
        {
            go.layer = CoreScene.InteractionLayer;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        }
        Transform letter = CoreScene.Child(s.Menu, "Letter", new Vector3(1.5f, 1.4f, 0)).transform;
        drawer.AddComponent<Schubladenbehavior>().m_insideObject = letter;
        Look(s, 90);
        // A second click 0.1 s into the slide doesn't stop it: after 0.45 s the drawer and letter
        // have both moved 0.2 along x.
        Click();
        Engine.Run(0.1f);
        Click();
        Engine.Run(0.35f);
        Near(new Vector3(1.7f, 1.6f, 0), drawer.transform.localPosition, 0.01f);
        Near(new Vector3(1.7f, 1.4f, 0), letter.localPosition, 0.01f);

        // The handle is (1.7, 0, 0.4) from the eye, so a yaw of atan2(1.7, 0.4) ≈ 76.8 degrees
        // aims at it. A click there slides the drawer shut, half way at 0.2 s and home with the
        // letter at 0.45 s.
        Look(s, Mathf.Atan2(1.7f, 0.4f) * Mathf.Rad2Deg);
        Click();
        Engine.Run(0.2f);
        Assert.InRange(drawer.transform.localPosition.x, 1.55f, 1.65f);
        Engine.Run(0.25f);
        Near(new Vector3(1.5f, 1.6f, 0), drawer.transform.localPosition, 0.01f);
        Near(new Vector3(1.5f, 1.4f, 0), letter.localPosition, 0.01f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheTrunkItemIsUnusableUntilThePlayerEntersItsTrigger()
    {
        CoreScene s = CoreScene.Build();
        OpenBook();
        var trunk = Item<MainMenuInteractableObject>(s, Kind.TreeTrunk);
        // The zone holds the trunk item. Until the player enters it, the item is disabled,
        // unhighlighted and not grabbed, and a click toward the opened book starts nothing.
        GameObject zone = Thing("TrunkZone", false, new Vector3(30, 0, 30));
        zone.AddComponent<BoxCollider>().isTrigger = true;
        zone.AddComponent<EnableMenuTreeTrunkTrigger>().m_MainMenuTrunkInteractionScript = trunk;
        zone.SetActive(true);
        Look(s, 90);
        Assert.True(!trunk.enabled && ShaderOf(trunk) != s.RimShader);
        Click();
        Engine.Run(1f);
        Near(Home, trunk.transform.position);
        Look(s, 0);
        Click(); // not over the book either
        Engine.Run(2.1f);
        Assert.False(s.Transition.IsInTransition || trunk == null);

        // Placing the active player inside the zone enables the item within one frame, after which
        // it highlights and flies to the eye like any other item.
        s.Player.transform.position = new Vector3(30, 0, 30);
        s.Player.SetActive(true);
        Engine.Step();
        Assert.True(trunk.enabled);
        Look(s, 0);
        Look(s, 90);
        Assert.Same(s.RimShader, ShaderOf(trunk));
        Click();
        Engine.Run(1.1f);
        Near(Eye + Vector3.right, trunk.transform.position);
        Assert.Empty(Errors);
    }
}
