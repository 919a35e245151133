/// <summary>
/// Announces the wreck with one of its clips at random.
/// </summary>
public class RandomRekt : AnnouncerVoice
{
    public void PlayRekt()
    {
        PlayRandom();
    }
}
