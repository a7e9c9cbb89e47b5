using UnityEngine;

public class YJLogManager
{
    private static YJLogManager instance;

    public static YJLogManager Instance
    {
        get { return instance ?? (instance = new YJLogManager()); }
    }

    /// <summary>
    /// Logs the message in the given rich-text colour, e.g. "red".
    /// </summary>
    public void LogDebug(string msg, string color)
    {
        Debug.Log(string.Format("<color={0}>{1}</color>", color, msg));
    }
}
