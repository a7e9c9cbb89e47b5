/*
 * Fills an animated copy of a letter slot, finding its "Image" and "Letter" children on each call;
 * color 0 picks the red sprite, any other value picks blue.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissingAnimObject : MonoBehaviour
{
    private Image bg;
    private Image letter;

    public void SetContent(int color, string l)
    {
        bg = transform.Find("Image").GetComponent<Image>();
        letter = transform.Find("Letter").GetComponent<Image>();
        bg.sprite = color == 0 ? PlayPanel.Instance.MissingAnimRed : PlayPanel.Instance.MissingAnimBlue;
        letter.sprite = PlayPanel.Instance.Letters[l.ToUpper()];
    }
}
