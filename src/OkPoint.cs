/*
 * Places this marker between Bottom and Top by the level's RequireScore: Bottom 0, Top 200 and
 * RequireScore 0.6 give y 120.
 */
using UnityEngine;

public class OkPoint : MonoBehaviour
{
    public float Bottom;
    public float Top;

    public void SetPos()
    {
        var range = Mathf.Abs(Top - Bottom);
        var y = Bottom + range * PlayManager.Instance.GetCurrentLevel().RequireScore;
        var rt = GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
    }
}
