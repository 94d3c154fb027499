/*
 * A short-lived networked flame projectile. It travels from where it spawns toward the shooter's
 * mouse position, stops once it overlaps ground or another live player, and despawns when its
 * lifetime timer runs out. Spawned sets its direction and timer and triggers the fire sound. Each
 * network tick, FixedUpdateNetwork runs the ground check and the player check until one succeeds,
 * and moves the projectile while the timer runs. Damage, impact effects and the sound RPC are only
 * issued on the server, while the networked didHitSomething flag stops checks and movement.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fusion;
using UnityEngine;

public class Flamethrower : LeftAction
{
    /// <summary>
    /// Base damage per hit; the random part added to it is drawn from -dmgOffset up to dmgOffset
    /// minus one.
    /// </summary>
    [SerializeField] private int dmg = 1;
    [SerializeField] private int dmgOffset = 1;
    [SerializeField] private float moveSpeed = 10f;
    [SerializeField] private float lifeTimeAmount = 0.2f;
    [SerializeField] private int maxNumberOfBullets = 100;
    [SerializeField] private float reloadTime = 7;
    [SerializeField] private float delayBetweenShots = 0.02f;
    [SerializeField] private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty;
    [SerializeField] private LayerMask playerLayerMask;
    [SerializeField] private LayerMask groundLayerMask;

    /// <summary>
    /// Networked state, so once either check sets it, movement and further checks stop on every
    /// peer that receives the state.
    /// </summary>
    [Networked] private NetworkBool didHitSomething { get; set; }
    [Networked] private TickTimer lifeTimeTimer { get; set; }

    [SerializeField] private AudioClip fireSound; // Flamethrower fire sound

    private Collider coll;
    private Vector3 direction;
    private List<LagCompensatedHit> hits = new();

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        // The timer starts at spawn, so the projectile lives for lifeTimeAmount seconds (0.2 by
        // default) whether or not it hits anything.
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

        // If no input exists for the owner, direction stays zero and the projectile never moves.
        if (Runner.TryGetInputForPlayer<PlayerData>(Object.InputAuthority, out var input))
        {
            direction = (input.MousePosition -
                         new Vector2(transform.position.x, transform.position.y)).normalized;
        }
        
        //Play the flamethrower fire sound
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
        transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.5f);
        if (!didHitSomething)
        {
            CheckIfHitGround();
            CheckIfWeHitAPlayer();
        }

        if (!lifeTimeTimer.ExpiredOrNotRunning(Runner) && !didHitSomething)
            transform.Translate(direction * moveSpeed * Runner.DeltaTime, Space.World);

        // A hit does not despawn the projectile; only timer expiry does. Clearing the timer first
        // keeps a later tick from treating it as expired again.
        if (lifeTimeTimer.Expired(Runner))
        {
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }

        transform.rotation = Quaternion.Euler(-90, 0, 0);
        // Assigning a Vector2 sets z to 0, which keeps the projectile on the 2D plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    void CheckIfHitGround()
    {
        Collider[] results = new Collider[10];
        Quaternion orientation = Quaternion.identity;
        PhysicsScene physicsScene = Runner.GetPhysicsScene();
        // Any ground collider inside a box the size of the projectile's own bounds counts as a
        // hit. The buffer of 10 only limits how many results are stored.
        if (physicsScene.OverlapBox(transform.position, coll.bounds.size, results, orientation, groundLayerMask) > 0)
        {
            didHitSomething = true;
            CreateHitGroundVFX(transform.position);
        }
    }

    void CheckIfWeHitAPlayer()
    {
        // A lag-compensated query made for the shooter's input authority, so hits are judged
        // against hitbox positions as that player saw them.
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size,
            Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);

        if (hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                if (hit.Hitbox == null)
                    continue;

                PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();

                bool isShooter = player.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId;

                if (isShooter)
                    continue;

                if (!isShooter)
                {
                    if (player.PlayerIsAlive)
                    {
                        if (Runner.IsServer)
                        {
                            // With the defaults dmg 1 and dmgOffset 1, the int Range(-1, 1)
                            // returns -1 or 0, so the hit deals 0 or 1 damage.
                            int calculateDmg = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(calculateDmg);
                        }

                        // Set on every peer, not only the server, so local simulation also stops.
                        // The break means at most one player is damaged per tick.
                        didHitSomething = true;
                        break;
                    }
                }
            }
        }
    }

    void CreateHitGroundVFX(Vector3 position)
    {
        // Only the server spawns the effect object; Fusion replicates it to clients.
        if (Runner.IsServer)
            Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, Object.InputAuthority);
    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    void RpcPlayFireSound(Vector3 position)
    {
        if (fireSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(fireSound, position));
        }
    }
    
    void PlayFireSound(Vector3 position)
    {
        // Only the host sends it to all, so each peer plays the sound once
        if (Runner.IsServer)
        {
            RpcPlayFireSound(position);
        }
    }

    /// <summary>
    /// Plays the clip from a temporary 3D AudioSource at the given position, so playback does not
    /// depend on this projectile staying alive.
    /// </summary>
    System.Collections.IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary GameObject for the sound
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;

        // Add an AudioSource component and configure it
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.spatialBlend = 1f; // 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, 2);
        yield break;
    }
}
