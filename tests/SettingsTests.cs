/*
 * Drives scripted sessions through Example.Run and checks the output lines tagged by a prefix. The
 * first test edits sensitivity and volume in the pause menu, then reruns with the same prefs file
 * to confirm the values persisted. The second test checks that server variables take their
 * defaults only after hosting.
 */
using System.Linq;
using Xunit;
using static Example;

public class SettingsTests
{
    [Fact]
    public void TheSettingsMenuEditsSavesAndReloadsTheSettings()
    {
        string prefs = Temp();
        string o = Run(Playing + "press Escape\nframes 2\nshow\nslide XSensSlider 0.75\ntype YSensField 2\nslide VolumeSlider 0.25\nframes 1\nshow\n"
            + "press Escape\nframes 1\nshow\nmouse 10 0\nframes 2\ninspect Player(Clone)\nhold Mouse0\nframes 3\ninspect SFX_AudioSource\n", prefs: prefs);
        Assert.Equal(new[] { "None", "None", "Locked" }, Lines(o, "cursor: "));
        // These expectations imply field = 10^(2·(slider−0.5)), so slider 0.75 gives 3.1622777,
        // and typing 2 into YSensField moves its slider to 0.5+log10(2)/2 = 0.6505.
        Assert.Equal(new[] { "1", "3.1622777" }, Lines(o, "field XSensField: "));
        Assert.Equal(new[] { "0.5", "0.75" }, Lines(o, "slider XSensSlider: "));
        Assert.Equal(new[] { "0.5", "0.6505" }, Lines(o, "slider YSensSlider: "));
        Assert.Equal(new[] { "1", "0.25" }, Lines(o, "field VolumeField: "));
        Assert.Equal("(0.00, 94.87)", Field(o, "rotation").Single());
        Assert.Contains("0.125", Field(o, "lastVolume"));

        // This run reuses the prefs file and makes no edits, so these fields come only from the
        // saved values.
        string again = Run(Playing + "press Escape\nframes 2\nshow\n", prefs: prefs);
        Assert.Equal(new[] { "3.1622777", "2", "0.25" }, new[] { "XSens", "YSens", "Volume" }.Select(n => Lines(again, "field " + n + "Field: ").Single()));
        System.IO.File.Delete(prefs);
    }

    [Fact]
    public void ServerSettingsTakeTheirDefaultsOnlyOnTheServer()
    {
        string o = Run("call GameManager RevertSettingsToDefault\nframes 1\nclick HostButton\nframes 1\ninspect GameManager\ncall GameManager printSVs\n");
        Assert.Single(Lines(o, "Warning: Cannot set server variables from non-server!"));
        // Pairs each default field with its sv_ field, for example defaultMoveSpeed with
        // sv_moveSpeed.
        foreach (string name in new[] { "MoveSpeed", "JumpForce", "GravityMult", "GroundDrag", "AerialDrag", "MaxClientLatency", "GroundedLayers", "SafeAccuracy" })
            Assert.Equal(Field(o, "default" + name), Field(o, "sv_" + char.ToLower(name[0]) + name.Substring(1)));
        Assert.EndsWith("40\n10\n0.5\n0.9\n0.99\nUnityEngine.LayerMask\nFalse\n", o);
    }
}
