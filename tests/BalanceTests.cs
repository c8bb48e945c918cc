/*
 * Drives the Balance component on the core scene's beam through simulated input and engine time.
 * Beam builds the scene, lengthens the balance trigger and pulls the private indicator and its
 * needle out by reflection. It then lets the scene run half a second, switches balancing on and
 * drops the player at a start point. Enter then holds forward until balancing begins. The facts
 * check the flags on GaymeVariables, the player controller's movement halt, the indicator, the
 * player's position and the reason logged when he dies in water.
 */
using UnityEngine;
using Xunit;

public class BalanceTests : GameTest
{
    CoreScene s;
    Balance balance;
    GameObject indicator;
    Transform needle;

    /// <summary>The core scene's beam, 6 long along +z, switched on as the fallen trunk does; the player stands at playerAt, facing along +z or, with yaw 180, back along it.</summary>
    void Beam(Vector3 playerAt, float yaw = 0)
    {
        s = CoreScene.Build();
        balance = s.BalanceTrigger.GetComponent<Balance>();
        s.BalanceTrigger.GetComponent<BoxCollider>().size = new Vector3(2, 4, 6);
        // The indicator is a private field, so it is read by reflection. Its first child is the
        // needle whose z rotation the offset test reads.
        var f = typeof(Balance).GetField("m_balanceIndicator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        indicator = (GameObject)f.GetValue(balance);
        needle = indicator.transform.GetChild(0);
        Engine.Run(0.5f);
        balance.enabled = true;
        s.Player.transform.position = playerAt;
        s.Player.transform.rotation = Quaternion.Euler(0, yaw, 0);
        s.Player.SetActive(true);
        Engine.Step();
        Assert.False(indicator.activeSelf);
    }

    void Enter()
    {
        Assert.False(balance.m_balancing);
        Input.SetAxis("Vertical", 1);
        // RunUntil gives false when a second passes without balancing, which fails the test.
        // Forward is released afterwards so each test chooses its own input from here.
        Assert.True(Engine.RunUntil(() => balance.m_balancing, 1));
        Input.SetAxis("Vertical", 0);
    }

    [Fact]
    public void WalkingOntoTheBeamBalancesAlongItUntilHeLeavesIt()
    {
        Beam(new Vector3(50, 0, -3.6f));
        Enter();
        Assert.Equal(Time.time, GaymeVariables.LastTimeBalancing);
        Assert.True(GaymeVariables.IsBalancing);
        Assert.True(s.PlayerController.HaltUpdateMovement);
        Assert.True(indicator.activeSelf);

        float z = s.Player.transform.position.z;
        Input.SetAxis("Vertical", 1);   // halted: the beam alone walks him
        Engine.Run(2);
        // Two seconds move him about one unit, so the beam walks him at roughly 0.5 per second.
        // That is the same pace the backward test measures over one second.
        Assert.InRange(s.Player.transform.position.z - z, 0.95f, 1.05f);

        // He gets up to twenty seconds to walk off the beam's far end. After that every balancing
        // flag and the indicator must be cleared.
        Assert.True(Engine.RunUntil(() => !balance.m_balancing, 20));
        Assert.False(GaymeVariables.IsBalancing);
        Assert.False(s.PlayerController.HaltUpdateMovement);
        Assert.False(indicator.activeSelf);
        Assert.Empty(Errors);
    }

    [Fact]
    public void BeforeTheTrunkHasFallenTheBeamLetsHimWalkOn()
    {
        Beam(new Vector3(50, 0, -3.6f));
        // A disabled Balance stands for the trunk not having fallen yet. At the beam's 0.5 per
        // second he would only reach about z -2.6 from -3.6 in two seconds, so passing -2 shows
        // ordinary walking.
        balance.enabled = false;
        Input.SetAxis("Vertical", 1);
        Engine.Run(2);
        Assert.False(balance.m_balancing || s.PlayerController.HaltUpdateMovement || indicator.activeSelf);
        Assert.True(s.Player.transform.position.z > -2f);
    }

    [Fact]
    public void GoingBackToTheMenuEndsBalancing()
    {
        Beam(new Vector3(50, 0, -3.6f));
        Enter();
        s.Transition.GoToMenu(BackToBookReason.AliveBack);
        // Going to the menu switches the player off within ten seconds, and that alone must end
        // balancing and its halt.
        Assert.True(Engine.RunUntil(() => !s.Player.activeSelf, 10));
        Assert.False(balance.m_balancing);
        Assert.False(s.PlayerController.HaltUpdateMovement);
        Assert.False(indicator.activeSelf);
    }

    [Fact]
    public void WaterWithinTwelveSecondsOfTheBeamIsAFailedBalanceLaterDrowning()
    {
        Beam(new Vector3(50, 0, -3.6f));
        var water = new GameObject("Water") { tag = "Water" };
        // This is a Water-tagged trigger six units to the side of the start x, so he only touches
        // it when moved there.
        water.transform.position = new Vector3(56, 0, 0);
        water.AddComponent<BoxCollider>().isTrigger = true;
        Enter();
        Engine.Run(1);
        // He is moved into the water one second after balancing began, well inside the twelve
        // seconds the test name gives, so the logged reason is a failed balance.
        s.Player.transform.position = water.transform.position;
        Assert.True(Engine.RunUntil(() => Log.Exists(l => l.Contains("GoToMenu: reason")), 5));
        Assert.Contains("TransitionManager GoToMenu: reason DeadBalanceFailed", Log);

        // Eleven seconds later, the same tag is expected to map to plain drowning instead.
        Engine.Run(11);
        Assert.Equal(BackToBookReason.DeadDrowned, GaymeVariables.FatalTagToBookReason("Water"));
    }

    [Fact]
    public void FacingBackHeWalksTheOtherWayAndTheIndicatorTiltsByHisOffsetClampedTo62Degrees()
    {
        // He starts at the beam's other end, turned round, 1.4 to the side of the x the other
        // tests use. That offset already tilts the needle to the 62 degree clamp.
        Beam(new Vector3(51.4f, 0, 3.6f), 180);
        Enter();
        // The angle is compared to one decimal place.
        Assert.Equal(62f, needle.localRotation.eulerAngles.z, 1);
        float z = s.Player.transform.position.z;
        Engine.Run(1);
        // Facing back, one second moves him about half a unit toward -z.
        Assert.InRange(s.Player.transform.position.z - z, -0.55f, -0.45f);

    }

    [Fact]
    public void HeadRollPushesSidewaysAtMostOneUnitPerSecondTheOtherRollTheOtherWay()
    {
        Beam(new Vector3(50, 0, -3.6f));
        Enter();
        // This is a 45 degree head roll. Half a second moves him 0.5 sideways, which is the one
        // unit per second limit.
        s.PlayerRig.centerEyeAnchor.localRotation = Quaternion.Euler(0, 0, 45);
        float x = s.Player.transform.position.x;
        Engine.Run(0.5f);
        float dx = s.Player.transform.position.x - x;
        Assert.Equal(0.5f, Mathf.Abs(dx), 2);

        s.PlayerRig.centerEyeAnchor.localRotation = Quaternion.Euler(0, 0, -45);
        x = s.Player.transform.position.x;
        Engine.Run(0.5f);
        // The opposite roll must give the same displacement with the other sign, to two decimal
        // places.
        Assert.Equal(-dx, s.Player.transform.position.x - x, 2);
    }
}
