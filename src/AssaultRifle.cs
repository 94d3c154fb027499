/*
 * Networked bullet that flies along its own right axis at moveSpeed until it hits something or its
 * lifetime ends. On spawn, the server sends an RPC that plays the fire sound on every peer. On
 * each tick before a hit, it checks for ground overlaps first and then for lag-compensated player
 * overlaps. A ground hit spawns a ground-impact effect. A player hit makes the server apply
 * randomised damage and spawn a hit effect. Either kind of hit sets the networked flag, and the
 * bullet is despawned on that same tick or when its timer expires.
 */
using Fusion;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.UI.Image;

public class AssaultRifle : LeftAction
{
    [SerializeField]
    private int dmg = 10;
    [SerializeField]
    private int dmgOffset = 5;
    [SerializeField]
    private float moveSpeed = 50f;
    [SerializeField]
    private float lifeTimeAmount = 1f;
    [SerializeField]
    private LayerMask playerLayerMask;
    [SerializeField]
    private LayerMask groundLayerMask;
    [SerializeField]
    private int maxNumberOfBullets = 16;
    [SerializeField]
    private float reloadTime = 4f;
    [SerializeField]
    private float delayBetweenShots = 0.17f;
    [SerializeField]
    private NetworkPrefabRef bulletHitPlayerVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty;
    [Networked]
    private NetworkBool didHitSomething { get; set; }
    [Networked]
    private TickTimer lifeTimeTimer { get; set; } = TickTimer.None;
    /// <summary>
    /// Result buffer reused by the lag-compensated player query on every tick.
    /// </summary>
    List<LagCompensatedHit> hits = new List<LagCompensatedHit>();
    [SerializeField]
    private AudioClip fireSound;
    private Collider coll;

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);
        // Runs on every peer when the bullet spawns, but only the server sends the sound RPC.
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
            // Both checks run in the same tick, so a bullet touching ground and a player at once
            // can still damage the player.
            CheckIfHitGround();
            CheckIfWeHitAPlayer();
        }

        // Movement happens only while the timer is running and nothing has been hit, so the bullet
        // stops where it hit.
        if (!lifeTimeTimer.ExpiredOrNotRunning(Runner))
        {
            if (!didHitSomething)
            {
                transform.Translate(transform.right * moveSpeed * Runner.DeltaTime, Space.World);
            }
        }
        // Despawning in the same tick as the hit leaves the impact effect spawned at the bullet's
        // final position.
        if (lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfHitGround()
    {
        // Up to 10 overlaps are collected; any count above zero counts as a ground hit.
        Collider[] hitBuffer = new Collider[10];
        Quaternion orientation = Quaternion.identity;
        int numHits = Runner.GetPhysicsScene().OverlapBox(transform.position, coll.bounds.size, hitBuffer, orientation, groundLayerMask);

        if (numHits > 0)
        {
            didHitSomething = true;
            CreateHitGroundVFX(transform.position);
        }
    }
    private void CheckIfWeHitAPlayer()
    {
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
                    // Hitboxes that belong to the player who fired the bullet are ignored.
                    if (hitPlayer.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId)
                    {
                        continue;
                    }
                    if (hitPlayer.PlayerIsAlive)
                    {
                        if (Runner.IsServer)
                        {
                            // The integer Random.Range excludes its maximum, so with dmg 10 and
                            // dmgOffset 5 the damage falls between 5 and 14.
                            int dmgToReceive = dmg + Random.Range(-dmgOffset, dmgOffset);
                            hitPlayer.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(dmgToReceive);
                            CreateExplosionVFX(transform.position);
                        }
                        // Clients set the flag too, so their copy stops moving and despawns
                        // without applying damage.
                        didHitSomething = true;
                        return;
                    }
                }
            }
        }
    }
    private void CreateExplosionVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            var explosionVFX = Runner.Spawn(bulletHitPlayerVFX, position, Quaternion.identity, Object.InputAuthority);
            // Detaching the effect keeps it independent of the bullet that spawns it and is
            // despawned right after.
            explosionVFX.transform.SetParent(null);
        }
    }
    private void CreateHitGroundVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, Object.InputAuthority);
        }
    }

    /// <summary>
    /// Any peer may call this RPC, and every peer, including the caller, runs it.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFireSound(Vector3 position)
    {
        if (fireSound != null)
        {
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

    /// <summary>
    /// The coroutine ends at once; the clip keeps playing on the temporary object until the timed
    /// Destroy removes it.
    /// </summary>
    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        var tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        var source = tempAudioSource.AddComponent<AudioSource>();
        source.clip = clip;
        source.spatialBlend = 1; // This make it so the sound is recieved in 3D instead of linearly
        source.Play();
        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;
    }
}
