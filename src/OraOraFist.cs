/*
 * Moves a short-lived fist projectile: each network tick it checks for an enemy player in its box,
 * moves along the direction given by SetDirection, and despawns on its first hit or after half a
 * second. Damage and the hit effect happen only on the server, while the networked hit flag and
 * timer drive movement and despawn.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class OraOraFist : NetworkBehaviour {
    [SerializeField]
    private int dmg = 3;
    [SerializeField]
    private int dmgOffset = 2;
    [SerializeField]
    private float moveSpeed = 30f;
    [SerializeField]
    private NetworkPrefabRef fistHitPlayerVFX = NetworkPrefabRef.Empty;

    private Collider coll;
    /// <summary>
    /// Unit vector set by SetDirection; it stays zero if that is never called, so the fist stays
    /// still until its timer runs out.
    /// </summary>
    private Vector3 direction;
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    [Networked]
    private NetworkBool didHitSomething { get; set; } = false;
    [Networked]
    private TickTimer lifeTimeTimer { get; set; }
    [SerializeField]
    private LayerMask playerLayerMask;

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        // With moveSpeed 30 the fist travels about 15 units over this half second.
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, 0.5f);
    }

    public void SetDirection(Vector3 dir)
    {
        direction = dir.normalized;
    }

    public override void FixedUpdateNetwork()
    {
        if (!didHitSomething)
        {
            CheckIfWeHitAPlayer();
        }
        // Runs after the hit check, so a fist that connects this tick moves no further before it
        // is despawned below.
        if (!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething)
        {
            transform.Translate(direction * moveSpeed * Runner.DeltaTime, Space.World);
        }
        if (lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfWeHitAPlayer()
    {
        // Lag-compensated query against player hitboxes as seen by the input authority.
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size, Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);
        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Skips the shooter's own hitboxes and dead players; the first other live
                    // player ends the loop.
                    if (player.Object.InputAuthority.PlayerId != Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        if (Runner.IsServer)
                        {
                            // Int Random.Range excludes its max, so dmg 3 with dmgOffset 2 gives 1
                            // to 4 damage.
                            int damage = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(damage);
                            CreateHitVFX(transform.position);
                        }
                        didHitSomething = true;
                        break;
                    }
                }
            }
        }
    }

    private void CreateHitVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            var spawnedVFX = Runner.Spawn(fistHitPlayerVFX, position, Quaternion.identity, Object.InputAuthority);
            spawnedVFX.gameObject.transform.SetParent(null);
        }
    }
}
