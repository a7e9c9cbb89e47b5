// Each engine script in its own scene, started as its program starts; then the rules they rest on.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;

public class EngineScriptTests
{
    /// <summary>
    /// Reads a private instance field by name through reflection; for a wrong name GetField returns
    /// null and the GetValue call throws.
    /// </summary>
    static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    /// <summary>
    /// Finds the object at path and returns its component of type T.
    /// </summary>
    static T Get<T>(string path) { return Player.Find(path).GetComponent<T>(); }

    // Frames run while the worker thread works in real time, until the condition holds.
    static void Until(Session s, Func<bool> done)
    {
        // Up to 150 rounds, each a 0.1 s game step plus 20 ms of real sleep, so the worker thread
        // gets real time to finish; the final assert fails the test if the condition never held.
        for (int i = 0; i < 150 && !done(); i++) { s.Player.Execute("wait 0.1"); Thread.Sleep(20); }
        Assert.True(done());
    }

    // Ends the session: OnDestroy stops the script's worker thread.
    static void EndsWorker(Session s, MonoBehaviour script)
    {
        // The worker must be running first; then the session is disposed and the thread gets 5 s
        // to exit.
        var worker = (Thread)Field(script, "mDetectThread");
        Assert.True(worker.IsAlive);
        s.Dispose();
        Assert.True(worker.Join(5000));
    }

    static Texture2D Picture(int w, int h, Func<int, int, Color32> pixel)
    {
        var t = new Texture2D(w, h);
        // Pixel index i is (i % w, i / w), in SetPixels32 order.
        t.SetPixels32(Enumerable.Range(0, w * h).Select(i => pixel(i % w, i / w)).ToArray());
        return t;
    }

    static Color32 Gray(int v) { return new Color32((byte)v, (byte)v, (byte)v, 255); }
    /// <summary>
    /// Red rises with x over 0 to 639 and green with y over 0 to 479, by integer division; at
    /// (545,0) red is 545*255/639 = 217 and green 0.
    /// </summary>
    static Color32 Gradient(int x, int y) { return new Color32((byte)(x * 255 / 639), (byte)(y * 255 / 479), 0, 255); }
    static readonly Color32 Red = new Color32(255, 0, 0, 255), Green = new Color32(0, 255, 0, 255);

