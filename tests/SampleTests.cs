/*
 * Runs scripted command sessions through Example.Run with the "samples" argument and checks the
 * output lines that Lines picks out by prefix.
 */
using Xunit;
using static Example;

public class SampleTests
{
    [Fact]
    public void DropdownSampleAsksForASelectionThenShowsBothValues()
    {
        string o = Run("click Button\nshow\nselect Dropdown 1\nselect DropdownWithPlaceholder 2\nclick Button\nshow\nfly\nclick Nothing\nshow\n", "samples");
        // Verbatim strings keep \n as two literal characters, and the third entry repeats because
        // clicking a missing button leaves the label unchanged.
        Assert.Equal(new[] { "Error: Please make a selection", @"Selected values:\n1 - 2", @"Selected values:\n1 - 2" }, Lines(o, "text Label: "));
        Assert.Equal(new[] { "fly" }, Lines(o, "Unknown command: "));
        Assert.Equal(new[] { "Nothing" }, Lines(o, "No active Button named "));
    }

    [Fact]
    public void TestingScriptPrintsOnEveryPhysicsStep()
    {
        Assert.Equal(3, Lines(Run("frames 3\n", "samples"), "abababababalaba").Length);
    }
}
