/*
 * Runs the tracing app from its start through Session commands (click, wait, drag, touch, slider,
 * send) and reads the shown tree to check page switching, tracing while recording, photos from the
 * picker, and the add, check, back and two-finger controls. RecordingRuleTests drives
 * ScreenCapturer directly, with DrawPanel.Instance's camera data set by hand, to pin down how
 * frames are thinned, stopped and saved. It also calls the panel's private timer formatter by
 * reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The tracing app's drawing session, run from the program's start.</summary>
public class DrawTests
{
    /// <summary>
    /// Pulls the text attribute out of the title's shown line, or an empty string when no text
    /// shows.
    /// </summary>
    static string Title(Session s) { return Regex.Match(s.Show("SelectionTable/Content/Title"), "text=\"([^\"]*)\"").Groups[1].Value; }

    /// <summary>
    /// The 2 s wait lets the camera record frames before the test looks.
    /// </summary>
    static Session Drawing(int picture = 3)
    {
        var s = new Session("draw");
        s.Do("click Picture " + picture, "wait 2");
        return s;
    }

    [Fact]
    public void LeftRightAndDragSwitchAmongTheFourPages()
    {
        using (var s = new Session("draw"))
        {
            // Left on the first page stays on Animal.
            s.Do("click Bottom/Left");
            Assert.Equal("动物 Animal", Title(s));
            s.Do("click Bottom/Right", "wait 2");
            Assert.Equal("植物 Plant", Title(s));
            var page = s.Show("PanelGrid");
            Assert.Contains("Picture 16 sprite=picture16", page);
            Assert.Equal(16, Regex.Matches(page, "Picture \\d+ ").Count);
            // Three more Rights end on Common; the positive drag below moves back one page to
            // Cartoon, while EngineScriptTests shows a negative drag moving forward.
            s.Do("click Bottom/Right", "click Bottom/Right", "click Bottom/Right", "wait 2");
            Assert.Equal("常识 Common", Title(s));
            s.Do("drag PanelScrollView 1200", "wait 2");
            Assert.Equal("动漫 Cartoon", Title(s));
            Assert.Contains("Picture 32 ", s.Show("PanelGrid"));
        }
    }

    [Fact]
    public void APictureIsTracedWhileTheCameraRecordsCorrectedFrames()
    {
        using (var s = Drawing())
        {
            var layers = s.Show("DrawContainer");
            // The colour layer starts fully transparent over an outline at half alpha; the slider
            // at 0.75 brings the colour layer to 0.50.
            Assert.Contains("DrawCanvasColor sprite=picture03 alpha=0.00", layers);
            Assert.Contains("DrawCanvasLine sprite=outline03 alpha=0.50", layers);
            s.Do("slider DrawContent/Slider 0.75");
            Assert.Contains("DrawCanvasColor sprite=picture03 alpha=0.50", s.Show("DrawContainer"));
            // The preview shows the corrected 480x680 frame.
            Assert.Contains("RawImage texture=480x680", s.Show("DrawPanel/Content"));
            // After about 2 s the recorder has written 20 to 31 .yj frames under persistent/video,
            // each a 480x680 image.
            var frames = Directory.GetFiles(Path.Combine(s.Dir, "persistent", "video"), "*.yj");
            Assert.InRange(frames.Length, 20, 31);
            var frame = new Texture2D(2, 2);
            frame.LoadImage(File.ReadAllBytes(frames[0]));
            Assert.Equal(new[] { 480, 680 }, new[] { frame.width, frame.height });
            Assert.Contains("Time text=\"00:00:01\"", s.Show("TimerPanel"));
            // The timer's dot blinks: whether it shows flips within half a second.
            bool dot = s.Show("TimerPanel").Contains("Point");
            s.Do("wait 0.5");
            Assert.NotEqual(dot, s.Show("TimerPanel").Contains("Point"));
        }
    }

    [Fact]
    public void AnAlbumOrCameraPhotoGetsItsOutlineFromEdgeDetection()
    {
        using (var s = new Session("draw"))
        {
            // Without albumImage set, the picker cancels and the app stays on the table.
            s.Do("click Bottom/Gallery", "wait 2");
            Assert.Contains("[device] pick cancelled", string.Join("\n", Engine.LogFrom(0)));
            Assert.Contains("Title text=", s.Show("SelectionTable/Content"));
            // A 60x60 photo with a bright 20x20 square over x and y 20 to 39 on dark blue; x is i
            // % 60 and y is i / 60.
            var photo = new Texture2D(60, 60);
            photo.SetPixels32(Enumerable.Range(0, 3600).Select(i => i % 60 >= 20 && i % 60 < 40 && i / 60 >= 20 && i / 60 < 40
                ? new Color32(250, 250, 250, 255) : new Color32(20, 20, 60, 255)).ToArray());
            string file = Path.Combine(s.Dir, "photo.png");
            File.WriteAllBytes(file, photo.EncodeToPNG());
            // With albumImage set, the picker returns this file as a texture named after it, so
            // the colour layer shows sprite photo.
            Settings.Set("albumImage", file);
            s.Do("click Bottom/Camera", "wait 2");
            Assert.Contains("DrawCanvasColor sprite=photo", s.Show("DrawContainer"));
            var outline = ((UnityEngine.UI.Image)Player.Find("DrawCanvasLine").GetComponent(typeof(UnityEngine.UI.Image))).sprite.texture.GetPixels32();
            // Some row from 17 to 22 in column 30 is full red, at the square's horizontal edge on
            // row 20; the square's centre (30,30) and the corner (5,5) are flat and stay
            // transparent.
            Assert.Contains(Enumerable.Range(17, 6), y => outline[y * 60 + 30].r == 255);
            Assert.Equal(0, outline[30 * 60 + 30].a);
            Assert.Equal(0, outline[5 * 60 + 5].a);
        }
    }

    [Fact]
    public void AddOpensTheTableWithoutVideoAndCameraAndResetPutsTheOverlayBack()
    {
        using (var s = Drawing())
        {
            // Add opens the table with Cancel but without the Video and Camera buttons; Cancel
            // goes back to the drawing.
            s.Do("click DrawContent/Add", "wait 1");
            var bottom = s.Show("SelectionTable/Content/Bottom");
            Assert.Contains("Cancel", bottom);
            Assert.DoesNotContain("Video", bottom);
            Assert.DoesNotContain("Camera", bottom);
            s.Do("click Bottom/Cancel", "wait 1");
            Assert.Contains("Check [button]", s.Show("DrawContent"));
            // Picking a picture after Add swaps the overlay's picture.
            s.Do("click DrawContent/Add", "wait 0.5", "click Picture 7", "wait 1");
            Assert.Contains("DrawCanvasColor sprite=picture07", s.Show("DrawContainer"));
            // Two fingers 400 apart, then moved further apart with the right one shifted 20 in y,
            // then lifted: the overlay gets a rotation.
            s.Do("touch 300 800 700 800", "touch 320 800 740 820", "touch");
            Assert.Contains("rot=", s.Show("DrawContainer"));
            s.Do("click DrawContent/Reset");
            // After Reset the DrawContainer line is its bare name, with none of the rot= or other
            // attributes Show adds.
            Assert.StartsWith("DrawContainer\n", s.Show("DrawContainer").Split(new[] { "show DrawContainer\n" }, 0)[1]);
        }
    }

    [Fact]
    public void CheckCountsDownToTheFinalFrameAndConfirmOpensTheReplay()
    {
        using (var s = Drawing())
        {
            // One second into the countdown the sprite is Countdown2; Cancel returns to drawing.
            s.Do("click DrawContent/Check", "wait 1");
            Assert.Contains("Countdown sprite=Countdown2", s.Show("CountdownPanel"));
            s.Do("click CountdownPanel/Cancel", "wait 3");
            Assert.Contains("Check [button]", s.Show("DrawContent"));
            // 3.2 s lets the countdown run out and show the final 480x680 frame; Confirm stops the
            // camera and opens the share panel, whose Play and Stop swap.
            s.Do("click DrawContent/Check", "wait 3.2");
            Assert.Contains("FinalImage texture=480x680", s.Show("DrawPanel/Content"));
            s.Do("click FinalPanel/Confirm", "wait 0.5");
            Assert.Contains("[camera] stop", string.Join("\n", Engine.LogFrom(0)));
            s.Do("click SharePanel/Play", "wait 0.5");
            Assert.Contains("Stop [button]", s.Show("SharePanel"));
            s.Do("click SharePanel/Stop");
            Assert.Contains("Play [button]", s.Show("SharePanel"));
        }
    }

    [Fact]
    public void BackAsksTheHostAndOnlyYesEndsTheSession()
    {
        using (var s = Drawing())
        {
            string dialog = "send YQMessageReceiver YQAlertDialogReturn {\"dialogID\":\"backToSelection\",\"msg\":\"";
            // Back only asks the host; its answer arrives as a YQAlertDialogReturn message with
            // dialogID backToSelection.
            Assert.Contains("[host] openAlertDialog(\"backToSelection\"", s.Do("click DrawContent/Back"));
            s.Do(dialog + "No\"}", "wait 1");
            // After No the timer keeps running: the time line, the second line of Show's output,
            // changes within 1 s.
            string time = s.Show("TimerPanel/Time");
            s.Do("wait 1");
            Assert.NotEqual(time.Split('\n')[1], s.Show("TimerPanel/Time").Split('\n')[1]);
            // Yes returns to the picture table and empties DrawPanel.
            s.Do("click DrawContent/Back", dialog + "Yes\"}", "wait 0.5");
            Assert.Contains("Title text=", s.Show("SelectionTable/Content"));
            Assert.DoesNotContain("Content", s.Show("DrawPanel"));
        }
    }

    [Fact]
    public void TwoFingersScaleTheOverlayWithinItsLimitsAndRotateIt()
    {
        using (var s = Drawing())
        {
            var overlay = Player.Find("DrawContent/DrawContainer").transform;
            // Spreading the fingers from 400 to 520 apart reaches the upper limit 1.4, and
            // spreading further to 600 leaves it there.
            s.Do("touch 300 800 700 800", "touch 240 800 760 800");
            Assert.Equal(1.4f, overlay.localScale.x, 3);
            s.Do("touch 200 800 800 800");
            Assert.Equal(1.4f, overlay.localScale.x, 3);
            // Squeezing to 300 apart reaches the lower limit 0.4; 240 apart and lifting the
            // fingers keep it.
            s.Do("touch 250 800 750 800", "touch 350 800 650 800");
            Assert.Equal(0.4f, overlay.localScale.x, 3);
            s.Do("touch 380 800 620 800", "touch");
            Assert.Equal(0.4f, overlay.localScale.x, 3);
            // A new pair whose right finger moves 100 in y turns the overlay about z.
            s.Do("touch 300 800 700 800", "touch 300 800 700 900");
            Assert.NotEqual(0f, overlay.localEulerAngles.z);
        }
    }
}

/// <summary>The rules the recording rests on: ScreenCapturer's thinning, stop and save, and the timer's text.</summary>
public class RecordingRuleTests
{
    /// <summary>
    /// Fills DrawPanel.Instance.webCamTextureData with a 640x480 frame of zero pixels before
    /// recording starts, then captures the given number of frames.
    /// </summary>
    static ScreenCapturer Recorder(int frames)
    {
        DrawPanel.Instance.webCamTextureData = new Color32[640 * 480];
        var c = new ScreenCapturer();
        c.InitRecord();
        for (int i = 0; i < frames; i++) c.CaptureScreen(640, 480);
        return c;
    }

    [Fact]
    public void TwoFullCyclesAreThinnedToOneCycleKeepingEveryOtherFrame()
    {
        using (var s = new Session("draw"))
        {
            // 600 captures numbered 0 to 599 are thinned to the odd ones, 1, 3, ..., 599, which is
            // 300 files; 0.yj is gone from disk and newRecords is empty.
            var c = Recorder(600);
            Assert.Empty(c.newRecords);
            Assert.Equal(300, c.original.Count);
            Assert.EndsWith("/1.yj", c.original[0]);
            Assert.EndsWith("/599.yj", c.original[299]);
            Assert.False(File.Exists(c.folderPathPre + "video/0.yj"));
            // Ten more captures and StopRecord still leave 300 frames, in numeric order of their
            // file names.
            for (int i = 0; i < 10; i++) c.CaptureScreen(640, 480);
            c.StopRecord();
            Assert.Equal(300, c.original.Count);
            Assert.Equal(c.original.OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))), c.original);
        }
    }

    [Fact]
    public void SaveVideoCopiesTheKeptFramesRenumberedAndRefusesAnExistingName()
    {
        using (var s = new Session("draw"))
        {
            // Five frames saved as 1700000000 are copied and renumbered 000 to 004; the originals
            // stay, and a second save under the same name returns false.
            var c = Recorder(5);
            c.StopRecord();
            Assert.True(c.SaveVideo("1700000000"));
            var saved = Directory.GetFiles(c.folderPathPre + "1700000000").Select(Path.GetFileName).OrderBy(n => n);
            Assert.Equal(new[] { "000.yj", "001.yj", "002.yj", "003.yj", "004.yj" }, saved);
            Assert.True(File.Exists(c.original[4]));
            Assert.False(c.SaveVideo("1700000000"));
        }
    }

    [Fact]
    public void TheRecordingTimerShowsHoursMinutesAndSeconds()
    {
        using (var s = Drawing())
        {
            // secondToString is private, so it is called by reflection; 3725 s is 1 h (3600) + 2
            // min (120) + 5 s, shown as 01:02:05.
            typeof(DrawPanel).GetMethod("secondToString", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(DrawPanel.Instance, new object[] { 3725 });
            Assert.Contains("Time text=\"01:02:05\"", s.Show("TimerPanel/Time"));
        }
    }

    /// <summary>
    /// Unlike DrawTests.Drawing, this waits only 1 s after picking picture 3.
    /// </summary>
    static Session Drawing() { var s = new Session("draw"); s.Do("click Picture 3", "wait 1"); return s; }
}
