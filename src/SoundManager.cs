/*
 * Creates a throwaway AudioSource object per sound, tracking effect sources so the sound toggle
 * can mute them, and keeps one looping music source picked at random from the clips for the
 * current mode. Awake registers the instance as self, and every static helper reads it, so they
 * need that instance first. Sound and music on/off states load from PlayerPrefs, defaulting to on.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Контролирует воспроизведение всех звуков в игре
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Создает проигрыватель
    /// </summary>
    private static AudioSource MakeSource(float volume = 1f, bool music = false)
    {
        GameObject go = new GameObject("AudioSource");
        AudioSource source = go.AddComponent<AudioSource>();
        // The per-call volume scales the master volume; e.g. master 0.8 with 0.35 gives 0.28.
        source.volume = self.volume * volume;
        if (!music)
        {
            source.mute = !self.isSounds;
            // Only effect sources join the list that SetSounds walks.
            self.sources.Add(source);
        }
        else
        {
            source.mute = !self.isMusic;
        }
        return source;
    }

    /// <summary>
    /// Воспроизводит звуковой клип
    /// </summary>
    public static AudioSource Play(AudioClip clip, float volume = 1f, bool music = false)
    {
        if (clip)
        {
            AudioSource source = MakeSource(volume, music);

            source.PlayOneShot(clip);

            // The object is destroyed after the clip's length, so the returned source is usable
            // only until then.
            Destroy(source.gameObject, clip.length);
            return source;
        }
        return null;
    }

    /// <summary>
    /// Воспроизводит звуковой клип после задержки
    /// </summary>
    public static AudioSource PlayDelayed(AudioClip clip, float delay, float volume = 1f, bool music = false)
    {
        AudioSource source = MakeSource(volume, music);

        source.clip = clip;
        source.PlayDelayed(delay);
        // Lifetime covers the delay plus the clip, and clip.length is read, so a clip is required
        // here.
        Destroy(source.gameObject, clip.length + delay);
        return source;
    }

    /// <summary>
    /// Воспроизводит зацикленный звуковой клип
    /// </summary>
    public static AudioSource PlayLooped(AudioClip clip, float volume = 1f, bool destroyAtEnd = false, bool music = false)
    {
        AudioSource source = MakeSource(volume, music);

        source.clip = clip;
        source.loop = true;
        source.Play();

        // Without destroyAtEnd the looping source lives until the caller destroys it; with it, the
        // loop stops after one clip length.
        if (destroyAtEnd)
            Destroy(source.gameObject, clip.length);
        return source;
    }

    /// <summary>
    /// Воспроизводит звук нажатия на кнопку
    /// </summary>
    public static void PlayButtonSound()
    {
        Play(GameSettings.ButtonClickSound, 0.35f);
    }

	public bool playMusic;
    public bool isSounds;
    public bool isMusic;

    [Range(0f, 1f)]
    public float volume = 1f;
    [Range(0f, 1f)]
    public float musicVolume = 0.7f;

    public AudioClip[] defaultMusic;
    public AudioClip[] trialsMusic;

    /// <summary>
    /// Trials matches pick from trialsMusic, all others from defaultMusic.
    /// </summary>
    private AudioClip[] music { get { return MatchController.isBotTrials ? trialsMusic : defaultMusic; } }

    private List<AudioSource> sources = new List<AudioSource>();

    private AudioSource musicSource;

    public static SoundManager self;

    private void Awake()
    {
        self = this;
        // Anything but a stored 1 counts as off; a missing key defaults to on.
        isSounds = PlayerPrefs.GetInt("sounds", 1) == 1;
        isMusic = PlayerPrefs.GetInt("music", 1) == 1;
    }

    private void Start()
    {
        if (playMusic)
        {
            if (music.Length > 0)
            {
		        musicSource = PlayLooped(music[Random.Range(0, music.Length)], musicVolume, false, true);
            }
        }

        InvokeRepeating("ClearSources", 30f, 30f);
    }

    void ClearSources()
    {
        sources.RemoveAll(CWUtils.ObjectPredicate);
    }

    public static void SetSounds(bool state)
    {
        if (self)
        {
            self.isSounds = state;

            // Sources destroyed since the last ClearSources run can still be in the list, hence
            // the check.
            foreach (AudioSource source in self.sources)
                if (source)
                    source.mute = !self.isSounds;
        }
    }

    public static void SetMusic(bool state)
    {
        if (self)
        {
            self.isMusic = state;

            // Only the looping music from Start is toggled; music played through Play or
            // PlayDelayed keeps its mute state.
            if(self.musicSource)    
                self.musicSource.mute = !self.isMusic;
        }
    }
}
