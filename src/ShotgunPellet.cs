/*
 * Drives a pellet that flies along its own right axis, set by its spawn rotation, and despawns on
 * hitting ground, hitting another live player, or after lifeTimeAmount seconds. Each tick the
 * ground and player checks run before movement. Only the server deals randomized damage, pushes
 * the player back and spawns the matching effect, while the networked hit flag stops movement and
 * triggers the despawn on every peer that simulates it.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class ShotgunPellet : NetworkBehaviour {
    [SerializeField]
    private int dmg = 5;
    [SerializeField]
    private int dmgOffset = 2;
    [SerializeField]
    private float moveSpeed = 20f;
    [SerializeField]
    private float lifeTimeAmount = 0.8f;
    [SerializeField]
    private float knockbackForce = 10f;
    [SerializeField]
    private NetworkPrefabRef bulletHitPlayerVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty;

    [Networked]
    private NetworkBool didHitSomething { get; set; } = false;
    [Networked]
    private TickTimer lifeTimeTimer { get; set; }
    [SerializeField]
    private LayerMask playerLayerMask;
    [SerializeField]
    private LayerMask groundLayerMask;

    private Collider coll;
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);
    }

    public override void FixedUpdateNetwork()
    {
        if (!didHitSomething)
        {
            CheckIfHitGround();
            // Called even when the ground check just hit, so a pellet touching ground and a player
            // in the same tick still damages the player.
            CheckIfWeHitAPlayer();
        }
        if (!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething)
        {
            // At moveSpeed 20 over 0.8 seconds the pellet covers about 16 units.
            transform.Translate(transform.right * moveSpeed * Runner.DeltaTime, Space.World);
        }
        if (lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            // Clearing the timer makes Expired false on later ticks, so this branch is not taken
            // again.
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }
        // Zeroes z through the Vector2 conversion to keep the pellet on the 2D plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfHitGround()
    {
        // Only whether any ground collider overlaps matters, so a small fixed buffer is enough;
        // the count is at most its length.
        Collider[] hitColliders = new Collider[10];
        Quaternion rotation = Quaternion.identity;

        var physicsScene = Runner.GetPhysicsScene();
        // Uses the runner's physics scene, not lag compensation.
        int count = physicsScene.OverlapBox(transform.position, coll.bounds.size, hitColliders, rotation, groundLayerMask);
        if (count > 0)
        {
            didHitSomething = true;
            CreateHitGroundVFX(transform.position);
        }
    }

    private void CheckIfWeHitAPlayer()
    {
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size, Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);
        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    if (player.Object.InputAuthority.PlayerId != Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        if (Runner.IsServer)
                        {
                            // Int Range excludes its max: dmg 5 with dmgOffset 2 gives 3 to 6
                            // damage.
                            int damage = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(damage);
                            ApplyKnockback(player, transform.position);
                            // Explosion (when hitting the player)
                            CreateExplosionVFX(transform.position);
                        }
                        didHitSomething = true;
                        break;
                    }
                }
            }
        }
    }

    private void ApplyKnockback(PlayerController player, Vector3 hitPosition)
    {
        // Pushes away from the pellet's position; if the two positions coincide the normalized
        // vector is zero and no force is added.
        Vector3 knockbackDirection = (player.transform.position - hitPosition).normalized;
        player.GetComponent<Rigidbody>().AddForce(knockbackDirection * knockbackForce, ForceMode.Impulse);
    }

    private void CreateExplosionVFX(Vector3 position)
    {
        // Only run on the server
        if (Runner.IsServer)
        {
            var spawnedVFX = Runner.Spawn(bulletHitPlayerVFX, position, Quaternion.identity, Object.InputAuthority);
            // Detaches the effect so it sits at the scene root.
            spawnedVFX.gameObject.transform.SetParent(null);
        }
    }

    private void CreateHitGroundVFX(Vector3 position)
    {
        // Only run on the server
        if (Runner.IsServer)
        {
            var spawnedVFX = Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, Object.InputAuthority);
            spawnedVFX.gameObject.transform.SetParent(null);
        }
    }
}
