/*
 * Crosses one checkpoint in a five-checkpoint scene and checks what follows: the checkpoint and
 * its successors switch visibility, the manager picks the next, the object lists apply, the player
 * freezes, and the text shows and fades. Crossing the following checkpoint then turns the
 * temporary state off again.
 */
using UnityEngine;
using Xunit;

public class CheckpointTests : GameTest
{
    [Fact]
    public void CrossingACheckpointShowsItsSuccessorsAndHidesIt()
    {
        CoreScene s = CoreScene.Build(5);
        Engine.Run(0.5f);
        s.Player.SetActive(true);
        Engine.Step();
        Assert.True(s.Checkpoints[1].gameObject.activeSelf);
        Checkpoint[] cp = s.Checkpoints;
        // temp and on start inactive and off starts active, so each list's effect can be seen.
        GameObject temp = new GameObject("temp"), on = new GameObject("on"), off = new GameObject("off");
        temp.SetActive(false); on.SetActive(false);
        cp[1].m_gameObjectsToBeEnabledAndDisabled = new[] { temp };
        cp[1].m_gameObjectsToBeEnabled = new[] { on };
        cp[1].m_gameObjectsToBeDisabled = new[] { off };
        // Two successors: the manager names the first, 2, as next, yet both are shown.
        cp[1].m_nextValidCheckpoints = new[] { cp[2], cp[4] };

        s.Player.transform.position = s.Checkpoints[1].transform.position;
        Engine.Step();

        Assert.False(s.Checkpoints[1].gameObject.activeSelf);
        Assert.True(s.Checkpoints[2].gameObject.activeSelf);
        Assert.Same(s.Checkpoints[2], s.CheckpointManager.GetNextCheckpoint());
        // frozen, text shown, pose and screenshot saved, lists applied
        Assert.True(!s.PlayerController.enabled && s.CheckpointText.color.a == 1f && cp[1].m_screenShot != null);
        Assert.Equal(cp[1].transform.position, cp[1].m_savedPosition);
        Assert.True(temp.activeSelf && on.activeSelf && !off.activeSelf && cp[4].gameObject.activeSelf);
        // After 0.2 s control is back and the text alpha is below 0.7; by 0.45 s the text object
        // is off.
        Engine.Run(0.2f);
        Assert.True(s.PlayerController.enabled && s.CheckpointText.color.a < 0.7f);
        Engine.Run(0.25f);
        Assert.False(s.CheckpointText.gameObject.activeSelf);

        // the next one switches the previous one's temporary objects and other successors off
        Loop.Enter(s, cp[2]);
        Assert.False(temp.activeSelf || cp[4].gameObject.activeSelf);
        Assert.True(cp[3].gameObject.activeSelf);
        Assert.Empty(Errors);
    }
}
