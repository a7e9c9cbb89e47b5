/*
 * Moves a score bar vertically between Bottom and Top as its displayed score grows, and plays a
 * highlight animation. The score is kept only in the Text label: AddScore parses it, adds to it,
 * writes it back and tweens the bar to the matching height. Reset puts the bar at Bottom and the
 * label at 0. Update clears the Highlight flag once the animator reaches the missing state.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScoreArea : MonoBehaviour
{
    public float Bottom; // 计分区域底部
    public float Top; // 计分区域顶部
    public int Color;
    private Animator anim;
    private Text score;
    private RectTransform rect;
    private LTDescr ltDescr;

    public void Reset()
    {
        if (score == null)
        {
            // Components are found lazily, so Reset and AddScore each work whichever of the two
            // runs first.
            score = transform.Find("Text").GetComponent<Text>();
        }
        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }
        // Stops any running move, so a tween cannot pull the bar away from Bottom after the reset.
        if (ltDescr != null)
        {
            ltDescr.cancel(rect.gameObject);
        }
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, Bottom);
        score.text = "0";
    }

    public void Highlight()
    {
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
        anim.SetBool("Highlight", true);
        SoundManager.PlayAddScoreSound();
    }

    public void AddScore(int s)
    {
        if (score == null)
        {
            score = transform.Find("Text").GetComponent<Text>();
        }
        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }
        // Convert.ToInt32 throws if the label holds anything other than an integer.
        var oldScore = Convert.ToInt32(score.text);
        var newScore = oldScore + s;
        score.text = newScore.ToString();
        var range = Mathf.Abs(Top - Bottom);
        float offset = 0;
        if (!PlayManager.Instance.IsTest && !PlayManager.Instance.IsExtra)
        {
            // The score becomes a fraction of the level's TotalScore; in test or extra mode the
            // scale is a fixed 100. For example, with Bottom 0, Top 400 and a score of 30 out of
            // 120, the fraction is 0.25 and y is 100.
            offset = newScore * 1.0f / PlayManager.Instance.GetCurrentLevel().TotalScore;
        }
        else
        {
            offset = newScore * 1.0f / 100;
        }

        // Clamping to 0..1 keeps the target inside the area; a negative score gives 0.
        if (offset > 1)
        {
            offset = 1;
        }
        if (offset < 0)
        {
            offset = 0;
        }
        var y = Bottom + range * offset;

        // The running tween is cancelled before the next one starts, so scores that arrive quickly
        // do not fight over the position.
        if (ltDescr != null && rect != null && rect.gameObject != null)
        {
            ltDescr.cancel(rect.gameObject);
        }
        if (rect != null)
        {
            ltDescr = LeanTween.move(rect, new Vector3(rect.anchoredPosition.x, y), 0.5F).setEase(LeanTweenType.easeInOutQuad);
        }
    }

    void Update()
    {
        if (anim == null)
        {
            return;
        }
        var currentState = anim.GetCurrentAnimatorStateInfo(0);
        if (currentState.IsName("Base Layer.missing"))
        {
            anim.SetBool("Highlight", false);
        }
    }
}
