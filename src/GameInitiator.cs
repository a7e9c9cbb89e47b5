/*
 * Runs the startup loading screen. Start sets up DataStore, creating one on a new GameObject when
 * no instance exists, then asks YJPanel to create the panel prefabs; each creation callback adds
 * the panel to panels. Once at least one panel exists, every LateUpdate sums weighted panel
 * progress and DataStore progress and passes it to LoadingPanel. When the sum reaches 1 it signals
 * LoadingDone and destroys its own GameObject. The letters flag selects three letter-game panels
 * or two tracing panels.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameInitiator : MonoBehaviour
{
    /// <summary>
    /// Both shares are 0.55, so together they can reach 1.1, and loading ends as soon as the sum
    /// reaches 1, e.g. data fully done (0.55) plus panels at 0.45.
    /// </summary>
    private float dataProgress = 0.55f;
    private float panelProgress = 0.55f;

    /// <summary>
    /// Set in InitPanel to 1/panelCount, e.g. 1/3 for the letter game and 1/2 otherwise.
    /// </summary>
    private float progressPerPanel;

    private List<YJPanel> panels = new List<YJPanel>();
    /// <summary>
    /// This must match the number of Init*Panel calls made in InitPanel, which is 2, or 3 for the letter
    /// game. Otherwise the all-initialised shortcut never fires.
    /// </summary>
    private int panelCount = 2;

    /// <summary>
    /// Set by the scene: the letter game's panels instead of the tracing app's.
    /// </summary>
    public bool letters;

    private DataStore store;
    // Use this for initialization
    void Start()
    {
        InitData();
        InitPanel();
    }

    //準備loadimg數據
    void LateUpdate()
    {
        // Nothing is reported, data progress included, until the first panel callback has added a
        // panel.
        if (panels.Count == 0)
        {
            return;
        }

        float panelTotalProgress = GetPanelTotalProgress();
        float dataTotalProgress = GetDataTotalProgress();

        float totalProgress = panelTotalProgress + dataTotalProgress;

        // Destroying the object stops further LateUpdate calls, so LoadingDone is signalled once.
        if (totalProgress >= 1)
        {
            LoadingPanel.LoadingDone();
            Destroy(gameObject);
        }
        else
        {
            LoadingPanel.AppenProgress(totalProgress);
        }
    }

    void InitData()
    {
        store = DataStore.Instance;

        if (store == null)
        {
            GameObject obj = new GameObject("_DataStore");
            store = obj.AddComponent<DataStore>();
        }

        // Init runs whether the store already existed or was just created.
        store.Init();
    }

    void InitPanel()
    {
        // Must run before progressPerPanel is computed, since the weight per panel depends on the
        // final count.
        panelCount = letters ? 3 : panelCount;
        progressPerPanel = 1 / (float)panelCount;

        if (letters)
        {
            InitChapterSelection();
            InitLevelSelection();
            InitPlayPanel();
            return;
        }

        InitSelectionTablePanel();
        InitDrawPanel();
    }

    void InitDrawPanel()
    {
        // The panel joins the list only when this callback fires, so the count check in
        // GetPanelTotalProgress waits on every callback.
        YJPanel.CreateNormalPanel("UI/Panels/DrawPanel.prefab", (go, args) =>
            {
                go.name = "DrawPanel";       
                panels.Add(go.GetComponent<YJPanel>());
            }, null);
    }

    void InitSelectionTablePanel()
    {
        YJPanel.CreateNormalPanel("UI/Panels/SelectionTable.prefab", (go, args) =>
            {
                go.name = "SelectionTable"; 
                panels.Add(go.GetComponent<YJPanel>());
            }, null);
    }

    void InitChapterSelection()
    {
        YJPanel.CreateNormalPanel("UI/Panels/ChapterSelection.prefab", (go, args) =>
            {
                go.name = "ChapterSelection"; 
                panels.Add(go.GetComponent<YJPanel>());
            }, null);
    }

    void InitLevelSelection()
    {
        YJPanel.CreateNormalPanel("UI/Panels/LevelSelection.prefab", (go, args) =>
            {
                go.name = "LevelSelection"; 
                panels.Add(go.GetComponent<YJPanel>());
            }, null);
    }

    void InitPlayPanel()
    {
        YJPanel.CreateNormalPanel("UI/Panels/PlayPanel.prefab", (go, args) =>
            {
                go.name = "PlayPanel";     
                panels.Add(go.GetComponent<YJPanel>());
            }, null);
    }

    float GetPanelTotalProgress()
    {
        float totalProgress = 0;

        for (int i = 0; i < panels.Count; i++)
        {
            // Each panel adds its progress times its weight times 0.55, e.g. two panels at 0.5
            // give 0.5 × 0.5 × 0.55 × 2 = 0.275.
            totalProgress += panels[i].GetProgress() * progressPerPanel * panelProgress;
        }

        // Until every expected panel has been added, only the partial sum is returned.
        if (panels.Count != panelCount)
        {
            return totalProgress;
        }

        bool allInited = true;
        for (int i = 0; i < panels.Count; i++)
        {
            if (!panels[i].Inited)
            {
                allInited = false;
                break;
            }
        }

        // Once all panels report Inited, the full 0.55 share is returned whatever their
        // GetProgress values are.
        if (allInited)
        {
            return panelProgress;
        }

        return totalProgress;      
    }

    float GetDataTotalProgress()
    {
        float totalProgress = 0;

        // Contributes nothing until InitData has set store.
        if (store == null)
        {
            return totalProgress;
        }
        return store.GetProgress() * dataProgress;
    }
}
