using UnityEngine;
using Fusion;

/// <summary>
/// Pickup that, on the server, moves the touching player to a random spawn point, shows an effect
/// at both ends and then despawns itself.
/// </summary>
public class Teleport : RightAction
{
    [SerializeField]
    private GameObject teleportEffect; // Effect to spawn after teleporting
    [SerializeField]
    private float delayBetweenThrows = 20.0f; // Define delayBetweenThrows as needed

    /// <summary>
    /// Reports the serialized delayBetweenThrows to the RightAction base.
    /// </summary>
    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Movement and despawning happen only on the server, so clients touching the trigger
        // change nothing.
        if (Runner.IsServer) // Ensure this code only runs on the server
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player != null)
            {
                Debug.Log("Teleporting player to random spawn point");

                // Find the PlayerSpawnerController
                PlayerSpawnerController spawnerController = FindObjectOfType<PlayerSpawnerController>();
                Debug.Log("Found player spawner controller" + spawnerController);

                // Get random spawn position from PlayerSpawnerController
                Vector2 randomSpawnPosition = spawnerController.GetRandomSpawnPoint();
                Debug.Log("Got random spawn point" + randomSpawnPosition);

                // The Vector2 spawn point is widened to Vector3 here, so the target's z is always
                // 0.
                TeleportToRandomSpawnPoint(player.gameObject, randomSpawnPosition);

                // Despawning after the move makes the pickup single-use.
                Debug.Log("Despawning object" + Object);

                // Despawn teleport object
                Runner.Despawn(Object, false);
            }
        }
    }

    /// <summary>
    /// The effect at the current position has to run before the position is assigned; otherwise
    /// both effects would appear at the target.
    /// </summary>
    private void TeleportToRandomSpawnPoint(GameObject player, Vector3 targetPosition)
    {
        // Show effect at the player's current position
        ShowEffect(player.transform.position);

         // Show effect at the new player position
        ShowEffect(targetPosition);

        // Teleport player to random spawn point
        Debug.Log("Teleporting player to target position");
        player.transform.position = targetPosition;
    }


    private void ShowEffect(Vector3 position)
    {
        // Spawn the effect at the specified position
        RpcShowEffect(position);
    }

    /// <summary>
    /// Any peer may call this, but it executes on the state authority. The IsServer check below
    /// also limits spawning to the server.
    /// </summary>
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    private void RpcShowEffect(Vector3 effectPosition)
    {
        if (teleportEffect != null && Runner.IsServer)
        {
            // The effect is spawned with the local player as input authority.
            Runner.Spawn(teleportEffect, effectPosition, Quaternion.identity, Runner.LocalPlayer); // Spawn effect at specified position
        }
    }
}
