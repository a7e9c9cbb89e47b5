/*
 * Exercises the framework layer (RPC networking, panels, dialogs, bubble tips, JSON libraries and
 * small helpers) through xUnit tests that share one engine. Helpers build UI hierarchies from
 * slash paths, open a loopback listener that the YJNetManager singleton is pointed at, and
 * exchange frames made of a four-byte length from BitConverter (machine byte order) followed by
 * UTF-8 JSON. Until pumps engine frames with short sleeps so that work arriving from sockets is
 * processed between checks. Most tests end by asserting Engine.ErrorCount, so a logged error fails
 * a test even when its other assertions pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiniJSON;
using SimpleJSON;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using VoxelBusters.Utility;
using Xunit;

public class FrameworkTests : IDisposable
{
    /// <summary>
    /// Resetting on both construction and disposal gives each test a fresh engine and leaves none
    /// of its objects or settings to the next test.
    /// </summary>
    public FrameworkTests() { Engine.Reset(); }
    public void Dispose() { Engine.Reset(); }

    /// <summary>
    /// Records, in arrival order, what the network layer hands to the handler, so tests can compare
    /// the exact sequence of callbacks.
    /// </summary>
    class Rpc : YJRpcHandler
    {
        public readonly List<string> Seen = new List<string>();
        public override Action<List<object>> GetRpcHandler(int id)
        {
            // Id 7 records "tips" and then forwards the arguments, so a server frame with this id
            // also produces a bubble tip.
            if (id == 7) return a => { Seen.Add("tips"); BubbleTips.S2CBubbleTips(a); };
            // Id 8 throws, which checks that a failing handler is reported without stopping later
            // frames.
            if (id == 8) return a => { throw new InvalidOperationException(); };
            // Any other id has no handler; tests send id 9 to see that such a frame still updates
            // the server time.
            return null;
        }
        /// <summary>
        /// A frame carrying 1500 and 250 is recorded as "time 1500.250".
        /// </summary>
        public override void OnUpdateServerTime(int s, int ms) { Seen.Add("time " + s + "." + ms); }
        /// <summary>
        /// Errors are recorded by enum name, such as "ConnectFailed" or "Disconnected".
        /// </summary>
        public override void OnNetError(YJNetError e) { Seen.Add(e.ToString()); }
    }

    /// <summary>
    /// Lets the tests add a YJPanel component and call its helpers directly.
    /// </summary>
    class Panel : YJPanel { }

    [Flags] enum F { A = 1, B = 2 }

    // the object at path, UI objects made where missing
    static GameObject Ui(string path, params Type[] comps)
    {
        // The first segment is looked up among the scene roots by name and later ones with
        // Transform.Find; each missing segment is created with a RectTransform and parented
        // without keeping world position. The listed components go only on the last object and are
        // added on every call, so calling twice with the same type adds a second component.
        Transform t = null;
        foreach (var n in path.Split('/'))
        {
            var next = t == null ? Engine.Roots().FirstOrDefault(g => g.name == n)?.transform : t.Find(n);
            if (next == null) { next = new GameObject(n, typeof(RectTransform)).transform; next.SetParent(t, false); }
            t = next;
        }
        foreach (var c in comps) t.gameObject.AddComponent(c);
        return t.gameObject;
    }

    static BubbleTips Tips()
    {
        // The inactive 300x40 template holds the Text that BubbleTips presumably clones; since it
        // is inactive, the child lookups below do not count it, as the Single() assertion on tips
        // relies on.
        var tpl = Ui("Tips/Template", typeof(Text));
        ((RectTransform)tpl.transform).sizeDelta = new Vector2(300, 40);
        tpl.SetActive(false);
        return Ui("Tips").AddComponent<BubbleTips>();
    }

    static float[] Ys(Component c) { return c.GetComponentsInChildren<Text>().Select(t => t.transform.localPosition.y).ToArray(); }

    static void Until(Func<bool> done)
    {
        // Waits at most 500 steps with 4 ms sleeps, then asserts, so a condition that never holds
        // fails the test instead of hanging it.
        for (int i = 0; i < 500 && !done(); i++) { Engine.Step(); Thread.Sleep(4); }
        Assert.True(done());
    }

    static TcpListener Listen(Rpc h)
    {
        // Port 0 lets the operating system pick a free port, which is then read back from
        // LocalEndpoint.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var net = YJNetManager.Instance;
        net.host = "127.0.0.1";
        net.port = ((IPEndPoint)l.LocalEndpoint).Port;
        net.RpcHandler = h;
        return l;
    }

    /// <summary>
    /// "[1,[]]" is 6 bytes, giving a 10-byte frame: the 4 length bytes, then the text.
    /// </summary>
    static byte[] Frame(string json) { var b = Encoding.UTF8.GetBytes(json); return BitConverter.GetBytes(b.Length).Concat(b).ToArray(); }

    static byte[] ReadN(Stream s, int n)
    {
        var b = new byte[n];
        // Stream.Read may return fewer bytes than asked, so it loops; a return of 0 means the peer
        // closed and ends the read with EndOfStreamException.
        for (int r = 0, k; r < n; r += k) if ((k = s.Read(b, r, n - r)) <= 0) throw new EndOfStreamException();
        return b;
    }

    static string Read(TcpClient c)
    {
        var s = c.GetStream();
        // A five-second timeout makes a frame that never comes fail the test instead of blocking
        // it.
        s.ReadTimeout = 5000;
        return Encoding.UTF8.GetString(ReadN(s, BitConverter.ToInt32(ReadN(s, 4), 0)));
    }

    [Fact]
    public void RpcCallsGoOutFramedAndServerFramesReachTheHandler()
    {
        var tips = Tips();
        Rpc h = new Rpc(); var l = Listen(h);
        try
        {
            // The first call opens the connection, so the listener has a client to accept only
            // after this line.
            h.Call(7, "你好", 3);
            using (var c = l.AcceptTcpClient())
            {
                Assert.Equal("[7,[\"你好\",3]]", Read(c));
                // A server frame is [rpcId, args, seconds, milliseconds]; the expected Seen order
                // shows the server time is applied before the handler runs.
                var f = Frame("[7,[\"欢迎 welcome\"],1500,250]");
                c.GetStream().Write(f, 0, f.Length);
                Until(() => h.Seen.Count == 2);
            }
        }
        finally { l.Stop(); }
        Assert.Equal(new[] { "time 1500.250", "tips" }, h.Seen);
        Assert.Equal("欢迎 welcome", tips.GetComponentsInChildren<Text>().Single().text);
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void NetFaultsReachOnNetErrorAndFramesMayArriveInPieces()
    {
        Rpc h = new Rpc(); var l = Listen(h);
        var net = YJNetManager.Instance;
        int port = net.port;
        try
        {
            // The failure is reported synchronously, since Seen is checked right after the call
            // without pumping the engine.
            net.port = 1; // nothing listens there
            h.Call(1);
            Assert.Equal(new[] { "ConnectFailed" }, h.Seen);
            net.port = port;
            h.Call(1);
            using (var c = l.AcceptTcpClient())
            {
                Assert.Equal("[1,[]]", Read(c));
                // unknown rpcId, then a throwing handler: both update the server time
                var f = Frame("[9,[],1,0]").Concat(Frame("[8,[],2,0]")).ToArray();
                c.GetStream().Write(f, 0, 16);
                Until(() => h.Seen.Count == 2);
                c.GetStream().Write(f, 16, f.Length - 16);
                Until(() => h.Seen.Count == 3);
            }
            // Disposing the accepted client closes the connection from the server side, which
            // reaches OnNetError as "Disconnected".
            Until(() => h.Seen.Count == 4);
            // a call connects again; our own Close reports nothing and spares the next connection
            h.Call(2, "x");
            using (var c = l.AcceptTcpClient())
            {
                Assert.Equal("[2,[\"x\"]]", Read(c));
                // After a local Close, the next two calls go out on one new connection, in call
                // order.
                net.Close();
                h.Call(3);
                Thread.Sleep(100);
                Engine.Run(0.1f);
                h.Call(4);
                using (var c2 = l.AcceptTcpClient()) Assert.Equal("[3,[]][4,[]]", Read(c2) + Read(c2));
            }
        }
        finally { l.Stop(); }
        // Only the server-side close produced "Disconnected"; the local Close added nothing.
        Assert.Equal(new[] { "ConnectFailed", "time 1.0", "time 2.0", "Disconnected" }, h.Seen);
        Assert.Equal(2, Engine.ErrorCount);
    }

    [Fact]
    public void AlertDialogReportsItsButtonWithTheArgsOfTheLatestOpen()
    {
        foreach (var b in new[] { "Close", "Confirm" }) Ui("Canvas/Dialog/Contents/" + b, typeof(Button));
        var desc = Ui("Canvas/Dialog/Contents/Desc", typeof(Text)).GetComponent<Text>();
        // Dialog is made before Other, so it starts as sibling 0; the later index check shows
        // opening moved it to the end.
        Ui("Canvas/Other");
        var d = Ui("Canvas/Dialog").AddComponent<AlertDialog>();
        // One step lets the dialog initialise before Open is called.
        Engine.Step();
        var got = new List<string>();
        Action<bool, object> cb = (ok, a) => got.Add(ok + " " + a);
        d.Open("first", cb, "a1");
        // A second Open before any click replaces the text and the argument; only the latest one,
        // "a2", reaches the callback.
        d.Open("second", cb, "a2");
        Assert.Equal("second", desc.text);
        Player.Click("Canvas/Dialog/Contents/Confirm");
        Assert.False(d.GetChild("Contents").gameObject.activeSelf);
        d.Open("third", cb, "a3");
        Player.Click("Canvas/Dialog/Contents/Close");
        Assert.Equal(new[] { "True a2", "False a3" }, got);
        Assert.Equal(1, d.transform.GetSiblingIndex());
        Assert.Equal(0, Engine.ErrorCount);
    }

    [Fact]
    public void PanelHelpersDriveTheirChildren()
    {
        Ui("Root/P/A", typeof(Button)); Ui("Root/P/B", typeof(Toggle));
        var text = Ui("Root/P/T", typeof(Text)).GetComponent<Text>();
        var p = Ui("Root/P").AddComponent<Panel>();
        var got = new List<object>();
        // Setting a callback again on the same child replaces the first, so "old" is never
        // recorded.
        p.SetButtonCallback("A", got.Add, "old");
        p.SetButtonCallback("A", a => got.Add("new " + a), "x");
        p.SetButtonCallback("B", got.Add, "on");
        foreach (var c in new[] { "A", "B", "B" }) Player.Click("Root/P/" + c);
        // Missing names passed here and to ActiveChildren are skipped without logging an error, as
        // the count of 0 below shows.
        p.SetButtonInteract(false, "A", "nope");
        Player.Click("Root/P/A");
        Assert.Equal(new object[] { "new x", "on" }, got);
        p.SetText("T", "hi");
        p.ActiveChildren(false, "T", "nope");
        Assert.Equal("hi False", text.text + " " + text.gameObject.activeSelf);
        Assert.Equal(0, Engine.ErrorCount);
        // A missing name here, and again in SetButtonCallback, each logs one error.
        p.SetText("nope", "x");
        p.SetButtonCallback("nope", got.Add);
        Assert.Equal(2, Engine.ErrorCount);
        // a destroyed sender is unregistered: a new button at its path calls nothing
        UnityEngine.Object.Destroy(p.GetChild("A").gameObject);
        // The step lets the destruction take effect before a new object is made at the same path.
        Engine.Step();
        Ui("Root/P/A", typeof(Button), typeof(YJUIEventSender));
        Player.Click("Root/P/A");
        Assert.Equal(2, got.Count);
        // The object is gone from GameObject.Find at once, while the component compares equal to
        // null only after the next step.
        p.Clear();
        Assert.Null(GameObject.Find("Root/P"));
        Engine.Step();
        Assert.True(p == null);
    }

    [Fact]
    public void CreateCallsPutThePrefabUnderTheirLayerRoots()
    {
        // Creates one layer root for each YJUIType name, under which the Create calls place their
        // panel.
        foreach (var n in Enum.GetNames(typeof(YJUIType))) Ui("YJUI/UI/" + n);
        var got = new List<string>();
        Action<GameObject, object> cb = (o, a) => got.Add(YJPathHelper.GetFullPath(o.transform) + " " + a);
        const string p = "UI/Panels/GridContent.prefab";
        YJPanel.CreateHudPanel(p, cb, 1);
        YJPanel.CreateNormalPanel(p, cb, 2);
        YJPanel.CreateCoverPanel(p, cb, 3);
        YJPanel.CreateOverlayPanel(p, cb, 4);
        // A prefab that does not exist calls back nothing and logs the single error asserted
        // below.
        YJPanel.CreateOverlayPanel("UI/Panels/None.prefab", cb, 5);
        Engine.Run(0.1f);
        // "Hud 1" becomes "/YJUI/UI/Hud/GridContent(Clone) 1": the clone's full path followed by
        // the argument given to its call.
        Assert.Equal(new[] { "Hud 1", "Normal 2", "Cover 3", "Overlay 4" }.Select(s => "/YJUI/UI/" + s.Replace(" ", "/GridContent(Clone) ")), got);
        Assert.Equal(1, Engine.ErrorCount);
    }

    [Fact]
    public void BubbleTipsStackFiveAndFadeOverOneAndAHalfSeconds()
    {
        var tips = Tips();
        // An empty argument list adds no tip, as the six positions asserted next show.
        BubbleTips.S2CBubbleTips(new List<object>());
        for (int i = 1; i <= 6; i++) tips.Show("t" + i);
        // the sixth moves the four newer ones up; the oldest stays
        Assert.Equal(new float[] { 160, 160, 120, 80, 40, 0 }, Ys(tips));
        // Half of the 1.5-second fade leaves the oldest tip at about half opacity.
        Engine.Run(0.75f);
        Assert.InRange(tips.GetComponentsInChildren<Text>()[0].color.a, 0.4f, 0.6f);
        // 1.75 seconds in all is past the fade, so every tip is gone.
        Engine.Run(1f);
        // faded tips leave the scene
        Assert.Empty(tips.GetComponentsInChildren<Text>());
        tips.Show("t7");
        // With the stack empty, a new tip starts again at y 0.
        Assert.Equal(new float[] { 0 }, Ys(tips));
    }

    [Fact]
    public void SimpleJsonVideoListSurvivesPrintParseAndACompressedFile()
    {
        var list = new JSONClass();
        foreach (var name in new[] { "1496318400", "视频 \"2\"\n" })
        {
            var v = new JSONClass();
            v["name"] = name;
            v["shareUrl"] = "nil";
            // Indexing a missing key and adding to it creates the "video" array, as the printed
            // text shows.
            list["video"].Add(v);
        }
        var misc = new JSONArray();
        foreach (var s in new[] { "7", "-1.25", "false" }) misc.Add(s);
        misc.Add(new JSONClass());
        list["misc"] = misc;
        string text = list.ToString();
        // Strings that read as numbers or booleans, such as "1496318400", "-1.25" and "false", are
        // printed bare; all others are quoted and escaped.
        Assert.Equal("{\"video\":[{\"name\":1496318400,\"shareUrl\":\"nil\"},{\"name\":\"视频 \\\"2\\\"\\n\",\"shareUrl\":\"nil\"}],"
            + "\"misc\":[7,-1.25,false,{}]}", text);
        string file = Path.GetTempFileName();
        try { list.SaveToCompressedFile(file); Assert.Equal(text, JSONNode.LoadFromCompressedFile(file).ToString()); }
        finally { File.Delete(file); }
        var parsed = JSON.Parse(text);
        Assert.Equal("视频 \"2\"\n", (string)parsed["video"][1]["name"]);
        Assert.Equal(text, parsed.ToString());
        // The text printed with an empty argument parses back to the same compact text.
        Assert.Equal(text, JSON.Parse(list.ToString("")).ToString());
    }

    [Fact]
    public void SimpleJsonParseRules()
    {
        // Input of only whitespace yields null instead of throwing.
        Assert.Null(JSON.Parse(" \n"));
        foreach (var bad in new[] { "{\"a\":}", "[1,2] x", "{\"a\" 1}", "[\"open" })
            Assert.Throws<FormatException>(() => JSON.Parse(bad));
        // a repeated key replaces the value in its place
        var n = JSON.Parse(" { \"s\" : \"\\u0041\\t\\\\\" , \"n\" : 1 , \"n\" : -2.5 } ");
        Assert.True(n["s"] == "A\t\\");
        Assert.Equal("{\"s\":\"A\\t\\\\\",\"n\":-2.5}", n.ToString());
        // A missing key compares equal to null, yet assigning through a chain of missing keys
        // creates the nodes, as the next lines show.
        Assert.True(n["missing"] == null);
        n["deep"]["er"] = "1";
        Assert.Equal(1, n["deep"]["er"].AsInt);
    }

    [Fact]
    public void PathAndMiniJsonHelpers()
    {
        var btn = Ui("Canvas/Panel/Btn");
        // FindChild still finds the button while it is inactive.
        btn.SetActive(false);
        var canvas = btn.transform.parent.parent;
        Assert.Equal("/Canvas/Panel/Btn", YJPathHelper.GetFullPath(btn.transform));
        Assert.Equal("", YJPathHelper.GetFullPath(null));
        Assert.Same(btn.transform, YJPathHelper.FindChild(canvas, "Btn"));
        // FindChild also matches the transform it starts from.
        Assert.Same(canvas, YJPathHelper.FindChild(canvas, "Canvas"));
        Assert.Null(YJPathHelper.FindChild(canvas, "None"));
        Assert.Equal(new[] { "b", "b", "" }, new[] { "/root/a/b", "b", null }.Select(YJPathHelper.GetChildName));
        Assert.Equal("UI/Panels/X", YJPathHelper.StripExt("UI/Panels/X.prefab"));
        Assert.Equal("UI/X", YJPathHelper.StripExt("UI/X"));
        Assert.Equal("a/b/c", YJPathHelper.JoinPath("a", "b", "c"));
        Assert.Equal("", YJPathHelper.JoinPath());

        // MiniJSON yields the number 3, which ToDict_Str_Str turns into the string "3".
        var d = Json.Deserialize("{\"a\":\"x\",\"n\":3}").ToDict_Str_Str();
        Assert.Equal("x3", d["a"] + d["n"]);
        Assert.Equal(new[] { "a", "2" }, Json.Deserialize("{\"k\":[\"a\",2]}").ToDict_Str_List_Str()["k"]);
        Assert.Equal(new[] { "1", "b" }, Json.Deserialize("[1,\"b\"]").ToDict_List_Str());
        // Turning an array into a string dictionary fails with InvalidCastException.
        Assert.Throws<InvalidCastException>(() => Json.Deserialize("[1]").ToDict_Str_Str());
    }

    [Fact]
    public void EncryptionMathAnimatorAndVoxelBustersHelpers()
    {
        var data = new byte[] { 0x0F, 1, 2, 0xF0 };
        YJEncryptionHelper.EnDecrypt(ref data);
        Assert.Equal(new byte[] { 0xF0, 1, 2, 0x0F }, data);
        // Applying EnDecrypt twice restores the original bytes, and an empty array is accepted
        // without an exception.
        YJEncryptionHelper.EnDecrypt(ref data);
        Assert.Equal(new byte[] { 0x0F, 1, 2, 0xF0 }, data);
        data = new byte[0];
        YJEncryptionHelper.EnDecrypt(ref data);

        // A counter-clockwise quarter turn from (1,0) gives 270 and a clockwise one gives 90.
        Assert.Equal(270f, YJMathHelper.Angle(new Vector2(1, 0), new Vector2(0, 1)), 3);
        Assert.Equal(90f, YJMathHelper.Angle(new Vector2(1, 0), new Vector2(0, -1)), 3);
        UnityEngine.Random.InitState(5);
        // With a fixed seed, about 20% of 1000 draws at 0.2 must be critical.
        Assert.InRange(Enumerable.Range(0, 1000).Count(i => YJMathHelper.IsCritical(0.2f)), 150, 250);

        var go = Ui("Anim");
        var anim = go.AddComponent<Animator>();
        anim.states = "Show=show";
        anim.SetBool("Show", true);
        var state = anim.GetCurrentAnimatorStateInfo(0);
        // ContainCurrentState is true only when the list holds the name of the animator's current
        // state.
        Assert.True(YJAnimatorHelper.ContainCurrentState(new List<string> { "idle", "show" }, state));
        Assert.False(YJAnimatorHelper.ContainCurrentState(new List<string> { "idle" }, state));

        var text = go.AddComponentIfDoesntExist<Text>();
        Assert.Same(text, go.AddComponentIfDoesntExist<Text>());
        var child = Ui("Anim/Child", typeof(Text));
        child.SetActive(false);
        // Called with false, true, the extension returns only the inactive child's Text; with
        // true, false, it returns only the component's own Text.
        Assert.Equal(new[] { child.GetComponent<Text>() }, text.GetComponentsInChildren<Text>(false, true));
        Assert.Equal(new[] { text }, text.GetComponentsInChildren<Text>(true, false));
        Assert.Equal(3, ((F)11).GetValue());
    }
}
