/*
 * Forwards clicks from a Button, or selections from a Toggle, on the same object to
 * YJUIEventManager, and unregisters from it when destroyed. FullPath gives the same slash path
 * that YJPanel uses when registering callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class YJUIEventSender : YJBehaviour
{
    public YJUIEventSender() { }

    protected override void Awake()
    {
        base.Awake();
        var btn = GetComponent<Button>();
        if (btn != null)
        {
            btn.onClick.AddListener(OnClickButton);
        }
        else
        {
            // Without a Button the object must carry a Toggle, otherwise this throws.
            Toggle toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(OnValueChanged);
        }
    }
    
    public string FullPath
    {
        get
        {
            return YJPathHelper.GetFullPath(this.transform);
        }
    }

    // call on button click.
    void OnClickButton()
    {
        YJUIEventManager.Instance.HandleClick(this);
    }

    void OnValueChanged(bool sel)
    {
        // Only turning a toggle on counts as a click; turning it off is ignored.
        if (sel)
        {
            YJUIEventManager.Instance.HandleClick(this);
        }
    }

    void OnDestroy()
    {
        YJUIEventManager.Instance.Unregister(this);
    }
}
