/*
 * A thrown networked grenade that flies under rigidbody physics toward the owner's mouse, then
 * bursts and freezes live players around it. Spawned reads the owner's input to set the velocity
 * from the mouse direction and distance, starts the lifetime timer and shows the trail. Each tick
 * FixedUpdateNetwork checks for contact with another live player. On contact, or when the timer is
 * finished, it calls Explode, hides the trail and despawns. Explode spawns the effect on the
 * server, pushes nearby rigidbodies, plays the freeze sound through the host and asks each live
 * player in the blast radius to freeze.
 */
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class FreezeGrenade : RightAction
{
    /// <summary>
    /// Returned by GetDelayBetweenThrows; freezeDuration is passed to each frozen player's
    /// Rpc_ApplyFreeze.
    /// </summary>
    [SerializeField]
    float delayBetweenThrows = 3f;
    [SerializeField]
    float freezeDuration = 2f;
    [SerializeField]
    float lifeTimeAmount = 3f;

    [SerializeField]
    private float explosionRadius = 5f;
    [SerializeField]
    private float explosionForce = 30f;
    [SerializeField]
    private NetworkPrefabRef explosionVFX = NetworkPrefabRef.Empty;

    /// <summary>
    /// Result buffer for the per-tick contact check.
    /// </summary>
    List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    [Networked]
    TickTimer lifeTimeTimer { get; set; }

    [SerializeField]
    LayerMask playerLayerMask;

    [SerializeField]
    AudioClip freezeSound;

    /// <summary>
    /// Both are cached in Spawned; SetThrowParameters depends on rb being set first.
    /// </summary>
    Collider coll;
    Rigidbody rb;
    /// <summary>
    /// Turned on when the grenade is thrown and off just before it despawns.
    /// </summary>
    [SerializeField]
    GameObject trail;

    /// <summary>
    /// Networked contact flag that, once true, makes the next FixedUpdateNetwork explode the
    /// grenade.
    /// </summary>
    [Networked]
    NetworkBool didHitPlayer { get; set; }


    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }


    /// <summary>
    /// The Vector2 becomes a Vector3 with z 0, so the grenade flies in the plane at exactly the
    /// given speed.
    /// </summary>
    public void SetThrowParameters(Vector2 direction, float force)
    {
        rb.velocity = direction * force;
    }


    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();

        // Without input for the owner nothing below runs, and the timer stays unstarted.
        // FixedUpdateNetwork treats a timer that is not running as finished, so the grenade then
        // explodes on its first tick.
        if (Runner.TryGetInputForPlayer<PlayerData>(Object.InputAuthority, out var input))
        {
            Vector2 playerToMouse = (input.MousePosition - new Vector2(transform.position.x, transform.position.y)).normalized;
            float distanceToMouse = Vector2.Distance(input.MousePosition, transform.position);

            float minThrowForce = 5;
            float maxThrowForce = 20f;
            float mouseDistance = 10f;

            // Distance is scaled against 10 units and clamped to 0..1. A mouse 5 units away gives
            // Lerp(5, 20, 0.5) = 12.5, and 10 or more units gives 20.
            float throwForce = Mathf.Lerp(minThrowForce, maxThrowForce, Mathf.Clamp01(distanceToMouse / mouseDistance));


            lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

            SetThrowParameters(playerToMouse, throwForce);

            if (!trail.activeSelf)
            {
                trail.SetActive(true);
            }

            // The collider stays off for 0.05 s of local Unity time, counted by WaitForSeconds
            // rather than by network ticks.
            coll.enabled = false;
            StartCoroutine(EnableColliderAfterDelay(0.05f));
        }
    }

    IEnumerator EnableColliderAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        coll.enabled = true;
    }

    public override void FixedUpdateNetwork()
    {
        // The contact check runs on every tick, with no guard for an earlier hit.
        CheckDidHitPlayer();

        if (lifeTimeTimer.ExpiredOrNotRunning(Runner) || didHitPlayer)
        {
            Explode();
            trail.SetActive(false);
            Runner.Despawn(Object);

        }

        // Rebuilding the position from a Vector2 sets z to 0, holding the grenade on the 2D plane.
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    void CheckDidHitPlayer()
    {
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
                if (hit.Hitbox != null)
                {
                    var player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    // Excludes the thrower and dead players. There is no server check here, so any
                    // peer running this tick can set the flag.
                    if (player.Object.InputAuthority.PlayerId != this.Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        didHitPlayer = true;
                    }
                }
            }
        }
    }

    private void Explode()
    {
        CreateExplosionVFX(transform.position);
        BlowObjectAway();
        PlayFreezeSound(transform.position);

        // A fresh local list, separate from the field the contact check reuses.
        List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

        Runner.LagCompensation.OverlapSphere(
    transform.position,
     explosionRadius,
    Object.InputAuthority,
    hits,
    playerLayerMask);

        // Unlike the contact check, this loop has no owner check, so every live player in the
        // radius, the thrower included, receives Rpc_ApplyFreeze.
        foreach (LagCompensatedHit hit in hits)
        {
            if (hit.Hitbox != null)
            {
                var player = hit.Hitbox.GetComponentInParent<PlayerController>();
                if (player != null && player.PlayerIsAlive)
                {
                    player.Rpc_ApplyFreeze(freezeDuration);                 
                }
            }
        }
    }

    /// <summary>
    /// Because the direction is normalized, every rigidbody in explosionRadius gets an impulse of
    /// explosionForce whatever its distance.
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
        // Only the server spawns the effect; it carries the grenade's input authority.
        if (Runner.IsServer)
        {
            Runner.Spawn(explosionVFX, position, Quaternion.identity, Object.InputAuthority);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFreezeSound(Vector3 position)
    {
        if (freezeSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(freezeSound, position));
        }
    }

    private void PlayFreezeSound(Vector3 position)
    {
        // Only the host sends it to all, so each peer plays the sound once
        if (Runner.IsServer)
        {
            RpcPlayFreezeSound(position);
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
