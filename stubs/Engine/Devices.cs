// Part of the Unity engine stand-in: the devices and the host around the game. WebCamTexture (one camera, 640x480
// frames from the picture the setting cameraImage names, else a moving pattern; like a real camera, a 16x16
// placeholder until its first frame arrives two frames after the first Play), the Android host
// (AndroidJavaClass/Object: prints each call; answers checkActiveStatus with NotActived, as an unpaid device does),
// WWW/WWWForm doing real HTTP, AudioSource (logs what plays) and Animator (bools; states as the prefab names them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Every WebCamTexture shows the same picture or pattern whatever device and settings it asks
    /// for, while WWW and AndroidHost hand results back across frames, WWW through its done flag
    /// and the host through a message delivered a frame later.
    /// </summary>
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        /// <summary>
        /// Always false, where Unity reports the device's real facing.
        /// </summary>
        public bool isFrontFacing { get { return false; } }
    }

    public class WebCamTexture : Texture
    {
        static Color32[] picture;
        static string pictureFile;
        bool playing;
        int firstFrame = -1;

        public WebCamTexture() { }
        /// <summary>
        /// The device name and requested size and rate are ignored: frames are always 640x480,
        /// where Unity picks the closest mode the device supports.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) { }

        public static WebCamDevice[] devices { get { return new[] { new WebCamDevice { name = "Camera" } }; } }
        bool streaming { get { return playing && Engine.Frame >= firstFrame; } }
        public override int width { get { return streaming ? 640 : 16; } }
        public override int height { get { return streaming ? 480 : 16; } }
        public bool isPlaying { get { return playing; } }
        public void Play() { if (firstFrame < 0) firstFrame = Engine.Frame + 2; playing = true; Engine.Write("[camera] play"); }
        public void Pause() { playing = false; Engine.Write("[camera] pause"); }
        public void Stop() { playing = false; Engine.Write("[camera] stop"); }

        /// <summary>The current frame, bottom row first.</summary>
        public Color32[] GetPixels32()
        {
            if (!playing) return new Color32[0];
            if (!streaming) return new Color32[16 * 16];
            string file = Settings.GetPath("cameraImage");
            if (file != "")
            {
                if (pictureFile != file)
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(file));
                    var src = tex.GetPixels32();
                    picture = new Color32[640 * 480];
                    for (int y = 0; y < 480; y++)
                        for (int x = 0; x < 640; x++)
                            picture[y * 640 + x] = src[(y * tex.height / 480) * tex.width + x * tex.width / 640];
                    pictureFile = file;
                }
                return (Color32[])picture.Clone();
            }
            var frame = new Color32[640 * 480];
            int shift = Engine.Frame * 4;
            for (int y = 0; y < 480; y++)
                for (int x = 0; x < 640; x++)
                    frame[y * 640 + x] = ((x + shift) / 40 + y / 40) % 2 == 0 ? new Color32(230, 230, 230, 255) : new Color32(40, 40, 40, 255);
            return frame;
        }
    }

    public class AndroidJavaObject
    {
        public void Call(string methodName, params object[] args) { StandIn.AndroidHost.Receive(methodName, args); }
        /// <summary>
        /// Ignores the field name and returns a new object that forwards its calls to AndroidHost,
        /// unlike Unity, which reads the Java field.
        /// </summary>
        public T GetStatic<T>(string fieldName) where T : class { return (T)(object)new AndroidJavaObject(); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// The class name is ignored; no Java class is looked up.
        /// </summary>
        public AndroidJavaClass(string className) { }
    }

    public class WWWForm
    {
        readonly string boundary = "----form" + Guid.NewGuid().ToString("N");
        readonly MemoryStream body = new MemoryStream();

        void Part(string header, byte[] content)
        {
            var h = Encoding.UTF8.GetBytes("--" + boundary + "\r\n" + header + "\r\n\r\n");
            body.Write(h, 0, h.Length);
            body.Write(content, 0, content.Length);
            body.Write(new byte[] { 13, 10 }, 0, 2);
        }

        public void AddField(string fieldName, string value)
        {
            Part("Content-Disposition: form-data; name=\"" + fieldName + "\"", Encoding.UTF8.GetBytes(value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat", string mimeType = "application/octet-stream")
        {
            Part("Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + mimeType, contents);
        }

        public byte[] data
        {
            get
            {
                var end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                return body.ToArray().Concat(end).ToArray();
            }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=" + boundary } }; }
        }
    }

    /// <summary>A real HTTP request on a worker thread; a coroutine that yields it resumes when it is done.</summary>
    public class WWW
    {
        volatile bool done;
        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get { return done; } }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            new Thread(() => Send(postData, headers)) { IsBackground = true }.Start();
        }

        void Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 15000;
                req.Proxy = null;
                if (postData != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    if (headers != null)
                        foreach (var kv in headers)
                            if (kv.Key == "Content-Type") req.ContentType = kv.Value; else req.Headers[kv.Key] = kv.Value;
                    using (var s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var ms = new MemoryStream())
                {
                    resp.GetResponseStream().CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }
            catch (WebException e)
            {
                var resp = e.Response as HttpWebResponse;
                error = resp != null ? (int)resp.StatusCode + " " + resp.StatusDescription : e.Message;
                bytes = new byte[0];
            }
            catch (Exception e) { error = e.Message; bytes = new byte[0]; }
            done = true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        [NonSerialized] float endTime = -1;

        public bool isPlaying { get { return endTime >= 0 && (loop || Engine.Time < endTime); } }
        public void Play()
        {
            if (clip == null) return;
            endTime = Engine.Time + clip.length;
            Engine.Write("[audio] play " + clip.name + (loop ? " (loop)" : "") + " on " + gameObject.name);
        }
        public void PlayOneShot(AudioClip c)
        {
            if (c != null) Engine.Write("[audio] play " + c.name + " on " + gameObject.name);
        }
        public void Stop()
        {
            if (isPlaying && clip != null) Engine.Write("[audio] stop " + clip.name + " on " + gameObject.name);
            endTime = -1;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string fullName;
        public bool IsName(string name) { return name == fullName || "Base Layer." + name == fullName; }
    }

    /// <summary>
    /// The prefab names the states: states="Highlight=missing,Show=show" enters "Base Layer.missing" while the
    /// bool Highlight is true (the first true one wins, else "Base Layer.idle"); events="hide=HideAnimDone" sends
    /// that message once the state has played for eventDelay seconds.
    /// </summary>
    public class Animator : MonoBehaviour
    {
        public string states = "";
        public string events = "";
        public float eventDelay = 0.3f;
        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] string current = "idle";
        [NonSerialized] float enteredAt;
        [NonSerialized] bool eventSent;

        public void SetBool(string name, bool value) { bools[name] = value; Evaluate(); }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        /// <summary>
        /// A trigger here is a bool that stays true until set false, whereas Unity resets a trigger
        /// once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { SetBool(name, true); }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the same state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { fullName = "Base Layer." + current }; }

        static IEnumerable<string[]> Pairs(string s) { return s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')); }

        void Evaluate()
        {
            var on = Pairs(states).FirstOrDefault(p => GetBool(p[0]));
            string state = on == null ? current : on[1];
            if (state == current) return;
            current = state;
            enteredAt = Engine.Time;
            eventSent = false;
        }

        void Update()
        {
            Evaluate();
            if (eventSent || Engine.Time - enteredAt < eventDelay) return;
            eventSent = true;
            foreach (var e in Pairs(events)) if (e[0] == current) gameObject.SendMessage(e[1]);
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Stand-in for the Android host activity: prints each call; answers checkActiveStatus with NotActived
    /// (not paid). Every other answer (a dialog's Yes or No, an activation code) the user sends as the host's
    /// UnitySendMessage.
    /// </summary>
    public static class AndroidHost
    {
        public static string ReceiverObject = "YQMessageReceiver";
        public static readonly List<string> Calls = new List<string>();

        internal static void Receive(string method, object[] args)
        {
            var flat = args.SelectMany(a => a is Array ? ((Array)a).Cast<object>() : new[] { a }).Select(a => "\"" + a + "\"");
            string call = method + "(" + string.Join(", ", flat.ToArray()) + ")";
            Calls.Add(call);
            Engine.Write("[host] " + call);
            if (method == "checkActiveStatus") UnitySendMessage(ReceiverObject, "NotActived", "");
        }

        /// <summary>The host's message to a game object, delivered in the next frame as on a device.</summary>
        public static void UnitySendMessage(string objectName, string method, string arg)
        {
            // A throwaway object runs the delay coroutine and is destroyed when it fires.
            var runner = new GameObject("~HostMessage").AddComponent<Runner>();
            runner.StartCoroutine(Engine.Delayed(0, () =>
            {
                Engine.DestroyNow(runner.gameObject);
                var go = GameObject.Find(objectName);
                if (go == null) { Debug.LogError("host message: no object " + objectName); return; }
                Engine.Write("[host] -> " + objectName + "." + method + "(" + arg + ")");
                go.SendMessage(method, arg);
            }));
        }

        class Runner : MonoBehaviour { }
    }
}
