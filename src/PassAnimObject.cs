/*
 * Sets an animated score badge: a red or blue background by SpaceColor, and text "+s", which is
 * "+2" by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class PassAnimObject : MonoBehaviour
{
    private Image bg;
    private Text score;

    public void SetContent(SpaceColor color, int s = 2)
    {
        bg = transform.Find("Image").GetComponent<Image>();
        score = transform.Find("Text").GetComponent<Text>();
        bg.sprite = color == SpaceColor.Red ? PlayPanel.Instance.MissingAnimRed : PlayPanel.Instance.MissingAnimBlue;
        score.text = string.Format("+{0}", s);
    }
}
