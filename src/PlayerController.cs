/*
 * Drives a networked 2D player: the local client samples keyboard and mouse into PlayerData, and
 * each simulation tick FixedUpdateNetwork applies that input to movement and a fuel-limited
 * jetpack. It also runs death and respawn through tick timers and plays jetpack particles from a
 * networked flag's change callback. Speed boost, freeze and invisibility effects are applied
 * through RPCs. Spawned must run first, because it caches the components and base speed that every
 * later method relies on. AcceptAnyInput is the shared gate that stops movement and jetpack while
 * dead, frozen, chatting or outside a running match.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Fusion;

public class PlayerController : NetworkBehaviour, IBeforeUpdate
{
    [SerializeField] private float moveSpeed = 6f;
    [SerializeField] private PlayerChatController playerChatController;
    [SerializeField] private TextMeshProUGUI playerNameText;
    [SerializeField] private GameObject cam;

    [Header("Grounded Vars")]
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private Transform groundDetectionObj;

    /// <summary>
    /// Started by KillPlayer; when it expires, CheckRespawnTimer brings the player back.
    /// </summary>
    [SerializeField] [Networked] private TickTimer RespawnTimer { get; set; }
    [SerializeField] [Networked] public NetworkBool PlayerIsAlive { get; private set; }
    [SerializeField] [Networked(OnChanged = nameof(OnNicknameChanged))] public NetworkString<_16> playerName { get; private set; }
    [Networked] private NetworkButtons buttonsPrev { get; set; }
    /// <summary>
    /// Chosen only on the server in KillPlayer and used by the respawn teleport.
    /// </summary>
    [Networked] private Vector2 serverNextSpawnPoint { get; set; }
    [Networked] private NetworkBool isGrounded { get; set; }
    [Networked] private TickTimer respawnToNewPointTimer { get; set; }
    /// <summary>
    /// Copied from moveSpeed in Spawned so a speed boost can restore the base value.
    /// </summary>
    [Networked] private float originalMoveSpeed { get; set; }
    /// <summary>
    /// Drained per thrust tick and refilled otherwise; CheckJetpackInput clamps it to 0..maxFuel.
    /// </summary>
    [Networked] private float currentFuel { get; set; } = 100;

    [Header("Jetpack Vars")]
    [SerializeField] private Transform jetPackPosition;
    [SerializeField] [Networked] [HideInInspector] private NetworkBool IsHoldingJetpackKey { get; set; }
    [SerializeField] private ParticleSystem jetPackVFX;
    [SerializeField] private float jetpackForce = 1000;
    [SerializeField] private float maxFuel = 100f;
    [SerializeField] private float fuelConsumptionRate = 10f;
    [SerializeField] private float fuelRecoveryRate = 5f;
    [Networked(OnChanged = nameof(OnJetPackEffectStateChanged))] private NetworkBool playJetPackEffect { get; set; }
    
    Rigidbody rigid;
    Collider coll;
    PlayerWeaponController playerWeaponController;
    PlayerVisualController playerVisualController;
    PlayerHealthController playerHealthController;
    float horizontal;

    [Networked]
    private NetworkBool isFrozen { get; set; }
    [Networked]
    private TickTimer freezeTimer { get; set; }

    /// <summary>
    /// Movement is applied only while this is true; otherwise FixedUpdateNetwork zeroes the
    /// velocity.
    /// </summary>
    public bool AcceptAnyInput => PlayerIsAlive && GameManager.isGameStarted && !GameManager.MatchIsOver && !playerChatController.IsTyping && !isFrozen;

    /// <summary>
    /// The enum values serve as button indices in NetworkButtons; None takes value 0, so the real
    /// buttons start at 1.
    /// </summary>
    public enum PlayerInputButtons
    {
        None,
        Jetpack,
        Shoot,
        Throw
    }
    public override void Spawned()
    {
        rigid = GetComponent<Rigidbody>();
        coll = GetComponent<Collider>();
        playerWeaponController = GetComponent<PlayerWeaponController>();
        playerVisualController = GetComponent<PlayerVisualController>();
        playerHealthController = GetComponent<PlayerHealthController>();
        // Taken before any boost can run, so it holds the inspector speed.
        originalMoveSpeed = moveSpeed;

        SetLocalObjects();
        PlayerIsAlive = true;
    }
    private void SetLocalObjects()
    {
        if (Object.IsLocalPlayer())
        {
            //Reset the cam parent
            cam.transform.SetParent(null);
            cam.SetActive(true);
            cam.transform.rotation = Quaternion.Euler(3, 0, 0);
            var nickName = GlobalManagers.Instance.NetworkRunnerController.LocalPlayerNickname;
            // Only the state authority may write playerName, so the local client sends its
            // nickname there; the change then replicates and fires OnNicknameChanged.
            RpcSetNickName(nickName);
        }
    }
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    private void RpcSetNickName(NetworkString<_16> nickName)
    {
        playerName = nickName;
    }
    static void OnNicknameChanged(Changed<PlayerController> changed)
    {
        changed.Behaviour.SetPlayerNickname(changed.Behaviour.playerName);
    }

    private void SetPlayerNickname(NetworkString<_16> nickName)
    {
        // The player id is appended, so two players with the same nickname still show different
        // labels.
        playerNameText.text = nickName + " " + Object.InputAuthority.PlayerId.ToString();
    }
    public void KillPlayer()
    {
        // Only the server picks the spawn point and the teleport timer, so every peer uses the
        // same networked value.
        if (Runner.IsServer)
        {
            serverNextSpawnPoint = GlobalManagers.Instance.PlayerSpawnerController.GetRandomSpawnPoint();
            respawnToNewPointTimer = TickTimer.CreateFromSeconds(Runner, 4);
        }
        PlayerIsAlive = false;
        coll.enabled = false;
        playerVisualController.TriggerDieAnimation();
        // The teleport fires at 4 s and revival at 5 s, so the player moves while still dead, with
        // the collider off, and reappears about one second later.
        RespawnTimer = TickTimer.CreateFromSeconds(Runner, 5);
    }
    public void BeforeUpdate()
    {
        if (Object.IsLocalPlayer())
        {
            if (AcceptAnyInput == false)
            {
                // When input isn't accepted, horizontal keeps its last value; FixedUpdateNetwork
                // ignores it anyway while AcceptAnyInput is false.
                return;
            }
            //Use BeforeUpdate instead of Update when getting Input in order to have higher precision(only inputs!)
            horizontal = Input.GetAxisRaw("Horizontal");
        }
    }
    public override void FixedUpdateNetwork()
    {
        // Runs before the input check, so respawn still advances on ticks where no input arrives.
        CheckRespawnTimer();
        if (Runner.TryGetInputForPlayer<PlayerData>(Object.InputAuthority, out PlayerData input))
        {
            if (AcceptAnyInput)
            {
                rigid.velocity = new Vector2(input.HorizontalInput * moveSpeed, rigid.velocity.y);
                CheckJetpackInput(input);
                // Stored so the next tick's GetPressed and WasReleased compare against this tick's
                // buttons.
                buttonsPrev = input.NetworkButtons;
            }
            else
            {
                // Stops all motion while dead, frozen or typing, and turns off the jetpack effect.
                rigid.velocity = Vector3.zero;
                playJetPackEffect = false;
            }
        }
        if (isFrozen)
        {
            // The freeze lifts on the first tick after the timer expires.
            if (freezeTimer.Expired(Runner))
            {
                isFrozen = false;
            }
        }

        //Force the Z position of the player to zero
        transform.position = new Vector2(transform.position.x, transform.position.y);

        //Flip the player left or right based on his horizontal velocity
        playerVisualController.UpdateScaleTransforms(rigid.velocity);
    }
    private void CheckJetpackInput(PlayerData input)
    {
        if (AcceptAnyInput == false)
        {
            return;
        }
        var pressed = input.NetworkButtons.GetPressed(buttonsPrev);
        IsHoldingJetpackKey = pressed.WasReleased(buttonsPrev, PlayerInputButtons.Jetpack);

        // Each qualifying tick pushes up and removes fuelConsumptionRate. With the defaults of 100
        // fuel and 10 per tick, fuel goes 100, 90 … 10, 0, giving ten thrust ticks before it is
        // empty.
        if (pressed.WasReleased(buttonsPrev, PlayerInputButtons.Jetpack) && currentFuel > 0)
        {
            if (currentFuel > 0)
            {
                StartCoroutine(ChangeJetPackState());

                rigid.AddForce(Vector3.up * jetpackForce, ForceMode.Force);
                currentFuel -= fuelConsumptionRate;
            }
        }
        else
        {
            // Refill runs only on ticks without thrust. At 5 per tick, empty fuel takes 20 such
            // ticks to reach 100.
            if (currentFuel < maxFuel && IsHoldingJetpackKey == false)
            {
                currentFuel += fuelRecoveryRate;
            }
        }
        // The clamp keeps fuel within 0..maxFuel even after the last subtraction or addition
        // overshoots.
        currentFuel = Mathf.Clamp(currentFuel, 0, maxFuel);
    }
    private IEnumerator ChangeJetPackState()
    {
        // Pulsing the networked flag for 0.1 s triggers OnJetPackEffectStateChanged on each peer
        // that sees the change.
        playJetPackEffect = true;
        yield return new WaitForSeconds(0.1f);
        playJetPackEffect = false;

    }
    void CheckRespawnTimer()
    {
        if (PlayerIsAlive)
        {
            return;
        }
        if (respawnToNewPointTimer.Expired(Runner))
        {
            // Setting the timer to None afterwards stops the teleport from repeating on later
            // ticks.
            GetComponent<NetworkRigidbody>().TeleportToPosition(serverNextSpawnPoint);
            respawnToNewPointTimer = TickTimer.None;
        }
        if (RespawnTimer.Expired(Runner))
        {
            RespawnTimer = TickTimer.None;
            // The timer is cleared before respawning so that RespawnPlayer runs once per death.
            RespawnPlayer();
        }
    }
    private void RespawnPlayer()
    {
        PlayerIsAlive = true;
        coll.enabled = true;
        playerVisualController.TriggerRespawnAnimation();
        playerHealthController.ResetHealthAmountToMax();
    }

    public override void Render()
    {
        // Render runs once per frame for visuals, separate from the fixed simulation ticks.
        playerVisualController.RendererVisuals(rigid.velocity, playerWeaponController.IsHoldingShootingKey);
    }
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        //Remove from the dictionary of network objects
        GlobalManagers.Instance.ObjectPoolingManager.RemoveNetworkObjectFromDic(Object);
        //Remove gameObj
        Destroy(gameObject);
    }

    /// <summary>
    /// Builds this tick's input from the local devices; horizontal comes from BeforeUpdate, and the
    /// aim rotation comes from the weapon controller.
    /// </summary>
    public PlayerData GetPlayerNetworkInput()
    {
        //Calculate the mouse position in world space
        Vector2 screenMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        PlayerData data = new PlayerData()
        {
            HorizontalInput = horizontal,
            GunPivotRotation = playerWeaponController.LocalQuaternionPivotRot
        };
        data.MousePosition = new Vector2(screenMousePos.x, screenMousePos.y);
        data.NetworkButtons.Set(PlayerInputButtons.Jetpack, Input.GetKey(KeyCode.Space));
        data.NetworkButtons.Set(PlayerInputButtons.Shoot, Input.GetButton("Fire1"));
        data.NetworkButtons.Set(PlayerInputButtons.Throw, Input.GetButton("Fire2"));

        return data;
    }

    static void OnJetPackEffectStateChanged(Changed<PlayerController> changed)
    {
        // The current value is read first, because LoadOld then switches the behaviour's networked
        // properties to their previous values for the comparison.
        var newState = changed.Behaviour.playJetPackEffect;
        changed.LoadOld();  
        // The effect only plays or stops when the value really changed between old and new state.
        if (changed.Behaviour.playJetPackEffect != newState)
        {
            changed.Behaviour.PlayOrStopJetPackEffect(newState);
        }
    }

    private void PlayOrStopJetPackEffect(bool play)
    {
        if (play)
        {
            jetPackVFX.Play();
        }
        else
        {
            if (play == false)
            {
                if (jetPackVFX.isPlaying)
                {
                    jetPackVFX.Stop();
                }
            }
        }
    }
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void Rpc_ApplySpeedBoost(float multiplier, float duration)
    {
        StartCoroutine(ApplySpeedBoost(multiplier, duration));
    }
    private IEnumerator ApplySpeedBoost(float multiplier, float duration)
    {
        // moveSpeed isn't networked, so the boost changes it only on the state authority, where
        // this RPC runs. When the duration ends, it resets to the base speed, not to the pre-boost
        // value. If boosts overlap, the first one to end restores the base speed.
        moveSpeed *= multiplier;
        yield return new WaitForSeconds(duration);
        moveSpeed = originalMoveSpeed;
    }
    [Rpc]
    public void Rpc_ApplyFreeze(float duration)
    {
        // A freeze that arrives while already frozen is dropped and doesn't extend the timer.
        if (!isFrozen) 
        {
            isFrozen = true;
            freezeTimer = TickTimer.CreateFromSeconds(Runner, duration);
        }
    }
    public void BecomeInvisible(PlayerController player, float duration)
    {
        // The target is found by the given player's input authority, not by this object.
        RpcSetInvisibility(player.Object.InputAuthority, duration, true);
    }
    [Rpc]
    private void RpcSetInvisibility(PlayerRef playerRef, float duration, bool isInvisible)
    {
        StartCoroutine(StartSetInvisible(playerRef, duration, isInvisible));
    }

    private IEnumerator StartSetInvisible(PlayerRef playerRef, float duration, bool isInvisible)
    {
        Debug.Log($"RpcSetInvisibility({playerRef}, {isInvisible}).");
        // Looks up the networked object registered for that player; if none is found, nothing
        // changes.
        NetworkObject playerObject = Runner.GetPlayerObject(playerRef);
        if (playerObject != null)
        {
            Debug.Log($"Player {playerRef} is now {(isInvisible ? "invisible" : "visible")}.");
            // Every renderer under the player is hidden for the duration, then shown again. The
            // isInvisible flag only changes the logged text.
            Renderer[] renderers = playerObject.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                if (renderers is not null)
                    renderer.enabled = false;
            }

            // Cambiar la visibilidad de cualquier elemento de UI
            Canvas playerCanvas = playerObject.GetComponentInChildren<Canvas>();
            if (playerCanvas != null)
            {
                playerCanvas.enabled = false;
            }

            // The same renderers and canvas captured before the wait are re-enabled afterwards.
            yield return new WaitForSeconds(duration);

            // Restablecer visibilidad de los renderers
            foreach (var renderer in renderers)
            {
                if (renderers is not null)
                    renderer.enabled = true;
            }

            // Restablecer visibilidad de cualquier elemento de UI
            if (playerCanvas != null)
            {
                playerCanvas.enabled = true;
            }
            renderers = null;
            playerCanvas = null;
        }
    }
}
