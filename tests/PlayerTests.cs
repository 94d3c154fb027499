/*
 * Tests avatar behaviour in a match: movement and aim, jetpack fuel, the name tag, health, death
 * and respawn, and the cases where input is refused. Match hosts as Ann, can add Bob as a peer
 * playing Dog, readies and waits 4 s so the avatars are spawned. Get uses reflection to read a
 * named property or field, public or not, from a component, and prefers the property. This lets
 * tests check private state such as fuel and transforms.
 */
using System.Linq;
using System.Reflection;
using Cinemachine;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    private static PlayerController Avatar(string name)
    {
        return Object.FindObjectsOfType<PlayerController>().Single(player => player.name == name + "(Clone)");
    }

    private static T Get<T>(Component behaviour, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        var property = behaviour.GetType().GetProperty(name, flags);
        // If neither member exists, GetField returns null and the call throws. A wrong T makes the
        // cast throw.
        return (T)(property != null ? property.GetValue(behaviour) : behaviour.GetType().GetField(name, flags).GetValue(behaviour));
    }

    private static int Shakes(string avatar)
    {
        var health = Avatar(avatar).GetComponent<PlayerHealthController>();
        // Counts the impulses fired by the camera controller that the health component holds.
        return Get<PlayerCameraController>(health, "playerCameraController").GetComponent<CinemachineImpulseSource>().impulseCount;
    }

    /// <summary>
    /// Ann hosts (with Bob as a remote peer playing Dog) and the countdown runs out.
    /// </summary>
    private static Play Match(bool withBob = false)
    {
        var play = new Play();
        play.HostRoom();
        // When Bob is left out, # is passed in place of his commands.
        play.Do(withBob ? "peer join Bob" : "#", "click readyButton", withBob ? "peer ready Bob Dog" : "#", "wait 4");
        return play;
    }

    [Fact]
    public void TheAxisMovesAndFlipsThePlayerTheMouseAimsAndAPeersInputMovesTheirs()
    {
        using var play = Match(withBob: true);
        var fox = Avatar("Fox");
        var visuals = Get<Transform>(fox.GetComponent<PlayerVisualController>(), "visuals");
        // The axis is read in the tick of the command and each of the 30 after it.
        play.Do("axis Horizontal 1", "wait 0.5");
        // From the spawn x of -9, half a second of axis 1 moves Fox to -5.9, and the visuals face
        // right.
        Assert.Equal(-5.9, fox.transform.position.x, 2);
        Assert.Equal(1, visuals.localScale.x);
        play.Do("axis Horizontal -1", "wait 0.5", "axis Horizontal 0", "wait 0.2");
        // Half a second of -1 brings Fox back to about -9 and flips the visuals to face left,
        // while z stays 0.
        Assert.Equal(-9, fox.transform.position.x, 0);
        Assert.Equal(-1, visuals.localScale.x);
        Assert.Equal(0, fox.transform.position.z);

        play.Do("mouse 0 540", "wait 0.1");
        // A mouse at the left edge of the screen points the weapon pivot left.
        Assert.Equal(-1, Get<Transform>(fox.GetComponent<PlayerWeaponController>(), "pivotToRotate").right.x, 2);
        // The camera follows, so the right half of the screen stays right of the player.
        play.Do("axis Horizontal 1", "wait 2", "axis Horizontal 0", "mouse 1500 540", "wait 0.1");
        Assert.Equal(1, Get<Transform>(fox.GetComponent<PlayerWeaponController>(), "pivotToRotate").right.x, 2);

        var bob = Avatar("Dog");
        play.Do("peer input Bob -1", "wait 0.5");
        // Half a second of Bob's -1 input moves Dog from -3 to -6 and flips the visuals to face
        // left.
        Assert.Equal(-6, bob.transform.position.x, 0);
        Assert.Equal(-1, Get<Transform>(bob.GetComponent<PlayerVisualController>(), "visuals").localScale.x);
    }

    [Fact]
    public void SpaceLiftsWithTheEffectWhileFuelLastsAndFuelRecoversAfterLettingGo()
    {
        using var play = Match();
        var fox = Avatar("Fox");
        var effect = Get<ParticleSystem>(fox, "jetPackVFX");
        play.Do("key Space down", "wait 0.05");
        Assert.True(effect.isPlaying);
        Assert.True(fox.GetComponent<Rigidbody>().velocity.y > 0);
        // After 0.05 s of thrust, part of the fuel is spent but not all of it.
        Assert.InRange(Get<float>(fox, "currentFuel"), 1, 99);

        play.Do("wait 0.3");
        // Within 0.35 s the fuel is empty, the effect stops, and Fox is between 1 and 5 units up.
        Assert.Equal(0, Get<float>(fox, "currentFuel"));
        Assert.False(effect.isPlaying);
        Assert.InRange(fox.transform.position.y, 1, 5);
        var rising = fox.GetComponent<Rigidbody>().velocity.y;
        play.Do("wait 0.5");
        Assert.Equal(0, Get<float>(fox, "currentFuel"));
        // With no fuel, only gravity acts, so the vertical speed drops by about 9.81 × 0.5 ≈ 4.9
        // in half a second.
        Assert.Equal(rising - 9.81f * 0.5f, fox.GetComponent<Rigidbody>().velocity.y, 0);

        play.Do("key Space up", "wait 0.5");
        // Half a second after Space is released, the fuel is back to 100.
        Assert.Equal(100, Get<float>(fox, "currentFuel"));
        Assert.False(effect.isPlaying);
        play.Do("wait 1");
        // Fox lands at y 0, and a fresh press lifts it into the same height range again.
        Assert.Equal(0, fox.transform.position.y, 2);
        play.Do("key Space down", "wait 0.3");
        Assert.InRange(fox.transform.position.y, 1, 5);
    }

    [Fact]
    public void TheNameTagShowsEachPlayersNicknameAndId()
    {
        using var play = Match(withBob: true);
        var screen = play.Screen();
        // Each tag shows the nickname and then the player id: 1 for the host and 2 for Bob.
        Assert.Contains("playerNameText: Ann 1", screen);
        Assert.Contains("playerNameText: Bob 2", screen);
    }

    [Fact]
    public void AHitLowersHealthAndShakesOnlyTheLocalCameraAndHealingStopsAtTheMaximum()
    {
        using var play = Match(withBob: true);
        var fox = Avatar("Fox").GetComponent<PlayerHealthController>();
        fox.Rpc_ReducePlayerHealth(30);
        play.Do("wait 0.1");
        Assert.Contains("healthAmountText: 70/100", play.Screen());
        // A 30-point hit gives 70/100 and one camera shake.
        Assert.Equal(1, Shakes("Fox"));

        fox.Rpc_ReducePlayerMAXHealth();
        play.Do("wait 0.1");
        // The max-health RPC lowers the maximum by 10, to 90.
        Assert.Contains("healthAmountText: 70/90", play.Screen());
        // Negative damage heals, and the 50 points are capped at the new maximum of 90 with no
        // shake.
        fox.Rpc_ReducePlayerHealth(-50);
        play.Do("wait 0.1");
        Assert.Contains("healthAmountText: 90/90", play.Screen());
        Assert.Equal(1, Shakes("Fox"));

        Avatar("Dog").GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(30);
        play.Do("wait 0.1");
        Assert.Contains("healthAmountText: 70/100", play.Screen());
        // A hit on Dog shakes neither Fox's camera nor Dog's, so only the local player's own hits
        // shake the camera.
        Assert.Equal(1, Shakes("Fox"));
        Assert.Equal(0, Shakes("Dog"));
    }


    [Fact]
    public void AtZeroThePlayerDiesCountsADeathAndComesBackFullAtASpawnPoint5sLater()
    {
        using var play = Match();
        var fox = Avatar("Fox");
        var health = fox.GetComponent<PlayerHealthController>();
        play.Do("axis Horizontal 1", "wait 1.5", "axis Horizontal 0", "wait 0.1");
        // Fox first walks to x 0, so a respawn can be told apart from the spawn points at -9, -3,
        // 3 and 9.
        Assert.Equal(0, fox.transform.position.x, 0);

        health.Rpc_ReducePlayerHealth(150);
        // 160 damage in total still counts a single death; the second hit lands on an already dead
        // player.
        health.Rpc_ReducePlayerHealth(10);
        // At 3.9 s Fox is still dead at x 0 with 0 health.
        play.Do("wait 3.9");
        Assert.False(fox.PlayerIsAlive);
        Assert.Equal(1, health.deaths);
        Assert.Contains("healthAmountText: 0/100", play.Screen());
        Assert.Equal(0, fox.transform.position.x, 0);

        // By 4.1 s Fox has moved to a spawn point but is not alive yet.
        play.Do("wait 0.2");
        Assert.False(fox.PlayerIsAlive);
        Assert.Contains(fox.transform.position.x, new[] { -9f, -3f, 3f, 9f });
        // By 5.1 s Fox is alive again with its collider enabled, full health and still one death.
        play.Do("wait 1");
        Assert.True(fox.PlayerIsAlive);
        Assert.True(fox.GetComponent<Collider>().enabled);
        Assert.Contains("healthAmountText: 100/100", play.Screen());
        Assert.Equal(1, health.deaths);
    }

    [Theory]
    [InlineData("dead")]
    [InlineData("typing")]
    [InlineData("frozen")]
    [InlineData("after the end")]
    public void InputIsRefused(string reason)
    {
        using var play = new Play();
        play.HostRoom();
        play.Do("click readyButton", "wait 4");
        var fox = Avatar("Fox");
        // Each case sets up one reason for refusing input.
        switch (reason)
        {
            case "dead": fox.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(100); break;
            case "typing": play.Do("type chatInputField hi"); break;
            case "frozen": fox.Rpc_ApplyFreeze(1); break;
            // Sixty more seconds after the 4 s start runs out the match timer.
            case "after the end": play.Do("wait 60"); break;
        }
        var start = fox.transform.position;
        // Neither sideways movement nor jetpack lift happens while input is refused.
        play.Do("axis Horizontal 1", "key Space down", "wait 0.5");
        Assert.False(fox.AcceptAnyInput);
        Assert.Equal(start.x, fox.transform.position.x, 2);
        Assert.True(fox.transform.position.y < start.y + 0.01f);

        // Typing ends with Return; the other cases wait 5 s, which outlasts the one-second freeze
        // and the respawn. Only the ended match still refuses input afterwards.
        play.Do(reason == "typing" ? "key Return down" : "wait 5", "wait 0.5");
        Assert.Equal(reason != "after the end", fox.AcceptAnyInput);
        Assert.Equal(reason != "after the end", fox.transform.position.x > start.x + 1);
    }
}
