/*
 * A networked healing pickup: on the server, when a collider with a PlayerHealthController enters
 * its trigger, that player's health is changed through the reduce RPC by the negated heal amount,
 * a heal sound is sent to all peers and the pickup despawns.
 */
using System.Collections;
using System.Collections.Generic;

using Fusion;

using UnityEngine;

public class Recovery : RightAction
{
    [SerializeField]
    private int healthAmount = 50;
    [SerializeField]
    private float delayBetweenThrows = 60f;
    [SerializeField]
    private AudioClip healSound;

    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (Runner.IsServer)
        {
            PlayerHealthController currentPlayer = other.GetComponent<PlayerHealthController>();

            // Invoke power
            if (currentPlayer != null)
            {
                // Passing the negated amount through the reduce RPC raises health: with 50, the
                // reduction is -50.
                currentPlayer.Rpc_ReducePlayerHealth(-healthAmount);
                // The sound RPC is sent before Despawn, and only from the server, since this
                // branch runs only there.
                PlayFireSound(transform.position);
                Runner.Despawn(Object);
            }
        }

    }

    /// <summary>
    /// Runs on every peer, each of which plays the clip once as a 3D sound at the given position.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    void RpcPlayFireSound(Vector3 position)
    {
        if (healSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(healSound, position));
        }
    }

    private void PlayFireSound(Vector3 position)
    {

        RpcPlayFireSound(position);
    }

    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary GameObject with an AudioSource component
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();

        audioSource.clip = clip;
        audioSource.spatialBlend = 1; // Full 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;
    }
}
