/*
 * A networked ability that, once spawned, pulls nearby rigidbodies toward its own position each
 * network tick until a timer runs out, then despawns itself. Spawned sets the networked pulling
 * flag, starts the tick timer, has the server spawn the visual effect and plays a positional
 * sound. FixedUpdateNetwork then calls PullObjects every tick while the flag holds. PullObjects
 * makes two passes within the same radius and combined layer mask, one over Unity physics
 * colliders and one over lag-compensated hitboxes. GetDelayBetweenThrows reports a serialized
 * delay.
 */
using System.Collections;
using System.Collections.Generic;

using Fusion;

using UnityEngine;

public class GravityWell : RightAction
{
    //VFX
    [SerializeField]
    private AudioClip gravitySound;
    [SerializeField]
    private LayerMask groundLayer;
    [SerializeField]
    private LayerMask playerHitBoxLayer;
    [SerializeField]
    private GameObject gravityWellEffect;

    //Gravity Variables
    [SerializeField]
    private float pullForce = 30f;
    [SerializeField]
    private float duration = 5f;
    [SerializeField]
    private float delayBetweenThrows = 60f;
    [SerializeField]
    private float radius = 5f;

    /// <summary>
    /// Networked so every peer reads the same expiry tick; it is reset to None when the pull ends.
    /// </summary>
    [Networked]
    private TickTimer gravityWellTimer { get; set; }
    /// <summary>
    /// Networked flag that gates both the start in Spawned and the per-tick pull.
    /// </summary>
    [Networked]
    private NetworkBool isPulling { get; set; }

    public override float GetDelayBetweenThrows()
    { 
        return delayBetweenThrows;
    }

    public override void Spawned()
    { 
        // An object whose networked flag is already true does not restart the timer, effect and
        // sound.
        if (!isPulling)
        {
            isPulling = true;
            ActivateGravityWell();
            PlayGravitySound(transform.position);
        }
    }

    private void ActivateGravityWell()
    {
        // The seconds are turned into ticks of this runner, so with duration 5 and a 60 Hz tick
        // rate the timer expires 300 ticks later.
        gravityWellTimer = TickTimer.CreateFromSeconds(Runner, duration);

        CreateGravityWellVFX(transform.position);
    }

    public override void FixedUpdateNetwork()
    {
        if (!isPulling)
        {
            return;
        }

        // Pulling runs before the expiry check, so the tick on which the timer expires still pulls
        // once.
        PullObjects();

        // Check if the gravity well has expired
        if (gravityWellTimer.Expired(Runner))
        {
            // The flag and timer are cleared before Despawn, so no later tick pulls again or
            // re-reads the expired timer.
            isPulling = false;
            gravityWellTimer = TickTimer.None;

            // Despawn the gravity well instance
            Runner.Despawn(Object, false);
        }
    }

    //List to store hits from Lag Compensation
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    /// <summary>
    /// Each tick adds a velocity change of pullForce times the tick delta toward the centre, e.g.
    /// 30 × 1/60 = 0.5 units per second per tick at 60 Hz.
    /// </summary>
    void PullObjects()
    {
        //Combining ground and player layers for more efficency
        int combinedLayers = groundLayer.value | playerHitBoxLayer.value;

        // Detect colliders using unity's physics.
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius, combinedLayers);

        // Pull each detected object
        foreach (var collider in colliders)
        {
            // Colliders with no Rigidbody on the same object are skipped.
            Rigidbody rb = collider.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Normalizing makes the pull the same strength anywhere inside the radius; only
                // the direction, from the body to the well, changes.
                Vector3 direction = (transform.position - rb.position).normalized;
                rb.AddForce(direction * pullForce * Runner.DeltaTime, ForceMode.VelocityChange);
            }
        }

        // Lag-compensated pass, with the owner's input authority given as the player the query is
        // computed for; results go into the shared hits list.
        Runner.LagCompensation.OverlapSphere(
           transform.position,
           radius,
           Object.InputAuthority,
           hits,
           combinedLayers
           );

        if (hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController detectedPlayer = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Hitboxes of the player who owns this well are skipped, so this pass never
                    // pulls the caster.
                    if (detectedPlayer.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId) continue;

                    if (detectedPlayer.PlayerIsAlive)
                    {
                        // The Rigidbody is looked up from the hit object upward through its
                        // parents, so a hitbox on a child still finds the player's body.
                        Rigidbody playerRigidbody = hit.GameObject.GetComponentInParent<Rigidbody>();
                        if (playerRigidbody != null)
                        {
                            Vector3 direction = (transform.position - playerRigidbody.position).normalized;
                            playerRigidbody.AddForce(direction * pullForce * Runner.DeltaTime, ForceMode.VelocityChange);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A missing clip plays nothing.
    /// </summary>
    private void PlayGravitySound(Vector3 position)
    {
        if (gravitySound != null)
        {
            StartCoroutine(PlaySoundAtPosition(gravitySound, position));
        }
    }

    /// <summary>
    /// The clip plays as a full 3D sound on a temporary object left at the given position, which is
    /// destroyed after the clip's length.
    /// </summary>
    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary GameObject with an AudioSource component
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();

        audioSource.clip = clip;
        audioSource.spatialBlend = 1; //Full 3D sound
        audioSource.Play();

        // Destroy the temporary GameObject after the sound has finished playing
        yield return new WaitForSeconds(clip.length);
        Destroy(tempAudioSource);
    }

   private void CreateGravityWellVFX(Vector3 position)
    {
        // Only the server spawns the networked effect, giving one instance for all peers, owned by
        // this well's input authority.
        if (Runner.IsServer)
        {
            Runner.Spawn(gravityWellEffect, position, Quaternion.identity, Object.InputAuthority);
        }
    }
}
