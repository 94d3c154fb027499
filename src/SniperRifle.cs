/*
 * Runs a sniper shot whose own spawned object is the bullet: on spawn it starts its lifetime timer
 * and has the server broadcast the fire sound, then each tick it checks for ground and enemy
 * players and moves along its right axis until a hit or the timer despawns it. The LeftAction
 * overrides only report the bullet count, reload time and shot delay held in serialized fields.
 * Damage and hit effects are server-only, while the networked hit flag and timer drive movement
 * and despawn.
 */
using Fusion;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SniperRifle : LeftAction {
    [SerializeField]
    private int dmg = 30;
    [SerializeField]
    private int dmgOffset = 20;
    [SerializeField]
    private float moveSpeed = 100f;
    [SerializeField]
    private float lifeTimeAmount = 0.8f;
    [SerializeField]
    private int maxNumberOfBullets = 1;
    [SerializeField]
    private float reloadTime = 3f;
    [SerializeField]
    private NetworkPrefabRef bulletHitPlayerVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private float delayBetweenShots = 0f;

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

    [SerializeField]
    private AudioClip fireSound;

    public override void Spawned()
    {
        // Cached for its bounds size, which sets the extent of both overlap checks.
        coll = GetComponent<Collider>();
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);
        // Runs on every peer, but PlayFireSound sends the RPC only from the server.
        PlayFireSound(transform.position);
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
        if (!didHitSomething)
        {
            CheckIfHitGround();
            // Runs after the ground check in the same tick, so a shot touching both still damages
            // the player.
            CheckIfWeHitAPlayer();
        }
        if (!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething)
        {
            // At moveSpeed 100 for 0.8 seconds the shot covers about 80 units.
            transform.Translate(transform.right * moveSpeed * Runner.DeltaTime, Space.World);
        }
        if (lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }
        // The Vector2 conversion sets z to zero, holding the shot on the 2D plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfHitGround()
    {
        Collider[] hitColliders = new Collider[10];
        Quaternion rotation = Quaternion.identity;

        var physicsScene = Runner.GetPhysicsScene();
        // Uses the runner's physics scene without lag compensation; any overlap on groundLayerMask
        // ends the shot.
        int count = physicsScene.OverlapBox(transform.position, coll.bounds.size, hitColliders, rotation, groundLayerMask);
        if (count > 0)
        {
            didHitSomething = true;
            CreateHitGroundVFX(transform.position);
        }
    }

    private void CheckIfWeHitAPlayer()
    {
        // Lag-compensated query against player hitboxes from the input authority's point of view.
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size, Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);
        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Ignores the shooter's own hitboxes and dead players; the first match stops
                    // the loop, so one shot damages at most one player.
                    if (player.Object.InputAuthority.PlayerId != Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        if (Runner.IsServer)
                        {
                            // Int Range excludes its max, so dmg 30 with dmgOffset 20 yields 10 to
                            // 49 damage.
                            int damage = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(damage);
                            // Explosion (when hitting the player)
                            CreateExplosionVFX(transform.position);
                        }
                        // Set on every peer that runs this check, not only the server, so movement
                        // stops and the despawn branch runs this tick.
                        didHitSomething = true;
                        break;
                    }
                }
            }
        }
    }

    private void CreateExplosionVFX(Vector3 position)
    {
        // Only run on the server
        if (Runner.IsServer)
        {
            var spawnedVFX = Runner.Spawn(bulletHitPlayerVFX, position, Quaternion.identity, Object.InputAuthority);
            spawnedVFX.gameObject.transform.SetParent(null);
        }
    }

    private void CreateHitGroundVFX(Vector3 position)
    {
        // Only run on the server
        if (Runner.IsServer)
        {
            Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, Object.InputAuthority);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFireSound(Vector3 position)
    {
        if (fireSound != null)
        {
            // Each receiving peer creates its own temporary audio object.
            StartCoroutine(PlaySoundAtPosition(fireSound, position));
        }
    }

    private void PlayFireSound(Vector3 position)
    {
        // Only the host sends it to all, so each peer plays the sound once
        if (Runner.IsServer)
        {
            RpcPlayFireSound(position);
        }
    }

    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary GameObject
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        // The sound plays from the shot's spawn position, passed in through the RPC.
        tempAudioSource.transform.position = position;

        // Add an AudioSource component
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;

        // Set AudioSource properties
        audioSource.spatialBlend = 1f; // 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, 3f);
        yield break;
    }
}
