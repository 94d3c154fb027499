/*
 * Registers itself with GlobalManagers. When the game starts on the server, it spawns the chosen
 * avatar of each still-active player with that player's input authority, handing out spawn points
 * in turn.
 */
using System.Linq;
using Fusion;
using UnityEngine;

/// <summary>
/// Spawns each player's chosen avatar when the game starts, and picks spawn points.
/// </summary>
public class PlayerSpawnerController : SimulationBehaviour
{
    [SerializeField] private GameManager gameManager;
    [SerializeField] private Transform[] spawnPoints;

    private void Awake()
    {
        if (GlobalManagers.Instance != null)
        {
            GlobalManagers.Instance.PlayerSpawnerController = this;
        }
    }

    public void OnGameStarted()
    {
        // Spawning is left to the server, so clients return at once.
        if (!Runner.IsServer)
        {
            return;
        }

        int index = 0;
        foreach (var playerAvatar in gameManager.playerUseAvatar.Where(entry => Runner.ActivePlayers.Contains(entry.Key)))
        {
            // Points are used in turn and wrap around: with 3 points, the fourth player gets the
            // first point again.
            var spawnPoint = spawnPoints[index++ % spawnPoints.Length].position;
            var playerObject = Runner.Spawn(playerAvatar.Value, spawnPoint, Quaternion.identity, playerAvatar.Key);
            Runner.SetPlayerObject(playerAvatar.Key, playerObject);
        }
    }

    public Vector2 GetRandomSpawnPoint()
    {
        return spawnPoints[Random.Range(0, spawnPoints.Length)].position;
    }
}
