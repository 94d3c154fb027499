/*
 * A thrown networked grenade that explodes when its lifetime ends or when it touches another
 * living player, pushing nearby bodies away and poisoning players in range. Spawned reads the
 * owner's input, aims at the mouse position with a distance-scaled speed and starts the lifetime
 * timer. FixedUpdateNetwork checks for a player hit each tick and, on a hit or on expiry, runs
 * Explode and despawns. Explode spawns the effect and sends the sound from the server, pushes
 * rigidbodies found by Unity physics and by lag compensation, and applies poison on the server.
 * Both hit checks reuse one hits list.
 */
using System.Collections;
using System.Collections.Generic;

using Fusion;

using UnityEngine;
using UnityEngine.UI;

public class PoisonGrenade : RightAction
{
    [SerializeField]
    private float delayBetweenThrows = 20f;
    [SerializeField]
    private float lifeTimeAmount = 3f;
    [SerializeField]
    private LayerMask playerLayerMask;
    [SerializeField]
    private float explosionRadius = 3f;  // Radius of the explosion
    [SerializeField]
    private float explosionForce = 30f;  // Force of the explosion
    [SerializeField]
    private NetworkPrefabRef explosionPoisonVFX = NetworkPrefabRef.Empty;
    

    /// <summary>
    /// Set by either hit check; FixedUpdateNetwork reads it right after CheckDidHitPlayer, so a hit
    /// explodes the grenade on the same tick.
    /// </summary>
    [Networked, Tooltip("Throw has hit a player")]
    private NetworkBool didHitPlayer { get; set; }
    /// <summary>
    /// Left unset when Spawned finds no input; ExpiredOrNotRunning then counts it as done, so the
    /// grenade explodes on its first tick.
    /// </summary>
    [Networked]
    private TickTimer lifeTimeTimer { get; set; }

    private Collider coll;
    private Rigidbody rb;

    [SerializeField]
    private GameObject trail;
    [SerializeField]
    private AudioClip bombSound;

    /// <summary>
    /// The Vector2 is widened to a Vector3 with z 0, so the throw stays in the x-y plane.
    /// </summary>
    public void SetThrowParameters(Vector2 direction, float force)
    {
        rb.velocity = direction * force;
    }

    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    public override void Spawned()
    {
        // Cached here; SetThrowParameters, CheckDidHitPlayer and the collider coroutine all depend
        // on these being set first.
        coll = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();

        PlayerData playerData;
        // Only a peer holding the owner's input for this tick sets up the throw, timer and trail.
        if (Runner.TryGetInputForPlayer(Object.InputAuthority, out playerData))
        {
            // Calculate direction from object to mouse position
            Vector2 direction = (playerData.MousePosition - new Vector2(transform.position.x, transform.position.y)).normalized;
            // Determine throw force based on distance to mouse position
            float mouseDistance = Vector2.Distance(playerData.MousePosition, transform.position);
            float minForce = 5f; float maxForce = 20f; float distanceThreshold = 10f;
            // Speed grows linearly from 5 to 20 over the first 10 units of mouse distance and
            // stays at 20 beyond: 4 units gives 5 + 15 × 0.4 = 11, 15 units gives 20.
            float force = Mathf.Lerp(minForce, maxForce, Mathf.Clamp01(mouseDistance / distanceThreshold));
            //Set timer
            lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

            SetThrowParameters(direction, force);

            if (!trail.activeSelf)
                trail.SetActive(true);

            // Physics contacts are off for the first 0.1 seconds of flight.
            coll.enabled = false;
            StartCoroutine(EnableColliderAfterDelay(.1f));
        }
    }

    private IEnumerator EnableColliderAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        coll.enabled = true;
    }

    //List to store hits from Lag Compensation
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    public override void FixedUpdateNetwork()
    {
        CheckDidHitPlayer();

        // Explode runs before Despawn and uses the grenade's current position for the effect,
        // sound and queries.
        if (lifeTimeTimer.ExpiredOrNotRunning(Runner) || didHitPlayer)
            {
                Explode();
                Runner.Despawn(Object);
                trail.SetActive(false);
            }

        // Lock position on the z-axis for a 2D effect in a 3D environment
        transform.position = new Vector2(transform.position.x, transform.position.y);

    }
    private void CheckDidHitPlayer()
    {
        // Box query the size of the collider's world bounds at the grenade's position, limited to
        // the player layer mask.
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
            foreach (var hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController detectedPlayer = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // The thrower's own hitbox never counts as a hit.
                    if (detectedPlayer.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId) continue;

                    if (detectedPlayer.PlayerIsAlive)
                    {
                        didHitPlayer = true;
                    }
                }
            }
        }
    }

    private void Explode()
    {
        // Create explosion VFX
        CreateExplosionVFX(transform.position); BlowObjectAway(); 
        PlayFireSound(transform.position);

      
        // The hits list is reused for the explosion query within explosionRadius.
        Runner.LagCompensation.OverlapSphere(
           transform.position,
           explosionRadius,
           Object.InputAuthority,
           hits,
           playerLayerMask
           );

        if (hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                // The push happens before the owner check, so it applies to any hit object with a
                // Rigidbody, the thrower's included.
                Rigidbody rb = hit.GameObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    Vector3 direction = (hit.GameObject.transform.position - transform.position).normalized;
                    rb.AddForce(direction * explosionForce, ForceMode.Impulse);
                }

                if (hit.Hitbox != null)
                {
                    PlayerController detectedPlayer = hit.Hitbox.GetComponentInParent<PlayerController>();
                    if (detectedPlayer.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId) continue;

                    if (detectedPlayer.PlayerIsAlive)
                    {
                        didHitPlayer = true;
                        // Each living player in range other than the thrower is poisoned with the
                        // fixed values 5 and 8, passed as damage and duration.
                        TakePoison(detectedPlayer, 5, 8);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Unity physics pass with no layer mask: every collider within explosionRadius whose object
    /// has a Rigidbody gets an outward impulse of explosionForce, the same at any distance inside
    /// the radius.
    /// </summary>
    private void BlowObjectAway()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);
        foreach (var collider in colliders)
        {
            Rigidbody rb = collider.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Vector3 direction = (collider.transform.position - transform.position).normalized;
                rb.AddForce(direction * explosionForce, ForceMode.Impulse);
            }
        }

    }

   private void TakePoison(PlayerController player, int damage, int duration)
    {
        // The poison RPC is sent only from the server.
        if (Runner.IsServer)
        {
            player.GetComponent<PlayerHealthController>().RpcApplyPoison(damage, duration);
            Debug.Log($"Applying poison to {player.Object.InputAuthority.ToString()}");
        }
    }
    private void CreateExplosionVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            Runner.Spawn(explosionPoisonVFX, position, Quaternion.identity, Object.InputAuthority);
        }
    }

    /// <summary>
    /// Callable from and run on all peers; PlayFireSound limits the sender to the server.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    void RpcPlayFireSound(Vector3 position)
    {
        if (bombSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(bombSound, position));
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
        // Create a temporary GameObject with an AudioSource component
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();

        audioSource.clip = clip;
        audioSource.spatialBlend = 1; // Full 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;
    }
}
