/*
 * A networked projectile that flies straight along its right axis and stops at the first ground
 * collider or living enemy player it overlaps. It despawns on impact or when its lifetime runs
 * out. Spawned starts the lifetime timer and has the host broadcast the fire sound to every peer.
 * Each network tick, FixedUpdateNetwork runs the ground check and the lag-compensated player check
 * before moving, so a bullet that overlaps something this tick is not moved further. Only the host
 * applies damage and spawns impact effects, while the shared didHitSomething flag stops movement
 * and triggers the despawn.
 */
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class Handgun : LeftAction
{
    [SerializeField] private int dmg = 8;
    [SerializeField] private int dmgOffset = 2;
    [SerializeField] private float moveSpeed = 20f;
    [SerializeField] private float lifeTimeAmount = 0.8f;
    [SerializeField] private int maxNumberOfBullets = 8;
    [SerializeField] private float reloadTime = 2f;
    [SerializeField] private float delayBetweenShots = 0.28f;
    [SerializeField] private LayerMask playerLayerMask;
    [SerializeField] private LayerMask groundLayerMask;
    /// <summary>
    /// Once true, collision checks and movement stop and the same tick despawns the bullet.
    /// </summary>
    [Networked] private NetworkBool didHitSomething { get; set; } = false;
    [Networked] private TickTimer lifeTimeTimer { get; set; }
    [SerializeField] private NetworkPrefabRef bulletHitPlayerVFX = NetworkPrefabRef.Empty; 
    [SerializeField] private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty; 

    [SerializeField] private AudioClip fireSound;

    private Collider coll;
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        // Lifetime counts in ticks from spawn. With the defaults of 0.8 seconds at speed 20, the
        // bullet travels at most about 16 world units.
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

        PlayFireSound(transform.position);
    }

    public override int GetMaxNumberOfBullets() => maxNumberOfBullets;
    public override float GetReloadTime() => reloadTime;
    public override float GetDelayBetweenShots() => delayBetweenShots;

    public override void FixedUpdateNetwork()
    {
        if (!didHitSomething)
        {
            CheckIfHitGround();
            // Both checks run in the same tick, so a bullet touching ground and a player at once
            // can still damage the player.
            CheckIfWeHitAPlayer();
        }

        if(!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething) 
        {
            // Move bullet
            transform.Translate(transform.right * moveSpeed * Runner.DeltaTime, Space.World);
        }

        // Expiry and a hit share one exit path, so either one ends the bullet in the tick it
        // happens.
        if(lifeTimeTimer.Expired(Runner) || didHitSomething)
        {
            lifeTimeTimer = TickTimer.None; // Stop Timer 
            Runner.Despawn(Object, false);
        }

        // Building the position from a Vector2 sets z to zero, which keeps the bullet on the 2D
        // plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfHitGround()
    {

        // Only whether any collider was found matters here. The array of ten is just the buffer
        // that OverlapBox fills.
        Collider[] results = new Collider[10];
        Quaternion orientation = Quaternion.identity;

        PhysicsScene physicsScene = Runner.GetPhysicsScene();
        int collisions = physicsScene.OverlapBox(transform.position, coll.bounds.size, results, orientation, groundLayerMask);
        if (collisions > 0)
        {
            // Hit a Wall 
            didHitSomething = true;
            CreateHitGroundVFX(transform.position);
        }
    }

    private void CheckIfWeHitAPlayer()
    {
        // Lag compensation tests hitboxes where the shooter's input authority saw them, so hits
        // match that player's view.
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size, Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);
        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit target in hits)
            {
                if (target.Hitbox != null)
                {
                    PlayerController player = target.Hitbox.GetComponentInParent<PlayerController>();
                    // The PlayerId comparison skips the shooter's own hitbox, and dead players are
                    // passed over so a later entry in the list can still be hit.
                    if (player.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId || player.PlayerIsAlive == false)
                    {
                        // Don't hit the player who fired it
                        // Or a player who is not alive 
                        continue;
                    }
                    else
                    {
                        if (Runner.IsServer)
                        {
                            // Spawn in vfx to display on Client 
                            int newDmg = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(newDmg);
                            CreateExplosionVFX(transform.position);
                        }

                        // Set on every peer that runs the check, not only the host, so movement
                        // stops everywhere. The return means each bullet damages at most one
                        // player.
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
            // Spawn in vfx to display on Client 
            var spawnedVFX = Runner.Spawn(bulletHitPlayerVFX, position, Quaternion.identity, Object.InputAuthority);
            // Clearing the parent keeps the effect's world position while leaving it with no
            // parent transform.
            spawnedVFX.gameObject.transform.SetParent(null, true);
        }
    }

    private void CreateHitGroundVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            // Spawn in vfx to display on Client 
            Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, Object.InputAuthority);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFireSound(Vector3 position)
    {
        if (fireSound != null)
        {
            // The RPC targets all peers, so each one, the host included, plays the clip locally at
            // the given position.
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
    /// The coroutine finishes in its first step, so the work runs straight away inside
    /// StartCoroutine. A spatialBlend of 1 makes the sound fully 3D, so it fades with distance from
    /// the spawn point.
    /// </summary>
    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.spatialBlend = 1f;
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, 2f);
        yield break;
    }
}
