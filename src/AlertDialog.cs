/*
 * A singleton modal panel shows a message with Close and Confirm buttons and reports which one was
 * pressed to a callback supplied by the caller. Open stores that callback and its argument. Each
 * button handler hides the Contents before invoking the callback with false or true and the stored
 * argument, so a callback that reopens the dialog finds it already closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AlertDialog : YJPanel
{
    public static AlertDialog Instance { get; private set; }

    protected override void Awake()
    {
        base.Awake ();
        Instance = this;
        Topmost ();
    }

    protected override IEnumerator InitChildren()
    {
        yield return null;
        SetButtonCallback ("Contents/Close", OnClickClose);
        SetButtonCallback ("Contents/Confirm", OnClickConfirm);
    }

    private System.Action<bool, object> callback;
    private object args;

    public void OnClickConfirm(object param)
    {
        Close ();
        if (callback != null) {
            callback (true, args);
        }
    }

    public void OnClickClose(object param)
    {
        Close ();
        if (callback != null) {
            callback (false, args);
        }
    }

    public void Open(string msg, System.Action<bool,object> callback = null, object args = null)
    {
        ActiveChildren (true, "Contents");
        SetText ("Contents/Desc", msg);
        // A later Open overwrites both callback and args, so only the most recent caller is
        // notified.
        this.callback = callback;
        this.args = args;
    }

    public void Close()
    {
        ActiveChildren (false, "Contents");
    }
}
