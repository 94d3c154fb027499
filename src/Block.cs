using Fusion;
using System.Collections;
using UnityEngine;

public class Block : RightAction
{
    [SerializeField]
    private float lifeTimeAmount = 30f;
    [SerializeField]
    private float delayBetweenThrows = 8f;
    [SerializeField]
    private AudioClip fireSound;

    [Networked] 
    private TickTimer lifeTimeTimer {get; set; } = TickTimer.None;

    private Rigidbody rb;

    public void SetThrowParameters(Vector2 direction, float force)
    {
        rb.velocity = direction * force;
    }

    public override float GetDelayBetweenThrows()
    {
        return delayBetweenThrows;
    }

    public override void Spawned()
    {
        rb = GetComponent<Rigidbody>();

        if (Runner.TryGetInputForPlayer(Object.InputAuthority, out PlayerData input))
        {
            Vector2 directionToMouse = (input.MousePosition - new Vector2(transform.position.x, transform.position.y)).normalized;

            // Calculate the distance to the mouse position
            float distanceToMouse = Vector2.Distance(input.MousePosition, transform.position);

            // Define the minimum and maximum force
            float minForce = 5f;
            float maxForce = 20f;

            // Define the maximum distance to mouse for scaling the force
            float maxDistance = 10f; // This can be adjusted based on your scene scale

            // Scale the force based on the distance to the mouse
            float force = Mathf.Lerp(minForce, maxForce, Mathf.Clamp01(distanceToMouse / maxDistance));
            lifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTimeAmount);
            SetThrowParameters(directionToMouse, force);
        }

        PlayFireSound(transform.position);
    }

    public override void FixedUpdateNetwork()
    {
        if (lifeTimeTimer.Expired(Runner)) 
        { 
            lifeTimeTimer = TickTimer.None;
            Runner.Despawn(Object); 
        }
        transform.position = new Vector2(transform.position.x, transform.position.y); // Keep the block at the same Z position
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
        // Create a temporary GameObject to play the sound
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();

        audioSource.clip = clip;
        audioSource.spatialBlend = 1f; // Make it a 3D sound
        audioSource.Play();

        // Wait for the duration of the clip
        yield return new WaitForSeconds(clip.length);

        // Destroy the temporary GameObject
        Destroy(tempAudioSource);
    }
}
