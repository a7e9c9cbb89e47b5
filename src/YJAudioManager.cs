using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays clips from Resources by path (the extension is stripped). Lives on its own object, kept across scene
/// loads.
/// </summary>
public class YJAudioManager : YJManager
{
    private static YJAudioManager instance;

    public static YJAudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateResident<YJAudioManager>("_YJAudioManager");
            }
            return instance;
        }
    }

    private Dictionary<string, List<AudioSource>> sources = new Dictionary<string, List<AudioSource>>();

    private AudioClip LoadClip(string path)
    {
        AudioClip clip = Resources.Load(YJPathHelper.StripExt(path), typeof(AudioClip)) as AudioClip;
        if (clip == null)
        {
            Debug.LogError("no audio clip:" + path);
        }
        return clip;
    }

    /// <summary>
    /// Plays the clip once; at most maxCount copies of one clip play at the same time, further calls are
    /// dropped.
    /// </summary>
    public void PlayOnce(string path, int maxCount)
    {
        AudioClip clip = LoadClip(path);
        if (clip == null)
        {
            return;
        }

        List<AudioSource> list;
        if (!sources.TryGetValue(path, out list))
        {
            list = new List<AudioSource>();
            sources.Add(path, list);
        }

        AudioSource idle = null;
        int playing = 0;
        foreach (var source in list)
        {
            if (source.isPlaying)
            {
                playing++;
            }
            else if (idle == null)
            {
                idle = source;
            }
        }
        if (playing >= maxCount)
        {
            return;
        }
        if (idle == null)
        {
            idle = gameObject.AddComponent<AudioSource>();
            list.Add(idle);
        }
        idle.clip = clip;
        idle.loop = false;
        idle.Play();
    }

    /// <summary>
    /// Loops the clip on the parent's object, so it stops when that object is destroyed.
    /// </summary>
    public void PlayLoop(string path, Transform parent)
    {
        AudioClip clip = LoadClip(path);
        if (clip == null)
        {
            return;
        }

        AudioSource source = parent.gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = true;
        source.Play();
    }
}
