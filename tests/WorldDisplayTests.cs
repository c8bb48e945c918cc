/*
 * Drives display and effect components through the test engine and checks what they leave in
 * transforms, materials, render settings and text. Each test builds objects with World.Go, often
 * inactive so fields can be filled before the component first runs. It then advances time with
 * Engine.Step, Engine.Run or Engine.RunUntil and asserts exact poses, material values or counts.
 * Play and Tri are shared builders: Play records one sprite animation run as an array of tile
 * indices, and Tri makes a single-triangle renderer for the mesh-combining test.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static World;

public class WorldDisplayTests : GameTest
{
    [Fact]
    public void CandleHolderFollowsItsMasterAndBlowOutLowersTheCandleAndSwitchesOff()
    {
        Transform master = Go("Hand", new Vector3(1, 2, 3)).transform;
        master.rotation = Quaternion.Euler(0, 40, 0);
        // The holder starts inactive so its candle and flame fields can be set by name before it
        // first runs. The candle sits one unit up in the holder's space, which is the height it
        // must return to.
        GameObject holder = Go("Holder", active: false), candle = Go("Candle", Vector3.up, holder), flame = Go("Flame", parent: candle);
        var f = holder.AddComponent<LazyRotateAndFollow>();
        f.m_masterObject = master;
        f.m_maxRotationDifference = 30;
        CoreScene.Set(f, "m_candleObject", candle);
        CoreScene.Set(f, "m_candleObjectLightEffect", flame);
        holder.SetActive(true);
        Engine.Step();
        master.position = new Vector3(4, 2, 0);
        Engine.Step();
        // After one step from the new position, the holder must match the master exactly, at the
        // same place and at yaw 40.
        Assert.True(holder.transform.position == master.position && holder.transform.rotation == master.rotation);
        Engine.Run(0.2f);
        master.rotation = Quaternion.Euler(0, 60, 0);
        Engine.Step();
        // The holder is 20 degrees behind the master, which is inside the 30-degree limit, so it
        // keeps its yaw of 40.
        Assert.Equal(40f, holder.transform.eulerAngles.y, 2);
        master.rotation = Quaternion.Euler(0, 100, 0);
        Engine.Step();
        // A 60-degree gap passes the limit, and after one step the holder reads 80, still 20
        // behind the master.
        Assert.Equal(80f, holder.transform.eulerAngles.y, 2);
        f.BlowOutAndDisable();
        Assert.False(flame.activeSelf);
        Engine.Run(1.9f);
        Assert.True(candle.transform.localPosition == Vector3.up);
        Engine.Run(1.1f);
        // The candle is still at rest 1.9 s after blowing out but is between -1.8 and -1.2 at 3.0
        // s, so the lowering is under way by then.
        Assert.InRange(candle.transform.localPosition.y, -1.8f, -1.2f);
        // Within 1.1 s more the holder switches itself off with the candle left at y = -4.
        // Reactivating must bring back both the flame and the rest height.
        Assert.True(Engine.RunUntil(() => !holder.activeSelf, 1.1f));
        Assert.True(candle.transform.localPosition == new Vector3(0, -4f, 0));
        holder.SetActive(true);
        Assert.True(flame.activeSelf && candle.transform.localPosition == Vector3.up);
    }

    [Fact]
    public void FollowersBillboardsAndMaskCameraFitTheirReferenceAndTheCamera()
    {
        GameObject rig = Go("Rig", new Vector3(10, 0, 0)), cam = Go("Cam", new Vector3(3, 5, 4));
        rig.transform.rotation = Quaternion.Euler(0, 90, 0);
        // Keeper starts at world (10, 1, 0) under the rotated rig and must end at (3, 1, 4), which
        // is the camera's x and z with its own height of 1.
        var keeper = Go("Keeper", Vector3.up, rig).AddComponent<ObtainDistanceTo>();
        keeper.m_refPos = cam.transform;
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.rotation = Quaternion.Euler(20, 30, 10);
        // CameraFacing gets no camera field set. The assertion expects its up to equal the tagged
        // camera's up and its forward to be the camera's forward reversed.
        Transform full = Go("Full").AddComponent<CameraFacing>().transform;
        var y = Go("YOnly").AddComponent<LookAtCameraYonly>();
        y.cameraToLookAt = cam.transform;
        GameObject mask = Go("MaskCam", active: false);
        var mc = mask.AddComponent<Camera>();
        mc.targetTexture = new RenderTexture(512, 256, 0);
        mask.AddComponent<BookMaskEffekt>().m_mat = new Material(Shader.Find("Mask"));
        mask.SetActive(true);
        Engine.Step();
        // After one step the mask camera must render to its whole 512 by 256 target and leave that
        // texture active.
        Assert.Equal(new Rect(0, 0, 512, 256), mc.pixelRect);
        Assert.Same(mc.targetTexture, RenderTexture.active);
        Assert.True(keeper.transform.position == new Vector3(3, 1, 4));
        Assert.True(full.forward == -cam.transform.forward && full.up == cam.transform.up);
        // YOnly sits at the origin and Cam at (3, 5, 4). Dropping the height leaves (3, 0, 4),
        // whose length is 5, so the flat facing is (0.6, 0, 0.8).
        Assert.True(y.transform.forward == new Vector3(0.6f, 0, 0.8f));
    }

    /// <summary>The tile index shown on 12 animation frames at 10 fps, sampled mid-frame; -1 minus the tile index while hidden.</summary>
    static int[] Play(bool loop, TiledSpritesOrder order)
    {
        GameObject g = Go("Sprite", active: false);
        var r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Sprite"));
        var a = g.AddComponent<TiledSpriteAnimator>();
        a.m_fps = 10f; a.m_horizontalTiles = a.m_verticalTiles = 2; a.m_tilesOrder = order;
        a.m_loop = a.m_disableInPauseBetweenLoops = loop;
        // Looping runs also hide the renderer during the pause, and a one-shot run gets no pause.
        a.m_pauseBetweenLoops = loop ? 2 : 0;
        g.SetActive(true);
        // The 0.05 here and the 0.05 before the first sample make 0.1 s, and each later sample
        // adds a full 0.1 s frame at 10 fps.
        Engine.Step(0.05f);
        return Enumerable.Range(0, 12).Select(i =>
        {
            Engine.Step(i == 0 ? 0.05f : 0.1f);
            Vector2 o = r.material.mainTextureOffset;
            // The shared material must keep a zero offset, so the animation has to act on the
            // renderer's own material.
            Assert.Equal(Vector2.zero, r.sharedMaterial.mainTextureOffset);
            // Offsets are 0 or 0.5 on a 2 by 2 sheet, so x adds 1 and y adds 2, and offset (0.5,
            // 0.5) gives tile 3. Hidden frames are stored as -1 minus the tile, so tile 0 still
            // differs from visible tile 0.
            return r.enabled ? (int)(o.x * 2 + o.y * 4) : -1 - (int)(o.x * 2 + o.y * 4);
        }).ToArray();
    }

    [Fact]
    public void SpriteAnimatorStepsOneTilePerFrameLoopingWithItsPauseOrStoppingOnTheLastTile()
    {
        // Row-wise from the top left reads 2 and 3 (the row at y offset 0.5), then 0 and 1. A
        // one-shot run then holds tile 1, the last one.
        Assert.Equal(new[] { 2, 3, 0, 1, 1, 1 }, Play(false, TiledSpritesOrder.TopLeftToBottomRightRowWise).Take(6));
        // -4: the last tile, hidden
        Assert.Equal(new[] { 0, 1, 2, 3, -4, -4, 0, 1 }, Play(true, TiledSpritesOrder.BottomLeftToTopRightRowWise).Take(8));
    }

    [Fact]
    public void RenderQueuesAreSetOnTheSharedMaterials()
    {
        var m = Enumerable.Range(0, 4).Select(i => new Material(Shader.Find("M" + i))).ToArray();
        for (int i = 0; i < 2; i++)
        {
            GameObject g = Go("R" + i);
            g.AddComponent<MeshRenderer>().sharedMaterials = new[] { m[2 * i], m[2 * i + 1] };
            var q = g.AddComponent<SetRenderQueue>();
            // R0 has no per-material list, while R1 has three entries for its two materials.
            q.queues = i == 0 ? new int[0] : new[] { 3001, 3002, 3003 };
            q.queue = 2500;
        }
        Engine.Step();
        // R0, with an empty list, moves only its first material to 2500 and leaves the second at
        // 2000. R1 gives each material its own list entry, so 3003 goes unused and 2500 is not
        // applied.
        Assert.Equal(new[] { 2500, 2000, 3001, 3002 }, m.Select(x => x.renderQueue));
    }

    /// <summary>
    /// Builds a one-triangle mesh at pos under parent, with vertices (0,0,0), (1,0,0) and (0,1,0)
    /// in its own space.
    /// </summary>
    static MeshRenderer Tri(GameObject parent, Vector3 pos, Material mat)
    {
        GameObject g = Go("Tri", pos, parent);
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 } };
        var r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        return r;
    }

    [Fact]
    public void CombineChildrenMergesPerMaterialIntoThisObjectOrNewChildrenAndHidesTheSources()
    {
        Material bark = new Material(Shader.Find("Bark")), leaf = new Material(Shader.Find("Leaf"));
        GameObject one = Go("One", new Vector3(10, 0, 0), active: false), two = Go("Two", active: false);
        one.AddComponent<CombineChildren>();
        two.AddComponent<CombineChildren>();
        MeshRenderer[] src = { Tri(one, Vector3.right, bark), Tri(one, new Vector3(0, 0, 2), bark), Tri(one, Vector3.zero, bark), Tri(two, Vector3.zero, bark), Tri(two, Vector3.up, leaf) };
        // This bark triangle is disabled, so it must be left out of One's combined mesh.
        src[2].enabled = false;
        one.SetActive(true);
        two.SetActive(true);
        Engine.Step();
        Mesh mesh = one.GetComponent<MeshFilter>().sharedMesh; // in One's own space
        // The triangles at local (1,0,0) and (0,0,2) keep their offsets but not One's own
        // (10,0,0). For example, the first gives (1,0,0), (2,0,0) and (1,1,0).
        Assert.Equal(new[] { Vector3.right, new Vector3(2, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 0, 2), new Vector3(1, 0, 2), new Vector3(0, 1, 2) }, mesh.vertices);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mesh.triangles);
        Assert.Same(bark, one.GetComponent<MeshRenderer>().material);
        Assert.DoesNotContain(src, r => r.enabled);
        // With one material, One takes the combined mesh itself and gains no child. Two has two
        // materials, so it gets no filter of its own and one child named Combined mesh per
        // material.
        Assert.True(one.transform.childCount == 3 && two.GetComponent<MeshFilter>() == null);
        var made = two.GetComponentsInChildren<MeshFilter>().Where(f => f.name == "Combined mesh").ToArray();
        Assert.Equal(new[] { bark, leaf }, made.Select(f => f.GetComponent<Renderer>().material).OrderBy(x => x.name));
    }

    [Fact]
    public void FpsDisplayShowsTheIntervalMeanWithItsColourAndTheAverageAfterTenSeconds()
    {
        GameObject g = Go("FPS", active: false);
        var text = g.AddComponent<GUIText>();
        var avg = g.AddComponent<HUDFPS>().m_avgFpsGuiText = Go("Avg").AddComponent<GUIText>();
        g.SetActive(true);
        // Half a second of 1/20 s frames gives 20.00 FPS, shown yellow. The 0.2 s frames that
        // follow give 5.00 FPS in red.
        Engine.Run(0.5f, 1f / 20f);
        Assert.Equal(string.Format("{0:F2} FPS", 20f), text.text);
        Assert.Equal(Color.yellow, text.material.color);
        Engine.Run(0.6f, 0.2f);
        Assert.Equal(string.Format("{0:F2} FPS", 5f), text.text);
        Assert.Equal(Color.red, text.material.color);
        // Running 0.02 s frames up to 9 s leaves the average empty. Two seconds more must show avg
        // 50.00, with the main text green at 50 fps.
        Engine.Run(9f - Time.time, 0.02f);
        Assert.Equal("", avg.text);
        Engine.Run(2f, 0.02f);
        Assert.Equal(Color.green, text.material.color);
        Assert.Equal(string.Format("avg: {0:F2} FPS", 50f), avg.text);
    }

    [Fact]
    public void AppleSampleSpinsAndDropsAnAppleEveryTwoSecondsIntoTheRemover()
    {
        GameObject assets = Go("Assets", active: false); // prefabs stay out of the world
        var prefabs = new[] { "Apple", "Gnawed" }.Select(n => Go(n, parent: assets)).ToArray();
        foreach (GameObject p in prefabs) { p.AddComponent<Rigidbody>(); p.AddComponent<SphereCollider>(); }
        var sample = Go("Sample").AddComponent<AppleSample>();
        sample.prefab_apple = prefabs[0].transform;
        sample.prefab_applegnaw = prefabs[1].transform;
        var remover = Go("Remover").AddComponent<AppleSample_Remover>().gameObject.AddComponent<BoxCollider>();
        remover.isTrigger = true;
        remover.size = new Vector3(40, 1, 40);
        Engine.Run(2.1f);
        Vector3 a = Object.FindObjectOfType<Rigidbody>().transform.position;
        // At 2.1 s exactly one apple exists, between heights 11 and 12 and within 8 units of the
        // centre on x and z. The inactive prefabs are not found by FindObjectOfType.
        Assert.True(a.y > 11f && a.y < 12f && Mathf.Abs(a.x) <= 8f && Mathf.Abs(a.z) <= 8f);
        // A yaw of 31.5 degrees after 2.1 s is a spin of 15 degrees per second.
        Near(31.5f, sample.transform.eulerAngles.y);
        Engine.Run(1.8f);
        Assert.Null(Object.FindObjectOfType<Rigidbody>()); // fell into the remover
        Engine.Run(0.2f);
        // By 4.1 s the next apple has appeared, about two seconds after the first.
        Assert.Single(Object.FindObjectsOfType<Rigidbody>());
    }
}
