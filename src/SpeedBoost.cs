using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fusion;

public class SpeedBoost : RightAction
{
    [SerializeField] private float speedMultiplier = 1.5f;
    [SerializeField] private float duration = 30.0f;
    [SerializeField]
    private float delayBetweenThrows = 60.0f;
    [SerializeField] private AudioClip boostSound;

    /// <summary>
    /// Getting the delay between throwing
    /// </summary>
    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    /// <summary>
    /// Calls when object touches another player using player
    /// controllers speed boost. Despawns object and calls sounds
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (Runner.IsServer)
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player != null)
            {

                player.Rpc_ApplySpeedBoost(speedMultiplier, duration);
                PlayBoostSound(transform.position);
                Runner.Despawn(Object);
            }
        }
    }

    /// <summary>
    /// Plays the sound on all the local clients
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcPlayBoostSound(Vector3 position)
    {
        if (boostSound != null)
        {
            StartCoroutine(PlaySoundAtPosition(boostSound, position));
        }
    }

    /// <summary>
    /// Calls the rpc to play the sound so that all clients should hear it
    /// </summary>
    private void PlayBoostSound(Vector3 position)
    {
        RpcPlayBoostSound(position);
    }

    /// <summary>
    /// Coroutine that creates a temp audio object and destroys it so it plays the audio
    /// where the sound was called from
    /// </summary>
    private IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {
        // Create a temporary AudioSource game object
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;

        // Add AudioSource component to the temp game object and configure it
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.spatialBlend = 1.0f; // 3D sound (adjust based on your game)

        // Play the sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, clip.length);
        yield break;
    }
}
