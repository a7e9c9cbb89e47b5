/*
 * Builds and splits slash-separated paths for the Transform hierarchy and for file names.
 * GetFullPath produces the path string that YJPanel and YJUIEventSender use to match click
 * callbacks to senders, and the string helpers take apart or join such paths.
 */
using System;
using UnityEngine;

public static class YJPathHelper
{
    public const string DIR_SEP = "/";
    public const int DIR_SEP_LEN = 1;

    public static string GetFullPath(Transform tr)
    {
        string path = string.Empty;
        for (Transform tmpTr = tr; tmpTr != null; tmpTr = tmpTr.parent)
        {
            // Walks up to the root, prepending each name, e.g. root > a > b gives "/root/a/b"; a
            // null transform gives an empty string.
            path = DIR_SEP + tmpTr.name + path;
        }

        return path;
    }
    
    // find component by specific name.
    public static Transform FindChild(Transform parent, string name)
    {
        // Includes inactive objects and the parent itself, and returns the first name match in the
        // order Unity lists them, even when the name repeats deeper down.
        Transform[] transforms = parent.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in transforms)
        {
            if (t.name == name)
            {
                return t;
            }
        }
        return null;
    }

    /// get child name from path.
    /// /root/a/b -> b
    public static string GetChildName(string path)
    {
        if (path == null) return string.Empty;

        var last = path.LastIndexOf(DIR_SEP, StringComparison.Ordinal);
        if (last < 0)
        {
            return path;
        }

        // A path ending in a slash returns an empty string, e.g. "/root/a/" gives "".
        return path.Substring(last + 1);
    }
    
    /// strip filename extension. /root/a/b.json => /root/a/b
    /// 
    public static string StripExt(string prefabPath)
    {
        // Only the last dot is cut, e.g. "b.prefab.json" gives "b.prefab".
        var last = prefabPath.LastIndexOf(".", StringComparison.Ordinal);

        if (last < 0)
        {
            return prefabPath;
        }

        return prefabPath.Substring(0, last);
    }
    
    // join paths by "/"
    public static string JoinPath(params string[] paths)
    {
        if (paths == null || paths.Length <= 0)
        {
            return string.Empty;
        }

        if (paths.Length == 1)
        {
            return paths[0];
        }

        // Separators are not trimmed, so ("a/", "b") gives "a//b".
        return string.Join(DIR_SEP, paths);
    }
}
