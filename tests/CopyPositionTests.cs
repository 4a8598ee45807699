/*
 * Checks that CopyPosition moves its object to the source's position each frame, per axis. With
 * copyY false, the follower keeps its own y of 20 while x and z track the source, both on the
 * first frame and after the source moves.
 */
using UnityEngine;
using Xunit;

public class CopyPositionTests : GameTest
{
    [Fact]
    public void CopiesOnlyTheFlaggedAxes()
    {
        GameObject source = null, follower = null;
        Engine.LoadScene(() =>
        {
            source = new GameObject("Slime");
            source.transform.position = new Vector3(1, 2, 3);
            follower = new GameObject("Shadow");
            follower.transform.position = new Vector3(10, 20, 30);
            CopyPosition copy = follower.AddComponent<CopyPosition>();
            copy.source = source.transform;
            copy.copyY = false;
        });

        Engine.RunFrames(1);
        Assert.Equal(new Vector3(1, 20, 3), follower.transform.position);
        source.transform.position = new Vector3(4, 5, 6);
        Engine.RunFrames(1);

        Assert.Equal(new Vector3(4, 20, 6), follower.transform.position);
        Assert.Empty(errors);
    }
}
