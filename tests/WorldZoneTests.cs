/*
 * Tests trigger-zone scripts built with the World helpers. Each zone is made inactive, filled and
 * activated. A player or another collider is then placed in it for a step, and the zone's own
 * state, its audio, the GaymeVariables flags or the character's pose are checked.
 */
using UnityEngine;
using Xunit;
using static World;

public class WorldZoneTests : GameTest
{
    [Theory, InlineData(false), InlineData(true)]
    public void LightZonePlaysItsClipOnceForAPlayerWithoutLightThenSwitchesOff(bool hasLight)
    {
        var z = Zone<LightAudioTrigger>(Vector3.zero);
        AudioSource a = Sound(z.gameObject, 1f);
        z.gameObject.SetActive(true);
        GaymeVariables.HasLight = hasLight;
        GameObject player = Player(Vector3.zero);
        Engine.Step();
        // Without light the clip must start and the zone stay active. With light, the zone must
        // not be both active and playing.
        Assert.Equal(!hasLight, z.gameObject.activeSelf && a.isPlaying);
        if (hasLight) return;
        player.transform.position = new Vector3(0, 0, 10); // out and in again: no restart
        Engine.Run(0.5f);
        player.transform.position = Vector3.zero;
        // At 0.95 s the 1-second clip still plays and the zone is still on. Had re-entry at 0.5 s
        // restarted it, it would not end within the next 0.1 s.
        Engine.Run(0.45f);
        Assert.True(z.gameObject.activeSelf && a.isPlaying);
        Assert.True(Engine.RunUntil(() => !z.gameObject.activeSelf, 0.1f));
    }

    [Fact]
    public void KeyElementFollowsHasKeyOnItsChanges()
    {
        GameObject key = Go("Key", active: false);
        Go("Checker").AddComponent<HasKeyChecker>().m_hasKeyElement = key;
        GaymeVariables.HasKey = true;
        Engine.Step();
        Assert.True(key.activeSelf);
        key.SetActive(false); // hidden by someone else: left alone while HasKey stays
        Engine.Step();
        Assert.False(key.activeSelf);
        key.SetActive(true);
        GaymeVariables.HasKey = false;
        Engine.Step();
        // Only a change of HasKey moves the key, and turning it false hides it again.
        Assert.False(key.activeSelf);
    }

    [Fact]
    public void ZonesHideThemselvesAndUnlockTheBackButtonOnlyForThePlayer()
    {
        var hide = Zone<DeactivateWhenHitByPlayer>(Vector3.zero);
        var back = Zone<EnableBackButtonTrigger>(Vector3.zero);
        hide.gameObject.SetActive(true);
        back.gameObject.SetActive(true);
        // A plain collider that is not the player leaves both zones alone.
        Go("Stone").AddComponent<SphereCollider>();
        Engine.Step();
        Assert.True(hide.gameObject.activeSelf && back.enabled);
        Assert.False(GaymeVariables.BackToMainMenuButtonActivated);
        Player(Vector3.zero);
        Engine.Step();
        // The hide zone deactivates its whole object, while the back-button zone only disables its
        // script.
        Assert.False(hide.gameObject.activeSelf || back.enabled);
        Assert.True(GaymeVariables.BackToMainMenuButtonActivated);
    }

    [Fact]
    public void RespawnZonePutsTheCharacterBackToItsStartPoseAndTurnsItsControllerOn()
    {
        GameObject ch = Player(new Vector3(3, 1, 4));
        ch.transform.rotation = Quaternion.Euler(0, 45, 0);
        Go("Feet", parent: ch).AddComponent<BoxCollider>();
        var cc = ch.GetComponent<CharacterController>();
        // The respawn box is 10 units wide at y = -50, far below the start pose.
        var r = Zone<RespawnTrigger>(new Vector3(0, -50, 0), 10f);
        CoreScene.Set(r, "m_character", ch);
        CoreScene.Set(r, "m_characterController", cc);
        r.gameObject.SetActive(true);
        // The pose at activation, (3, 1, 4) at yaw 45, is the one respawning must restore.
        Engine.Step();
        // The controller is switched off before the fall so the test can check that respawning
        // turns it back on.
        cc.enabled = false;
        ch.transform.position = new Vector3(1, -50, 0); // the feet fall in
        ch.transform.rotation = Quaternion.identity;
        Engine.Step();
        Assert.True(ch.transform.position == new Vector3(3, 1, 4) && ch.transform.rotation == Quaternion.Euler(0, 45, 0));
        Assert.True(cc.enabled);
    }
}
