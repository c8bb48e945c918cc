/*
 * Holds the World helpers that build named objects, a tagged player with a CharacterController,
 * inactive trigger boxes and audio clips of a given length for the World*Tests files.
 * WorldLightingTests uses them to check a lighting crossfade, three position-driven colour zones
 * and flickering lights. The checks cover the values these leave in RenderSettings, lights,
 * cameras and materials.
 */
using UnityEngine;
using Xunit;
using static World;

/// <summary>Small scene parts shared by the World*Tests files.</summary>
static class World
{
    public static GameObject Go(string name, Vector3 pos = default(Vector3), GameObject parent = null, bool active = true)
    {
        var g = new GameObject(name);
        // worldPositionStays is false and pos is set after parenting, so pos is local to parent,
        // or a world position when there is none.
        if (parent != null) g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = pos;
        // Activation comes last, so with active false none of the scripts added later start up
        // until the caller activates the object.
        g.SetActive(active);
        return g;
    }
    public static GameObject Player(Vector3 pos)
    {
        GameObject p = Go("Player", pos);
        // The CharacterController gives the player a collider, so the trigger zones can detect it.
        p.tag = "Player";
        p.AddComponent<CharacterController>();
        return p;
    }
    /// <summary>An inactive object with a trigger box and the script, to be filled and activated.</summary>
    public static T Zone<T>(Vector3 pos, float size = 1f) where T : MonoBehaviour
    {
        GameObject g = Go(typeof(T).Name, pos, active: false);
        var box = g.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // size scales the unit box, so a size of 10 gives a cube 10 units on each edge, centred on
        // pos.
        box.size = Vector3.one * size;
        return g.AddComponent<T>();
    }
    public static AudioSource Sound(GameObject g, float seconds)
    {
        var s = g.AddComponent<AudioSource>();
        // The clip is named after the object and lasts the given number of seconds.
        s.clip = CoreScene.Clip(g.name, seconds);
        return s;
    }
}

public class WorldLightingTests : GameTest
{
    [Fact]
    public void SkyboxStartsOnOneTextureAndLightingChangerBlendsToItsTargetsWhenThePlayerEnters()
    {
        // These are the start values the changer blends away from: no skybox, black ambient and
        // fog, ambient intensity 1, and fog from 0 to 100.
        RenderSettings.skybox = null;
        RenderSettings.ambientSkyColor = RenderSettings.fogColor = Color.black;
        RenderSettings.ambientIntensity = 1f; RenderSettings.fogStartDistance = 0f; RenderSettings.fogEndDistance = 100f;
        var light = Go("Sun").AddComponent<Light>();
        var cam = Go("Cam").AddComponent<Camera>();
        cam.farClipPlane = 100f;
        var c = Zone<LightingChanger>(Vector3.zero);
        c.m_crossfadingSkyboxMat = new Material(Shader.Find("Skybox/Blended"));
        c.m_ambientConfig = new AmbientConfig { m_colorTo = Color.white, m_intensityTo = 3f };
        c.m_fogConfig = new FogConfig { m_colorTo = Color.white, m_fogStartTo = 10f, m_fogEndTo = 300f };
        c.m_lightConfigs = new[] { new LightingConfig { m_light = light, m_colorTo = Color.red, m_intensityTo = 2f } };
        c.m_cameraConfigs = new[] { new CameraConfig { m_camera = cam, m_farPlaneTo = 500f } };
        c.m_crossfadeDuration = 2f;
        c.gameObject.SetActive(true);
        var init = Go("Init").AddComponent<LightingInitializer>();
        Texture tex = init.m_initialSkyboxTex = new Texture2D(4, 4);
        init.m_crossfadingSkyboxMat = c.m_crossfadingSkyboxMat;
        // The player starts at z = 20, outside the 1-unit zone, so nothing may change until it is
        // moved in.
        GameObject player = Player(new Vector3(0, 0, 20));
        Engine.Run(0.5f);
        Assert.Null(RenderSettings.skybox);
        // Before entry the initializer has put its texture in both _Tex and _Tex2 of the shared
        // material, yet the skybox stays unset.
        Assert.True(init.m_crossfadingSkyboxMat.GetTexture("_Tex") == tex && init.m_crossfadingSkyboxMat.GetTexture("_Tex2") == tex);
        player.transform.position = Vector3.zero;
        Engine.Step();
        Assert.Same(c.m_crossfadingSkyboxMat, RenderSettings.skybox);
        Engine.Run(1f);
        c.ManuallyTriggerCrossfadeLighting(); // once per enable: no restart
        float t = c.m_crossfadingSkyboxMat.GetFloat("_Blend");
        Assert.InRange(t, 0.45f, 0.55f);
        // The far plane blends from 100 to 500 with the same factor as the skybox, so t = 0.5
        // gives 100 + 400 × 0.5 = 300.
        Near(100f + 400f * t, cam.farClipPlane);
        // Within 1.1 s more the zone deactivates itself with every target reached.
        Assert.True(Engine.RunUntil(() => !c.gameObject.activeSelf, 1.1f));
        Assert.Equal(1f, c.m_crossfadingSkyboxMat.GetFloat("_Blend"));
        Assert.Equal(new object[] { Color.white, 3f, Color.white, 10f, 300f, Color.red, 2f, 500f },
            new object[] { RenderSettings.ambientSkyColor, RenderSettings.ambientIntensity, RenderSettings.fogColor,
                RenderSettings.fogStartDistance, RenderSettings.fogEndDistance, light.color, light.intensity, cam.farClipPlane });
    }

