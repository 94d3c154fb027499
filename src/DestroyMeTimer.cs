/*
 * Despawns its networked object despawnTime seconds after spawning, using a networked tick timer
 * set in Spawned and checked each network tick.
 */
using UnityEngine;
using Fusion;

public class DestroyMeTimer : NetworkBehaviour {
    [SerializeField]
    private float despawnTime = 5f;
    
    [Networked]
    TickTimer despawnTimer { get; set; }

    public override void Spawned()
    {
        despawnTimer = TickTimer.CreateFromSeconds(Runner, despawnTime);
    }

    public override void FixedUpdateNetwork()
    {
        if (despawnTimer.Expired(Runner))
        {
            Runner.Despawn(Object);
        }
    }
}
