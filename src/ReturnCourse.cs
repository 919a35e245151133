/// <summary>
/// Calls a racer back to the course, unless the call is still playing.
/// </summary>
public class ReturnCourse : AnnouncerVoice
{
    public void addLock()
    {
        if (!isPlaying)
        {
            PlayRandom();
        }
    }
}
