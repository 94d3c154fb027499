/*
 * A short-lived melee hitbox that stays where it spawns and deals one randomized hit to the first
 * living enemy player it overlaps. Spawned tilts it to a random X angle, starts the lifetime timer
 * and has the host broadcast the swing sound. A player hit only stops further checks, and the
 * object lingers until the timer expires. Lag-compensated hits that have no hitbox make the host
 * despawn the networked objects on the bullet layer that overlap the sword.
 */
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class NormalSword : LeftAction
{
    [SerializeField] private int dmg = 30;
    [SerializeField] private int dmgOffset = 15;
    [SerializeField] private float lifeTimeAmount = 0.4f;
    [SerializeField] private int maxNumberOfBullets = 3;
    [SerializeField] private float reloadTime = 4f;
    [SerializeField] private float delayBetweenShots = 0.2f;
    [SerializeField] private LayerMask playerLayerMask;
    [SerializeField] private LayerMask bulletLayerMask;

    [Networked] private NetworkBool didHitSomething { get; set; } = false;
    [Networked] private TickTimer lifeTimeTimer { get; set; }
    private Collider coll;
    private List<LagCompensatedHit> hits = new List<LagCompensatedHit>();

    [SerializeField] private AudioClip fireSound;

    public override void Spawned()
    {
        coll = GetComponent<Collider>();
        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

        // The angle is drawn locally on each peer, between 0 and 180 degrees, and the current Y
        // and Z rotation is kept.
        var rndX = Random.Range(0f, 180);
        Vector3 rotation = new Vector3(rndX, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
        transform.rotation = Quaternion.Euler(rotation);

        PlayFireSound(transform.position);
    }

    public override int GetMaxNumberOfBullets() => maxNumberOfBullets;
    public override float GetReloadTime() => reloadTime;
    public override float GetDelayBetweenShots() => delayBetweenShots;

    public override void FixedUpdateNetwork()
    {
        if (!didHitSomething)
        {
            // After the first hit the flag stops any more checks, so one swing damages at most one
            // player.
            CheckIfWeHitAPlayer();
        }

        // Only expiry despawns the sword. A hit does not end it early.
        if(lifeTimeTimer.Expired(Runner))
        {
            lifeTimeTimer = TickTimer.None; // Stop Timer 
            Runner.Despawn(Object, false);
        }

        // Extra code to lock to 2d space so nothing gets messed up with rigid orbit 
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    private void CheckIfWeHitAPlayer()
    {
        Runner.LagCompensation.OverlapBox(transform.position, coll.bounds.size, Quaternion.identity, Object.InputAuthority, hits, playerLayerMask);
        if (hits.Count > 0)
        {
            foreach(LagCompensatedHit target in hits)
            {
                if(target.Hitbox != null)
                {
                    PlayerController player = target.Hitbox.GetComponentInParent<PlayerController>();
                    if(player.Object.InputAuthority.PlayerId == Object.InputAuthority.PlayerId || player.PlayerIsAlive == false)
                    {
                        // Don't hit the player who swung it
                        // Or a player who is not alive 
                        continue; // lets keep going incase theres more 
                    }
                    else
                    {
                        if (Runner.IsServer)
                        {
                            // The integer Random.Range excludes its maximum, so 30 with an offset
                            // of 15 gives damage from 15 to 44.
                            int newDmg = dmg + UnityEngine.Random.Range(-dmgOffset, dmgOffset);
                            player.GetComponent<PlayerHealthController>().Rpc_ReducePlayerHealth(newDmg);
                        }

                        didHitSomething = true;
                        return;
                    }
                }
                else
                {
                    // Destroy Bullets
                    Collider[] hitColliders = Physics.OverlapBox(transform.position, coll.bounds.size, Quaternion.identity, bulletLayerMask);
                    for (int i = 0; i < hitColliders.Length; i++)
                    {
                        NetworkObject bullet = hitColliders[i].GetComponent<NetworkObject>();
                        // Clients find the same colliders, but only the host despawns networked
                        // objects.
                        if (!Runner.IsServer)
                            continue;

                        Runner.Despawn(bullet);
                    }
                }
            }
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayFireSound(Vector3 position)
    {
        if (fireSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(fireSound, position));
        }
    }
    

    private void PlayFireSound(Vector3 position)
    {
        // Only the host sends it to all, so each peer plays the sound once
        if (Runner.IsServer)
        {
            RpcPlayFireSound(position);
        }
    }

    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.spatialBlend = 1f;
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;
    }
}
