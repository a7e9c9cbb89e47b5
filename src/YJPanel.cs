/*
 * Base for UI panels: Awake starts the InitChildren coroutine, which subclasses override to set up
 * children and advance Progress, read through GetProgress. The instance helpers find children by a
 * path relative to the panel and set text, active state, interactivity or click callbacks on them.
 * The static creators pick a root for one UI layer and ask YJUIManager to build a prefab under it
 * asynchronously, with the callback receiving the new object and the given args.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class YJPanel : YJBehaviour
{
    /// <summary>
    /// Nothing in this class sets this flag; it is left for subclasses to mark setup as done.
    /// </summary>
    [HideInInspector]
    public bool Inited = false;

    protected float Progress = 0f;

    protected YJPanel() { }

    protected override void Awake()
    {
        base.Awake();
        // Started here so every panel begins setup on creation; subclasses that override Awake
        // must call base.Awake to keep it.
        StartCoroutine(InitChildren());
    }

    public virtual float GetProgress()
    {
        return Progress;
    }
    
    protected virtual IEnumerator InitChildren()
    {
        yield break;
    }

    public virtual void SetButtonCallback(string childName, Action<object> cb, object args = null)
    {
        // Find takes a relative path such as "Bottom/BtnOk" and searches below this panel only.
        Transform chd = this.transform.Find(childName);
        if (chd == null)
        {
            Debug.LogError("no child when set button callback:" + childName + ",of:" + YJPathHelper.GetFullPath(this.transform));
            return;
        }
        SetButtonCallback(chd, cb, args);
    }
    
    public virtual void SetButtonCallback(Transform child, Action<object> cb, object args)
    {
        // The sender hooks the Button or Toggle in its own Awake, so it is added only once per
        // child.
        YJUIEventSender sender = child.gameObject.GetComponent<YJUIEventSender>();
        if (sender == null)
        {
            child.gameObject.AddComponent<YJUIEventSender>();
        }

        // The callback is keyed by the child's full hierarchy path, which YJUIEventSender.FullPath
        // reproduces when a click arrives.
        YJUIEventManager.Instance.OnClick(YJPathHelper.GetFullPath(child), cb, args);
    }
        
    public virtual void SetText(string childName, string txt)
    {
        Transform chd = this.transform.Find(childName);
        if (chd == null)
        {
            Debug.LogError("no child when set text:" + childName + "," + YJPathHelper.GetFullPath(this.transform));
            return;
        }

        // The child must carry a Text component, otherwise setting text throws.
        Text txtCpn = chd.gameObject.GetComponent<Text>();
        txtCpn.text = txt;
    }
    
    public virtual Transform GetChild(string childName)
    {
        return this.transform.Find(childName);
    }
    
    public virtual void ActiveChildren(bool act, params string[] children)
    {
        // Null or empty lists are a no-op; names that match no child are skipped.
        if (children == null || children.Length < 1)
        {
            return;
        }

        foreach (var item in children)
        {
            var chd = this.transform.Find(item);
            if (chd == null)
            {
                continue;
            }
            chd.gameObject.SetActive(act);
        }
    }
    
    /// <summary>
    /// Null entries are skipped, so callers may pass optional references directly.
    /// </summary>
    public virtual void ActiveChildren(bool act, params Transform[] children)
    {
        if (children == null || children.Length < 1)
        {
            return;
        }

        foreach (var item in children)
        {
            if (item == null)
            {
                continue;
            }
            item.gameObject.SetActive(act);
        }
    }
    
    public virtual void SetButtonInteract(bool interact, params string[] children)
    {
        if (children == null || children.Length < 1)
        {
            return;
        }

        foreach (var item in children)
        {
            var chd = this.transform.Find(item);
            if (chd == null)
            {
                continue;
            }

            // Unlike the lookups above, a found child without a Button throws here.
            chd.GetComponent<Button>().interactable = interact;
        }
    }
    
    public override void Clear()
    {
        // Destroy only takes effect at the end of the frame, so the rename keeps name lookups and
        // full paths from matching this panel in the meantime.
        gameObject.name = "__destroyed__";
        Destroy(this.gameObject);
        base.Clear();
    }
    
    public void Topmost()
    {
        // Moving to the last sibling makes the panel draw over its siblings under the same root.
        transform.SetAsLastSibling();
    }
    
    /// <summary>
    /// Hud, Normal, Cover and Overlay creators differ only in which YJUIType root becomes the
    /// parent.
    /// </summary>
    public static void CreateHudPanel(string prefab, Action<GameObject, object> callback, object args)
    {
        Transform parentPanel = YJUIManager.Instance.GetUIRoot(YJUIType.Hud);
        YJUIManager.Instance.CreateUIAsync(prefab, parentPanel, callback, args);
    }

    public static void CreateNormalPanel(string prefab, Action<GameObject, object> callback, object args)
    {
        Transform parentPanel = YJUIManager.Instance.GetUIRoot(YJUIType.Normal);
        YJUIManager.Instance.CreateUIAsync(prefab, parentPanel, callback, args);
    }

    public static void CreateCoverPanel(string prefab, Action<GameObject, object> callback, object args)
    {
        Transform parentPanel = YJUIManager.Instance.GetUIRoot(YJUIType.Cover);
        YJUIManager.Instance.CreateUIAsync(prefab, parentPanel, callback, args);
    }

    public static void CreateOverlayPanel(string prefab, Action<GameObject, object> callback, object args)
    {
        Transform parentPanel = YJUIManager.Instance.GetUIRoot(YJUIType.Overlay);
        YJUIManager.Instance.CreateUIAsync(prefab, parentPanel, callback, args);
    }
}
