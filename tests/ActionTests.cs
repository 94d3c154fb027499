/*
 * Runs xUnit tests of match actions through a scripted Play session that hosts a room, joins a
 * remote peer and feeds it text commands for waits, mouse, buttons, axes and peer input. Each test
 * starts a match with Match, moves the peer with BobWalksTo, aims with Aim and fires with Fire. It
 * then checks what the scene shows: health parsed from the avatars' health text, avatar x
 * positions, and live networked clones counted by prefab name. Helpers find objects by their
 * "(Clone)" names, so a renamed prefab or avatar makes Single throw or Live come back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ActionTests
{
    /// <summary>
    /// Ann (Fox at -9,0) hosts with the actions given; Bob (Dog at -3,0) joins as a remote peer, and the match starts.
    /// </summary>
    private static Play Match(string left, string right = "Bomb", string bobsActions = "HandgunC Bomb")
    {
        // In the tests below, Fire1 uses the left action and Fire2 the right one.
        var play = new Play(new Options { TestMode = true, Left = left, Right = right });
        play.HostRoom();
        // The peer equips its two actions before either side readies. The 4 s wait lets the match
        // start before the test acts.
        play.Do("peer join Bob", "peer equip Bob " + bobsActions, "click readyButton", "peer ready Bob Dog", "wait 4");
        return play;
    }

    /// <summary>
    /// Single throws unless exactly one PlayerController has this name, so each avatar must exist
    /// once in the scene.
    /// </summary>
    private static PlayerController Avatar(string name) => Object.FindObjectsOfType<PlayerController>().Single(p => p.name == name + "(Clone)");

    private static float X(string avatar) => Avatar(avatar).transform.position.x;

    private static string HealthText(string avatar) => Avatar(avatar).GetComponentsInChildren<TMP_Text>().Single(t => t.name == "healthAmountText").text;

    /// <summary>
    /// The text has the form current/max. For example, "90/100" splits to "90", which parses to 90.
    /// </summary>
    private static int Health(string avatar) => int.Parse(HealthText(avatar).Split('/')[0]);

    /// <summary>
    /// Tests check despawns with Empty on this array and counts with Single or Length.
    /// </summary>
    private static GameObject[] Live(string prefab) => Object.FindObjectsOfType<NetworkObject>().Where(o => o.name == prefab + "(Clone)").Select(o => o.gameObject).ToArray();

    /// <summary>
    /// The host's mouse on a world point (the camera is centred on the host), then the gun turns.
    /// </summary>
    private static void Aim(Play play, float x, float y)
    {
        var camera = Camera.main.transform.position;
        // 108 pixels per world unit matches the camera's 1080 pixels for 2 × 5 units. For example,
        // with the camera at x = -9, aiming at x = -3 gives 960 + 6 × 108 = 1608.
        play.Do($"mouse {960 + (x - camera.x) * 108} {540 + (y - camera.y) * 108}", "wait 0.1");
    }

    private static void Fire(Play play, string button = "Fire1")
    {
        // Down and up go as separate commands, giving a single press. Holding fire sends "button
        // Fire1 down" alone instead.
        play.Do($"button {button} down", $"button {button} up");
    }

    /// <summary>
    /// Bob walks left until he reaches x (or the condition holds), then stands.
    /// </summary>
    private static void BobWalksTo(Play play, float x, Func<bool> until = null)
    {
        play.Do("peer input Bob -1");
        // Input -1 walks left, and the loop stops on the first poll at or past x, so the peer can
        // overshoot by one step. If it already stands left of x, the walk starts and stops at
        // once.
        while (until == null ? X("Dog") > x : !until())
        {
            play.Do("wait 0.01");
        }
        play.Do("peer input Bob 0");
    }

    /// <summary>
    /// Frames (1/60 s) from the start at which Bob's health dropped, over the given seconds.
    /// </summary>
    private static List<int> HitFrames(Play play, float seconds)
    {
        var frames = new List<int>();
        // Each "wait 0.01" counts as one 1/60 s frame, so 4.2 s gives 252 polls. A poll with
        // several hits records one frame.
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            var before = Health("Dog");
            play.Do("wait 0.01");
            if (Health("Dog") < before)
            {
                frames.Add(frame);
            }
        }
        return frames;
    }

    [Fact]
    public void FiringAimsAtTheMouseAndTakesAmmunitionDelayAndReloadAfterTheLastBulletFromTheAction()
    {
        using var play = Match("HandgunC");
        Aim(play, -20, 0);
        Fire(play);
        play.Do("wait 0.1");
        // After 0.1 s the first bullet is already left of -10.5, beyond the host, so it flew
        // toward the mouse.
        Assert.True(Live("HandgunC").Single().transform.position.x < -10.5);

        Aim(play, -3, 0);
        play.Do("button Fire1 down");
        var hits = HitFrames(play, 4.2f);
        // At 60 frames a second, 0.28 s is 16.8 frames and 2 s is about 120.
        var gaps = hits.Zip(hits.Skip(1), (a, b) => b - a).ToList();
        // 7 bullets are left: 0.28 s apart, then 2 s of reload after the 8th of the magazine.
        Assert.All(gaps.Take(6), gap => Assert.InRange(gap, 16, 18));
        Assert.InRange(gaps[6], 119, 122);
        Assert.All(gaps.Skip(7), gap => Assert.InRange(gap, 16, 18));
    }

    [Fact]
    public void AShotAimedAndFiredInOneInputLeavesFromTheAimedSide()
    {
        using var play = Match("HandgunC");
        // The peer carries the default HandgunC and aims at -9 from -3 in the same input. Its
        // bullet is left of -4 at once, so it left from the aimed side.
        play.Do("peer input Bob 0 fire1 -9 0");
        Assert.True(Live("HandgunC").Single().transform.position.x < -4);
    }

    [Theory]
    [InlineData("HandgunC", 6, 9)]
    [InlineData("AssaultRifleC", 5, 14)]
    [InlineData("SniperRifleC", 10, 49)]
    public void ABulletHitsThePeerForItsDamageShowsTheHitAndEndsThere(string gun, int min, int max)
    {
        using var play = Match(gun);
        BobWalksTo(play, -13);
        Aim(play, -13, 0);
        Fire(play);
        play.Do("wait 0.5");
        // Damage lies within each gun's range, for example 10 to 49 for SniperRifleC. The host
        // stays at 100, the bullet is gone, and the one hit effect lies within 2.5 units of the
        // peer.
        Assert.InRange(100 - Health("Dog"), min, max);
        Assert.Equal(100, Health("Fox"));
        Assert.Empty(Live(gun));
        Assert.InRange(Live("HitVFX").Single().transform.position.x - X("Dog"), -2.5f, 2.5f);
    }

    [Fact]
    public void SubmachineGunSpreadsItsBulletsWithinFifteenDegrees()
    {
        using var play = Match("SubmachinegunC");
        BobWalksTo(play, -13);
        Aim(play, -13, 0);
        play.Do("button Fire1 down");
        var heights = new List<float>();
        for (int frame = 0; frame < 60; frame++)
        {
            play.Do("wait 0.01");
            foreach (var bullet in Live("SubmachinegunC"))
            {
                var p = bullet.transform.position;
                // Bullets must stay inside a 15° cone opening left from x = -10.2. At x = -12.2
                // the bound is tan 15° × 2 + 0.01 ≈ 0.55.
                Assert.True(Math.Abs(p.y) <= Math.Tan(15 * Math.PI / 180) * (-10.2 - p.x) + 0.01);
                heights.Add(p.y);
            }
        }
        // Heights above 0.3 and below -0.05 show that the spread is really used.
        Assert.True(heights.Max() > 0.3f && heights.Min() < -0.05f);
        Assert.InRange(100 - Health("Dog"), 1, 28);
    }

    [Fact]
    public void ShotgunFiresEightSpreadPelletsThatKnockThePeerBack()
    {
        using var play = Match("ShotgunC");
        BobWalksTo(play, -13);
        Aim(play, -13, 0);
        var x = X("Dog");
        play.Do("button Fire1 down");
        // Read straight after the press: eight pellets exist and no ShotgunC bullet does.
        var pellets = Live("ShotgunPellet");
        Assert.Equal(8, pellets.Length);
        // Euler z between 165 and 195 means each pellet heads within 15° of straight left (180).
        Assert.All(pellets, p => Assert.InRange(p.transform.rotation.eulerAngles.z, 165, 195));
        Assert.Empty(Live("ShotgunC"));
        play.Do("button Fire1 up", "wait 0.5");
        Assert.InRange(100 - Health("Dog"), 3, 48);
        // Each pellet pushes the 20-mass avatar 0.5 units/s for a frame; Bob's own input then sets his speed again.
        Assert.InRange(x - X("Dog"), 0.008f, 0.07f);
    }

    [Fact]
    public void SwordStrikesAPeerInReachOnceAndStaysItsLifetime()
    {
        using var play = Match("ShortSwordD");
        // -7.2 puts the peer 1.8 units right of the host.
        BobWalksTo(play, -7.2f);
        Aim(play, -7.2f, 0);
        Fire(play);
        // Damage is read right after the click, so the strike lands on the press itself.
        var damage = 100 - Health("Dog");
        Assert.InRange(damage, 15, 44);
        play.Do("wait 0.3");
        Assert.Single(Live("ShortSwordD"));
        // Health is unchanged while the sword still lives, so it struck once. By 0.4 s it is gone.
        Assert.Equal(100 - damage, Health("Dog"));
        play.Do("wait 0.1");
        Assert.Empty(Live("ShortSwordD"));
    }

    [Theory]
    [InlineData(false, "90/100")]
    [InlineData(true, "90/90")]
    public void AssassinDaggerStabsOrTakesMaxHealthFromAPoisonedPeer(bool poisoned, string health)
    {
        using var play = Match("AssassinDagger", "PoisonGrenade");
        BobWalksTo(play, -7.2f);
        Aim(play, -7.2f, 0);
        if (poisoned)
        {
            // The grenade bursts on Bob at once and pushes both apart.
            Fire(play, "Fire2");
            // Walking back to 1.8 units right of the host restores the gap that -7.2 gave.
            BobWalksTo(play, X("Fox") + 1.8f);
        }
        Fire(play);
        // Both cases end at 90 current health; only the poisoned peer also has max health 90.
        Assert.Equal(health, HealthText("Dog"));
    }

    [Fact]
    public void FlamesBurnAPeerInsideTheShooterAndOnTheGroundLeaveFireThatBurnsOnce()
    {
        using var play = Match("Flamethrower");
        // The peer stands on the host's own spot.
        BobWalksTo(play, -9);
        // Aiming nearer than the fire point sends the flames back through both players.
        Aim(play, -8.4f, 0);
        play.Do("button Fire1 down", "wait 0.3", "button Fire1 up", "wait 0.3");
        // 0.3 s of flame costs the peer 1 to 15 health, while the host inside the same flames is
        // untouched.
        Assert.InRange(Health("Dog"), 85, 99);
        Assert.Equal(100, Health("Fox"));

        var before = Health("Dog");
        // Aimed down at (-7, -1), the flames reach the ground and leave one GroundFireEffect.
        Aim(play, -7, -1);
        Fire(play);
        Assert.Single(Live("GroundFireEffect"));
        play.Do("wait 0.1");
        // Within 0.1 s the fire takes exactly one health and despawns.
        Assert.Equal(before - 1, Health("Dog"));
        Assert.Empty(Live("GroundFireEffect"));
    }

    [Fact]
    public void FireBallHitsThePeerAndExplodesPushingItAway()
    {
        using var play = Match("FireBall");
        Aim(play, -3, 0);
        Fire(play);
        play.Do("wait 0.6");
        Assert.InRange(100 - Health("Dog"), 15, 24);
        Assert.Single(Live("ExplosionVFX"));
        Assert.Empty(Live("FireBall"));
        // An x above the start of -3 shows the explosion pushed the peer right.
        Assert.True(X("Dog") > -3);
    }

    [Fact]
    public void OraOraSendsFistsAtThePeer()
    {
        using var play = Match("OraOra");
        Aim(play, -3, 0);
        play.Do("button Fire1 down", "wait 1", "button Fire1 up");
        // A 1 s hold deals 20 to 80 and shows at least ten hit effects. 0.5 s after release no
        // fist remains.
        Assert.InRange(100 - Health("Dog"), 20, 80);
        Assert.True(Live("HitVFX").Length >= 10);
        play.Do("wait 0.5");
        Assert.Empty(Live("OraOraFist"));
    }

    [Fact]
    public void BombBurstsOnThePeerHurtingOnlyOthersAndWaitsItsDelayBeforeTheNextThrow()
    {
        using var play = Match("HandgunC", "Bomb");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        play.Do("wait 0.5");
        // This second throw comes 0.5 s after the first, inside the delay, so no new bomb appears.
        Fire(play, "Fire2");
        Assert.Empty(Live("Bomb"));
        Assert.Equal(80, Health("Dog"));
        // Ann stood inside the blast too: pushed, not hurt.
        Assert.Equal(100, Health("Fox"));
        // Both were pushed apart: the host left of -9 and the peer right of -3.
        Assert.True(X("Fox") < -9 && X("Dog") > -3);
        Assert.Single(Live("ExplosionVFX"));
        play.Do("wait 2.5");
        // 3 s after the first throw the delay has passed, and one bomb is live.
        Fire(play, "Fire2");
        Assert.Single(Live("Bomb"));
    }

    [Fact]
    public void ClaymoreLetsItsOwnerPassAndBlowsUpUnderThePeer()
    {
        using var play = Match("HandgunC", "Claymore");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        // The host walks right for 0.2 s and stops, and the mine must survive its owner's pass.
        play.Do("axis Horizontal 1", "wait 0.2", "axis Horizontal 0", "wait 0.2");
        Assert.Single(Live("Claymore"));
        BobWalksTo(play, -7f);
        // The peer walking to -7 sets it off for exactly 30.
        Assert.Equal(70, Health("Dog"));
        Assert.Empty(Live("Claymore"));
        Assert.Single(Live("ExplosionVFX"));
    }

    [Fact]
    public void FreezeGrenadeHoldsThePeerForTwoSeconds()
    {
        using var play = Match("HandgunC", "FreezeGrenade");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        // The peer starts walking right 0.4 s after the throw. Its x then holds for 1.5 s, and 1 s
        // later it has moved more than 3 units.
        play.Do("wait 0.4", "peer input Bob 1");
        var x = X("Dog");
        play.Do("wait 1.5");
        Assert.Equal(x, X("Dog"));
        play.Do("wait 1");
        Assert.True(X("Dog") > x + 3);
    }

    [Fact]
    public void PoisonGrenadeHurtsThePeerFiveEverySecondForEightSeconds()
    {
        using var play = Match("HandgunC", "PoisonGrenade");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        // The log line appears in the output of the 0.5 s wait, before any damage.
        Assert.Contains("Applying poison to [Player:2]", play.Do("wait 0.5"));
        Assert.Equal(100, Health("Dog"));
        play.Do("wait 1");
        // The first tick of 5 lands by 1.5 s. Nine seconds later the total loss is 35, seven
        // ticks.
        Assert.Equal(95, Health("Dog"));
        play.Do("wait 9");
        Assert.Equal(65, Health("Dog"));
    }

    [Fact]
    public void GravityWellPullsThePeerButNotItsOwnerForFiveSeconds()
    {
        using var play = Match("HandgunC", "GravityWell");
        play.Do("peer input Bob 0");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        Assert.Single(Live("ActionEffect"));
        play.Do("wait 2");
        // After 2 s the still peer has been drawn left past -3.5, while the owner holds -9 to two
        // decimals.
        Assert.True(X("Dog") < -3.5f);
        Assert.Equal(-9, X("Fox"), 2);
        play.Do("wait 3");
        Assert.Empty(Live("GravityWell"));
        var x = X("Dog");
        play.Do("wait 1");
        // 5 s after the throw the well is gone, and the peer no longer moves.
        Assert.Equal(x, X("Dog"));
    }

    [Theory]
    [InlineData("Block", 30, -0.3f)]
    [InlineData("FloatingCrate", 10, 2)]
    public void BlocksLandOrFloatAndStayTheirLifetime(string block, int lifetime, float height)
    {
        using var play = Match("HandgunC", block);
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        play.Do("wait 1");
        Assert.Equal(height, Live(block).Single().transform.position.y, 2);
        // The block is checked at lifetime - 0.5 s and at lifetime s after the throw. For example,
        // a Block is present at 29.5 s and gone at 30 s.
        play.Do($"wait {lifetime - 1.5}");
        Assert.Single(Live(block));
        play.Do("wait 0.5");
        Assert.Empty(Live(block));
    }

    [Fact]
    public void AThrownBlockRestsNearWhereItLandsAndStopsThePeersShots()
    {
        using var play = Match("HandgunC", "Block");
        Aim(play, -7, 1);
        Fire(play, "Fire2");
        play.Do("wait 1");
        // It lands at about x = -3.3 and slides on for less than a unit.
        Assert.InRange(Live("Block").Single().transform.position.x, -3, -2);
        // The peer walks right for 0.5 s and then fires at the host. The block between them takes
        // the shot, so the host stays at 100.
        play.Do("peer input Bob 1", "wait 0.5", "peer input Bob 0 fire1 -9 0", "wait 1");
        Assert.Equal(100, Health("Fox"));
    }

    [Fact]
    public void APeerLandingOnTheFloatingCrateStaysOnIt()
    {
        using var play = Match("HandgunC", "FloatingCrate");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        // Jetting for 0.3 s lifts the peer before it walks left. Its final y of 2.7 is about 0.7
        // above the crate's 2.
        play.Do("peer input Bob 0 jet", "wait 0.3");
        BobWalksTo(play, -7.6f);
        play.Do("wait 2");
        Assert.Equal(2.7, Avatar("Dog").transform.position.y, 1);
    }

    [Fact]
    public void RecoveryHealsThePeerWhoTouchesIt()
    {
        using var play = Match("AssaultRifleC", "Recovery");
        Aim(play, -3, 0);
        play.Do("button Fire1 down", "wait 1", "button Fire1 up", "wait 0.2");
        var health = Health("Dog");
        // Health starts below 60 so the 50 healed cannot be capped at 100, and the exact sum can
        // be checked.
        Assert.True(health < 60);
        Fire(play, "Fire2");
        BobWalksTo(play, -7.3f);
        Assert.Equal(health + 50, Health("Dog"));
        Assert.Empty(Live("Recovery"));
    }

    [Fact]
    public void SpeedBoostMakesThePeerHalfAgainAsFast()
    {
        using var play = Match("HandgunC", "SpeedBoost");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        play.Do("peer input Bob -1", "wait 0.5");
        // From -3, 0.5 s of walking reaches about -6, which is 6 units a second.
        Assert.InRange(X("Dog"), -6.1f, -5.9f);
        BobWalksTo(play, -7.3f);
        Assert.Empty(Live("SpeedBoost"));
        var x = X("Dog");
        play.Do("peer input Bob 1", "wait 1");
        // After the boost, 1 s covers about 9 units, 1.5 times 6.
        Assert.InRange(X("Dog") - x, 8.9f, 9.3f);
    }

    [Fact]
    public void TeleportMovesThePeerToASpawnPointWithAnEffectAtBothEnds()
    {
        using var play = Match("HandgunC", "Teleport");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        // Walking stops when the pickup despawns, not at a position.
        BobWalksTo(play, 0, () => Live("Teleport").Length == 0);
        Assert.Contains(X("Dog"), new[] { -9f, -3f, 3f, 9f });
        Assert.Equal(2, Live("ActionEffect").Length);
        Assert.Empty(Live("Teleport"));
    }

    [Theory]
    [InlineData("HandgunC", "Bomb", "Fire1")]
    [InlineData("AssaultRifleC", "Bomb", "Fire1")]
    [InlineData("SubmachinegunC", "Bomb", "Fire1")]
    [InlineData("SniperRifleC", "Bomb", "Fire1")]
    [InlineData("ShotgunC", "Bomb", "Fire1")]
    [InlineData("ShortSwordD", "Bomb", "Fire1")]
    [InlineData("Flamethrower", "Bomb", "Fire1")]
    [InlineData("FireBall", "Bomb", "Fire1")]
    [InlineData("HandgunC", "Claymore", "Fire2")]
    [InlineData("HandgunC", "Recovery", "Fire2")]
    public void AnActionsSoundIsRemovedAfterItsTimeThoughTheActionIsDespawnedFirst(string left, string right, string button)
    {
        using var play = Match(left, right);
        Aim(play, -3, 0);
        Fire(play, button);
        BobWalksTo(play, -7.3f);
        Assert.NotEmpty(Sounds());
        play.Do("wait 3");
        // Temporary sound objects must exist and then all be gone 3 s later.
        Assert.Empty(Sounds());
    }

    private static AudioSource[] Sounds() => Object.FindObjectsOfType<AudioSource>().Where(s => s.name == "TempAudioSource").ToArray();

    [Fact]
    public void InvisibleHidesThePeerForFiveSeconds()
    {
        using var play = Match("HandgunC", "Invisible");
        Aim(play, -3, 0);
        Fire(play, "Fire2");
        BobWalksTo(play, -7.3f);
        Assert.False(Avatar("Dog").GetComponentInChildren<SpriteRenderer>().enabled);
        // Screen() returns text in which the avatar's canvas shows "(hidden)" while invisible.
        Assert.Contains("PlayerCanvas (hidden)", play.Screen());
        play.Do("wait 5");
        Assert.True(Avatar("Dog").GetComponentInChildren<SpriteRenderer>().enabled);
        Assert.DoesNotContain("PlayerCanvas (hidden)", play.Screen());
    }

    [Fact]
    public void DeadPlayersAreNotHitAndBulletsFlyOnPastThem()
    {
        using var play = Match("HandgunC", "Bomb", "AssaultRifleC Bomb");
        play.Do("peer input Bob 0 fire1 -9 0");
        // The loop runs up to 600 frames (10 s), stopping once the host's health reaches 0.
        for (int frame = 0; frame < 600 && Health("Fox") > 0; frame++)
        {
            play.Do("wait 0.01");
        }
        Assert.Equal(1, Avatar("Fox").GetComponent<PlayerHealthController>().deaths);
        var passed = false;
        for (int frame = 0; frame < 60; frame++)
        {
            play.Do("wait 0.01");
            // Bullets past x = -10 went through the dead host's spot.
            passed |= Live("AssaultRifleC").Any(bullet => bullet.transform.position.x < -10);
        }
        Assert.True(passed);
        Assert.Equal("0/100", HealthText("Fox"));
        Assert.Equal(100, Health("Dog"));
    }

    [Fact]
    public void EffectsKeepTheirTurnGrowAndDespawnWhenTheirTimerEnds()
    {
        using var play = Match("Flamethrower", "GravityWell");
        play.Do("peer input Bob 0");
        Aim(play, -7, -1);
        Fire(play);
        Fire(play, "Fire2");
        var fire = Live("GroundFireEffect").Single();
        var effect = Live("ActionEffect").Single();
        // The fire is turned by hand, then checked to return to 270° about x after 2.5 s.
        fire.transform.rotation = Quaternion.identity;
        play.Do("wait 2.5");
        Assert.Equal(270, fire.transform.rotation.eulerAngles.x, 1);
        Assert.True(effect.transform.localScale.x > 1.2f);
        play.Do("wait 2.3");
        // Both are still active at 4.8 s and gone at 5 s.
        Assert.True(fire.activeSelf && effect.activeSelf);
        play.Do("wait 0.2");
        Assert.Empty(Live("GroundFireEffect"));
        Assert.Empty(Live("ActionEffect"));
    }
}
