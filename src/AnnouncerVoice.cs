using UnityEngine;

/// <summary>
/// An announcer call: plays one of its clips through the AudioSource beside it.
/// </summary>
public class AnnouncerVoice : MonoBehaviour
{
    public AudioClip[] clips;

    public bool isPlaying
    {
        get { return GetComponent<AudioSource>().isPlaying; }
    }

    protected void PlayClip(AudioClip clip)
    {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = clip;
        source.Play();
    }

    protected void PlayRandom()
    {
        PlayClip(clips[Random.Range(0, clips.Length)]);
    }
}
