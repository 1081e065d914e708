/*
 * Checks the lobby flow up to match start and back: sign-in output, the orbiting lobby camera,
 * hosting with a join code, joining from a second process, the code toggle, starting with O,
 * movement, weapon keys, remote players and StopGame. The join test passes one relay file to
 * several runs so they share allocations.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Example;

public class LobbyTests
{
    [Fact]
    public void SignInShowsTheLobbyAndTheCameraCircles()
    {
        string o = Run("frames 1\nshow\ninspect EditorOnly\nclick HostButton\nframes 1\ninspect LobbyCamera\nframes 60\ninspect LobbyCamera\n");
        // The regex accepts lowercase hex, the form of the stub's PlayerId.
        Assert.Matches("^Signed in to relay at ID: [0-9a-f]+$", o.Split('\n')[0]);
        Assert.DoesNotContain("image OptionsCover", o);
        Assert.Matches(@"^guest-\d+$", Lines(o, "field NameField: ").Single());
        Assert.Equal(@"KILLS\n", Lines(o, "text Scoreboard: ").Single());
        Assert.Contains("EditorOnly (inactive)", o);
        float[][] at = Positions(o, "LobbyCamera");
        Assert.NotEqual(at[0][2], at[1][2], 2);
        // The lobby camera stays 20 from the vertical axis as it moves: e.g. (12, y, 16) gives
        // √(144 + 256) = 20.
        Assert.All(at, p => Assert.Equal(20, System.MathF.Sqrt(p[0] * p[0] + p[2] * p[2]), 2));
    }

    [Fact]
    public void HostingShowsTheCodeAndSpawnsThePlayer()
    {
        string o = Run(Host + "show\n");
        // The code is six capitals or digits, as the relay stub makes it, printed once and shown
        // in CodeText; hosting removes the name field.
        string code = Regex.Match(o, "^join at: ([A-Z0-9]{6})$", RegexOptions.Multiline).Groups[1].Value;
        Assert.Equal(code, Lines(o, "text CodeText: ").Single());
        Assert.Empty(Lines(o, "field NameField"));
        Assert.Equal(@"KILLS\nAlice - 0 - 0\n", Lines(o, "text Scoreboard: ").Single());
        Assert.Equal("Alice", Lines(o, "text Nametag: ").Single());
    }

    [Fact]
    public void ASecondProgramJoinsByCodeAndBadCodesStartNothing()
    {
        string relay = Temp();
        string code = Regex.Match(Run(Host, relay: relay), "join at: (\\w+)").Groups[1].Value;
        // The host's GetJoinCodeAsync appends one line of code and allocation id; Single fails if
        // any other line is there, and the joiner must name that same allocation.
        string allocation = File.ReadAllLines(relay).Single().Split(' ')[1];
        string joined = Run("frames 1\ntype CodeField " + code + "\nclick JoinButton\nframes 1\nshow\n", relay: relay);
        Assert.Contains("Joining server: " + code + "\n", joined);
        Assert.Equal(code, Lines(joined, "text CodeText: ").Single());
        Assert.Contains("Client connecting through relay allocation " + allocation, joined);
        // An empty field and an unknown code must both be refused, leaving the lobby (name field,
        // no CodeText) so a retry with the real code connects; splitting on cursor: separates
        // output before the show from after it.
        foreach (string script in new[] { "", "type CodeField ZZZZZZ\n" })
        {
            string[] refused = Run("frames 1\n" + script + "click JoinButton\nframes 1\nshow\ntype CodeField " + code + "\nclick JoinButton\n", relay: relay).Split("cursor:");
            Assert.Contains("Joining server: ", refused[0]);
            Assert.DoesNotContain("Client connecting", refused[0]);
            Assert.Empty(Lines(refused[1], "text CodeText"));
            Assert.Single(Lines(refused[1], "field NameField: "));
            Assert.Contains("Client connecting", refused[1]);
        }
        // The error text is the stub's RelayServiceException message.
        Assert.Contains("Error: Join code not found: ZZZZZZ", Run("frames 1\ntype CodeField ZZZZZZ\nclick JoinButton\n", relay: relay));
        File.Delete(relay);
    }

    [Fact]
    public void TheToggleButtonHidesAndShowsTheCode()
    {
        string o = Run(Host + "show\nclick ToggleCodeButton\nshow\nclick ToggleCodeButton\nshow\n");
        Assert.Equal(2, Lines(o, "image CodeObfuscator").Length);
        Assert.Equal(3, Lines(o, "text CodeText").Length);
        // Show prints its cursor line before its UI lines, which the refused[1] checks above rely
        // on, so segment 2 is the second show: the first click uncovers the code and the second
        // covers it again.
        Assert.DoesNotContain("image CodeObfuscator", o.Split("cursor:")[2]);
    }

    [Fact]
    public void PressingOStartsTheMatchWithTwoGuns()
    {
        string o = Run(Host + "press O\nframes 2\nshow\ninspect GameManager\ninspect Player(Clone)\ninspect Weapon_Active\ninspect Weapon_Off\ninspect LobbyCamera\n");
        Assert.Equal("PLAY", Field(o, "currentGameState").Single());
        Assert.Equal(new[] { "Locked" }, Lines(o, "cursor: "));
        Assert.Equal(new[] { "Player(Clone)/Camera" }, Lines(o, "camera: "));
        Assert.Contains("LobbyCamera (inactive)", o);
        Assert.Equal(new[] { "Weapon_Active", "Weapon_Off" }, new[] { Field(o, "weapon0").Single(), Field(o, "weapon1").Single() });
        Assert.Contains("Weapon_Active (active) position", o);
        Assert.Contains("Weapon_Off (inactive) position", o);
        // The active slot holds the rifle and the off slot the launcher, told apart by their fire
        // clips.
        Assert.Equal(new[] { "RifleShot", "GrenadeLauncherShot" }, Field(o, "SFX_FireClip"));
        Assert.Equal("100", Field(o, "health").Single());
    }

    [Fact]
    public void ThePlayerWalksJumpsLandsAndLooks()
    {
        string o = Run(Playing + "hold W\nframes 60\nrelease W\nframes 30\ninspect Player(Clone)\npress Space\nframes 12\ninspect Player(Clone)\n"
            + "frames 40\ninspect Player(Clone)\nmouse 10 -5\nframes 2\ninspect Player(Clone)\n");
        float[][] at = Positions(o, "Player(Clone)");
        // Sixty frames of W carry Alice 4 to 8 along z; the jump lifts her more than 1, and she
        // lands back at the same height.
        Assert.InRange(at[0][2], 4, 8);
        Assert.InRange(at[0][1], 0.99f, 1.1f);
        Assert.True(at[1][1] > at[0][1] + 1);
        Assert.Equal(at[0][1], at[2][1], 1);
        Assert.Equal("(15.00, 30.00)", Field(o, "rotation").Last());
    }

    [Fact]
    public void NumberKeysSwitchTheActiveGun()
    {
        string o = Run(Playing + "press Alpha2\nframes 2\ninspect Weapon_Active\npress Alpha1\nframes 2\ninspect Weapon_Active\n");
        Assert.Equal(new[] { "GrenadeLauncherShot", "RifleShot" }, Field(o, "SFX_FireClip"));
    }

    [Fact]
    public void RemotePlayersJoinAndLeaveTheScoreboard()
    {
        string o = Run(Host + "remote-join Bob\nframes 1\nshow\ninspect Player(Clone)\nremote-leave Bob\nframes 1\nshow\ninspect Player(Clone)\nremote-leave Bob\n");
        Assert.Equal(new[] { @"KILLS\nAlice - 0 - 0\nBob - 0 - 0\n", @"KILLS\nAlice - 0 - 0\n" }, Lines(o, "text Scoreboard: "));
        Assert.Equal(new[] { "\"Alice\"", "\"Bob\"", "\"Alice\"" }, Field(o, "Name"));
        Assert.Contains("No remote player named Bob", o);
    }

    [Fact]
    public void StopGameReturnsToTheLobby()
    {
        string o = Run(Playing + "call GameManager StopGame\nframes 1\nshow\ninspect GameManager\ninspect Player(Clone)\nframes 10\ninspect Player(Clone)\n");
        Assert.Equal("LOBBY", Field(o, "currentGameState").Single());
        Assert.Equal(new[] { "None" }, Lines(o, "cursor: "));
        Assert.Equal(new[] { "LobbyCamera" }, Lines(o, "camera: "));
        Assert.Equal(new[] { "False", "False" }, Field(o, "isGameStarted"));
        // Both inspects, 10 frames apart, print the same CurrentPreciseTick, so the player stops
        // ticking after StopGame.
        Assert.Single(Field(o, "CurrentPreciseTick").Distinct());
    }
}
