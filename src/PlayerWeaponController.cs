/*
 * Turns each tick's input into aiming, shooting and throwing. Before each update, the local player
 * computes a pivot rotation toward the mouse, which goes out in the input. On each network tick,
 * that rotation is applied, a held shoot button fires and a fresh throw press throws. The equipped
 * left and right actions are sent once from the local inventory to the state authority. Only the
 * server spawns their prefabs, paced by cooldowns and by a reload once the magazine runs out.
 */
using Fusion;
using UnityEngine;

/// <summary>
/// Aims at the mouse, fires the equipped left action and throws the equipped right action.
/// </summary>
public class PlayerWeaponController : NetworkBehaviour, IBeforeUpdate
{
    public Quaternion LocalQuaternionPivotRot { get; private set; }

    [SerializeField] private Transform pivotToRotate;
    [SerializeField] private Transform firePointPos;

    [Networked] public NetworkBool IsHoldingShootingKey { get; private set; }
    [Networked] private NetworkPrefabRef leftAction { get; set; }
    [Networked] private NetworkPrefabRef rightAction { get; set; }
    [Networked] private NetworkButtons buttonsPrev { get; set; }
    [Networked] private Quaternion currentPlayerPivotRotation { get; set; }
    [Networked] private TickTimer shootCoolDown { get; set; }
    [Networked] private TickTimer throwCoolDown { get; set; }
    [Networked] private TickTimer reloadTimer { get; set; }
    [Networked] private int bulletsFired { get; set; }

    private PlayerController playerController;

    public override void Spawned()
    {
        playerController = GetComponent<PlayerController>();
        // Only the owning peer reads its inventory and sends its choices, so each avatar gets its
        // own player's actions.
        if (Object.IsLocalPlayer())
        {
            var inventory = FindObjectOfType<Inventory>();
            RpcSetEquippedActions(inventory.equipLeftAction, inventory.equipRightAction);
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    private void RpcSetEquippedActions(NetworkPrefabRef left, NetworkPrefabRef right)
    {
        leftAction = left;
        rightAction = right;
    }

    public void BeforeUpdate()
    {
        if (Object.IsLocalPlayer() && playerController.AcceptAnyInput)
        {
            // The angle around z from the pivot to the mouse in world space: a mouse straight
            // above the pivot gives 90 degrees.
            var direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - pivotToRotate.position;
            var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            LocalQuaternionPivotRot = Quaternion.Euler(0, 0, angle);
        }
    }

    public override void FixedUpdateNetwork()
    {
        if (Runner.TryGetInputForPlayer<PlayerData>(Object.InputAuthority, out PlayerData input))
        {
            if (playerController.AcceptAnyInput)
            {
                currentPlayerPivotRotation = input.GunPivotRotation;
                pivotToRotate.rotation = currentPlayerPivotRotation;
                // Shooting fires on every tick the button is held, paced by the cooldown, while
                // throwing needs a new press compared with the last saved buttons.
                IsHoldingShootingKey = input.NetworkButtons.IsSet(PlayerController.PlayerInputButtons.Shoot);
                if (IsHoldingShootingKey)
                {
                    Shoot();
                }
                if (input.NetworkButtons.WasPressed(buttonsPrev, PlayerController.PlayerInputButtons.Throw))
                {
                    Throw();
                }
                buttonsPrev = input.NetworkButtons;
            }
            else
            {
                // While input is refused, the saved buttons are reset, so a throw button held
                // during that time counts as a new press once input is accepted again.
                IsHoldingShootingKey = false;
                buttonsPrev = default;
            }
        }
    }

    /// <summary>
    /// Spawns the left action at the fire point; after its last bullet it reloads.
    /// </summary>
    private void Shoot()
    {
        if (!Runner.IsServer || leftAction == NetworkPrefabRef.Empty || !shootCoolDown.ExpiredOrNotRunning(Runner))
        {
            return;
        }
        // An expired reload refills the magazine before this shot, and a running reload blocks
        // shooting.
        if (reloadTimer.IsRunning)
        {
            if (!reloadTimer.Expired(Runner))
            {
                return;
            }
            reloadTimer = TickTimer.None;
            bulletsFired = 0;
        }

        var action = Runner.Spawn(leftAction, firePointPos.position, currentPlayerPivotRotation, Object.InputAuthority).GetComponent<LeftAction>();
        shootCoolDown = TickTimer.CreateFromSeconds(Runner, action.GetDelayBetweenShots());
        bulletsFired++;
        // With 6 bullets per magazine, the sixth shot starts the reload, and the next shot waits
        // until it ends.
        if (bulletsFired >= action.GetMaxNumberOfBullets())
        {
            reloadTimer = TickTimer.CreateFromSeconds(Runner, action.GetReloadTime());
        }
    }

    private void Throw()
    {
        if (!Runner.IsServer || rightAction == NetworkPrefabRef.Empty || !throwCoolDown.ExpiredOrNotRunning(Runner))
        {
            return;
        }

        var action = Runner.Spawn(rightAction, firePointPos.position, currentPlayerPivotRotation, Object.InputAuthority).GetComponent<RightAction>();
        throwCoolDown = TickTimer.CreateFromSeconds(Runner, action.GetDelayBetweenThrows());
    }
}
