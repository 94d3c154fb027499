/*
 * A one-shot action: on spawn, the host fires one fist projectile toward the owner's mouse
 * position from a jittered point. The action then broadcasts the punch sound and despawns itself
 * within the same call. The object never outlives Spawned, and the spawned fist carries the
 * attack.
 */
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class OraOra : LeftAction
{
    [SerializeField] private float reloadTime = 4f;
    [SerializeField] private float delayBetweenShots = 0.04f;
    [SerializeField] private int maxNumberOfBullets = 25;
    [SerializeField] private NetworkPrefabRef oraoraFistPrefab = NetworkPrefabRef.Empty; 

    [SerializeField] private AudioClip fireSound;

    public override void Spawned()
    {
        FireOraOra();
    }

    public override int GetMaxNumberOfBullets() => maxNumberOfBullets;
    public override float GetReloadTime() => reloadTime;
    public override float GetDelayBetweenShots() => delayBetweenShots;

    private void FireOraOra()
    {
        FirePunches();
        PlayFireSound(transform.position);
        // The despawn comes after firing and after the sound request, so both use this object's
        // position before it goes.
        Runner.Despawn(Object, false);
    }

    private void FirePunches()
    {
        PlayerData input;
        // If no input for the owner is available, no fist is spawned, but the sound and despawn
        // still happen.
        if (Runner.TryGetInputForPlayer<PlayerData>(Object.InputAuthority, out input))
        {
            if (Runner.IsServer)
            {
                // Aim is taken in the XY plane. For example, with the object at the origin and the
                // mouse at (3, 4), the direction is (0.6, 0.8).
                Vector2 direction = (input.MousePosition - new Vector2(transform.position.x, transform.position.y)).normalized;
                // The local offset puts the fist half a unit back along local X, up to half a unit
                // up or down on Y and up to 0.3 on Z. TransformDirection rotates it by the
                // object's rotation before it is added.
                Vector3 spawnPosOffset = new Vector3(-0.5f, Random.Range(-0.5f, 0.5f), Random.Range(-0.3f, 0.3f));
                Vector3 spawnPos = transform.position + transform.TransformDirection(spawnPosOffset);

                // LookRotation points the fist's forward axis along the aim. SetDirection then
                // passes the same vector, with z set to zero.
                OraOraFist fist = Runner.Spawn(oraoraFistPrefab, spawnPos, Quaternion.LookRotation(new Vector3(direction.x, direction.y, 0)), Object.InputAuthority).GetComponent<OraOraFist>();
                fist.SetDirection(new Vector3(direction.x, direction.y, 0));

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
