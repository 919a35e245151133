/// <summary>
/// Announces the wrong way with one of its clips at random.
/// </summary>
public class RandomWrong : AnnouncerVoice
{
    public void PlayWrongWay()
    {
        PlayRandom();
    }
}
