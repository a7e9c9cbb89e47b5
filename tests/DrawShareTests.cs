/*
 * Drives the tracing app through a Session from its start to check saving, sharing, replaying and
 * deleting a recorded tracing, and the activation that gates them. Recorded plays a short tracing
 * up to the share panel. Servers starts ServersHost with its uploads folder inside the session
 * directory, so each test sees only its own uploads, and each test that starts servers stops them
 * in finally. Clicking Save or Share while SelectionTablePanel.Instance.isActive is false opens
 * the host's activation dialog, so tests set that flag before the real action. Licence stands up a
 * one-shot licence server whose answer and signing key each case picks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using SimpleJSON;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Save, share, saved videos and activation in the tracing app, from the program's start.</summary>
public class DrawShareTests
{
    /// <summary>
    /// Picks picture 3 and traces for 2 s. Check and a 3.2 s wait let the countdown reach the final
    /// frame before Confirm opens the share panel. The caller owns the returned session and
    /// disposes it.
    /// </summary>
    static Session Recorded()
    {
        var s = new Session("draw");
        s.Do("click Picture 3", "wait 2", "click DrawContent/Check", "wait 3.2", "click FinalPanel/Confirm", "wait 0.5");
        return s;
    }

    static ServersHost Servers(Session s)
    {
        // A missing licencePort or videoPort setting gives 0 here, where ServersHost.Start() would
        // use 18081 and 18082. Uploads go under s.Dir, and ServersHost creates that folder only
        // when it stores a zip, so a test can assert the folder is absent when nothing was stored.
        return ServersHost.Start(Settings.GetInt("licencePort", 0), Settings.GetInt("videoPort", 0), Path.Combine(s.Dir, "uploads"), Settings.Get("appKey"));
    }

    /// <summary>
    /// Reloads the list from the compressed file at videoPath on each call, so it reflects the
    /// latest save, share or delete; each entry of "video" carries at least name and shareUrl.
    /// </summary>
    static JSONNode SavedList() { return JSONNode.LoadFromCompressedFile(DrawPanel.Instance.screenCapturer.videoPath)["video"]; }

    static string Saved(Session s)
    {
        // Setting the activation flag directly lets Save go through instead of opening the
        // activation dialog; with one saved video, entry 0 is that video.
        SelectionTablePanel.Instance.isActive = true;
        s.Do("click SharePanel/Save", "wait 1");
        return SavedList()[0]["name"];
    }

    [Fact]
    public void SaveIsBehindActivationThenKeepsTheFramesThumbnailAndListEntry()
    {
        using (var s = Recorded())
        {
            // With activation off, the first Save only asks the host for the activation dialog.
            Assert.Contains("[host] openActiveDialog(", s.Do("click SharePanel/Save", "wait 1"));
            string name = Saved(s);
            Assert.Contains("SaveTip text=\"保存成功\"", s.Show("DrawPanel/Content/SaveTip"));
            // A video saved but never shared keeps the text "nil" as its shareUrl; the replay test
            // below sees it become the upload link.
            Assert.Equal("nil", (string)SavedList()[0]["shareUrl"]);
            string dir = DrawPanel.Instance.screenCapturer.folderPathPre + name;
            Assert.True(File.Exists(dir + "/Pic/thumb.yj"));
            // The "0*.yj" pattern matches the renumbered frames (000.yj, 001.yj, ...) in the top
            // folder only, not Pic/thumb.yj, so the count must equal the frames ScreenCapturer
            // kept.
            Assert.Equal(DrawPanel.Instance.screenCapturer.original.Count, Directory.GetFiles(dir, "0*.yj").Length);
        }
    }

    [Fact]
    public void ShareUploadsTheZippedFramesAndHandsTheLinkToTheHost()
    {
        using (var s = Recorded())
        {
            var servers = Servers(s);
            try
            {
                // Before activation, Share too only opens the dialog.
                Assert.Contains("[host] openActiveDialog(", s.Do("click SharePanel/Share"));
                SelectionTablePanel.Instance.isActive = true;
                s.Do("click SharePanel/Share");
                Assert.True(s.WaitFor("[host] shareToWechatTimeline(\"http://127.0.0.1:"));
                // Single fails unless exactly one zip was stored; the zip holds one entry per kept
                // frame, the first named 000.jpg.
                using (var zip = new ZipFile(Directory.GetFiles(Path.Combine(s.Dir, "uploads")).Single()))
                {
                    Assert.Equal(DrawPanel.Instance.screenCapturer.original.Count, (int)zip.Count);
                    Assert.NotNull(zip.GetEntry("000.jpg"));
                }
            }
            finally { servers.Stop(); }
        }
    }

    [Fact]
    public void AShareWhoseZipFailsUploadsNothingAndHidesItsPanel()
    {
        using (var s = Recorded())
        {
            var servers = Servers(s);
            try
            {
                SelectionTablePanel.Instance.isActive = true;
                // Removing the second kept frame's file makes building the zip fail.
                File.Delete(DrawPanel.Instance.screenCapturer.original[1]);
                s.Do("click SharePanel/Share", "wait 0.1");
                // The upload panel shows at first and must then disappear on its own after the
                // failure.
                Assert.Contains("UploadPanel", s.Show("DrawPanel/Content"));
                Assert.True(s.WaitUntil(() => !s.Show("DrawPanel/Content").Contains("UploadPanel")));
                // ServersHost creates the uploads folder only when it stores a zip, so its absence
                // shows that no zip was stored.
                Assert.False(Directory.Exists(Path.Combine(s.Dir, "uploads")));
                Assert.DoesNotContain("shareToWechatTimeline", string.Join("\n", Engine.LogFrom(0)));
            }
            finally { servers.Stop(); }
        }
    }

    [Fact]
    public void SavedVideosAreListedReplayedUploadedOnceAndDeletedAfterTheHostAgrees()
    {
        using (var s = Recorded())
        {
            var servers = Servers(s);
            try
            {
                string name = Saved(s);
                s.Do("click SharePanel/Back", "wait 1", "click Bottom/Video", "wait 1");
                var list = s.Show("VideoListPanel");
                // The saved name is a count of seconds since 1970, and the list shows it as local
                // time to the minute in yyyy-MM-dd HH:mm.
                Assert.Contains("TextDate text=\"" + new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(int.Parse(name)).ToString("yyyy-MM-dd HH:mm"), list);
                // Play on a list item opens the share panel for that video; the panel's own Play
                // then replays it and the button turns to Stop.
                s.Do("click " + name + "/Play", "wait 1", "click SharePanel/Play", "wait 0.5");
                Assert.Contains("Stop [button]", s.Show("SharePanel"));
                s.Do("click SharePanel/Share");
                Assert.True(s.WaitFor("[host] shareToWechatTimeline("));
                // After sharing, the saved entry keeps the upload link as its shareUrl.
                Assert.StartsWith("http://127.0.0.1:", (string)SavedList()[0]["shareUrl"]);
                s.Do("click SharePanel/Back", "wait 0.5");
                // The item's Button asks the host to confirm the delete; the host's reply comes
                // back as a YQAlertDialogReturn message with the same dialogID.
                Assert.Contains("[host] openAlertDialog(\"delectLocalVideo\"", s.Do("click " + name + "/Button"));
                string answer = "send YQMessageReceiver YQAlertDialogReturn {\"dialogID\":\"delectLocalVideo\",\"msg\":\"";
                // No leaves the item in the grid; Yes removes the item, its frame folder and its
                // list entry.
                s.Do(answer + "No\"}", "wait 0.5");
                Assert.Contains(name, s.Show("GridContent"));
                s.Do(answer + "Yes\"}", "wait 0.5");
                Assert.DoesNotContain(name, s.Show("VideoListPanel"));
                Assert.False(Directory.Exists(DrawPanel.Instance.screenCapturer.folderPathPre + name));
                Assert.Equal(0, SavedList().Count);
                s.Do("click VideoListPanel/Back", "wait 0.5");
                // Back from the video list returns to the picture table, and the scroll control
                // holds no video items any more.
                Assert.Contains("Title text=", s.Show("SelectionTable/Content"));
                Assert.Empty(YQSrollControl.Instance.videoItemList);
            }
            finally { servers.Stop(); }
        }
    }

    [Fact]
    public void AnActivationCodeIsRefusedByTheLicenceServerAndHelpAndActiveAskTheHost()
    {
        using (var s = new Session("draw"))
        {
            // The host's activation message with a code and a device id.
            string code = "send YQMessageReceiver SetActiveCode {\"code\":\"123456\",\"udid\":\"abc\"}";
            s.Do(code);
            // A processing panel covers the table while the request runs.
            Assert.Contains("ProcessingPanel", s.Show("SelectionTable/Content"));
            // No server listens yet, so the app shows the tip asking to activate while online.
            Assert.True(WaitTip(s, "请在联网状态下激活游戏"));
            var servers = Servers(s);
            try
            {
                // ServersHost answers every licence request with "verification core error" signed
                // with appKey; the app shows this as a wrong-code tip and stays inactive.
                s.Do(code);
                Assert.True(WaitTip(s, "激活码错误"));
                Assert.DoesNotContain("ProcessingPanel", s.Show("SelectionTable/Content"));
                Assert.False(SelectionTablePanel.Instance.isActive);
            }
            finally { servers.Stop(); }
            // With the servers stopped, Help and Active still just call the host.
            Assert.Contains("[host] openHelpView()", s.Do("click Content/Help", "wait 1"));
            Assert.Contains("[host] openActiveView()", s.Do("click Content/Active", "wait 1"));
        }
    }

    static bool WaitTip(Session s, string tip)
    {
        // Polls the table until an ErrorTip with exactly this text shows.
        return s.WaitUntil(() => s.Show("SelectionTable/Content").Contains("ErrorTip text=\"" + tip + "\""), 30);
    }

    /// <summary>A licence server answering the given strings in PostStream's response format, signed with the key.</summary>
    static HttpListener Licence(string answer, string key)
    {
        // The thread serves only the first request and then ends; the listener stays open until
        // the caller closes it.
        var l = new HttpListener();
        l.Prefixes.Add("http://127.0.0.1:" + Settings.GetInt("licencePort", 0) + "/");
        l.Start();
        new Thread(() =>
        {
            var c = l.GetContext();
            var text = Encoding.UTF8.GetBytes(answer);
            // The body is a 4-byte length in BitConverter's byte order, the UTF-8 text, then a
            // 32-byte HMAC-SHA256 of those bytes keyed with key; for "more than device error" that
            // is 4 + 22 + 32 = 58 bytes.
            var body = BitConverter.GetBytes(text.Length).Concat(text).ToArray();
            body = body.Concat(new HMACSHA256(Encoding.UTF8.GetBytes(key)).ComputeHash(body)).ToArray();
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }) { IsBackground = true }.Start();
        return l;
    }

    /// <summary>
    /// The first row is signed with the key the app accepts, so its tip shows; the second is signed
    /// with another key, so its answer must show no tip at all.
    /// </summary>
    [Theory]
    [InlineData("more than device error", "tracing-app", "一个激活码只能激活3台设备")]
    [InlineData("verification core error", "another key", null)]
    public void LicenceAnswersShowTheirTipOnlyWhenTheSignatureHolds(string answer, string key, string tip)
    {
        using (var s = new Session("draw"))
        {
            var l = Licence(answer, key);
            try
            {
                s.Do("send YQMessageReceiver SetActiveCode {\"code\":\"1\",\"udid\":\"abc\"}");
                // Waits for the processing panel to close, then half a second more, so a tip set a
                // little later would still be caught.
                s.WaitUntil(() => !s.Show("SelectionTable/Content").Contains("ProcessingPanel"), 20);
                s.Do("wait 0.5");
                var shown = s.Show("SelectionTable/Content");
                Assert.DoesNotContain("ProcessingPanel", shown);
                if (tip == null) Assert.DoesNotContain("ErrorTip", shown);
                else Assert.Contains("ErrorTip text=\"" + tip + "\"", shown);
            }
            finally { l.Close(); }
        }
    }
}
