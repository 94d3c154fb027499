using Fusion;
using System.Collections.Generic;
using UnityEngine;

public partial class OraOraFist : NetworkBehaviour {
    [SerializeField]
    private int dmg = 3;
    [SerializeField]
    private int dmgOffset = 2;
    [SerializeField]
    private float moveSpeed = 30f;
    [SerializeField]
    private NetworkPrefabRef fistHitPlayerVFX = NetworkPrefabRef.Empty;

    private Collider coll;
    private Vector3 direction;
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    [Networked]
    private NetworkBool didHitSomething { get; set; } = false;
    [Networked]
    private TickTimer lifeTimeTimer { get; set; }
    [SerializeField]
    private LayerMask playerLayerMask;

    public override void Spawned()
    {
        this.coll = base.GetComponent<Collider>();
        this.lifeTimeTimer = TickTimer.CreateFromSeconds(base.Runner, 0.5f);
    }

    public void SetDirection(Vector3 dir)
    {
        direction = dir.normalized;
    }

    public override void FixedUpdateNetwork()
    {
        if (!(bool)this.didHitSomething)
        {
            this.CheckIfWeHitAPlayer();
        }
        if (!this.lifeTimeTimer.ExpiredOrNotRunning(base.Runner) && !(bool)this.didHitSomething)
        {
            base.transform.Translate(direction * this.moveSpeed * base.Runner.DeltaTime, Space.World);
        }
        if (this.lifeTimeTimer.Expired(base.Runner) || (bool)this.didHitSomething)
        {
            this.lifeTimeTimer = TickTimer.None;
            base.Runner.Despawn(base.Object);
        }
        base.transform.position = new Vector2(base.transform.position.x, base.transform.position.y);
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
                            CreateHitVFX(this.transform.position);
                        }
                        didHitSomething = true;
                        break;
                    }
                }
            }
        }
    }

    private void CreateHitVFX(Vector3 position)
    {
        if (base.Runner.IsServer)
        {
            var temp = base.Runner.Spawn(fistHitPlayerVFX, position, Quaternion.identity, base.Object.InputAuthority);
            temp.gameObject.transform.SetParent(null);
        }
    }
}
