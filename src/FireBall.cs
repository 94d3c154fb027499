/*
 * A networked projectile that flies along its local right axis each tick, then explodes and
 * despawns when its lifetime runs out or when it touches ground or an enemy player. Spawned caches
 * the collider, starts the lifetime timer and plays the fire sound. FixedUpdateNetwork then runs
 * the ground and player checks, moves the ball, and on a hit or expiry calls Explode before
 * despawning. Damage, effect spawning and the sound RPC are issued only on the server, while the
 * networked hit flag and timer carry the outcome to other peers.
 */
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class FireBall : LeftAction
{
    [SerializeField]
    private int dmg = 20;
    [SerializeField]
    private int dmgOffset = 5;
    [SerializeField]
    private float moveSpeed = 10f;
    /// <summary>
    /// Seconds of flight before the ball explodes on its own; at the default moveSpeed of 10 that
    /// is a range of about 30 units.
    /// </summary>
    [SerializeField]
    private float lifeTimeAmount = 3f;

    /// <summary>
    /// Values handed out by the overridden getters below: by default 3 shots, a 3 s reload and 1 s
    /// between shots.
    /// </summary>
    [SerializeField]
    private int maxNumberOfBullets = 3;
    [SerializeField]
    private float reloadTime = 3;
    [SerializeField]
    private float delayBetweenShots = 1;

    /// <summary>
    /// Radius and impulse size shared by the physics push and the lag-compensated sphere query in
    /// Explode.
    /// </summary>
    [SerializeField]
    private float explosionRadius = 3f;
    [SerializeField]
    private float explosionForce = 30f;
    [SerializeField]
    private NetworkPrefabRef explosionVFX = NetworkPrefabRef.Empty;

    [SerializeField]
    LayerMask playerLayerMask;
    [SerializeField]
    LayerMask groundLayerMask;

    /// <summary>
    /// Reused result buffer filled by both lag-compensated overlap queries.
    /// </summary>
    List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    /// <summary>
    /// Networked so a hit set on the state authority is replicated; once true, movement stops and
    /// the explode branch runs.
    /// </summary>
    [Networked]
    NetworkBool didHitSomething { get; set;  }

    [Networked]
    TickTimer lifeTimeTimer { get; set; }

    [SerializeField]
    AudioClip fireSound;

    /// <summary>
    /// Cached in Spawned; its bounds size gives the box used by both contact checks, so Spawned
    /// must run before FixedUpdateNetwork.
    /// </summary>
    Collider coll;

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        // FixedUpdateNetwork treats expiry of this timer as the signal to explode, so it has to be
        // started here.
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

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
        // Contact checks run only until the first hit, so nothing is checked again before the
        // despawn.
        if (!didHitSomething)
        {
            CheckIfHitGround();
            CheckIfWeHitAPlayer();
        }

        // For a tick of 1/60 s at speed 10, the ball advances about 0.17 units along
        // transform.right.
        if (!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething)
        {
            transform.Translate(transform.right * moveSpeed * Runner.DeltaTime, Space.World);
        }

        if (lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            // Clearing the timer makes Expired false from now on, so expiry cannot trigger this
            // branch again.
            lifeTimeTimer = TickTimer.None;
            Explode();
            Runner.Despawn(Object);
        }

        // Rebuilding the position from a Vector2 sets z to 0, keeping the projectile on the 2D
        // plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    void CheckIfHitGround()
    {
        // Only the count is used, so the ten-slot buffer just caps how many overlaps are reported.
        Collider[] overlappingColliders = new Collider[10];
        Quaternion rotation = Quaternion.identity;
        var physicsScene = Runner.GetPhysicsScene();
        int numColliders = physicsScene.OverlapBox(transform.position, coll.bounds.size, overlappingColliders, rotation, groundLayerMask);

        if (numColliders > 0)
        {
            // Explode, which runs in the same tick, shows the effect
            didHitSomething = true;
        }
    }


    void CheckIfWeHitAPlayer()
    {
        // Queries hitboxes as the owner's input authority saw them, so hits match what the shooter
        // saw.
        Runner.LagCompensation.OverlapBox(
    transform.position,
     coll.bounds.size,
    Quaternion.identity,
    Object.InputAuthority,
    hits,
    playerLayerMask);

        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                // Only entries with a hitbox are treated as players; other colliders on the layer
                // are ignored.
                if (hit.Hitbox != null)
                {
                    var player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Skips the shooter and dead players, and deals damage only on the server so
                    // it is applied once.
                    if (player.Object.InputAuthority.PlayerId != this.Object.InputAuthority.PlayerId && player.PlayerIsAlive && Runner.IsServer)
                    {
                        // UnityEngine's integer Random.Range excludes its maximum, so with dmg 20
                        // and offset 5 the offset is -5 to 4 and the damage is 15 to 24.
                        int actualDmg = dmg + Random.Range(-dmgOffset, dmgOffset);
                        player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(actualDmg);
                        didHitSomething = true;
                    }
                }
            }
        }
    }

    private void Explode()
    {
        CreateExplosionVFX(transform.position);
        BlowObjectAway();
        PlayFireSound(transform.position);

        // This second query gives players' rigidbodies on the player layer another outward impulse
        // of explosionForce, on top of BlowObjectAway.
        Runner.LagCompensation.OverlapSphere(
    transform.position,
     explosionRadius,
    Object.InputAuthority,
    hits,
    playerLayerMask);

        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                Rigidbody rb = hit.GameObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    Vector3 explosionDirection = (hit.GameObject.transform.position - transform.position).normalized;
                    rb.AddForce(explosionDirection * explosionForce, ForceMode.Impulse);
                }
                if (hit.Hitbox != null)
                {
                    var player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    if (player.Object.InputAuthority.PlayerId != this.Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        didHitSomething = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses regular physics rather than lag compensation. Because the direction is normalized, each
    /// rigidbody gets an impulse of explosionForce whatever its distance.
    /// </summary>
    void BlowObjectAway()
    {
        // Find colliders within explosion radius
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);

        // Apply explosion force to each collider
        foreach (Collider nearbyObject in colliders)
        {
            Rigidbody rb = nearbyObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Calculate direction from explosion source to the collider
                Vector3 explosionDirection = (nearbyObject.transform.position - transform.position).normalized;

                // Apply the explosion force in that direction
                rb.AddForce(explosionDirection * explosionForce, ForceMode.Impulse);
            }
        }
    }

    void CreateExplosionVFX(Vector3 position)
    {
        // Only the server spawns the effect; it is spawned with the fireball's input authority.
        if (Runner.IsServer)
        {
            Runner.Spawn(explosionVFX, position, Quaternion.identity, Object.InputAuthority);
        }
    }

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
    /// Nothing waits before the end, so all of its work runs during the StartCoroutine call.
    /// </summary>
    IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {

        // Create a temporary AudioSource GameObject
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;

        // Add an AudioSource component to the GameObject
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;

        // Assign the audio clip and start playing
        audioSource.spatialBlend = 1f; // 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;
    }
}