    static T Box<T>(Transform subject, float x) where T : MonoBehaviour
    {
        GameObject g = Go(typeof(T).Name, new Vector3(x, 0, 0));
        g.transform.rotation = Quaternion.Euler(0, 90, 0); // local x runs along world -z
        // With scale 10, one local unit is ten world units, so a world z of -1 is local x 0.1.
        g.transform.localScale = Vector3.one * 10f;
        T t = g.AddComponent<T>();
        // m_subject is set by reflection, so each T must have a public instance field of that
        // name. Otherwise GetField returns null and the call throws.
        typeof(T).GetField("m_subject").SetValue(t, subject);
        return t;
    }

    [Fact]
    public void ZonesColourByWhereTheSubjectStandsAndKeepTheValuesWhenItLeaves()
    {
        Transform s = Go("Subject", new Vector3(0, 0, 500)).transform;
        RenderSettings.fogColor = Color.red;
        var fog = Box<FogTransition>(s, 0);
        fog.m_colorTo = Color.white;
        var cave = Box<CaveColorTrigger>(s, 100);
        cave.m_FogColorTo = Color.blue; cave.m_lightIntensityTo = 10f; cave.m_skyboxColorTo = Color.white;
        cave.m_skyboxMaterial = new Material(Shader.Find("Skybox"));
        cave.m_mainDirLight = Go("Sun").AddComponent<Light>();
        var mat = Box<MaterialColorTransition>(s, 200);
        mat.m_material = new Material(Shader.Find("Standard")) { color = Color.red };
        mat.m_colorTo = Color.white;
        Engine.Step();
        Assert.Equal(Color.red, RenderSettings.fogColor); // outside all: untouched

        s.position = new Vector3(0, 0, -1); // local x 0.1
        Engine.Step();
        // The fog reads white scaled by 0.6, so local x 0.1 maps to a factor of 0.6, which is the
        // coordinate plus 0.5.
        Near(Color.white * 0.6f, RenderSettings.fogColor);

        s.position = new Vector3(100, 0, 3); // local x -0.3
        Engine.Step();
        // In the cave, local x -0.3 maps to 0.2. That gives fog blue × 0.2, light 10 × 0.2 = 2 and
        // skybox white × 0.2.
        Near(Color.blue * 0.2f, RenderSettings.fogColor);
        Near(2f, cave.m_mainDirLight.intensity);
        Near(Color.white * 0.2f, cave.m_skyboxMaterial.color);

        s.position = new Vector3(204.5f, 0, 0); // local z 0.45
        Engine.Step();
        // MaterialColorTransition goes by local z, which runs along world +x here, so 4.5 / 10 =
        // 0.45 maps to 0.95.
        Near(Color.white * 0.95f, mat.m_material.color);
        s.position = new Vector3(197.5f, 0, 0); // local z -0.25
        Engine.Step();
        Color c = mat.m_material.color;
        Near(Color.white * 0.25f, c);
        s.position = new Vector3(200, 20, 0); // leaving keeps all values
        Engine.Step();
        Assert.Equal(c, mat.m_material.color);
        Near(2f, cave.m_mainDirLight.intensity);
        Near(Color.blue * 0.2f, RenderSettings.fogColor);
    }

    [Fact]
    public void FlickeringLightsFlickerAroundTheirInitialIntensityWithOneFixedSeed()
    {
        var lights = new Light[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject g = Go("Flicker", active: false);
            g.AddComponent<FlickeringLight>();
            (lights[i] = g.GetComponent<Light>()).intensity = 2f + 3f * i;
            g.SetActive(true);
        }
        float min = 9f, max = -9f;
        for (int f = 0; f < 300; f++)
        {
            Engine.Step();
            float d = lights[0].intensity - 2f;
            // Both lights must move by the same offset on every frame, as one fixed seed requires.
            Near(d, lights[1].intensity - 5f);
            min = Mathf.Min(min, d); max = Mathf.Max(max, d);
        }
        // Over 300 frames the offset stays above the start intensity, between 0.06 and 0.28, and
        // spans at least 0.05.
        Assert.InRange(min, 0.06f, 0.2f);
        Assert.InRange(max, min + 0.05f, 0.28f);
    }
}
