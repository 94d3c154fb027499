using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class FloatingBlock : RightAction
{
    [SerializeField]
    float lifeTimeAmount = 10f;
    [SerializeField]
    float delayBetweenThrows = 2f;

    [Networked]
    TickTimer lifeTimeTimer { get; set; }

    [SerializeField]
    AudioClip fireSound;

    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    public override void Spawned()
    {
        transform.position = new Vector2(transform.position.x, transform.position.y + 2);

        lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);

        PlayFireSound(transform.position);
    }

    public override void FixedUpdateNetwork()
    {
        if (lifeTimeTimer.Expired(Runner))
        {
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object);
        }

        transform.position = new Vector2(transform.position.x, transform.position.y);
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

    IEnumerator PlaySoundAtPosition(AudioClip clip, Vector3 position)
    {

        // Create a temporary AudioSource GameObject
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;

        // Add an AudioSource component to the GameObject
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;

        // Assign the audio clip and start playing
        audioSource.spatialBlend = 1f; // 3D sound
        audioSource.Play();

        // Destroy the GameObject after the clip is finished
        yield return new WaitForSeconds(clip.length);
        Destroy(tempAudioSource);
    }
}
