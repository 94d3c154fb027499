using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fusion;

public class Bomb : RightAction
{
    private Collider coll;
    [SerializeField]
    private LayerMask playerLayerMask;
    private Rigidbody rb;

    [SerializeField]
    private float delayBetweenThrows = 3.0f;
    [SerializeField]
    private int damage = 20;
    [SerializeField]
    private float lifeTimeAmount = 3.0f;
    [SerializeField]
    private float explosionRadius = 5.0f;
    [SerializeField]
    private float explosionForce = 20.0f;

    [SerializeField]
    private NetworkPrefabRef explosionVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private GameObject trail;

    [SerializeField]
    private AudioClip bombSound;

    [Networked]
    private NetworkBool didHitPlayer { get; set; }

    [Networked]
    private TickTimer lifeTimeTimer { get; set; }

    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    /// <summary>
    /// Assigns direction and force to the rigidbody
    /// </summary>
    public void SetThrowParameters(Vector2 direction, float force)
    {
        rb.velocity = direction * force;
    }

    /// <summary>
    /// Retrieves the amount of delay between throwing
    /// </summary>
    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    /// <summary>
    /// Setting up the component. called when spawned
    /// </summary>
    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();

        // Get the player's input from the network data
        if (Runner.TryGetInputForPlayer<PlayerData>(Object.InputAuthority, out var input))
        {
            // Calculate the direction towards the mouse position
            Vector2 direction = (input.MousePosition - new Vector2(transform.position.x, transform.position.y)).normalized;

            // Calculate throw force dynamically
            float distance = Vector2.Distance(input.MousePosition, transform.position);

            // Define a range for the speed (you can modify these values as needed)
            float minThrowSpeed = 5f;  // Minimum speed
            float maxThrowSpeed = 20f; // Maximum speed

            // Clamp the distance to a maximum value to avoid excessive speeds
            float maxDistanceForMaxSpeed = 10f; // Adjust based on how you want the speed to scale

            // Use Mathf.Lerp to smoothly adjust the throw speed based on the distance
            float speed = Mathf.Lerp(minThrowSpeed, maxThrowSpeed, Mathf.Clamp01(distance / maxDistanceForMaxSpeed));

            explosionForce = damage;
            lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

            // Apply the calculated direction and speed to the rigidbody's velocity
            SetThrowParameters(direction, speed);

            // Enable the trail if it's not already active
            if (!trail.activeSelf)
            {
                trail.SetActive(true);
            }

            // Start the collider delay coroutine
            coll.enabled = false;
            StartCoroutine(EnableColliderAfterDelay(0.05f));
        }
    }

    /// <summary>
    /// Delays colliders from being enabled
    /// </summary>
    private IEnumerator EnableColliderAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        coll.enabled = true;
    }

    /// <summary>
    /// Runs on server and client. If the lifetimer is up or the player has hit another player then
    /// explode and despawn. 
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        CheckDidHitPlayer();

        if (lifeTimeTimer.ExpiredOrNotRunning(Runner) || didHitPlayer)
        {
            Explode();
            trail.SetActive(false);
            Runner.Despawn(this.Object);

        }

        transform.position = new Vector2(transform.position.x, transform.position.y);

    }

    /// <summary>
    /// Checks for player. If a player is hit change the networkbool
    /// </summary>
    private void CheckDidHitPlayer()
    {
        // Perform the overlap query with the collider's world position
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
                        didHitPlayer = true;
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



        Runner.LagCompensation.OverlapSphere(
            transform.position,
            explosionRadius,
            Object.InputAuthority,
            hits,
            playerLayerMask,
            HitOptions.None
        );

        if(hits.Count > 0)
        {
            foreach (var hit in hits)
            {
                Rigidbody rb = hit.GameObject.GetComponent<Rigidbody>();

                // If the object has a Rigidbody component, apply the explosion force
                if (rb != null)
                {
                    // Calculate the direction from the explosion to the object
                    Vector3 explosionDirection = (hit.GameObject.transform.position - transform.position).normalized;

                    // Apply the force to the Rigidbody
                    rb.AddForce(explosionDirection * damage, ForceMode.Impulse);
                }

                if (hit.Hitbox != null)
                {
                    var player = hit.Hitbox.GetComponentInParent<PlayerController>();

                    if (player.Object.InputAuthority.PlayerId != Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        didHitPlayer = true;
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
    /// Plays fire sound on all clients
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
    /// Plays firesound so all clients should hear the sound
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
    /// Coroutine that creates a temp audio object and destroys it so it plays a sound
    /// at the bombs position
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
