using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fusion;

public class Claymore : RightAction
{
    private Collider coll;
    [SerializeField]
    private LayerMask playerLayerMask;
    [SerializeField]
    private float explosionForce;


    [SerializeField]
    private int damage = 30;
    [SerializeField]
    private float activationDelay = 0.1f;
    [SerializeField]
    private float delayBetweenThrows = 3.0f;
    [SerializeField]
    private float explosionRadius = 3.0f;


    [SerializeField]
    private NetworkPrefabRef explosionVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private AudioClip bombSound;

    [Networked]
    private NetworkBool activated { get; set; }


    /// <summary>
    /// Gettig throwing delay
    /// </summary>
    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    /// <summary>
    /// Set up
    /// </summary>
    public override void Spawned()
    {
        coll = GetComponentInChildren<Collider>();
        activated = false;
        StartCoroutine(ActivateAfterDelay(activationDelay));
    }

    /// <summary>
    /// Delaying the claymore's activation time to stop any problems
    /// with generally using claymore's
    /// </summary>
    private IEnumerator ActivateAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        activated = true;
        coll.enabled = true;
    }

    /// <summary>
    /// Runs on server and all clients, check for player interation and position reset
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (activated)
        {
            CheckForPlayer();
        }
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    /// <summary>
    /// Check for player interaction. If a player is hit despawn object
    /// </summary>
    private void CheckForPlayer()
    {
        List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

        Runner.LagCompensation.OverlapBox(
            transform.position,
            coll.bounds.size,
            Quaternion.identity,
            Object.InputAuthority,
            hits,
            playerLayerMask,
            HitOptions.None
        );

        if (hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    var player = hit.Hitbox.GetComponentInParent<PlayerController>();

                    if (player.Object.InputAuthority.PlayerId != Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        Explode();
                        Runner.Despawn(Object);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls the explosion vfx, blows other objects away and takes damage to players
    /// </summary>
    private void Explode()
    {
        CreateExplosionVFX(transform.position);
        BlowObjectAway();
        PlayFireSound(transform.position);

        List<LagCompensatedHit> hits = new List<LagCompensatedHit>();
        Runner.LagCompensation.OverlapSphere(
            transform.position,
            explosionRadius,
            Object.InputAuthority,
            hits,
            playerLayerMask,
            HitOptions.None
        );

        if (hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    var player = hit.Hitbox.GetComponentInParent<PlayerController>();

                    if (player.Object.InputAuthority.PlayerId != Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        TakeDamage(player);
                    }


                }
            }
        }

    }

    /// <summary>
    /// Passing the damage force to the objects that are going to get affected
    /// </summary>
    private void BlowObjectAway()
    {
        Collider[] objectsToBlowAway = Physics.OverlapSphere(transform.position, explosionRadius);

        foreach (var gameObject in objectsToBlowAway)
        {
            // Check if the object has a Rigidbody component
            Rigidbody rb = gameObject.GetComponent<Rigidbody>();

            // If the object has a Rigidbody component, apply the explosion force
            if (rb != null)
            {
                // Calculate the direction from the explosion to the object
                Vector3 explosionDirection = (gameObject.transform.position - transform.position).normalized;

                // Apply the force to the Rigidbody
                rb.AddForce(explosionDirection * damage, ForceMode.Impulse);
            }
        }

    }

    /// <summary>
    /// Taking damage for the player
    /// </summary>
    private void TakeDamage(PlayerController player)
    {
        if (Runner.IsServer)
        {
            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(damage);
        }
    }

    /// <summary>
    /// Creating the explosion vfx
    /// </summary>
    private void CreateExplosionVFX(Vector3 position)
    {
        if (Runner.IsServer)
        {
            // Spawn the VFX prefab at the specified position and rotation
            Runner.Spawn(
                explosionVFX, // The prefab to spawn
                position, // The position where the object should be spawned
                Quaternion.identity, // The rotation of the spawned object
                Object.InputAuthority // The player controlling the object
            );

        }
    }

    /// <summary>
    /// Plays the fire sound on all clients
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFireSound(Vector3 position)
    {
        if (bombSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(bombSound, position));
        }
    }

    /// <summary>
    /// Calls the rpc so the sounds should be hearable by all clients
    /// </summary>
    private void PlayFireSound(Vector3 position)
    {
        // Only the host sends it to all, so each peer plays the sound once
        if (Runner.IsServer)
        {
            RpcPlayFireSound(position);
        }
    }

    /// <summary>
    /// Plays sound with a temp object that is deleted after its done
    /// </summary>
    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary AudioSource game object
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;

        // Add AudioSource component to the temp game object and configure it
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.spatialBlend = 1.0f; // 3D sound (adjust based on your game)

        // Play the sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;

    }
}
