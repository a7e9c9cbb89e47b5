// The host's part: what the scene files would hold. Each scene's objects with their inspector values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

public static class Scenes
{
    public static readonly string[] Programs = { "draw", "letters" };

    public static string First(string program) { return "boot"; }

    public static void Register(string program)
    {
        Engine.RegisterScene("boot", () => Make<GotoScene>("GotoScene", g => g.sceneName = "loading"));
        Engine.RegisterScene("loading", BuildLoading);
        Engine.RegisterScene("game", () => BuildGame(program == "letters"));
    }

    /// <summary>The loading screen and the objects that live on across scenes.</summary>
    static void BuildLoading()
    {
        Instantiate("UI/Panels/LoadingPanel", "LoadingPanel").AddComponent<YJResidentObject>();
        string server = "http://127.0.0.1:";
        Make<YQMessageReceiver>("YQMessageReceiver", r =>
        {
            r.hostUrl = server + Settings.GetInt("licencePort", 18081) + "/";
            r.hostUrlVideo = server + Settings.GetInt("videoPort", 18082) + "/";
            r.appKey = Settings.Get("appKey");
            r.filePath = Application.persistentDataPath + "/";
            r.fileName = "udid.dat";
            r.paramand = new float[] { 545, 0, 545, 480, 150, 380, 150, 100 };
            r.gameObject.AddComponent<YJResidentObject>();
        });
        Make<AudioSource>("YQAudioManager", a =>
        {
            a.gameObject.AddComponent<YQAudioManager>().buttonSound = Resources.Load<AudioClip>("Sounds/button");
            a.gameObject.AddComponent<YJResidentObject>();
        });
    }

    /// <summary>The UI root with its four layers, and the initiator that loads the data and the panels.</summary>
    public static void BuildGame(bool letters)
    {
        Instantiate("UI/YJUI", "YJUI");
        Make<GameInitiator>("GameInitiator", g => g.letters = letters);
    }

    static GameObject Instantiate(string prefab, string name)
    {
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab));
        go.name = name;
        return go;
    }

    /// <summary>An object whose component gets its inspector values before it wakes.</summary>
    public static T Make<T>(string name, Action<T> set) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }
}
