// Stand-in for ClockStone Audio Toolkit's AudioController: remembers what was played, the music track and category volumes; no sound.
using System.Collections.Generic;
using UnityEngine;

namespace ClockStone
{
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null) _instance = (T)FindObjectOfType(typeof(T));
                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<T>();
                }
                return _instance;
            }
        }
    }
}

public class AudioCategory
{
    public string Name;
    public float Volume = 1f;

    public AudioCategory(string name) { Name = name; }
}

public class AudioController : ClockStone.SingletonMonoBehaviour<AudioController>
{
    public AudioCategory[] AudioCategories = { new AudioCategory("Music"), new AudioCategory("SFX") };
    public readonly List<string> PlayedAudioIDs = new List<string>();
    public string CurrentMusic;
    bool _musicEnabled = true;

    /// <summary>
    /// This only records and logs the ID, and nothing sounds. Volume, delay, start time and pitch
    /// shift are ignored, unlike the toolkit, which plays the audio item with them.
    /// </summary>
    public static void Play(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f, float pitchShift = 0f)
    {
        Instance.PlayedAudioIDs.Add(audioID);
        Debug.Log("AudioController.Play " + audioID);
    }

    public static void PlayMusic(string audioID)
    {
        Instance.CurrentMusic = audioID;
        Debug.Log("AudioController.PlayMusic " + audioID);
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        Instance.CurrentMusic = null;
    }

    // Nothing pauses music in this stand-in.
    public static void UnpauseMusic() { }

    /// <summary>
    /// This is true only for the current music track while music is enabled. A sound started with
    /// Play never counts as playing here, whereas the toolkit checks the audio it is actually
    /// playing.
    /// </summary>
    public static bool IsPlaying(string audioID)
    {
        return Instance._musicEnabled && audioID != null && audioID == Instance.CurrentMusic;
    }

    public static bool IsMusicEnabled() { return Instance._musicEnabled; }
    public static void EnableMusic(bool enabled) { Instance._musicEnabled = enabled; }

    static AudioCategory category(string name, bool create)
    {
        var controller = Instance;
        foreach (var c in controller.AudioCategories) if (c.Name == name) return c;
        if (!create) return null;
        var added = new AudioCategory(name);
        var list = new List<AudioCategory>(controller.AudioCategories) { added };
        controller.AudioCategories = list.ToArray();
        return added;
    }

    public static float GetCategoryVolume(string name)
    {
        var c = category(name, false);
        return c == null ? 0f : c.Volume;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        category(name, true).Volume = volume;
    }
}
