/// <summary>
/// Announces the cheat penalty with one of its clips at random.
/// </summary>
public class RandomCheat : AnnouncerVoice
{
    public void PlayCheat()
    {
        PlayRandom();
    }
}
