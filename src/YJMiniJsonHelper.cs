/*
 * Converts the loosely typed objects from MiniJSON parsing, where objects are Dictionary<string,
 * object> and arrays are List<object>, into string-typed collections by calling ToString on each
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

public static class YJMiniJsonHelper
{
    public static Dictionary<string, string> ToDict_Str_Str(this object obj)
    {
        // Any other input shape throws InvalidCastException, and a null JSON value throws when
        // ToString is called on it.
        var orig = (Dictionary<string, object>)obj;
        var type2path = new Dictionary<string, string>();
        foreach (var item in orig)
        {
            type2path.Add(item.Key, item.Value.ToString());
        }
        return type2path;
    }

    public static Dictionary<string, List<string>> ToDict_Str_List_Str(this object obj)
    {
        var orig = (Dictionary<string, object>)obj;
        var type2Args = new Dictionary<string, List<string>>();
        foreach (var item in orig)
        {
            // Each value must itself be a JSON array; numbers inside become their ToString text.
            var args = (List<object>)item.Value;
            var lstArgs = new List<string>();
            foreach (var str in args)
            {
                lstArgs.Add(str.ToString());
            }

            type2Args.Add(item.Key, lstArgs);
        }

        return type2Args;
    }

    /// <summary>
    /// Despite its name, this returns a flat list, e.g. [1,"a"] becomes ["1","a"].
    /// </summary>
    public static List<string> ToDict_List_Str(this object obj)
    {
        var orig = (List<object>)obj;
        var lstArgs = new List<string>();
        foreach (var str in orig)
        {
            lstArgs.Add(str.ToString());
        }

        return lstArgs;
    }
}
