// Stand-in for Unity's audio (clips and sources hold their settings; nothing sounds), written from the game's calls.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool mute, loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip;
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() => isPlaying = false;
    }
}
