/*
 * Drives the example game through scripted input in a child process and checks combat results
 * against what it prints. Each test builds a script on Host, Playing or WithBob, which adds the
 * remote player Bob and starts the match. It then reads inspected fields, UI text lines, inspect
 * blocks and printed positions through the Example helpers. Ratios feeds the rifle damage
 * formulas, and FloatsNear lets a position match within a tolerance.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Example;

public class CombatTests
{
    /// <summary>
    /// Bob joins before O starts the match, and the 31 frames clear the equip time before any shot.
    /// </summary>
    const string WithBob = Host + "remote-join Bob\npress O\nframes 31\n";
    const string AimAtBob = "mouse 15 0\nframes 5\n";

    /// <summary>
    /// Collects, in output order, each line that is only a decimal such as 0.35 (a 0, a dot and
    /// digits); lines like 1.0 or 0 are skipped. The rifle test feeds these per-shot values into
    /// its falloff formulas.
    /// </summary>
    static float[] Ratios(string output) =>
        Regex.Matches(output, @"^0\.\d+$", RegexOptions.Multiline).Select(m => Number(m.Value)).ToArray();

    [Fact]
    public void WeaponButtonsReplaceASlotsGun()
    {
        string o = Run(Playing + "click Slot0Gun2\nframes 2\nclick Slot1Gun3\nframes 2\ninspect Weapon_Active\ninspect Weapon_Off\n");
        Assert.Contains("  WEAPON_ShotgunScript\n", Blocks(o, "Weapon_Active").Single());
        Assert.Contains("  WEAPON_GunAlternateModesScript\n", Blocks(o, "Weapon_Off").Single());
    }

    [Fact]
    public void RifleDamageFallsOffWithDistanceAndHeadshotsCountOneAndAHalf()
    {
        string o = Run(WithBob + "press Mouse0\nframes 2\ninspect TargetDummy\nframes 40\npress Mouse0\nframes 2\ninspect TargetDummy\n"
            + AimAtBob + "press Mouse0\nframes 2\nmouse 0 -3\nframes 5\npress Mouse0\nframes 2\ninspect Player(Clone)\n");
        // dummy holds every printed health: two dummy readings, then both players from one
        // inspect, Alice first, so Bob is at index 3.
        float[] r = Ratios(o), dummy = Floats(o, "health");
        Assert.Equal(4, r.Length);
        Assert.True(r[1] > r[0] + 0.05f);
        // A headshot counts 1.5 times a base of 20 minus 10 per ratio; with r[0] = 0.2 the dummy
        // loses 1.5 × 18 = 27 and is left at 73.
        Assert.Equal(100 - 1.5f * (20 - 10 * r[0]), dummy[0], 2);
        Assert.Equal(dummy[0] - 1.5f * (20 - 10 * r[1]), dummy[1], 2);
        // Bob takes a headshot and then, after aiming 3 lower, a body shot at full weight: with
        // r[2] = r[3] = 0.3 that is 100 − 25.5 − 17 = 57.5.
        Assert.Equal(100 - 1.5f * (20 - 10 * r[2]) - (20 - 10 * r[3]), dummy[3], 2);
    }

    [Fact]
    public void HeldRifleFiresEveryAttackTickWithTracersSoundAndRecoil()
    {
        string o = Run(Playing + "hold Mouse0\nframes 12\nrelease Mouse0\nshow\ninspect SFX_AudioSource\ninspect Weapon_Active\ninspect BulletTracer(Clone)\nframes 32\ninspect BulletTracer(Clone)\n");
        Assert.Equal("27/30", Lines(o, "text AmmoText: ").Single());
        Assert.All(Lines(o, "image HitMarkerPart"), l => Assert.EndsWith("1.000)", l));
        Assert.Contains("RifleShot", Field(o, "lastClip"));
        Assert.Contains("0.5", Field(o, "lastVolume"));
        // Takes the first component of the spreadLerp vector, e.g. -1.50 from (-1.50, 0.20), as
        // the recoil kick.
        Assert.True(Number(Field(o, "spreadLerp").Single().Split(',')[0].Trim('(')) < -1);
        Assert.Equal(3, Blocks(o, "BulletTracer(Clone)").Length);
        Assert.Contains("No object named BulletTracer(Clone)", o);
    }

    [Fact]
    public void ShotgunFiresItsPelletsForOneRoundOncePerPress()
    {
        // The 31 frames wait out the shotgun's equip after the swap; 8 tracers and 5/6 after 63
        // held frames mean one press spends one round of pellets and holding fires no more.
        string o = Run(Playing + "click Slot0Gun2\nframes 31\nhold Mouse0\nframes 3\ninspect BulletTracer(Clone)\nframes 60\nrelease Mouse0\nshow\n");
        Assert.Equal(8, Blocks(o, "BulletTracer(Clone)").Length);
        Assert.Equal("5/6", Lines(o, "text AmmoText: ").Single());
    }

    [Fact]
    public void BurstRifleFiresItsBulletsTheDelayApart()
    {
        string o = Run(Playing + "click Slot0Gun3\nframes 31\npress Mouse0\nframes 2\nshow\nframes 1\nshow\nframes 3\nshow\nframes 1\nshow\nframes 4\nshow\nframes 20\nshow\n"
            + "press Alpha2\nframes 2\npress Alpha1\nframes 40\nshow\n");
        // Read against the shows, the first bullet leaves by frame 3, the second by frame 7 and
        // the third by frame 11, and switching to Alpha2 and back leaves 21 rather than refilling.
        Assert.Equal(new[] { "24/24", "23/24", "23/24", "22/24", "21/24", "21/24", "21/24" }, Lines(o, "text AmmoText: "));
    }

    [Fact]
    public void GrenadesExplodeOnContactHurtingAndKnockingBack()
    {
        // Three grenades are fired: one at Bob, one at Alice's own feet after looking 30 down, and
        // one sent 30 up that outlives 3500 frames and is gone 200 later.
        string o = Run(WithBob + "press Alpha2\nframes 31\n" + AimAtBob + "press Mouse0\nframes 3\ninspect Grenade(Clone)\nframes 20\ninspect Player(Clone)\n"
            + "mouse 0 -30\nframes 31\npress Mouse0\nframes 10\nshow\ninspect Player(Clone)\n"
            + "mouse 15 30\nframes 31\npress Mouse0\nframes 3500\ninspect Grenade(Clone)\nframes 200\ninspect Grenade(Clone)\n");
        // The grenade blocks are the first shot in flight and the third still alive at 3500
        // frames; only two exploding lines means the third leaves without exploding.
        Assert.Equal(2, Blocks(o, "Grenade(Clone)").Length);
        Assert.Contains("No object named Grenade(Clone)", o);
        Assert.Equal(2, Lines(o, "exploding @").Length);
        // Healths come in pairs per inspect, Alice then Bob: Bob falls to 50 from the first blast
        // and Alice to 80 from her own, shown as 0.8 on her health bar.
        Assert.Equal(new[] { 100f, 50f, 80f, 50f }, Floats(o, "health"));
        float[][] at = Positions(o, "Player(Clone)");
        // at[1] is Bob after the first blast, whose x + z must pass 8.5; at[2] is Alice, lifted
        // above 1.1 with upward explosiveVelocity from her own grenade.
        Assert.True(at[1][0] + at[1][2] > 8.5f);
        Assert.True(at[2][1] > 1.1f && Number(Field(o, "explosiveVelocity")[2].Split(", ")[1]) > 0);
        Assert.Equal("0.8", Lines(o, "slider UIHealthBar: ").Single());
        Assert.DoesNotContain("image DamageIndicator: RGBA(1.000, 0.000, 0.000, 0.000)", o);
    }

    [Fact]
    public void ReloadTakesItsTimeButNotWhenFullAndAnEmptyGunReloads()
    {
        string o = Run(Playing + "press R\nframes 2\ninspect Weapon_Active\npress Mouse0\nframes 2\npress R\nframes 30\ninspect AmmoIcon\nshow\nframes 32\nshow\n"
            + "press Alpha2\nframes 31\nmouse 0 20\n" + string.Concat(Enumerable.Repeat("press Mouse0\nframes 31\n", 4)) + "press Mouse0\nframes 2\ninspect Weapon_Active\n");
        // The first inspect is a full rifle with no reload started; after five launcher presses
        // the active gun shows 0 rounds and a 60-tick reload delay.
        Assert.Equal(new[] { "0", "60" }, Field(o, "reloadDelayTicks"));
        Assert.Equal(new[] { "30", "0" }, Field(o, "currentAmmo"));
        // Thirty frames into the rifle's reload the icon is mid-turn, with its z rotation between
        // 90 and 270, and 29/30 becomes 30/30 only after 32 more frames.
        Assert.InRange(Number(Regex.Match(o, @"^AmmoIcon .*rotation \([\d.]+, [\d.]+, ([\d.]+)\)", RegexOptions.Multiline).Groups[1].Value), 90, 270);
        Assert.Equal(new[] { "29/30", "30/30" }, Lines(o, "text AmmoText: "));
    }

    [Fact]
    public void AKillCreditsTheShooterAndTheVictimRespawnsInvulnerable()
    {
        string o = Run(WithBob + AimAtBob + "hold Mouse0\nframes 17\nrelease Mouse0\nframes 1\nshow\ninspect Player(Clone)\nframes 5\nhold Mouse0\nframes 10\nrelease Mouse0\ninspect Player(Clone)\n");
        // Seventeen held frames kill Bob: six hit ratios, Alice credited 1 kill and Bob 1 death
        // (name - kills - deaths), and both players back at 100.
        Assert.Equal(6, Ratios(o).Length);
        Assert.Equal(@"KILLS\nAlice - 1 - 0\nBob - 0 - 1\n", Lines(o, "text Scoreboard: ").Single());
        Assert.Equal(new[] { 100f, 100f, 100f, 100f }, Floats(o, "health"));
        // Bob respawns at (4, 2.05, 4) with 59 invulnerable ticks, so the second burst leaves him
        // at 100.
        Assert.Equal(new[] { 4f, 2.05f, 4f }, Positions(o, "Player(Clone)")[1], new FloatsNear());
        Assert.Equal(59, Floats(o, "S_iframes")[1]);
        Assert.Contains("image HealthBarFill: RGBA(0.000, 1.000, 1.000, 1.000)", o);
    }

    [Fact]
    public void FallingOutOfTheMapKillsWithoutCredit()
    {
        string o = Run(Playing + "hold S\nframes 150\nrelease S\nframes 70\nshow\ninspect Player(Clone)\n");
        // Holding S for 150 frames walks Alice off the map; the death credits no killer, and she
        // is back at full health near floor height.
        Assert.Equal(@"KILLS\nAlice - 0 - 1\n", Lines(o, "text Scoreboard: ").Single());
        Assert.Equal("100", Field(o, "health").Single());
        Assert.InRange(Positions(o, "Player(Clone)")[0][1], 0.9f, 2.1f);
    }

    [Fact]
    public void TheDummyWalksDiesInvulnerableAndHeals()
    {
        string o = Run(Playing + "inspect TargetDummy\nhold Mouse0\nframes 22\nrelease Mouse0\nframes 1\ninspect TargetDummy\nframes 10\ninspect TargetDummy\nshow\n"
            + "frames 100\npress Mouse0\nframes 2\ninspect TargetDummy\nframes 190\ninspect TargetDummy\nframes 20\ninspect TargetDummy\n");
        float[][] at = Positions(o, "TargetDummy");
        Assert.All(at, p => Assert.InRange(p[2], 4, 14));
        Assert.NotEqual(at[0][2], at[1][2]);
        float[] health = Floats(o, "health"), iframes = Floats(o, "S_iframes");
        Assert.InRange(health[1], 0, 10);
        Assert.Equal(health[1] + 10, health[2], 2);
        // Invulnerable ticks equal the damage taken: health 4 after the burst gives 96, and 10
        // frames later the dummy is at 14.
        Assert.Equal(100 - health[1], iframes[1]);
        Assert.Contains("image HealthBarFill: RGBA(0.000, 1.000, 1.000, 1.000)", o);
        // A later single shot leaves health unchanged for 190 frames, and it rises only in the
        // next 20.
        Assert.True(health[3] < 100 && health[4] == health[3] && health[5] > health[3]);
    }

    [Fact]
    public void CrosshairSpreadsWhenMovingAndInTheAir()
    {
        string o = Run(Playing + "inspect CrosshairTop\nhold W\nframes 20\ninspect CrosshairTop\nrelease W\nframes 40\npress Space\nframes 10\ninspect CrosshairTop\n");
        // These are CrosshairTop's offsets: 3 at rest, 9 while walking and 30 in the air.
        Assert.Equal(new[] { "(0.00, 3.00)", "(0.00, 9.00)", "(0.00, 30.00)" }, Field(o, "anchoredPosition"));
    }

    [Fact]
    public void NametagsHideBehindWalls()
    {
        string o = Run(Host + "remote-join Bob\nremote-join Carol\npress O\nframes 2\nshow\n");
        // Carol also joins, but only Alice and Bob have tags printed, since Carol's is hidden
        // behind a wall.
        Assert.Equal(new[] { "Alice", "Bob" }, Lines(o, "text Nametag: "));
    }

    [Fact]
    public void ZoneAndBoxRecordTheDummyAndTheMapGivesSpawnPoints()
    {
        string o = Run(Host + "frames 40\ninspect DummyZone\nframes 20\ninspect DummyZone\ninspect DummyBlock\nframes 20\ninspect DummyBlock\nframes 20\ninspect DummyBlock\ncall Map GetRandomSpawnPoint\n");
        // The zone records both dummy hitboxes at 40 frames and none at 60, while the block holds
        // HB_body only in its middle reading.
        Assert.Equal(new[] { "[HB_body, HB_head]", "[]" }, Field(o, "hits"));
        Assert.Equal(new[] { "[]", "[HB_body]", "[]" }, Field(o, "colliders"));
        // The last output line is the result of GetRandomSpawnPoint and must be one of the three
        // spawn points.
        Assert.Contains(o.TrimEnd().Split('\n').Last(), new[] { "(0.00, 1.05, 0.00)", "(4.00, 1.05, 4.00)", "(-8.00, 1.05, -8.00)" });
    }
}

/// <summary>
/// Treats floats within 0.02 as equal; GetHashCode gives 0 for every value so values that compare
/// equal never differ by hash.
/// </summary>
class FloatsNear : System.Collections.Generic.IEqualityComparer<float>
{
    public bool Equals(float a, float b) => System.Math.Abs(a - b) < 0.02f;
    public int GetHashCode(float f) => 0;
}
