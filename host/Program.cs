// The host's part: starts a program's first scene and runs the player loop on the user's commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Accepts exactly one argument that names a registered program; anything else prints the
    /// choices joined by "|" and returns exit code 2. Otherwise it runs 3 seconds of engine time
    /// before reading the first command. It then reads standard input line by line until end of
    /// input or until Quit is set, and resets the engine before returning 0.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length != 1 || !Scenes.Programs.Contains(args[0]))
        {
            Console.WriteLine("usage: Host.exe " + string.Join("|", Scenes.Programs));
            return 2;
        }
        var player = new Player(args[0]);
        player.Run(3);
        string line;
        while (!player.Quit && (line = Console.ReadLine()) != null) player.Execute(line);
        Engine.Reset();
        return 0;
    }
}

/// <summary>The player loop and the user's commands; tests drive it the same way.</summary>
public class Player
{
    /// <summary>
    /// Set by the "quit" command or by the engine's OnQuit callback; Main stops reading input as
    /// soon as it is true.
    /// </summary>
    public bool Quit;

    /// <summary>
    /// Order matters: the engine is reset before the quit hook is installed, and the scenes are
    /// registered before the first one is loaded. For example, "letters" registers its game scene
    /// and then loads "boot".
    /// </summary>
    public Player(string program)
    {
        Engine.Reset();
        PlayerPrefs.Reload();
        Engine.OnQuit = () => Quit = true;
        Scenes.Register(program);
        Engine.LoadSceneNow(Scenes.First(program));
    }

    public void Run(float seconds) { Engine.Run(seconds); }

