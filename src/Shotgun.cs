using Fusion;
using System.Collections;
using UnityEngine;

public class Shotgun : LeftAction
{
    [SerializeField]
    private float reloadTime = 4f;
    [SerializeField]
    private float delayBetweenShots = .5f;
    [SerializeField]
    private float spreadAngle = 15f; // Maximum spread angle to each side (e.g., ±15 degrees)
    [SerializeField]
    private int pelletsPerShot = 8; // Number of pellets per shot
    [SerializeField]
    private int maxNumberOfBullets = 4;
    [SerializeField]
    private NetworkPrefabRef pelletPrefab = NetworkPrefabRef.Empty;

    [SerializeField]
    private AudioClip fireSound;

    public override void Spawned()
    {
        FireShotgun();
    }

    public override int GetMaxNumberOfBullets()
    {
        return maxNumberOfBullets;
    }

    public override float GetReloadTime()
    {
        return reloadTime;
    }

    public override float GetDelayBetweenShots()
    {
        return delayBetweenShots;
    }

    public void FireShotgun()
    {
        for (int i = 0; i < pelletsPerShot; i++)
        {
            // Calculate random spread angle for each pellet
            float randomAngle = UnityEngine.Random.Range(-spreadAngle, spreadAngle);

            // Create a rotation for the pellet using the random angle
            Quaternion spreadRotation = Quaternion.Euler(0f, 0f, randomAngle) * transform.rotation;

            // Spawn the pellet with adjusted rotation
            Runner.Spawn(pelletPrefab, transform.position, spreadRotation, Object.InputAuthority);
        }

        PlayFireSound(transform.position);
        Runner.Despawn(Object);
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
        // Create a temporary GameObject
        GameObject tempAudioSource = new GameObject("TempAudioSource");
        tempAudioSource.transform.position = position;

        // Add an AudioSource component
        AudioSource audioSource = tempAudioSource.AddComponent<AudioSource>();
        audioSource.clip = clip;

        // Set AudioSource properties
        audioSource.spatialBlend = 1f; // 3D sound
        audioSource.Play();

        // A timed Destroy, so the temporary object still goes when this object is despawned first
        Destroy(tempAudioSource, 2f);
        yield break;
    }
}
