/*
 * Runs the fps scene and checks the first-person controller from the positions, velocities, camera
 * rotations, cursor lines and enabled fields printed along one script.
 */
using System.Linq;
using Xunit;
using static Example;

public class FirstPersonTests
{
    [Fact]
    public void TheControllerWalksJumpsFromTheFloorOnlyLooksAndComesToRest()
    {
        string o = Run("frames 30\ninspect FpsPlayer(Clone)\nhold W\nframes 30\nrelease W\nhold D\nframes 10\nrelease D\ninspect FpsPlayer(Clone)\n"
            + "press Space\nframes 10\npress Space\nframes 3\ninspect FpsPlayer(Clone)\nmouse 30 20\nframes 2\ninspect Camera\nmouse 0 -100\nframes 2\ninspect Camera\n"
            + "frames 150\ninspect FpsPlayer(Clone)\npress Escape\nframes 1\nshow\npress Escape\nframes 1\nshow\ninspect Body\n", "fps");
        float[][] at = Positions(o, "FpsPlayer(Clone)");
        Assert.Equal(1, at[0][1], 2);
        Assert.True(at[1][2] > 2 && at[1][0] > 0.1f);
        // The third velocity comes 3 frames after a second Space pressed 10 frames into the jump;
        // staying within 2.5 to 3.5 shows that press, made in the air, gave no new jump.
        Assert.InRange(Number(Field(o, "linearVelocity")[2].Split(", ")[1]), 2.5f, 3.5f);
        string[] camera = Lines(o, "Camera (active) position ").Select(l => l.Split(" rotation ")[1]).ToArray();
        Assert.Equal(new[] { "(340.00, 30.00, 0.00) scale (1.00, 1.00, 1.00) parent FpsPlayer(Clone)", "(67.50, 30.00, 0.00) scale (1.00, 1.00, 1.00) parent FpsPlayer(Clone)" }, camera);
        // Each Escape press flips the cursor: locked and hidden after the first, free after the
        // second.
        Assert.Equal(new[] { "Locked (hidden)", "None" }, Lines(o, "cursor: "));
        Assert.Equal(new[] { "True", "False" }, Field(o, "enabled").TakeLast(2));
        Assert.Equal("(0.00, 0.00, 0.00)", Field(o, "linearVelocity").Last());
        Assert.Equal(1, at.Last()[1], 2);
    }
}
