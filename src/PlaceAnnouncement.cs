/// <summary>
/// Announces a finishing place: clips[0] for 1st, clips[1] for 2nd and so on.
/// </summary>
public class PlaceAnnouncement : AnnouncerVoice
{
    public void PlayPlacement(int place)
    {
        PlayClip(clips[place - 1]);
    }
}
