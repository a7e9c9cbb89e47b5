/*
 * Fills a confirmation popup with a level's number, exercise count and pass score from DataStore,
 * then opens it. Init must run first: it locates the child widgets, wires both buttons and leaves
 * the panel hidden. Go hands off to LevelSelection.EnterGame and then closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ConfirmPanel : MonoBehaviour
{
    private Transform content;
    private Text levelText;
    private Button closeBtn;
    private Text descText;
    private Button goBtn;

    /// <summary>
    /// Children are looked up by fixed names under "Content", so a missing child fails here rather
    /// than later in ShowLevel.
    /// </summary>
    public void Init()
    {
        content = transform.Find("Content");
        levelText = content.Find("Level").GetComponent<Text>();
        closeBtn = content.Find("Close").GetComponent<Button>();
        descText = content.Find("Desc").GetComponent<Text>();
        goBtn = content.Find("Go").GetComponent<Button>();
        closeBtn.onClick.AddListener(Hide);
        goBtn.onClick.AddListener(EnterGame);
        Hide();
    }

    /// <summary>
    /// The index is zero-based into the chosen list; an out-of-range index throws, is logged, and
    /// leaves the panel hidden.
    /// </summary>
    public void ShowLevel(LevelType type,int index)
    {
        try
        {
            Level level = null;
            if (type == LevelType.Primer)
            {
                level = DataStore.Instance.GetPrimer().Levels[index];
            }
            // Any other type leaves level null, so the description below throws and the panel is not shown.
            if (type == LevelType.Advance)
            {
                level = DataStore.Instance.GetAdvance().Levels[index];
            }
            // The displayed number is one-based, so index 0 shows as level 1.
            levelText.text = string.Format("关卡{0}", index+1);
            descText.text = string.Format("本关一共有{0}题，需要超过{1}分才能闯关成功，加油！", level.ActualExercises.Count,level.PassScore);
            Show();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    private void EnterGame()
    {
        LevelSelection.Instance.EnterGame();
        Hide();
    }

    private void Hide()
    {
        this.gameObject.SetActive(false);
    }

    private void Show()
    {
        // The sound plays only when opening, not when closing.
        this.gameObject.SetActive(true);
        SoundManager.PlayShowPanel();
    }
}
