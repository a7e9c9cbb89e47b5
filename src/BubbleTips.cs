/*
 * Shows short floating text tips, each a clone of the hidden Template child, stacked up to five
 * and faded out. When a new tip is cloned, the listed tips are pushed up by their own heights and
 * the new one joins the list. When its fade ends, a tip removes itself from the list and destroys
 * its object. S2CBubbleTips forwards the first element of a list-shaped message to the singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class BubbleTips : YJPanel {
    public const int MAX_TIPS_COUNT = 5;
    public const float SHOW_TIME = 1.5f;

    public static BubbleTips Instance { get; private set; }

    protected override void Awake()
    {
        base.Awake ();
        Instance = this;
    }

    private List<RectTransform> texts = new List<RectTransform>();

    public void Show(string msg, Color col)
    {
        Transform template = transform.FindChild ("Template");
        GameObject go = UnityEngine.Object.Instantiate (template.gameObject);
        go.transform.SetParent (transform, false);
        go.SetActive (true);

        Text tx = go.GetComponent<Text> ();
        tx.text = msg;
        tx.color = col;

        // At five tips the oldest leaves the list before the shift, so it stops moving up; its
        // object keeps fading where it is, and its own callback destroys it, where Remove then
        // finds nothing.
        if (texts.Count >= MAX_TIPS_COUNT) {
            texts.RemoveAt (0);
        }
        // Each listed tip rises by its own rect height, for example from y 0 to y 30 when its
        // height is 30.
        foreach (var tip in texts) {
            Vector3 pos = tip.localPosition;
            Vector3 newPos = new Vector3 (pos.x, pos.y + tip.rect.height, pos.z);
            tip.localPosition = newPos;
        }
        texts.Add (tx.rectTransform);

        // Fades out over 1.5 seconds and then leaves the list and the scene.
        LeanTween.textAlpha (tx.rectTransform, 0, SHOW_TIME)
            .setOnComplete(() => {
            texts.Remove(tx.rectTransform);
            Destroy(go);
        });
    }

    public void Show(string msg)
    {
        Show (msg, Color.white);
    }

    public static void S2CBubbleTips(List<object> args)
    {
        if (args == null || args.Count< 1) {
            return;
        }
        // The cast throws if the first element is not a string, and a null singleton drops the
        // message without any output.
        string msg = (string)args [0];
        if (BubbleTips.Instance != null) {
            BubbleTips.Instance.Show (msg);
        }
    }
}
