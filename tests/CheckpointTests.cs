using UnityEngine;
using Xunit;

public class CheckpointTests : GameTest
{
    [Fact]
    public void CrossingACheckpointShowsItsSuccessorsAndHidesIt()
    {
        CoreScene s = CoreScene.Build();
        Engine.Run(0.5f);
        s.Player.SetActive(true);
        Engine.Step();
        Assert.True(s.Checkpoints[1].gameObject.activeSelf);

        s.Player.transform.position = s.Checkpoints[1].transform.position;
        Engine.Step();

        Assert.False(s.Checkpoints[1].gameObject.activeSelf);
        Assert.True(s.Checkpoints[2].gameObject.activeSelf);
        Assert.Same(s.Checkpoints[2], s.CheckpointManager.GetNextCheckpoint());
        Assert.Empty(Errors);
    }
}
