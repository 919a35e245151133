/// <summary>
/// Announces the respawn with one of its clips at random.
/// </summary>
public class RandomRespawn : AnnouncerVoice
{
    public void PlayRespawn()
    {
        PlayRandom();
    }
}
