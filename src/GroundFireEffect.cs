/*
 * A networked fire patch that checks each tick for live players inside its collider bounds, using
 * lag-compensated hitboxes and skipping players with its own input authority. On the server, the
 * first such player found loses 1 health and the patch despawns, so a patch damages at most one
 * player, once.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class GroundFireEffect : NetworkBehaviour
{
    [SerializeField] private LayerMask playerLayerMask;
    private int dmg = 1;

    Collider coll;
    private List<LagCompensatedHit> hits = new();

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        // Fixed tilt, the same rotation the flame projectile forces on itself.
        transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));
    }

    public override void FixedUpdateNetwork()
    {
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size,
            Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);

        if (hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                if (hit.Hitbox == null)
                    continue;

                PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();

                // Players with the same input authority as this patch are never damaged.
                bool isShooter = player.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId;

                if (isShooter)
                    continue;

                if (!isShooter)
                {
                    if (player.PlayerIsAlive)
                    {
                        if (Runner.IsServer)
                        {
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(dmg);
                            Runner.Despawn(Object);
                        }

                        // Clients also stop at the first live target but leave damage and
                        // despawning to the server.
                        break;
                    }
                }
            }
        }
    }
}
