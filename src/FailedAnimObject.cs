/*
 * Fills a miss animation tile with a red or blue background chosen by SpaceColor and a text
 * showing the penalty, e.g. s=1 gives "-1".
 */
using UnityEngine;
using UnityEngine.UI;

public class FailedAnimObject : MonoBehaviour
{
	private Image bg;
	private Text score;

	public void SetContent(SpaceColor color, int s = 1)
	{
		bg = transform.Find("Image").GetComponent<Image>();
		score = transform.Find("Text").GetComponent<Text>();
		bg.sprite = color == SpaceColor.Red ? PlayPanel.Instance.MissingAnimRed : PlayPanel.Instance.MissingAnimBlue;
		score.text = string.Format("-{0}", s);
	}
}
