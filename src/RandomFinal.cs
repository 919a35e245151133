/// <summary>
/// Announces the final lap with one of its clips at random.
/// </summary>
public class RandomFinal : AnnouncerVoice
{
    public void PlayFinalLap()
    {
        PlayRandom();
    }
}
