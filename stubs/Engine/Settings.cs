// Part of the Unity engine stand-in: the settings file (settings.ini) that gives paths, devices and ports.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.StandIn
{
    public static class Settings
    {
        static Dictionary<string, string> values;
        static string baseDir;

        static void Load()
        {
            if (values != null) return;
            values = new Dictionary<string, string>();
            string file = Environment.GetEnvironmentVariable("GAME_SETTINGS");
            if (string.IsNullOrEmpty(file))
            {
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string f = Path.Combine(dir.FullName, "settings.ini");
                    if (File.Exists(f)) { file = f; break; }
                }
            }
            baseDir = file != null ? Path.GetDirectoryName(Path.GetFullPath(file)) : Directory.GetCurrentDirectory();
            if (file == null || !File.Exists(file)) return;
            foreach (var raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public static string Get(string key, string def = "")
        {
            Load();
            string v;
            return values.TryGetValue(key, out v) ? v : def;
        }

        public static int GetInt(string key, int def)
        {
            int v;
            return int.TryParse(Get(key), out v) ? v : def;
        }

        /// <summary>A path setting, made absolute from the settings file's folder; empty stays empty.</summary>
        public static string GetPath(string key)
        {
            string v = Get(key);
            return v == "" ? v : Path.GetFullPath(Path.Combine(baseDir, v));
        }

        public static void Set(string key, string value)
        {
            Load();
            values[key] = value;
        }
    }
}
