/*
 * Shows one hidden-letter slot. Init caches the Image, the Animator and the child "Image", and
 * hides the letter, so Init must run before any other call. TurnRed and TurnBlue swap the
 * background to a PlayPanel sprite and show the letter's sprite. TurnOrigin restores the cached
 * background. Highlight, ShowAnim and HideAnim set Animator bools, and Update lowers each one once
 * its matching state plays.
 */
using UnityEngine;
using UnityEngine.UI;

public class Missing : MonoBehaviour
{
    public SpaceColor Color;

    private Image missingBg;
    private Image letter;
    private Animator anim;
    /// <summary>
    /// Background sprite saved by Init so TurnOrigin can put it back.
    /// </summary>
    private Sprite origin;

    public void Init()
    {
        missingBg = GetComponent<Image>();
        anim = GetComponent<Animator>();
        origin = missingBg.sprite;
        letter = transform.Find("Image").GetComponent<Image>();
        letter.gameObject.SetActive(false);
    }

    public void TurnRed(string l)
    {
        missingBg.sprite = PlayPanel.Instance.MissingRed;

        // The letter is upper-cased before the lookup, so "a" and "A" give the same sprite.
        letter.sprite = PlayPanel.Instance.Letters[l.ToUpper()];
        letter.gameObject.SetActive(true);

        Color = SpaceColor.Red;
    }

    public void TurnBlue(string l)
    {
        missingBg.sprite = PlayPanel.Instance.MissingBlue;

        letter.sprite = PlayPanel.Instance.Letters[l.ToUpper()];
        letter.gameObject.SetActive(true);

        Color = SpaceColor.Blue;
    }

    /// <summary>
    /// Color keeps its last value here, so it still reads Red or Blue after the slot is reset.
    /// </summary>
    public void TurnOrigin()
    {
        missingBg.sprite = origin;
        letter.gameObject.SetActive(false);
    }

    public void Highlight()
    {
        anim.SetBool("Highlight", true);
    }

    public void ShowAnim()
    {
        anim.SetBool("Show", true);
    }

    public void HideAnim()
    {
        anim.SetBool("Hide", true);
    }

    public void HideAnimDone()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Until Init has run, anim is null and this does nothing.
    /// </summary>
    void Update()
    {
        if (anim == null)
            return;

        var stateInfo = anim.GetCurrentAnimatorStateInfo(0);

        if (stateInfo.IsName("Base Layer.missing"))
            anim.SetBool("Highlight", false);

        if (stateInfo.IsName("Base Layer.show"))
            anim.SetBool("Show", false);

        if (stateInfo.IsName("Base Layer.hide"))
            anim.SetBool("Hide", false);
    }
}
