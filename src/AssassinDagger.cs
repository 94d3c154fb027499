/*
 * Networked melee hitbox that stays where it spawned and is despawned once its lifetime timer
 * expires, whether or not it hit. On each simulation tick until the first hit, it runs a
 * lag-compensated box query against the player layer from the owning player's point of view. On
 * the first living player it finds that is not its owner, the server applies damage: a poisoned
 * target loses maximum health, and any other target takes the fixed damage. The networked hit flag
 * then stops further queries.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class AssassinDagger : LeftAction
{
    [SerializeField]
    private int dmg = 10;
    
    [SerializeField]
    private float lifeTimeAmount = 0.4f;
    
    [SerializeField]
    private LayerMask playerLayerMask;
    
    [SerializeField]
    private LayerMask obstaclesLayerMask;
    [SerializeField]
    private int maxNumberOfBullets = 1;
    [SerializeField]
    private float reloadTime = 10f;
    [SerializeField]
    private float delayBetweenShots;
    [Networked]
    private NetworkBool didHitSomething { get; set; }
    [Networked]
    private TickTimer lifeTimeTimer { get; set; } = TickTimer.None;
    private Collider coll;
    /// <summary>
    /// Result buffer kept and reused by the lag-compensated overlap query on every tick.
    /// </summary>
    List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        // The timer starts at spawn, so the hitbox exists for lifeTimeAmount seconds from then,
        // 0.4 by default.
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);
    }

    public override int GetMaxNumberOfBullets()
    {
        return maxNumberOfBullets;
    }
    public override float GetReloadTime()
    {
        return reloadTime;
    }
    public override float GetDelayBetweenShots()
    {
        return delayBetweenShots; 
    }
    public override void FixedUpdateNetwork()
    {
        // Once a hit is recorded, later ticks skip the query, so each dagger handles at most one
        // hit.
        if (!didHitSomething)
        {   
            CheckIfWeHitAPlayer();
        }
        if (lifeTimeTimer.Expired(Runner))
        {
            // The timer is cleared before despawning, so the expiry branch does not act on it
            // again.
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }
        // Rebuilding the position through Vector2 sets z to 0 and keeps the object on that plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfWeHitAPlayer()
    {
        // Passing the owner's InputAuthority makes the query use lag compensation for what that
        // player saw.
        Runner.LagCompensation.OverlapBox(
            transform.position,
            coll.bounds.size,
            Quaternion.identity,
            Object.InputAuthority,
            hits,
            playerLayerMask
        );

        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                // Should always have a hitbox (it is filtered by the LayerMask and only hitboxes are on that layer)
                if (hit.Hitbox != null)
                {
                    PlayerController hitPlayer = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Hitboxes that belong to the player who owns the dagger are skipped.
                    if (hitPlayer.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId)
                    {
                        continue;
                    }
                    if (hitPlayer.PlayerIsAlive)
                    {
                        // Only the server changes health, but clients still set the flag below, so
                        // they also stop checking.
                        if (Runner.IsServer)
                        {
                            PlayerHealthController playerHealthController = hitPlayer.GetComponent<PlayerHealthController>();
                            // A target whose poison timer is running takes the maximum-health
                            // reduction instead of the normal damage.
                            if (playerHealthController.poisonTimer.IsRunning)
                            {
                                if (Random.Range(0, 0) == 0)
                                {
                                    playerHealthController.Rpc_ReducePlayerMAXHealth();
                                }

                            }
                            else
                            {
                                playerHealthController.Rpc_ReducePlayerHealth(dmg);
                            }
                        }
                        didHitSomething = true;
                        return;
                    }
                   
                }
            }
        }
    }
}
