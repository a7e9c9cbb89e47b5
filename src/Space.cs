/*
 * One letter cell of the play board. Init caches the background Image, the child letter Image and
 * the Animator and plays the space sound. After that, the colour methods swap the background
 * sprite taken from PlayPanel and record the state in the public Color field. Animation triggers
 * are bool parameters that Update clears once the animator reaches the matching state, and a click
 * on the cell calls PlayManager.PlayCurrentEn.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Space : MonoBehaviour, IPointerClickHandler
{
    private Image spaceBg;
    private Image letter;
    private Animator anim;
    /// <summary>
    /// Starts as Yellow; Hide and TurnYellow set it back to Yellow.
    /// </summary>
    public SpaceColor Color = SpaceColor.Yellow;

    /// <summary>
    /// Must run before the other methods, which use the components it caches.
    /// </summary>
    public void Init()
    {
        spaceBg = GetComponent<Image>();
        letter = transform.Find("Image").GetComponent<Image>();
        anim = GetComponent<Animator>();
        SoundManager.PlaySpaceSound();
    }

    public void SetLetter(string l)
    {
        // Letters is keyed by upper-case string, so "a" and "A" give the same sprite; an unknown
        // key throws.
        letter.sprite = PlayPanel.Instance.Letters[l.ToUpper()];
    }

    public void Hide()
    {
        spaceBg.sprite = PlayPanel.Instance.YellowSpace;
        letter.gameObject.SetActive(false);
        Color = SpaceColor.Yellow;
    }

    public void Show()
    {
        spaceBg.sprite = PlayPanel.Instance.GreenSpace;
        letter.gameObject.SetActive(true);
        Color = SpaceColor.Green;
    }

    public void TurnYellow()
    {
        // Unlike Hide, this leaves the letter's visibility as it is.
        spaceBg.sprite = PlayPanel.Instance.YellowSpace;
        Color = SpaceColor.Yellow;
    }

    public void TurnBlue()
    {
        spaceBg.sprite = PlayPanel.Instance.BlueSpace;
        letter.gameObject.SetActive(true);
        // Black stays in Color: the sprite turns blue but Color remains Black until Hide, Show,
        // TurnYellow or TurnBlack changes it.
        if (Color == SpaceColor.Black)
        {
            return;
        }
        Color = SpaceColor.Blue;
    }

    public void TurnRed()
    {
        spaceBg.sprite = PlayPanel.Instance.RedSpace;
        letter.gameObject.SetActive(true);
        if (Color == SpaceColor.Black)
        {
            return;
        }
        Color = SpaceColor.Red;
    }

    public void TurnBlack()
    {
        spaceBg.sprite = PlayPanel.Instance.BlackSpace;
        Color = SpaceColor.Black;
        letter.gameObject.SetActive(true);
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

    /// <summary>
    /// Deactivates the whole cell, so its Update and clicks stop until something reactivates it.
    /// </summary>
    public void HideAnimDone()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (anim == null)
        {
            return;
        }
        // Each flag is cleared once its state is entered, so setting the flag again later plays
        // the transition again.
        var currentState = anim.GetCurrentAnimatorStateInfo(0);
        if (currentState.IsName("Base Layer.missing"))
        {
            anim.SetBool("Highlight", false);
        }
        if (currentState.IsName("Base Layer.show"))
        {
            anim.SetBool("Show", false);
        }
        if (currentState.IsName("Base Layer.hide"))
        {
            anim.SetBool("Hide", false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PlayManager.Instance.PlayCurrentEn();
    }
}
