/*
 * Static helpers play the game's sound clips from Sounds through YJAudioManager, most of them
 * one-shot with the same second argument, 3. Two loops, the background music and the seconds
 * sound, each play on a GameObject held in a static field, and stopping a loop destroys that
 * object. StopBg also stops the seconds loop, and the pass and fail sounds stop one or both loops
 * before their own clip. PlayEnCh plays a letter clip and ignores further calls for 1.5 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager
{
    //播放循环场景音乐
    private static GameObject loopGo;
    /// <summary>
    /// Holder for the seconds loop; not null while that loop plays.
    /// </summary>
    private static GameObject secondsGo;
    /// <summary>
    /// True during the 1.5-second window after PlayEnCh starts a clip.
    /// </summary>
    private static bool soundPlayed;

    public static void PlayButtonClick()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0001.wav"), 3);
    }
    public static void PlaySpaceSound()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0002.mp3"), 3);
    }

    public static void PlayStartLevelSound()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0003.ogg"), 3);
        // Also starts the background music, which begins 3 seconds later.
        PlayBg();
    }
    public static void PlayReconitionSound()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0004.mp3"), 3);
    }
    public static void PlayReconitionRightSound()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0005.wav"), 3);
    }
    public static void PlayReconitionWrongSound()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0006.wav"), 3);
    }
    public static void PlayAddScoreSound()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0007.mp3"), 3);
    }
    public static void PlayInSpace()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0008.mp3"), 3);
    }
    public static void PlayExercisePass()
    {
        // Stops only the seconds loop; the background music keeps playing.
        StopSeconds();
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0010.mp3"), 3);
    }
    public static void PlayExerciseFailed()
    {
        StopSeconds();
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0009.mp3"), 3);
    }
    public static void PlayLevelPass()
    {
        // StopBg stops both the background and the seconds loop.
        StopBg();
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0012.mp3"), 3);
    }
    public static void PlayLevelFailed()
    {
        StopBg();
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0011.ogg"), 3);
    }
    /// <summary>
    /// The loop starts 3 seconds later on its own holder. A loop already playing or queued is kept,
    /// and if StopBg runs before then, the callback finds another holder or none and plays nothing.
    /// </summary>
    public static void PlayBg()
    {
        if (loopGo != null)
        {
            return;
        }
        loopGo = new GameObject();
        GameObject holder = loopGo;
        YJScheduleManager.Instance.RunAfterTime(3.0f, delegate (object o)
        {
            if (loopGo == null || loopGo != holder)
            {
                return;
            }
            YJAudioManager.Instance.PlayLoop(string.Format("Sounds/{0}", "m0015.mp3"), loopGo.transform);
        });
    }
    public static void StopBg()
    {
        StopSeconds();
        if (loopGo == null)
        {
            return;
        }
        // Destroying the holder is what stops the loop; clearing the field lets the next PlayBg
        // create a new one.
        UnityEngine.Object.Destroy(loopGo);
        loopGo = null;
    }
    public static void PlaySeconds()
    {
        // Only one seconds loop plays at a time; repeat calls do nothing until StopSeconds runs.
        if (secondsGo != null)
        {
            return;
        }
        if (secondsGo == null)
        {
            secondsGo = new GameObject();
        }
        YJAudioManager.Instance.PlayLoop(string.Format("Sounds/{0}", "m0017.mp3"), secondsGo.transform);
    }
    public static void StopSeconds()
    {
        if (secondsGo == null)
        {
            return;
        }
        UnityEngine.Object.Destroy(secondsGo);
        secondsGo = null;
    }
    public static void PlayLevelButtonPass()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0013.wav"), 3);
    }
    public static void PlayLevelButtonUnlock()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0014.mp3"), 3);
    }
    public static void PlayShowPanel()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0018.mp3"), 3);
    }
    public static void PlayAlreadyTake()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0016.wav"), 3);
    }
    public static void PlayUnlock()
    {
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}", "m0019.wav"), 3);
    }

    /// <summary>
    /// The clip path is Sounds/Letter/&lt;id&gt;.mp3. For example, calls at 0 s and 1 s play only
    /// the first clip, and a call at 1.6 s plays again.
    /// </summary>
    public static void PlayEnCh(string id)
    {
        if (soundPlayed)
        {
            return;
        }
        // The flag is set before the reset is scheduled, so calls inside the window are dropped,
        // not queued.
        soundPlayed = true;
        YJScheduleManager.Instance.RunAfterTime(1.5f, delegate (object o)
        {
            soundPlayed = false;
        });
        YJAudioManager.Instance.PlayOnce(string.Format("Sounds/Letter/{0}.mp3", id), 3);
    }
}
