/*
 * Moves a networked bullet in a randomly spread direction in the XY plane each simulation tick. It
 * stops when it overlaps ground, overlaps a live player other than its shooter, or its lifetime
 * runs out, and is then despawned. Spawned caches the collider, starts the lifetime timer, picks
 * the direction and has the server broadcast the firing sound. Each tick runs the hit tests first,
 * so a hit found that tick stops movement and despawns the bullet in the same tick. Damage and
 * impact effects are only produced on the server. The three getters override LeftAction to report
 * magazine size, reload time and shot delay.
 */
using Fusion;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SubmachineGun : LeftAction
{
    [SerializeField]
    private int dmg = 3;
    [SerializeField]
    private int dmgOffset = 2;
    [SerializeField]
    private float moveSpeed = 15f;
    [SerializeField]
    private float lifeTimeAmount = 0.8f;
    [SerializeField]
    private int maxNumberOfBullets = 32;
    [SerializeField]
    private float reloadTime = 3.5f;
    [SerializeField]
    private float delayBetweenShots = 0.15f;
    [SerializeField]
    private float bulletAngleOffset = 15f;
    [SerializeField]
    private NetworkPrefabRef bulletHitPlayerVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private LayerMask playerLayerMask;
    [SerializeField]
    private LayerMask groundLayerMask;

    /// <summary>
    /// Networked hit flag; once true, the hit tests and movement stop and the next despawn check
    /// removes the object.
    /// </summary>
    [Networked] 
    private NetworkBool didHitSomething { get; set; } = false;
    [Networked]
    private TickTimer lifeTimeTimer { get; set; } = TickTimer.None;
    [SerializeField]
    private AudioClip fireSound;

    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();
    private Collider coll;
    /// <summary>
    /// Fixed at spawn and never changed, so the bullet flies in a straight line.
    /// </summary>
    private Vector3 direction;
    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

        SetRandomDirection();
        PlayFireSound(transform.position);
    }

    public override int GetMaxNumberOfBullets() { return maxNumberOfBullets; }
    public override float GetReloadTime() { return reloadTime; }
    public override float GetDelayBetweenShots() { return delayBetweenShots; }

    public override void FixedUpdateNetwork()
    {
        // Both tests run in the same tick even when the ground test has just set the flag, so a
        // bullet touching ground and a player at once can still deal damage.
        if (!didHitSomething)
        {
            CheckIfHitGround();
            CheckIfWeHitAPlayer();
        }
        
        // ExpiredOrNotRunning also blocks movement after the timer is reset to None.
        if(!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething) //<-- still moving
        {
            transform.Translate(direction * moveSpeed * Runner.DeltaTime, Space.World);
        }

        if (lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }

        // Assigning a Vector2 sets z to 0 on every tick.
        transform.position = new Vector2(transform.position.x, transform.position.y); // Keep the bullet at the same Z position
    }

    private void SetRandomDirection()
    {
        float randomAngle = UnityEngine.Random.Range(-bulletAngleOffset, bulletAngleOffset);
        // Rotates the spawn transform's right vector about the z axis. With an offset of 15, the
        // float Range gives an angle from -15 to 15 degrees inclusive.
        direction = Quaternion.Euler(0, 0, randomAngle) * transform.right;
    }

    private void CheckIfHitGround()
    {
        // Only the returned count is used, so the array contents are never read.
        Collider[] results = new Collider[10];
        Quaternion orientation = Quaternion.identity;

        PhysicsScene physicsScene = Runner.GetPhysicsScene();
        int hitCount = physicsScene.OverlapBox(
            transform.position,
            coll.bounds.size,
            results,
            orientation,
            groundLayerMask
        );
        if (hitCount > 0)
        {
            didHitSomething = true;
            CreateHitGroundVFX(transform.position);
        }
    }

    private void CheckIfWeHitAPlayer()
    {
        Runner.LagCompensation.OverlapBox(
            transform.position, // Center of the box
            coll.bounds.size,
            Quaternion.identity, // Orientation
            Object.InputAuthority, // Only check for lag comp hits that originated from the local machine.
            hits, // List of hits that will be populated by the method
            playerLayerMask, // We only need to check against player hitboxes for lag comp hits.
            HitOptions.None // Only need the default information from the lag comp hit.
        );

        // Returns on the first usable hitbox, so one bullet damages at most one player.
        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Skips the shooter's own hitboxes and dead players, so the bullet passes
                    // through them.
                    if (player.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId || !player.PlayerIsAlive) { continue; }

                    // Clients also set the flag below, so the bullet stops locally without
                    // applying damage twice.
                    if (Runner.IsServer)
                    {
                        // The int Range excludes its maximum. With dmg 3 and offset 2 it adds -2
                        // to 1, giving damage from 1 to 4.
                        int currentDmg = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                        player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(currentDmg);
                        CreateExplosionVFX(transform.position); 
                    }
                    didHitSomething = true;
                    return;
                }
            }
        }
    }

    private void CreateExplosionVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            var particles = Runner.Spawn(bulletHitPlayerVFX, position, Quaternion.identity, Object.InputAuthority);
            // Detaches the effect so it is not tied to any parent.
            particles.transform.SetParent(null);
        }
    }
    private void CreateHitGroundVFX(Vector3 position)
    {
        if (Runner.IsServer) { Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, Object.InputAuthority); }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFireSound(Vector3 position)
    {
        // Runs on every peer that receives the RPC; with no clip assigned, nothing plays.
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

    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary GameObject to play the sound
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();

        audioSource.clip = clip;
        audioSource.spatialBlend = 1f; // Make it a 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, 3);
        // The coroutine ends at once, and the audio object is removed after 3 seconds whatever the
        // clip length.
        yield break;
    }
}
