/*
 * Tests how the inventory turns the assets owned in the test data into left actions, right actions
 * and avatars, and how the character-select and action panels use those lists. Each test opens a
 * fresh Play, hosts a room through HostRoom, then checks the Inventory found in the scene and the
 * text that Screen renders. The Inventory property is looked up again on each access rather than
 * kept across tests. Names turns prefab references into prefab names so the assertions compare
 * plain strings.
 */
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

public class LoadoutTests
{
    private static Inventory Inventory => Object.FindObjectOfType<Inventory>();

    private static string[] Names(System.Collections.Generic.List<NetworkPrefabRef> refs)
    {
        return refs.Select(Inventory.GetPrefabName).ToArray();
    }

    [Fact]
    public void OwnedItemsBecomeActionsAndAvatarsAndUnknownCollectionsAreSkipped()
    {
        using var play = new Play();
        var log = play.HostRoom();
        // Both sides are sorted, so this checks only which left actions there are, not the order
        // the inventory builds them in.
        Assert.Equal(new[] { "ShortSwordD", "HandgunC", "AssassinDagger" }.OrderBy(n => n), Names(Inventory.GetLeftActions()).OrderBy(n => n));
        // Only the actual list is sorted, because the expected pair is already written in
        // alphabetical order.
        Assert.Equal(new[] { "Block", "PoisonGrenade" }, Names(Inventory.GetRightActions()).OrderBy(n => n));
        // Avatars are compared in order, with Fox first, which the character-select test expects
        // as the starting choice.
        Assert.Equal(new[] { "Fox", "Dog", "Frog", "TOMATOO", "jt-g01" }, Inventory.GetPlayerPrefabs());
        // HostRoom returns the printed log, and an owned collection with no matching item is
        // reported there and left out of all three lists.
        Assert.Contains("Item not found for collection: MysteryBadge", log);
    }


    [Fact]
    public void CharacterSelectCyclesTheOwnedAvatarsFromFoxAndTheChoiceIsPlayed()
    {
        using var play = new Play();
        play.HostRoom();
        Assert.Contains("FoxImage(Clone) <Fox>", play.Screen());

        // Going left from Fox, the first avatar, wraps to jt-g01, the last one, and replaces the
        // shown image instead of adding a second one.
        play.Do("click leftButton");
        Assert.Contains("jt-g01Image(Clone) <jt-g01>", play.Screen());
        Assert.DoesNotContain("FoxImage", play.Screen());
        // Two steps right from jt-g01 pass Fox and land on Dog, so the selection wraps in both
        // directions.
        play.Do("click rightButton", "click rightButton");
        Assert.Contains("DogImage(Clone) <Dog>", play.Screen());
        // The choice is written into the inventory as soon as the avatar is shown, before ready is
        // pressed.
        Assert.Equal("Dog", Inventory.GetPlayerPrefabName());

        play.Do("click readyButton", "wait 4");
        Assert.Contains("Dog(Clone) at", play.Screen());
    }

    [Fact]
    public void OwnedActionsAreListedWithTheirImageAndEquippedOnClick()
    {
        using var play = new Play();
        play.HostRoom();
        play.Do("click leftActionButton", "wait 0.1");
        var screen = play.Screen();
        Assert.Equal(3, screen.Split('\n').Count(line => line.Contains("actionNameText")));
        Assert.Equal(3, screen.Split('\n').Count(line => line.Contains("actionImage <64x64>")));
        // The left list holds three entries, each with a 64x64 image, and the right-side action
        // Block is not among them.
        Assert.DoesNotContain("actionNameText: Block", screen);

        // The second entry's name is read before the click, because the list closes once an action
        // is equipped.
        var second = Object.FindObjectsOfType<ActionContentUI>().Select(entry => entry.GetComponentInChildren<TMPro.TMP_Text>().text).ElementAt(1);
        play.Do("click equipButton 2");
        Assert.Equal(second, Inventory.GetPrefabName(Inventory.equipLeftAction));
        Assert.Contains($"leftActionText: {second}", play.Screen());
        Assert.Contains("[leftActionButton] <64x64>", play.Screen());
        Assert.DoesNotContain("actionNameText", play.Screen());

        play.Do("click rightActionButton", "wait 0.1");
        // The right list holds two entries, which matches the two right actions from the first
        // test.
        Assert.Equal(2, play.Screen().Split('\n').Count(line => line.Contains("actionNameText")));
        play.Do("click equipButton 1");
        Assert.NotEqual(NetworkPrefabRef.Empty, Inventory.equipRightAction);
        Assert.Contains("rightActionText: ", play.Screen());
        // Equipping on the right leaves the left choice unchanged.
        Assert.Equal(second, Inventory.GetPrefabName(Inventory.equipLeftAction));
    }


    [Fact]
    public void AnActionWhoseImageFailsToLoadKeepsTheDefaultImage()
    {
        // other.json replaces the asset data the SDK reads, through the ASSETLAYER_DATA variable
        // that Play sets.
        using var play = new Play(assetData: "other.json");
        play.HostRoom();
        var log = play.Do("click leftActionButton", "wait 0.1");
        Assert.Contains("Failed to load image", log);
        Assert.Contains("actionNameText: SniperRifleB", play.Screen());
        // No image line appears at all, so the failed load keeps the default image and does not
        // show an empty one.
        Assert.DoesNotContain("actionImage <", play.Screen());

        play.Do("click equipButton");
        Assert.Equal("SniperRifleB", Inventory.GetPrefabName(Inventory.equipLeftAction));
        Assert.Contains("[leftActionButton] <no image>", play.Screen());
    }

    [Fact]
    public void TestModeKeepsTheInspectorsActionsAndOtherwiseTheyAreCleared()
    {
        using (var play = new Play(new Options { TestMode = true, Left = "FireBall", Right = "Teleport" }))
        {
            play.HostRoom();
            Assert.Equal("FireBall", Inventory.GetPrefabName(Inventory.equipLeftAction));
            Assert.Equal("Teleport", Inventory.GetPrefabName(Inventory.equipRightAction));
        }
        // Without TestMode, the same inspector values are cleared when the room is hosted, and
        // both slots end up empty.
        using (var play = new Play(new Options { Left = "FireBall", Right = "Teleport" }))
        {
            play.HostRoom();
            Assert.Equal(NetworkPrefabRef.Empty, Inventory.equipLeftAction);
            Assert.Equal(NetworkPrefabRef.Empty, Inventory.equipRightAction);
        }
    }
}
