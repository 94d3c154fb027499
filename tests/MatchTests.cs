/*
 * Tests the match run by GameManager: the ready check, the countdown and timer, spawning, the
 * end-of-match winner and claiming the bonus asset. Tests host through Play and add remote players
 * with peer commands. TwoPlayerMatch leaves Ann hosting with Fox and Bob with Dog at the end of
 * the countdown. Deaths are caused by calling the health RPC directly, and the results are read
 * after the timer expires.
 */
using System.Collections.Generic;
using System.Linq;
using AssetLayer.SDK;
using AssetLayer.SDK.Assets;
using Fusion;
using UnityEngine;
using Xunit;

public class MatchTests
{
    private static NetworkRunner Runner => GlobalManagers.Instance.NetworkRunnerController.GetNetworkRunnerInstance();
    private static GameManager GameManager => Object.FindObjectOfType<GameManager>();

    private static PlayerHealthController Health(string avatar)
    {
        // Single throws unless exactly one avatar of that name exists, so each avatar may be used
        // by only one player here.
        return Object.FindObjectsOfType<PlayerHealthController>().Single(health => health.name == avatar + "(Clone)");
    }

    /// <summary>
    /// Ann hosts; Bob joins as a remote peer; both ready and the countdown runs out.
    /// </summary>
    private static Play TwoPlayerMatch(string assetData = null)
    {
        // A null assetData clears the override, so the default asset data is used.
        var play = new Play(assetData: assetData);
        play.HostRoom();
        // 3.5 s after both players are ready is about when the countdown ends; in the countdown
        // test it shows 2 at 0.5 s, 1 at 1.5 s and START at 2.5 s.
        play.Do("peer join Bob", "click readyButton", "peer ready Bob Dog", "wait 3.5");
        return play;
    }

    [Fact]
    public void ReadyStartsTheGameOnlyWhenEveryJoinedPlayerIsReady()
    {
        using var play = new Play();
        play.HostRoom(3);
        play.Do("peer join Bob", "peer join Cid", "click readyButton", "wait 0.5");
        // The host being ready alone does not start the game. The ready button disappears and the
        // host's default avatar Fox is recorded.
        Assert.False(GameManager.GameStarted);
        Assert.DoesNotContain("[readyButton]", play.Screen());
        Assert.Equal("Fox", Object.FindObjectOfType<Inventory>().GetPrefabName(GameManager.playerUseAvatar[Runner.LocalPlayer]));

        play.Do("peer ready Bob Dog", "wait 0.1");
        Assert.False(GameManager.GameStarted);
        // Cid leaving after the others are ready does not start the game here. In the next test
        // the same players do start, because Bob's ready comes after the leave.
        play.Do("peer leave Cid", "wait 0.1");
        Assert.False(GameManager.GameStarted);
        Assert.Equal("Dog", Object.FindObjectOfType<Inventory>().GetPrefabName(GameManager.playerUseAvatar.Values.Last()));
    }

    [Fact]
    public void APlayerWhoLeftIsNotWaitedForAndGetsNoAvatar()
    {
        using var play = new Play();
        play.HostRoom(3);
        // Cid readied and then left, so only the host's Fox and Bob's Dog are spawned.
        play.Do("peer join Bob", "peer join Cid", "peer ready Cid Frog", "peer leave Cid", "click readyButton", "peer ready Bob Dog", "wait 0.1");
        Assert.True(GameManager.GameStarted);
        Assert.True(GameManager.isGameStarted);
        Assert.Equal(new[] { "Dog(Clone)", "Fox(Clone)" }, Object.FindObjectsOfType<PlayerController>().Select(avatar => avatar.name).OrderBy(name => name));
    }

    [Fact]
    public void TheCountdownRunsThenTheTimerAndEachPlayerSpawnsAsTheirObject()
    {
        using var play = new Play();
        play.HostRoom();
        play.Do("peer join Bob", "click readyButton", "peer ready Bob Dog", "wait 0.5");
        Assert.Contains("countdownTMP: 2", play.Screen());
        // During the countdown no camera named SceneCamera remains.
        Assert.DoesNotContain("SceneCamera", string.Join(" ", Object.FindObjectsOfType<Camera>().Select(c => c.name)));
        play.Do("wait 1");
        Assert.Contains("countdownTMP: 1", play.Screen());
        play.Do("wait 1");
        Assert.Contains("countdownTMP: START", play.Screen());
        play.Do("wait 1.1");
        var screen = play.Screen();
        Assert.DoesNotContain("countdownTMP", screen);
        // About a second after START, the 60 s timer shows 00:59, and 30 s later it shows 00:29.
        Assert.Contains("timerText: 00:59", screen);
        // Host and peer spawn at x -9 and -3, and each active player's object has that player as
        // input authority.
        Assert.Contains("Fox(Clone) at (-9,", screen);
        Assert.Contains("Dog(Clone) at (-3,", screen);
        Assert.Equal(2, Runner.ActivePlayers.Count(player => Runner.TryGetPlayerObject(player, out var avatar) && avatar.InputAuthority == player));
        play.Do("wait 30");
        Assert.Contains("timerText: 00:29", play.Screen());
    }

