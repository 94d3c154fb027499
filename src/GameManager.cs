/*
 * Runs one networked match from character selection to result on a Photon Fusion runner. Each peer
 * enters itself as not ready on spawn. Avatar choices and ready flags reach the state authority,
 * which, once every entry in its ready table is true, tells all peers to start the countdown and
 * hand off to the player spawner. FixedUpdateNetwork then drives the countdown text and starts the
 * networked match timer when the countdown expires. When that timer expires it closes the session
 * and picks the player with the fewest deaths. The static MatchIsOver and isGameStarted flags
 * expose match state to other code and are reset in Spawned.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameManager : NetworkBehaviour, IPlayerLeft, IPlayerJoined
{
    [SerializeField] GameObject characterSelectPanel;
   
    [SerializeField] Button readyButton;
    [SerializeField] Camera cam;
    [SerializeField] private TextMeshProUGUI timerText;
    /// <summary>
    /// Seconds the match runs after the countdown; 60 shows as 01:00 on timerText.
    /// </summary>
    [SerializeField] private float  matchTimerAmount = 60.0f;
    [SerializeField] private float  countdownTimerAmount = 3.0f;
    [SerializeField] Image countdownPanel;
    [SerializeField] private TMP_Text countdownTMP;
    [SerializeField] private PlayerSpawnerController playerSpawnerController;
    [SerializeField] private Inventory inventory;

    /// <summary>
    /// Set by CountdownStart and replicated; each change runs OnGameStarted, which copies it into
    /// the static isGameStarted, and FixedUpdateNetwork uses it to fetch players once.
    /// </summary>
    [Networked(OnChanged = nameof(OnGameStarted))] public NetworkBool GameStarted { get; set; } = false;


    /// <summary>
    /// Player objects captured by FetchAllPlayers after the start; DetermineWinner ranks only
    /// these, so a player whose object was not yet registered then takes no part.
    /// </summary>
    List<NetworkObject> playerCharacters = new List<NetworkObject>();
    
    /// <summary>
    /// Ready flag per player. On the state authority it collects peers through RPC_SetPlayerJoined
    /// and RPC_SetPlayerReady and loses entries in PlayerLeft; on other peers it holds only the
    /// local player.
    /// </summary>
    Dictionary<PlayerRef, bool> playerReadyStatus = new Dictionary<PlayerRef, bool>();

    /// <summary>
    /// Chosen prefab per player, written only on the state authority, by the host's own click or by
    /// RPC_SetPlayerUseAvatar.
    /// </summary>
    public Dictionary<PlayerRef, NetworkPrefabRef> playerUseAvatar = new Dictionary<PlayerRef, NetworkPrefabRef>();
    
    // Store user IDs of players in the current match instance
    private HashSet<string> playerUserIds = new HashSet<string>();
    
    /// <summary>
    /// Local, not networked: keeps FetchAllPlayers to one run per peer.
    /// </summary>
    bool playersFetched = false;

    public event System.Action OnGameIsOver;
    /// <summary>
    /// Static, so shared by every instance and readable without a reference; Spawned resets it
    /// because a static outlives the objects of a scene.
    /// </summary>
    public static bool MatchIsOver { get; private set; } = false;
    
    [Networked]
    private TickTimer countdownTimer { get; set; }
    
    [Networked]
    private TickTimer matchTimer { get; set; }

    public static bool isGameStarted { get; private set; } = false;

    /// <summary>
    /// Left at default when the result is a draw or no game.
    /// </summary>
    public PlayerRef Winner { get; private set; }
    public string WinnerMessage { get; private set; }

    private void Awake()
    {
        if (GlobalManagers.Instance != null)
        {
            GlobalManagers.Instance.GameManager = this;
        }
        // Ensure the panel starts hidden
        characterSelectPanel.SetActive(true);
        // Zero scale keeps the active panel invisible until ShowCharacterSelectPanel tweens it up
        // to full size.
        characterSelectPanel.transform.localScale = Vector3.zero;
    }

    public override void Spawned()
    {
       
        if (Runner.IsServer)
        {
            // Reset the networked variable on the host
            MatchIsOver = false;
            isGameStarted = false;
            playerReadyStatus.Clear();
            // The host enters itself as not ready; clients enter the host's table through
            // RPC_SetPlayerJoined.
            playerReadyStatus.Add(Runner.LocalPlayer, false);
            Debug.Log("Spwned:Host joined: " + Runner.LocalPlayer);
            Debug.Log("Spwned:Host.ready: " + playerReadyStatus[Runner.LocalPlayer]);
           
           
        }

        if (Runner.IsClient)
        {
            MatchIsOver = false;
            isGameStarted = false;
            playerReadyStatus.Clear();
            playerReadyStatus.Add(Runner.LocalPlayer, false);
            Debug.Log("Spwned:Player joined: " + Runner.LocalPlayer);
            // Registers this peer in the state authority's ready table; without it the host could
            // start as soon as its own entry was true.
            RPC_SetPlayerJoined(Runner.LocalPlayer);
            Debug.Log("Spwned:Player.RPC_SetPlayerJoined Active: " + Runner.LocalPlayer);
            
        }
        
        ShowCharacterSelectPanel();
        // The listener is added here because the click handler reads Runner, which is set up once
        // the object has spawned.
        readyButton.onClick.AddListener(OnReadyButtonClicked);
    }
    
    
    public void ShowCharacterSelectPanel()
    {
        characterSelectPanel.transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f).SetEase(Ease.OutBack);
    }

    public void HideCharacterSelectPanel()
    {
        // Shrinks with the same ease, then deactivates the panel once the tween completes.
        characterSelectPanel.transform.DOScale(new Vector3(0f, 0f, 0f), 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            characterSelectPanel.SetActive(false);
        });
    }
    
    private void CountdownStart()
    {
        GameStarted = true;
        countdownTimer = TickTimer.CreateFromSeconds(Runner, countdownTimerAmount);
        countdownPanel.gameObject.SetActive(true);
    }

    public override void FixedUpdateNetwork()
    {
        // Handle countdown timer 
        if (!countdownTimer.Expired(Runner))
        {
            // A timer never created is not expired and reports no remaining time, so this branch
            // shows nothing before the start.
            if (countdownTimer.RemainingTime(Runner).HasValue)
            {
                // TimeSpan.Seconds drops the fraction: 2.4 s left shows "2", 0.6 s left shows
                // "START".
                System.TimeSpan time = System.TimeSpan.FromSeconds(countdownTimer.RemainingTime(Runner).Value);

                // Determine the display text
                countdownTMP.text = time.Seconds > 0 ? $"{time.Seconds}" : "START";

                // When countdown reaches zero, hide the panel after a delay
                if (time.Seconds == 0)
                {
                    StartCoroutine(HideCountdownPanelAfterDelay(1f));  // Adjust delay as needed
                }
            }
        }
        else if (countdownTimer.Expired(Runner))
        {
            // Start the match timer once the countdown is over
            if (!matchTimer.IsRunning && !MatchIsOver)
            {
                // The IsRunning check stops a restart on every tick; the MatchIsOver check stops a
                // new timer after the end has reset this one to None.
                matchTimer = TickTimer.CreateFromSeconds(Runner, matchTimerAmount);  // Start match timer
            }
        }
        
        // Handle match timer 
        if (!matchTimer.Expired(Runner))
        {
            if (matchTimer.RemainingTime(Runner).HasValue)
            {
                System.TimeSpan time = System.TimeSpan.FromSeconds(matchTimer.RemainingTime(Runner).Value);
                // 75.3 s remaining gives Minutes 1 and Seconds 15, shown as 01:15.
                string formattedTime = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);  // Format timer
                timerText.text = formattedTime;
            }
        }
        else if (matchTimer.Expired(Runner))
        {
            MatchIsOver = true;
            // Resetting to None keeps this branch from firing again next tick, while MatchIsOver
            // keeps the countdown branch from creating a new timer.
            matchTimer = TickTimer.None;
            // Closes the session so no new players can join a finished match.
            Runner.SessionInfo.IsOpen = false;
            DetermineWinner();  // Notifies all subscribers once the winner is known
        }
        
        // Register all players once the game has started
        if (GameStarted && !playersFetched)
        {
            // Runs on the first tick this peer sees GameStarted.
            FetchAllPlayers();
            playersFetched = true;
        }

    }

    // Finds and registers all players in the current match instance
    private async void FetchAllPlayers()
    {
        // Both collections are rebuilt from scratch, and players without a registered player
        // object are skipped. As an async void method it returns at its first await, so the loop
        // may finish during later ticks.
        playerCharacters.Clear();
        playerUserIds.Clear(); // Clear previous user IDs
        foreach (var player in Runner.ActivePlayers)
        {
            if (!Runner.TryGetPlayerObject(player, out var playerObject)) continue;
            playerCharacters.Add(playerObject);
            Debug.Log($"-----{playerObject} fetch   -----");

            // Retrieve the player's user ID and add it to the list
            var userAssetManager = FindFirstObjectByType<UserAssetManager>();
            if (userAssetManager != null)
            {
                var user = await userAssetManager.GetPlayer();
                if (user != null)
                {
                    playerUserIds.Add(user.userId);
                }
            }
        }
        
    }
    
    private void OnReadyButtonClicked()
    {
        // Send the choice of character to the server
        if (Runner.LocalPlayer != PlayerRef.None)
        {
            // The host writes its choice and ready flag straight into its own tables; clients go
            // through RPCs to the state authority.
            if (Runner.IsServer)
            {
                var playerPrefab = inventory.GetPlayerPrefab();
                // Dictionary.Add throws on a key already present, so each player is expected to
                // confirm a choice once.
                playerUseAvatar.Add(Runner.LocalPlayer, playerPrefab);
                Debug.Log("OnReadyButtonClicked:Host: " + Runner.LocalPlayer);
                Debug.Log("OnReadyButtonClicked:Host.useAvatar: " + playerUseAvatar[Runner.LocalPlayer]);
                playerReadyStatus[Runner.LocalPlayer] = true;
                Debug.Log("OnReadyButtonClicked:Host ready: " + Runner.LocalPlayer);
                Debug.Log("OnReadyButtonClicked:Host.ready: " + playerReadyStatus[Runner.LocalPlayer]);
                
                if (AreAllPlayersReady())
                {
                    
                    Debug.Log("OnReadyButtonClicked:Send Player: Host");
                    Debug.Log("OnReadyButtonClicked: playerReadyStatus.Count:" + playerReadyStatus.Count);
                    Debug.Log("All players are ready");
                    // The host is passed only for RPC_StartGame's log lines.
                    RPC_StartGame(Runner.LocalPlayer);
                }
                HideCharacterSelectPanel();
            }
            else
            {
                var playerPrefab = inventory.GetPlayerPrefab();
                // The avatar choice is sent before the ready flag.
                RPC_SetPlayerUseAvatar(Runner.LocalPlayer, playerPrefab);
                RPC_SetPlayerReady(Runner.LocalPlayer);
                HideCharacterSelectPanel();
            }
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RPC_SetPlayerReady(PlayerRef player, RpcInfo info = default)
    {
        // Takes the real sender for remote calls, so a client marks only itself ready.
        player = SenderOf(player, info);
        playerReadyStatus[player] = true;
        Debug.Log("RPC_SetPlayerReady:Player ready: " + player);
        Debug.Log("RPC_SetPlayerReady:Player.ready: " + playerReadyStatus[player]);


        if (AreAllPlayersReady())
        {
            Debug.Log("RPC_SetPlayerReady: playerReadyStatus.Count:" + playerReadyStatus.Count);
            Debug.Log("RPC_SetPlayerReady:All players are ready");
            // The start is triggered by whichever ready flag completes the table.
            RPC_StartGame(player);
        }
    }

    /// <summary>
    /// Sent by the state authority to every peer, so each one runs StartGame locally.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_StartGame(PlayerRef player)
    {
        Debug.Log("RPC_StartGame:Send Player: " + player);
        Debug.Log("RPC_StartGame: playerReadyStatus.Count:" + playerReadyStatus.Count);
        Debug.Log("RPC_StartGame:All players are ready");
        StartGame();
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RPC_SetPlayerUseAvatar(PlayerRef player, NetworkPrefabRef playerPrefab, RpcInfo info = default)
    {
        player = SenderOf(player, info);
        
        // As on the host path, a second choice from the same player makes Add throw.
        playerUseAvatar.Add(player, playerPrefab);
        Debug.Log("RPC_SetPlayerUseAvater:Player: " + player);
        Debug.Log("RPC_SetPlayerUseAvater:Player.useAvatar: " + playerUseAvatar[player]);
        
    }

    // The player an RPC speaks for is the one that sent it; local calls name themselves
    private static PlayerRef SenderOf(PlayerRef player, RpcInfo info)
    {
        // A local call has no remote source, so the argument is kept; a remote call uses
        // info.Source instead.
        return info.IsInvokeLocal ? player : info.Source;
    }

    private bool AreAllPlayersReady()
    {
        // An empty table counts as all ready, and only players already in the table are checked,
        // so one whose RPC_SetPlayerJoined has not arrived does not hold back the start.
        foreach (var isReady in playerReadyStatus.Values)
        {
            if (!isReady)
                return false;
        }
        return true;
    }

    void StartGame()
    {
        // Start game logic here
        Debug.Log("StartGame:Game is starting");
        
        foreach (var kvp in playerUseAvatar)
        {
            Debug.Log("StartGame:Player avatar: " + kvp.Key);
            Debug.Log("StartGame:Player avatar: " + kvp.Value);
        }
        
        // Both branches run the same steps, so host and clients each start the countdown and the
        // spawner locally.
        if (Runner.IsServer)
        {
            CountdownStart();
                
            InitializeGameComponents();

        }
        else
        {
            CountdownStart();

            InitializeGameComponents();
        }
    }

    void InitializeGameComponents()
    {
        // Disable the scene camera
        cam.gameObject.SetActive(false);
        
        playerSpawnerController.OnGameStarted();
    }

    private IEnumerator HideCountdownPanelAfterDelay(float delay) //hide panel after delay
    {
        // Waits in scaled game time, not network ticks.
        yield return new WaitForSeconds(delay);
        countdownPanel.gameObject.SetActive(false);
    }

    //GameStarted value changes
    private static void OnGameStarted(Changed<GameManager> changed)
    {
        // The current value must be read before LoadOld, which swaps the behaviour's state to the
        // previous values.
        bool currentValue = changed.Behaviour.GameStarted;
        changed.LoadOld();
        bool oldValue = changed.Behaviour.GameStarted;
        // Copies into the static only on a real change.
        if (currentValue != oldValue) changed.Behaviour.SetGameStarted(currentValue);
    }

    private void SetGameStarted(bool started)
    {
        if (started)
        {
            isGameStarted = true;
        }
        else
        {
            isGameStarted = false;
        }
    }
    
    
    public void DetermineWinner()
    {
        // A lone player gets no result; with zero players no one is ranked, so the code falls
        // through to a draw.
        if (playerCharacters.Count == 1)
        {
            WinnerMessage = "NO GAME";
            matchTimer = TickTimer.None;
            MatchIsOver = true;
            OnGameIsOver?.Invoke();
            return;
        }

        // Deaths A 3, B 1, C 1 give minDeaths 1 with B and C tied, so a draw; A 3, B 1 alone would
        // make B the winner with 1 death.
        int minDeaths = int.MaxValue;
        List<PlayerRef> possibleWinners = new List<PlayerRef>();

        foreach (var playerObj in playerCharacters)
        {
            // A player who left may have taken their object with them
            var healthController = playerObj != null ? playerObj.GetComponent<PlayerHealthController>() : null;
            if (healthController != null)
            {
                if (healthController.deaths < minDeaths)
                {
                    possibleWinners.Clear();
                    possibleWinners.Add(playerObj.InputAuthority);
                    minDeaths = healthController.deaths;
                }
                else if (healthController.deaths == minDeaths)
                {
                    possibleWinners.Add(playerObj.InputAuthority);
                }
            }
        }

        if (possibleWinners.Count == 1)
        {
            Winner = possibleWinners[0];
            // Find cannot come back empty here, because Winner came from an entry that passed the
            // same null test in this call.
            var winnerController = playerCharacters.Find(playerObj => playerObj != null && playerObj.InputAuthority == Winner).GetComponent<PlayerController>();
            WinnerMessage = $"The winner is {winnerController.playerName} with {minDeaths} deaths.";
        }
        else
        {
            Winner = default;
            WinnerMessage = "It's a draw!";
        }
        // The timer is cleared and OnGameIsOver raised only after Winner and WinnerMessage are
        // set, so handlers can read them.
        matchTimer = TickTimer.None;
        MatchIsOver = true;
        OnGameIsOver?.Invoke();
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    void RPC_SetPlayerJoined(PlayerRef player, RpcInfo info = default)
    {
        player = SenderOf(player, info);
        // A rejoining player is reset to not ready instead of being added twice.
        if (!playerReadyStatus.ContainsKey(player))
        {
            playerReadyStatus.Add(player, false);
        }
        else
        {
            playerReadyStatus[player] = false;
        }
    }
    
    public void PlayerJoined(PlayerRef player)
    {
        Debug.Log("PlayerJoined:Player joined");
    }

    public void PlayerLeft(PlayerRef player)
    {
        // Only the state authority keeps everyone's flags; removing the leaver stops their unset
        // flag from blocking the start.
        if (Runner.IsServer && playerReadyStatus.ContainsKey(player))
        {
            playerReadyStatus.Remove(player);
        }
        
        Debug.Log("PlayerLeft:Player left: " + player);
    }
}
