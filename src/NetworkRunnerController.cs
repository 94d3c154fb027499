/*
 * Keeps the peer connected first to the session lobby, whose session list updates fill the room
 * list, and then to a game. StartGame drops the lobby runner, adds a fresh input-providing runner
 * for the game scene with the shared object pool, and joins the lobby again if the start fails.
 * ShutDownRunner returns to the lobby scene and the lobby. The two events bracket each start
 * attempt.
 */
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Owns the network runners: the lobby's, which lists the open rooms, and the game's.
/// </summary>
public class NetworkRunnerController : MonoBehaviour, INetworkRunnerCallbacks
{
    public event Action OnStartedRunnerConnection;
    public event Action OnStartGameFinished;

    [SerializeField] private int lobbySceneIndex = 0;
    [SerializeField] private int gameSceneIndex = 1;

    public string LocalPlayerNickname { get; private set; } = "Player";

    private NetworkRunner networkRunnerInstance;
    private NetworkRunner lobbyRunner;

    private void Start()
    {
        JoinLobby();
    }

    public bool SetPlayerNickname(string nickname)
    {
        // Rejects a nickname shorter than the minimum reported by the registered CreateNickName,
        // which must already be registered when this is called.
        if (nickname.Length < GlobalManagers.Instance.CreateNickName.GetMinCharForNickname())
        {
            return false;
        }
        LocalPlayerNickname = nickname;
        return true;
    }

    private async void JoinLobby()
    {
        lobbyRunner = gameObject.AddComponent<NetworkRunner>();
        lobbyRunner.AddCallbacks(this);
        await lobbyRunner.JoinSessionLobby(SessionLobby.ClientServer);
    }

    public async void StartGame(GameMode mode, string roomName, int playerCount)
    {
        OnStartedRunnerConnection?.Invoke();
        // The lobby runner is shut down first, and a new runner component is added for the game
        // instead of reusing the lobby one.
        await lobbyRunner.Shutdown();

        networkRunnerInstance = gameObject.AddComponent<NetworkRunner>();
        networkRunnerInstance.ProvideInput = true;
        networkRunnerInstance.AddCallbacks(this);
        var result = await networkRunnerInstance.StartGame(new StartGameArgs
        {
            GameMode = mode,
            SessionName = roomName,
            PlayerCount = playerCount,
            Scene = gameSceneIndex,
            ObjectPool = GlobalManagers.Instance.ObjectPoolingManager
        });
        // Raised whether or not the start succeeded, so the loading canvas hides in both cases.
        OnStartGameFinished?.Invoke();

        if (!result.Ok)
        {
            Debug.LogError($"Failed to start the game: {result.ShutdownReason}");
            JoinLobby();
        }
    }

    public NetworkRunner GetNetworkRunnerInstance()
    {
        return networkRunnerInstance;
    }

    public async void ShutDownRunner()
    {
        await networkRunnerInstance.Shutdown();
        SceneManager.LoadScene(lobbySceneIndex);
        JoinLobby();
    }

    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        // No input is set for a tick while the local player has no avatar yet.
        if (runner.TryGetPlayerObject(runner.LocalPlayer, out var playerObject))
        {
            input.Set(playerObject.GetComponent<PlayerController>().GetPlayerNetworkInput());
        }
    }

    public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
    {
        GlobalManagers.Instance.CreateOrJoinRoom.CreateRoomList(sessionList);
    }
}
