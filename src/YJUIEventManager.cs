using System;
using System.Collections.Generic;

/// <summary>
/// Click callbacks registered by the full hierarchy path of the clicked object.
/// </summary>
public class YJUIEventManager
{
    private static YJUIEventManager instance;

    public static YJUIEventManager Instance
    {
        get { return instance ?? (instance = new YJUIEventManager()); }
    }

    private Dictionary<string, KeyValuePair<Action<object>, object>> callbacks = new Dictionary<string, KeyValuePair<Action<object>, object>>();

    /// <summary>
    /// A later registration for the same path replaces the earlier one.
    /// </summary>
    public void OnClick(string path, Action<object> cb, object args)
    {
        callbacks[path] = new KeyValuePair<Action<object>, object>(cb, args);
    }

    public void HandleClick(YJUIEventSender sender)
    {
        KeyValuePair<Action<object>, object> cb;
        if (callbacks.TryGetValue(sender.FullPath, out cb) && cb.Key != null)
        {
            cb.Key(cb.Value);
        }
    }

    public void Unregister(YJUIEventSender sender)
    {
        callbacks.Remove(sender.FullPath);
    }
}
