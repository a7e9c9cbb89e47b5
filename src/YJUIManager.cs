using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Finds the UI layer roots and creates UI from prefabs in Resources.
/// </summary>
public class YJUIManager : YJManager
{
    private static YJUIManager instance;

    public static YJUIManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateResident<YJUIManager>("_YJUIManager");
            }
            return instance;
        }
    }

    /// <summary>
    /// The layer root YJUI/UI/&lt;type&gt; of the current scene.
    /// </summary>
    public Transform GetUIRoot(YJUIType type)
    {
        GameObject ui = GameObject.Find("YJUI");
        if (ui == null)
        {
            Debug.LogError("no YJUI in the scene");
            return null;
        }
        return ui.transform.Find("UI/" + type.ToString());
    }

    /// <summary>
    /// Loads the prefab a frame later, instantiates it under parent and calls back with the new object and args.
    /// </summary>
    public void CreateUIAsync(string prefab, Transform parent, Action<GameObject, object> callback, object args)
    {
        StartCoroutine(CreateUI(prefab, parent, callback, args));
    }

    private IEnumerator CreateUI(string prefab, Transform parent, Action<GameObject, object> callback, object args)
    {
        yield return null;
        GameObject asset = Resources.Load(YJPathHelper.StripExt(prefab), typeof(GameObject)) as GameObject;
        if (asset == null)
        {
            Debug.LogError("no ui prefab:" + prefab);
            yield break;
        }
        GameObject obj = Instantiate(asset, parent, false);
        if (callback != null)
        {
            callback(obj, args);
        }
    }
}
