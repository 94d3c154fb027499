using System.Collections;
using UnityEngine;

/// <summary>
/// Plays one chosen clip from bgmClips after a short delay.
/// </summary>
public class BGMManager : MonoBehaviour
{
    public AudioSource audioSource; // Reference to the AudioSource component
    public AudioClip[] bgmClips; // Array to hold different BGM tracks
    public int bgmIndex; // Index of the BGM track to play

    public float waitSecond = 1f;

    void Start()
    {
        Debug.Log("BGMManager Start called");
        StartCoroutine(PlayBGM(bgmIndex));
    }

    public IEnumerator PlayBGM(int index)
    {
        Debug.Log("PlayBGM called with index: " + index);

        // An out-of-range index leaves the AudioSource silent.
        if (index < 0 || index >= bgmClips.Length)
        {
            Debug.LogWarning("Invalid BGM index: " + index);
            yield break; // Exit the function if index is out of range
        }

        // WaitForSeconds uses scaled time, so Time.timeScale = 0 holds the music back.
        yield return new WaitForSeconds(waitSecond);

        Debug.Log("WaitForSeconds finished");
        audioSource.clip = bgmClips[index];
        audioSource.Play();

        Debug.Log("BGM started: " + bgmClips[index].name); // Log when BGM starts playing
    }
}
