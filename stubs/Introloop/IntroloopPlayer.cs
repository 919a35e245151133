// Stand-in of the Introloop music player (not the real package): it only records what is loaded,
// playing or paused.
using UnityEngine;

namespace E7.Introloop
{
    public class IntroloopAudio : ScriptableObject
    {
    }

    public class IntroloopPlayer : MonoBehaviour
    {
        static IntroloopPlayer instance;

        public IntroloopAudio preloaded;
        public IntroloopAudio playing;
        public bool paused;

        // Made on first use and kept across scene loads.
        public static IntroloopPlayer Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("IntroloopPlayer");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<IntroloopPlayer>();
                }
                return instance;
            }
        }

        public void Preload(IntroloopAudio audio) => preloaded = audio;

        public void Play(IntroloopAudio audio)
        {
            playing = audio;
            paused = false;
        }

        public void Pause() => paused = true;
    }
}