    [Fact]
    public void ASoloMatchEndsInNoGameAndReturnsToTheLobby()
    {
        using var play = new Play();
        play.HostRoom();
        var gameManager = GameManager;
        var messages = new List<string>();
        // Collecting every WinnerMessage raised by OnGameIsOver shows that the event fires exactly
        // once.
        gameManager.OnGameIsOver += () => messages.Add(gameManager.WinnerMessage);
        // 63.5 s covers the countdown and the 60 s timer.
        play.Do("click readyButton", "wait 63.5");
        var screen = play.Screen();
        Assert.Equal(new[] { "NO GAME" }, messages);
        Assert.Contains("winnerText: NO GAME", screen);
        Assert.Contains("actionButtonText: Return to Lobby", screen);
        // Once the match is over, the session is closed to new players.
        Assert.False(Runner.SessionInfo.IsOpen);

        // Seventy seconds later the result is still shown, and the timer no longer prints.
        play.Do("wait 70");
        Assert.Contains("winnerText: NO GAME", play.Screen());
        Assert.DoesNotContain("timerText: 00:", play.Do("wait 0.1"));

        play.Do("click actionButton", "wait 0.1");
        Assert.Contains("[changeNicknameBtn]", play.Screen());
        // Returning to the lobby removes the GameManager.
        Assert.Null(Object.FindObjectOfType<GameManager>());
    }

    [Fact]
    public void TheWinnerHasFewestDeathsAndAloneClaimsTheBonus()
    {
        using var play = TwoPlayerMatch();
        // 1000 damage kills Dog once, so Ann wins with 0 deaths against 1 and, as winner, is
        // offered the bonus.
        Health("Dog").Rpc_ReducePlayerHealth(1000);
        play.Do("wait 61");
        Assert.Equal(1, Health("Dog").deaths);
        Assert.Contains("winnerText: The winner is Ann with 0 deaths.", play.Screen());
        Assert.Contains("actionButtonText: Claim Bonus", play.Screen());
        Assert.Equal(Runner.LocalPlayer, GameManager.Winner);
    }

    [Fact]
    public void TheLoserReturnsToTheLobby()
    {
        using var play = TwoPlayerMatch();
        Health("Fox").Rpc_ReducePlayerHealth(1000);
        play.Do("wait 61");
        // Here Ann is the one who died, so Bob wins and the local player is only offered the way
        // back to the lobby.
        Assert.Contains("winnerText: The winner is Bob with 0 deaths.", play.Screen());
        Assert.Contains("actionButtonText: Return to Lobby", play.Screen());
        play.Do("click actionButton", "wait 0.1");
        Assert.Contains("[changeNicknameBtn]", play.Screen());
    }

    [Fact]
    public void EqualDeathsAreADraw()
    {
        using var play = TwoPlayerMatch();
        play.Do("wait 61");
        // Neither player dies, so both have 0 deaths and the result is a draw.
        Assert.Contains("winnerText: It's a draw!", play.Screen());
        Assert.Contains("actionButtonText: Return to Lobby", play.Screen());
    }

    [Fact]
    public async System.Threading.Tasks.Task ClaimingTheBonusSendsAWalletAssetToTheWinnerAndShowsIt()
    {
        using var play = TwoPlayerMatch();
        Health("Dog").Rpc_ReducePlayerHealth(1000);
        play.Do("wait 61", "click actionButton", "wait 0.5");
        var screen = play.Screen();
        // Item1 of the returned tuple is the list of assets the user owns.
        var owned = (await AssetLayerSDK.Assets.User(new AssetUserProps())).Item1;
        // Exactly one owned asset id starts with asset-9, and that asset is treated as the claimed
        // bonus.
        var bonus = owned.Single(asset => asset.assetId.StartsWith("asset-9"));
        Assert.Contains($"assetNameText: {bonus.collectionName}", screen);
        Assert.Contains("assetImage <64x64>", screen);
        Assert.DoesNotContain("loadingMessageText", screen);
        Assert.Equal(2, (await AssetLayerSDK.Assets.GetUserAssets(new GetUserAssetsBaseProps { walletUserId = "YOUR_WALLET_USER_ID" })).Count);

        play.Do("click returnToLobbyButton", "wait 0.1");
        Assert.Contains("[changeNicknameBtn]", play.Screen());
    }

    [Fact]
    public void AnEmptyBonusWalletShowsTheFailureMessage()
    {
        // With other.json the wallet has nothing to send, so the claim shows the failure text and
        // no loading message remains.
        using var play = TwoPlayerMatch("other.json");
        Health("Dog").Rpc_ReducePlayerHealth(1000);
        play.Do("wait 61", "click actionButton", "wait 0.5");
        Assert.Contains("assetNameText: Failed to claim bonus.", play.Screen());
        Assert.DoesNotContain("loadingMessageText", play.Screen());
    }
}