    /// <summary>
    /// A blank line does nothing and is not echoed. Commands that act on the scene fall through to
    /// one Engine.Step so their effects are processed; wait, show, save, quit and unknown commands
    /// return before it. An exception from any command, such as a missing argument or a number that
    /// fails to parse, is written as "command failed", and the step still runs.
    /// </summary>
    public void Execute(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        Engine.Write("> " + line.Trim());
        try
        {
            switch (parts[0])
            {
                // Rest keeps the spaces inside the path, so "click Canvas/Start Button" passes
                // "Canvas/Start Button".
                case "click": Click(Rest(line, 1)); break;
                // The key name is matched case-insensitively, so "key space" works; an unknown
                // name throws and is reported.
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true)); break;
                case "touch":
                    // Arguments are read as x y pairs, and a trailing odd number is dropped. For
                    // example, "touch 10 20 30" sets one touch at (10, 20), and a bare "touch"
                    // sets none.
                    Input.SetTouches(Enumerable.Range(0, (parts.Length - 1) / 2)
                        .Select(i => new Vector2(float.Parse(parts[1 + 2 * i]), float.Parse(parts[2 + 2 * i]))).ToArray());
                    break;
                // The vertical amount is optional and defaults to 0.
                case "drag": Drag(parts[1], float.Parse(parts[2]), parts.Length > 3 ? float.Parse(parts[3]) : 0); break;
                case "slider": Find(parts[1]).GetComponent<Slider>().value = float.Parse(parts[2]); break;
                // The message text is everything after the third word, including its spaces.
                case "send": AndroidHost.UnitySendMessage(parts[1], parts[2], Rest(line, 3)); break;
                case "wait": Run(float.Parse(parts[1])); return;
                case "show": Show(parts.Length > 1 ? Find(parts[1]).transform : null); return;
                case "save": Save(Find(parts[1]), parts[2]); return;
                case "quit": Quit = true; return;
                default: Engine.Write("unknown command: " + parts[0]); return;
            }
        }
        catch (Exception e) { Engine.Write("command failed: " + e.Message); }
        Engine.Step();
    }

    /// <summary>
    /// Splitting into at most n+1 pieces leaves the remainder of the line in the last piece. For
    /// example, Rest("send Obj Method a b", 3) gives "a b". With n words or fewer it gives "".
    /// </summary>
    static string Rest(string line, int n)
    {
        var words = line.Trim().Split(new[] { ' ' }, n + 1, StringSplitOptions.RemoveEmptyEntries);
        return words.Length > n ? words[n] : "";
    }

    /// <summary>An active object by its path from the root, or by the end of its path.</summary>
    public static GameObject Find(string path)
    {
        // The path is compared with a leading "/" added, so "Canvas/Button" and "/Canvas/Button"
        // both match "/Canvas/Button". A path without a leading slash also matches any object
        // whose full path ends in "/" plus the path. The first active match in AllObjects order
        // wins.
        var go = Engine.AllObjects().Where(o => o.activeInHierarchy).FirstOrDefault(o =>
        {
            string full = Engine.FullPath(o.transform);
            return full == "/" + path.TrimStart('/') || (!path.StartsWith("/") && full.EndsWith("/" + path));
        });
        if (go == null) throw new ArgumentException("no active object " + path);
        return go;
    }

    /// <summary>A pointer click: the nearest object up the hierarchy that handles it, else a GUI button.</summary>
    public static void Click(string path)
    {
        GameObject go = null;
        // When no active object matches, the click goes to the GUI button of the same name.
        try { go = Find(path); }
        catch (ArgumentException)
        {
            Engine.Write("no active object " + path + ": clicking the GUI button " + path);
            GUI.Click(path);
            return;
        }
        // The first transform up the chain that has any click handler gets all of its handlers
        // called, and ancestors above it are not tried. An exception in one handler is logged and
        // does not stop the others.
        for (var t = go.transform; t != null; t = t.parent)
        {
            var handlers = t.GetComponents<IPointerClickHandler>();
            if (handlers.Length == 0) continue;
            foreach (var h in handlers)
                try { h.OnPointerClick(new PointerEventData(null)); }
                catch (Exception e) { Debug.LogException(e); }
            return;
        }
        Engine.Write("nothing to click at " + path);
    }

    /// <summary>
    /// Unlike Click, only handlers on the object itself receive the drag. They get begin, drag and
    /// end in that order, all with the same event data.
    /// </summary>
    static void Drag(string path, float dx, float dy)
    {
        var go = Find(path);
        var data = new PointerEventData(null) { delta = new Vector2(dx, dy) };
        foreach (var h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
    }

    public static void Show(Transform root)
    {
        // A null root prints every scene root; the GUI items drawn are listed after the objects.
        foreach (var t in root != null ? new[] { root } : Engine.Roots().Select(g => g.transform).ToArray()) Show(t, 0);
        foreach (var d in GUI.Drawn) Engine.Write("gui " + d);
    }

    static void Show(Transform t, int depth)
    {
        // An inactive or clipped object is skipped together with its whole subtree. The indent is
        // two spaces per level.
        if (!t.gameObject.activeInHierarchy || Clipped(t)) return;
        Engine.Write(new string(' ', depth * 2) + t.name + Describe(t));
        foreach (Transform c in t) Show(c, depth + 1);
    }

    /// <summary>A page of a scroll view's content that lies outside the view, as its mask hides it.</summary>
    static bool Clipped(Transform t)
    {
        // Only a RectTransform that is a direct child of the content of a ScrollRect sitting on
        // its grandparent can be clipped.
        var view = t.parent == null || t.parent.parent == null ? null : t.parent.parent.GetComponent<ScrollRect>();
        if (view == null || view.content != t.parent || !(t is RectTransform)) return false;
        Vector3 d = t.position - view.transform.position;
        Vector2 size = ((RectTransform)t).sizeDelta, viewSize = ((RectTransform)view.transform).sizeDelta;
        // The page counts as hidden when its centre lies at least half the sum of both sizes,
        // minus 1, from the view's centre on either axis. For example, a 1080-wide page in a
        // 1080-wide view at offset 1080 gives 1080 >= 1079, so it is clipped; at offset 0 it is
        // shown.
        return Mathf.Abs(d.x) >= (size.x + viewSize.x) / 2 - 1 || Mathf.Abs(d.y) >= (size.y + viewSize.y) / 2 - 1;
    }

    /// <summary>
    /// Only values that differ from the defaults are appended, so an untouched object prints just
    /// its name.
    /// </summary>
    static string Describe(Transform t)
    {
        string s = "";
        var text = t.GetComponent<Text>();
        if (text != null) s += " text=\"" + text.text + "\"";
        var image = t.GetComponent<Image>();
        if (image != null && image.sprite != null) s += " sprite=" + image.sprite.name;
        var graphic = t.GetComponent<Graphic>();
        if (graphic != null && graphic.color.a < 1) s += " alpha=" + graphic.color.a.ToString("0.00");
        var raw = t.GetComponent<RawImage>();
        if (raw != null && raw.texture != null) s += " texture=" + raw.texture.width + "x" + raw.texture.height;
        var slider = t.GetComponent<Slider>();
        if (slider != null) s += " value=" + slider.value.ToString("0.00");
        var button = t.GetComponent<Button>();
        if (button != null) s += button.interactable ? " [button]" : " [button, off]";
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) s += " [toggle " + (toggle.isOn ? "on]" : "off]");
        var renderer = t.GetComponent<Renderer>();
        if (renderer != null && renderer.material.mainTexture != null) s += " texture=" + renderer.material.mainTexture.width + "x" + renderer.material.mainTexture.height;
        if (t.localPosition != Vector3.zero) s += " pos=" + t.localPosition;
        if (t.localScale != Vector3.one) s += " scale=" + t.localScale;
        if (t.localEulerAngles != Vector3.zero) s += " rot=" + t.localEulerAngles;
        return s;
    }

    static void Save(GameObject go, string file)
    {
        var raw = go.GetComponent<RawImage>();
        var image = go.GetComponent<Image>();
        var renderer = go.GetComponent<Renderer>();
        // The texture is taken in this order: RawImage, then the Image sprite, then the renderer's
        // main texture. Anything that is not a Texture2D counts as no texture.
        var tex = (raw != null ? raw.texture : image != null && image.sprite != null ? image.sprite.texture : renderer != null ? renderer.material.mainTexture : null) as Texture2D;
        if (tex == null) { Engine.Write("no texture on " + go.name); return; }
        File.WriteAllBytes(file, tex.EncodeToPNG());
        Engine.Write("saved " + file);
    }
}