    // A 640x480 camera picture with two letter cards, as PNG.
    static string Cards(string dir, string left, Brush leftCard, string right, Brush rightCard)
    {
        // A white 640x480 image; each card is a 150x200 rectangle at y 140, one at x 170 and one
        // at x 370, with its letter in white 100-pixel bold at the centre; the file is named after
        // both letters.
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, left + right + ".png");
        using (var bmp = new Bitmap(640, 480))
        using (var g = Graphics.FromImage(bmp))
        using (var font = new Font(FontFamily.GenericSansSerif, 100, FontStyle.Bold, GraphicsUnit.Pixel))
        {
            g.Clear(System.Drawing.Color.White);
            var centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            foreach (var card in new[] { Tuple.Create(170, left, leftCard), Tuple.Create(370, right, rightCard) })
            {
                var r = new RectangleF(card.Item1, 140, 150, 200);
                g.FillRectangle(card.Item3, r);
                g.DrawString(card.Item2, font, Brushes.White, r, centre);
            }
            bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        }
        return file;
    }

    [Fact]
    public void DoFindsTheEdgesOfTestPicAndSaveWritesThePlane()
    {
        using (var s = new Session("edges", 0.5f))
        {
            // A dark square (edges) and a faint one (below Canny's thresholds) on grey.
            var pic = Picture(200, 160, (x, y) => y < 40 || y >= 120 ? Gray(200) : x >= 20 && x < 80 ? Gray(30) : x >= 120 && x < 180 ? Gray(206) : Gray(200));
            s.Do("click DO", "wait 0.1"); // no picture yet: the click only logs why
            Directory.CreateDirectory(Application.dataPath + "/Raw");
            // The script's picture is written as Raw/TestPic.jpg under Application.dataPath at
            // JPEG quality 100.
            File.WriteAllBytes(Application.dataPath + "/Raw/TestPic.jpg", pic.EncodeToJPG(100));
            Assert.Contains("gui button DO", s.Show());
            string file = Path.Combine(s.Dir, "edges.png");
            // The second click runs the detection, and save writes the Plane's texture to
            // edges.png.
            Assert.Contains("saved " + file, s.Do("click DO", "wait 0.1", "save Plane " + file));
            Assert.Contains("Plane texture=200x160", s.Show("Plane"));
            var shown = new Texture2D(2, 2);
            shown.LoadImage(File.ReadAllBytes(file));
            var px = shown.GetPixels32();
            // Each pixel is red or green; the dark square's outline is about 2 × (60 + 80) = 280
            // pixels, inside the 200 to 400 greens expected in the left half, and the faint square
            // on the right gives none.
            Assert.All(px, p => Assert.True(p.Equals(Red) || p.Equals(Green)));
            Assert.InRange(px.Where((p, i) => p.Equals(Green) && i % 200 < 100).Count(), 200, 400);
            Assert.DoesNotContain(px.Where((p, i) => i % 200 >= 100), p => p.Equals(Green));
            Assert.Equal(0, Engine.ErrorCount);
        }
    }

    [Fact]
    public void CameraFramesAreCorrectedTo480x680OnThePlane()
    {
        // Not in a using block: EndsWorker disposes the session itself.
        var s = new Session("affine", 0.5f);
        var script = Get<ImageAffineCorrection>("ImageAffineCorrection");
        Directory.CreateDirectory(s.Dir);
        string file = Path.Combine(s.Dir, "camera.png");
        File.WriteAllBytes(file, Picture(640, 480, Gradient).EncodeToPNG());
        // cameraImage names the picture the camera shows.
        Settings.Set("cameraImage", file);
        var plane = Get<Renderer>("Plane");
        // The output's first corner shows the camera's point (545,0): red 217, green 0.
        Until(s, () => ((Texture2D)plane.material.mainTexture).GetPixels32()[0].r == 217);
        // The plane's texture is the corrected 480x680 frame.
        Assert.Equal(480, plane.material.mainTexture.width);
        Assert.Equal(680, plane.material.mainTexture.height);
        EndsWorker(s, script);
    }

    [Fact]
    public void TheOverlayShowsTheRedAndBlueLettersTheCameraSees()
    {
        using (var s = new Session("recognition", 0.5f))
        {
            var script = Get<LettersRecongnition>("LettersRecongnition");
            // Red card A on the left, blue card B on the right; the label lists the red then the
            // blue letters, each followed by |.
            Settings.Set("cameraImage", Cards(s.Dir, "A", Brushes.Red, "B", Brushes.Blue));
            Until(s, () => GUI.Drawn.Contains("label 红:A|蓝:B|"));
            // The camera picture is drawn as a 640x480 GUI texture.
            Assert.Contains("gui texture  640x480", s.Show());
            EndsWorker(s, script);
        }
    }

    [Fact]
    public void TheCameraRunsAndTheWorkerTakes640x480Frames()
    {
        // Not in a using block, as EndsWorker disposes the session.
        var s = new Session("webcam", 0.5f);
        var script = Get<WebCam>("WebCam");
        var camera = (WebCamTexture)Field(script, "mWebCamTexture");
        Assert.True(camera.isPlaying);
        // The canvas has an empty Result text and a WebcamImage showing the 640x480 camera
        // texture.
        Assert.Matches("Canvas\n  Result text=\"\".*\n  WebcamImage.* texture=640x480", s.Show("Canvas"));
        // Update hands the camera's frames to the worker, which drops the placeholder before the first real frame
        // and marks each 640x480 one done.
        Until(s, () => (bool)Field(script, "mDetectCompleted"));
        // The worker records the size of the frame it took.
        Assert.Equal(new[] { 640, 480 }, new[] { (int)Field(script, "mTextureWidth"), (int)Field(script, "mTextureHeight") });
        EndsWorker(s, script);
    }

    [Fact]
    public void TheExampleTweensMoveRotateScaleAndFade()
    {
        using (var s = new Session("tween-ui", 0.5f))
        {
            // Half a second in, the button's position, the UIExampleCS object's height and the
            // image's green are checked in ranges short of their end values.
            var button = Get<RectTransform>("Canvas/Button");
            var image = button.GetComponent<Image>();
            Assert.InRange(button.anchoredPosition.x, 80, 120);
            Assert.InRange(button.anchoredPosition.y, 40, 60);
            Assert.InRange(Player.Find("UIExampleCS").transform.position.y, 0.3f, 0.7f);
            Assert.InRange(image.color.g, 0.3f, 0.7f);
            // By 2 s the volume tween has logged 0.7 and the move, colour and height tweens have
            // ended at exact values, while the button is still turning, between 30 and 60 degrees.
            Assert.Contains("[log] volume:0.7", s.Do("wait 2"));
            Assert.Equal(new Vector2(200, -100), button.anchoredPosition);
            Assert.Equal(Color.green, image.color);
            Assert.Equal(1f, Player.Find("UIExampleCS").transform.position.y);
            Assert.InRange(button.localEulerAngles.z, 30, 60);
            Assert.Contains("Button [button] pos=(200.0, -100.0, 0.0) rot=(0.0, 0.0, ", s.Show("Canvas"));
            // 1.2 s later the scale is between 1 and 2 and the rotation is at 90; 2.5 s after that
            // the scale is 2 and the rotation is back near 0.
            Assert.Matches(@"scale=\(1\.\d, 1\.\d, 1\.\d\) rot=\(0\.0, 0\.0, 90\.0\)", s.Do("wait 1.2", "show Canvas"));
            Assert.Contains("Button [button] pos=(200.0, -100.0, 0.0) scale=(2.0, 2.0, 2.0)", s.Do("wait 2.5", "show Canvas"));
            Assert.True(button.localEulerAngles.z < 0.5f || button.localEulerAngles.z > 359.5f);
            Assert.Equal(0, Engine.ErrorCount);
        }
    }

    [Fact]
    public void ScenesSwitchResidentsStayAndPanelScriptsDoTheirPart()
    {
        using (var s = new Session("letters"))
        {
            string log = string.Join("\n", Engine.LogFrom(0));
            // Scenes load as boot, loading, game; LoadingPanel and the YQ receiver and audio
            // manager stay as roots, and GotoScene is gone.
            Assert.Contains("[scene] boot\n[scene] loading\n[scene] game", log);
            string roots = s.Show();
            Assert.Contains("LoadingPanel\nYQMessageReceiver\nYQAudioManager\n", roots);
            Assert.DoesNotContain("GotoScene", roots);
            // Clicking Primer plays m0001.
            Assert.Contains("[audio] play m0001", s.Do("click Primer", "wait 2"));
            // ClampScrollrect keeps the map's bottom from rising above 95; the layers follow the scroll.
            var view = Player.Find("Primer_Foreground/ScrollRect");
            var content = view.GetComponent<ScrollRect>().content;
            // A drag by 500 then by -1000 in y, each followed by 0.5 s, goes straight to each drag
            // handler on the scroll view.
            foreach (float dy in new[] { 500f, -1000f })
            {
                var e = new PointerEventData(null) { delta = new Vector2(0, dy) };
                foreach (var h in view.GetComponents<IDragHandler>()) h.OnDrag(e);
                s.Player.Run(0.5f);
            }
            // The content ends at y -905; both layers move down, the interlayer further than the
            // background.
            Assert.Equal(-905f, content.anchoredPosition.y);
            float back = Player.Find("Content/Background").transform.localPosition.y, inter = Player.Find("Content/Interlayer").transform.localPosition.y;
            Assert.True(back < 0 && inter < back);
        }
        using (var s = new Session("draw"))
        {
            // YQSelectionScrollView: a drag ends on the nearest page, which it then slides to.
            s.Do("drag PanelScrollView -1200", "wait 3");
            Assert.InRange(Get<ScrollRect>("PanelScrollView").horizontalNormalizedPosition, 0.32f, 0.34f);
            Assert.DoesNotContain("Animal", s.Show("SelectionTable/Content/Title"));
        }
    }

    [Fact]
    public void PerspectiveCornersEdgeThresholdsAndLetterCodes()
    {
        // The scripts' four corner pairs: each corner and the diagonals' crossing (a perspective, not affine, map).
        AlgorithmInstance.SetFilpImage(0);
        // Camera (545,0) maps to output (0,0), (545,480) to (480,0), (150,380) to (480,680) and
        // (150,100) to (0,680).
        float[] src = { 545, 0, 545, 480, 150, 380, 150, 100 }, dst = { 0, 0, 480, 0, 480, 680, 0, 680 };
        AlgorithmInstance.SetAffineCorrection(1, ref src[0], ref dst[0], 480, 680);
        var cam = Picture(640, 480, Gradient).GetPixels32();
        var outp = new Color32[480 * 680];
        AlgorithmInstance.AffineCorrectionImage(ref cam[0], 640, 480, 0, ref outp[0], 255, 255, 255, 255);
        // Each check is output x, y then camera x, y; the centre (240,340) must show (296,240),
        // where the source diagonals cross at t = 480/760 along both, giving x = 545 - 395t ≈ 296
        // and y = 240; red and green may be off by 3.
        foreach (var c in new[] { new[] { 0, 0, 545, 0 }, new[] { 479, 0, 545, 479 }, new[] { 479, 679, 150, 380 }, new[] { 0, 679, 150, 100 }, new[] { 240, 340, 296, 240 } })
        {
            Color32 got = outp[c[1] * 480 + c[0]], want = Gradient(c[2], c[3]);
            Assert.InRange(got.r - want.r, -3, 3);
            Assert.InRange(got.g - want.g, -3, 3);
        }
        // Canny 50/80 (3x3 Sobel): a grey step of 15 stays below, one of 25 is an edge; edges green on red.
        var pic = Picture(90, 20, (x, y) => Gray(x < 30 ? 100 : x < 60 ? 115 : 140)).GetPixels32();
        // After the 50/80 thresholds come the edge colour, green, and the background colour, red,
        // each as RGBA.
        AlgorithmInstance.DetectEdges(ref pic[0], 90, 20, 0, 50, 80, 0, 255, 0, 255, 255, 0, 0, 255);
        Assert.All(pic.Where((p, i) => !p.Equals(Red)), p => Assert.Equal(Green, p));
        // Non-green pixels map to 59 so only green ones are tested: every green lies in columns 58
        // to 61, at the step of 25, and 20 to 40 greens is one or two columns of 20 rows.
        Assert.All(pic.Select((p, i) => p.Equals(Green) ? i % 90 : 59), x => Assert.InRange(x, 58, 61));
        Assert.InRange(pic.Count(p => p.Equals(Green)), 20, 40);
        // Letter codes 1-26 are A-Z, anything else '\0'; colour 1 red, 2 blue, else black.
        Assert.Equal("\0ABCZ\0", new string(new byte[] { 0, 1, 2, 3, 26, 27 }.Select(b => new LetterObject(b, 1).mLetter).ToArray()));
        Assert.Equal(new[] { Color.black, Color.red, Color.blue, Color.black }, new byte[] { 0, 1, 2, 3 }.Select(b => new LetterObject(1, b).mColor));
        // DetectLetters: cards left to right, blue K then red Z; 0 ends the list.
        var t = new Texture2D(2, 2);
        // A unique temp folder holds the card file, deleted as soon as it is loaded.
        string dir = Path.Combine(Path.GetTempPath(), "cards-" + Guid.NewGuid().ToString("N"));
        t.LoadImage(File.ReadAllBytes(Cards(dir, "K", Brushes.Blue, "Z", Brushes.Red)));
        Directory.Delete(dir, true);
        var frame = t.GetPixels32();
        byte[] letters = new byte[64], colours = new byte[64];
        // Both arrays hold 64; K = 11 and Z = 26 come left to right, with colours blue 2 and red
        // 1.
        AlgorithmInstance.DetectLetters(ref frame[0], 640, 480, ref letters[0], ref colours[0], 64);
        Assert.Equal(new byte[] { 11, 26, 0 }, letters.Take(3));
        Assert.Equal(new byte[] { 2, 1, 0 }, colours.Take(3));
    }

    [Fact]
    public void TweenEndsDelaysRepeatsAndCancel()
    {
        using (var s = new Session("tween-rigidbody", 0.5f))
        {
            // Half a second in, the sphere is turned to between 300 and 330 degrees about z.
            var ball = Player.Find("Sphere1").transform;
            Assert.InRange(ball.localEulerAngles.z, 300, 330);
            Assert.Equal(Vector3.zero, ball.position); // the move waits 1 s
            // 90 frames of 1/30 s run the scene 3 s further, recording z on each frame.
            var zs = Enumerable.Range(0, 90).Select(i => { s.Player.Run(1 / 30f); return ball.position.z; }).ToArray();
            Assert.Equal(270, ball.localEulerAngles.z, 3); // the end
            // setRepeat(-1): it reaches (2,0,7) exactly, then starts again from the start value.
            Assert.True(zs.Count(z => z == 7f) >= 2);
            // Within two frames after the first exact 7, z has dropped below 1.
            Assert.Contains(zs.Skip(Array.IndexOf(zs, 7f)).Take(2), z => z < 1);
            // Cancelling the sphere's tweens leaves it where it is over the next second.
            LeanTween.cancel(ball.gameObject);
            var at = ball.position;
            s.Do("wait 1");
            Assert.Equal(at, ball.position);

            var go = new GameObject("Box");
            int done = 0, cancelled = 0;
            // A 0.5 s move repeated twice calls its completion once, after both passes; the scale,
            // delayed 0.5 s, is cancelled before it starts and never calls back.
            LeanTween.move(go, new Vector3(1, 0, 0), 0.5f).setRepeat(2).setOnComplete(() => done++);
            LeanTween.scale(go, Vector3.one * 2, 0.5f).setDelay(0.5f).setOnComplete(() => cancelled++).cancel(go);
            // At 0.7 s the move is 0.2 s into its second pass, so x is partway; at 1.2 s it is
            // done at (1,0,0) with the scale unchanged.
            s.Player.Run(0.7f);
            Assert.Equal(0, done);
            Assert.InRange(go.transform.position.x, 0.1f, 0.9f);
            s.Player.Run(0.5f);
            Assert.Equal(1, done);
            Assert.Equal(new Vector3(1, 0, 0), go.transform.position);
            Assert.Equal(Vector3.one, go.transform.localScale);
            Assert.Equal(0, cancelled);
        }
    }
}
