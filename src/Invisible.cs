/*
 * A networked power that, on the server, makes a player invisible for the serialized duration when
 * that player's collider enters its trigger, then despawns itself.
 */
using Fusion;

using UnityEngine;

public class Invisible : RightAction
{
    [SerializeField]
    private float duration = 5f;
    [SerializeField]
    private float delayBetweenThrows = 20f;

    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Clients ignore the trigger, so invisibility and despawn happen once.
        if (Runner.IsServer)
        {
            PlayerController currentPlayer = other.GetComponent<PlayerController>();

            Debug.Log($"OnTriggerEnter({other.gameObject.name}).");

            // Invoke power
            if (currentPlayer != null)
            {
                currentPlayer.BecomeInvisible(currentPlayer, duration);
                Runner.Despawn(Object);
            }
        }
    }
}
