// The host's part: what the scene files would hold. Each scene's objects with their inspector values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Scenes
{
    public static readonly string[] Programs = { "draw", "letters", "edges", "affine", "recognition", "webcam", "tween-ui", "tween-rigidbody" };

    /// <summary>The two games start at the boot scene; each engine script's program at its own scene.</summary>
    public static string First(string program) { return program == "draw" || program == "letters" ? "boot" : program; }

    public static void Register(string program)
    {
        Engine.RegisterScene("boot", () => Make<GotoScene>("GotoScene", g => g.sceneName = "loading"));
        Engine.RegisterScene("loading", BuildLoading);
        Engine.RegisterScene("game", () => BuildGame(program == "letters"));
        // One scene per engine script that nothing else places: the objects it expects, as the scene files set them.
        Engine.RegisterScene("edges", () => Make<EdgesDetection>("EdgesDetection", e => e.plane = Plane()));
        Engine.RegisterScene("affine", () => Make<ImageAffineCorrection>("ImageAffineCorrection", a => a.plane = Plane()));
        Engine.RegisterScene("recognition", () => Make<LettersRecongnition>("LettersRecongnition", r => { }));
        Engine.RegisterScene("webcam", () =>
        {
            var canvas = Ui("Canvas", null, 1080, 1920);
            Make<WebCam>("WebCam", w =>
            {
                w.resultText = Ui("Result", canvas, 1000, 100, 0, 800).AddComponent<Text>();
                w.webcamImage = Ui("WebcamImage", canvas, 1080, 810).AddComponent<RawImage>();
            });
        });
        Engine.RegisterScene("tween-ui", () =>
        {
            var button = Ui("Button", Ui("Canvas", null, 1080, 1920), 160, 30);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            Make<UIExampleCS>("UIExampleCS", u => u.button = (RectTransform)button.transform);
        });
        Engine.RegisterScene("tween-rigidbody", () =>
        {
            new GameObject("Sphere1", typeof(MeshRenderer));
            Make<TestingRigidbodyCS>("TestingRigidbodyCS", t => { });
        });
    }

    static GameObject Plane() { return new GameObject("Plane", typeof(MeshRenderer)); }

    /// <summary>A UI object (RectTransform) of the given size and place under parent.</summary>
    static GameObject Ui(string name, GameObject parent, float w, float h, float x = 0, float y = 0)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        if (parent != null) rt.SetParent(parent.transform, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return go;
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
