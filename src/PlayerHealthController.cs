/*
 * Keeps a networked health value that starts at the maximum on spawn and changes through RPCs on
 * the state authority: damage, healing, a timed poison that deals its damage each second, and a
 * shrinking maximum. Reaching zero counts a death and kills the player. Every change of the
 * networked value runs the change callback, which refreshes the text on each peer and shakes the
 * local player's camera when health dropped.
 */
using Fusion;
using TMPro;
using UnityEngine;

/// <summary>
/// The player's health: damage, healing, poison and max-health loss; at zero the player dies.
/// </summary>
public class PlayerHealthController : NetworkBehaviour
{
    [SerializeField] private TextMeshProUGUI healthAmountText;
    [SerializeField] private PlayerCameraController playerCameraController;
    [SerializeField] private int maxHealthAmount = 100;
    [SerializeField] private int maxHealthLossAmount = 10;
    [SerializeField] private Vector3 hitShakeAmount = new Vector3(0.2f, 0.1f, 0f);

    [Networked(OnChanged = nameof(HealthAmountChanged))] private int currentHealthAmount { get; set; }
    [Networked] public int deaths { get; private set; }
    [Networked] public TickTimer poisonTimer { get; private set; }
    [Networked] private TickTimer poisonTickTimer { get; set; }
    [Networked] private int poisonDamage { get; set; }

    private PlayerController playerController;

    public override void Spawned()
    {
        playerController = GetComponent<PlayerController>();
        currentHealthAmount = maxHealthAmount;
    }

    public override void FixedUpdateNetwork()
    {
        if (!poisonTimer.IsRunning)
        {
            return;
        }
        // When the poison ends, both timers are cleared, so the early return above skips the work
        // until the next poison.
        if (poisonTimer.Expired(Runner))
        {
            poisonTimer = TickTimer.None;
            poisonTickTimer = TickTimer.None;
        }
        else if (poisonTickTimer.Expired(Runner))
        {
            // The tick timer is set again for the next second before the damage is dealt.
            poisonTickTimer = TickTimer.CreateFromSeconds(Runner, 1);
            Rpc_ReducePlayerHealth(poisonDamage);
        }
    }

    /// <summary>
    /// A negative amount heals. Health stays between zero and the maximum.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.StateAuthority)]
    public void Rpc_ReducePlayerHealth(int damage)
    {
        // A dead player takes no more damage, so a death is counted only once.
        if (!playerController.PlayerIsAlive)
        {
            return;
        }
        // Clamping keeps health in range for both signs. With 30 health, a damage of 50 gives 0,
        // and a damage of -90 against a maximum of 100 gives 100.
        currentHealthAmount = Mathf.Clamp(currentHealthAmount - damage, 0, maxHealthAmount);
        if (currentHealthAmount == 0)
        {
            deaths++;
            playerController.KillPlayer();
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.StateAuthority)]
    public void Rpc_ReducePlayerMAXHealth()
    {
        // The maximum never drops below one, and current health is cut to fit it. The text is
        // refreshed here because a lowered maximum alone does not run the change callback.
        maxHealthAmount = Mathf.Max(1, maxHealthAmount - maxHealthLossAmount);
        currentHealthAmount = Mathf.Min(currentHealthAmount, maxHealthAmount);
        SetHealthVisuals(currentHealthAmount, false);
    }

    /// <summary>
    /// Deals the damage once a second until the duration ends.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.StateAuthority)]
    public void RpcApplyPoison(int damage, float duration)
    {
        poisonDamage = damage;
        poisonTimer = TickTimer.CreateFromSeconds(Runner, duration);
        poisonTickTimer = TickTimer.CreateFromSeconds(Runner, 1);
    }

    public void ResetHealthAmountToMax()
    {
        currentHealthAmount = maxHealthAmount;
    }

    private static void HealthAmountChanged(Changed<PlayerHealthController> changed)
    {
        var currentHealth = changed.Behaviour.currentHealthAmount;
        // Reads the previous value by loading the old state, then restores the new state before
        // acting on it.
        changed.LoadOld();
        var oldHealth = changed.Behaviour.currentHealthAmount;
        changed.LoadNew();
        changed.Behaviour.SetHealthVisuals(currentHealth, currentHealth < oldHealth);
    }

    private void SetHealthVisuals(int healthAmount, bool wasHit)
    {
        healthAmountText.text = $"{healthAmount}/{maxHealthAmount}";
        if (wasHit && Object.IsLocalPlayer())
        {
            playerCameraController.ShakeCamera(hitShakeAmount);
        }
    }
}
