using UnityEngine;
using Fusion;

public class PlayerSpawner : SimulationBehaviour, IPlayerJoined
{
    public NetworkPrefabRef playerNetworkPrefab = NetworkPrefabRef.Empty;

    private Inventory inventory;
    void Start()
    {
        inventory = FindObjectOfType<Inventory> ();
    }
    
    // Called by NetworkRunner once a player joined. Each peer spawns only its own avatar, with its own selection.
    public void PlayerJoined(PlayerRef player)
    {
        if (Runner.LocalPlayer == player)
        {
            Runner.Spawn(inventory.selectedCharacter, Vector3.zero, Quaternion.identity, player);
        }
    }
}
