using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class ShotgunPellet : NetworkBehaviour {
    [SerializeField]
    private int dmg = 5;
    [SerializeField]
    private int dmgOffset = 2;
    [SerializeField]
    private float moveSpeed = 20f;
    [SerializeField]
    private float lifeTimeAmount = 0.8f;
    [SerializeField]
    private float knockbackForce = 10f;
    [SerializeField]
    private NetworkPrefabRef bulletHitPlayerVFX = NetworkPrefabRef.Empty;
    [SerializeField]
    private NetworkPrefabRef bulletHitGroundVFX = NetworkPrefabRef.Empty;

    [Networked]
    private NetworkBool didHitSomething { get; set; } = false;
    [Networked]
    private TickTimer lifeTimeTimer { get; set; }
    [SerializeField]
    private LayerMask playerLayerMask;
    [SerializeField]
    private LayerMask groundLayerMask;

    private Collider coll;
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    public override void Spawned()
    {
        this.coll = base.GetComponent<Collider>();
        this.lifeTimeTimer = TickTimer.CreateFromSeconds(base.Runner, lifeTimeAmount);
    }

    public override void FixedUpdateNetwork()
    {
        if (!(bool)this.didHitSomething)
        {
            this.CheckIfHitGround();
            this.CheckIfWeHitAPlayer();
        }
        if (!this.lifeTimeTimer.ExpiredOrNotRunning(base.Runner) && !(bool)this.didHitSomething)
        {
            base.transform.Translate(base.transform.right * this.moveSpeed * base.Runner.DeltaTime, Space.World);
        }
        if (this.lifeTimeTimer.Expired(base.Runner) || (bool)this.didHitSomething)
        {
            this.lifeTimeTimer = TickTimer.None;
            base.Runner.Despawn(base.Object);
        }
        base.transform.position = new Vector2(base.transform.position.x, base.transform.position.y);
    }

    private void CheckIfHitGround()
    {
        Collider[] hitColliders = new Collider[10];
        Quaternion rotation = Quaternion.identity;

        var physicsScene = base.Runner.GetPhysicsScene();
        int count = physicsScene.OverlapBox(base.transform.position, coll.bounds.size, hitColliders, rotation, groundLayerMask);
        if (count > 0)
        {
            didHitSomething = true;
            CreateHitGroundVFX(this.transform.position);
        }
    }

    private void CheckIfWeHitAPlayer()
    {
        base.Runner.LagCompensation.OverlapBox(base.transform.position, coll.bounds.size, Quaternion.identity, base.Object.InputAuthority, hits, playerLayerMask);
        if (hits.Count > 0)
        {
            foreach (LagCompensatedHit hit in hits)
            {
                if (hit.Hitbox != null)
                {
                    PlayerController player = hit.Hitbox.GetComponentInParent<PlayerController>();
                    if (player.Object.InputAuthority.PlayerId != base.Object.InputAuthority.PlayerId && player.PlayerIsAlive)
                    {
                        if (base.Runner.IsServer)
                        {
                            int damage = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(damage);
                            ApplyKnockback(player, this.transform.position);
                            // Explosion (when hitting the player)
                            CreateExplosionVFX(this.transform.position);
                        }
                        didHitSomething = true;
                        break;
                    }
                }
            }
        }
    }

    private void ApplyKnockback(PlayerController player, Vector3 hitPosition)
    {
        Vector3 knockbackDirection = (player.transform.position - hitPosition).normalized;
        player.GetComponent<Rigidbody>().AddForce(knockbackDirection * knockbackForce, ForceMode.Impulse);
    }

    private void CreateExplosionVFX(Vector3 position)
    {
        // Only run on the server
        if (base.Runner.IsServer)
        {
            var temp = base.Runner.Spawn(bulletHitPlayerVFX, position, Quaternion.identity, base.Object.InputAuthority);
            temp.gameObject.transform.SetParent(null);
        }
    }

    private void CreateHitGroundVFX(Vector3 position)
    {
        // Only run on the server
        if (base.Runner.IsServer)
        {
            var temp = base.Runner.Spawn(bulletHitGroundVFX, position, Quaternion.identity, base.Object.InputAuthority);
            temp.gameObject.transform.SetParent(null);
        }
    }
}
