using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs callbacks after a delay in game time, on the main thread. Lives on its own object, kept across scene
/// loads.
/// </summary>
public class YJScheduleManager : YJManager
{
    private static YJScheduleManager instance;

    public static YJScheduleManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateResident<YJScheduleManager>("_YJScheduleManager");
            }
            return instance;
        }
    }

    public void RunAfterTime(float seconds, Action<object> callback, object args = null)
    {
        StartCoroutine(Run(seconds, callback, args));
    }

    private IEnumerator Run(float seconds, Action<object> callback, object args)
    {
        yield return new WaitForSeconds(seconds);
        callback(args);
    }
}
