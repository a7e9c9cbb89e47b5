/*
 * Fills a correct-answer animation tile: color 0 picks the red background and any other value the
 * blue one, and the letter sprite is looked up by the uppercased string.
 */
using UnityEngine;
using UnityEngine.UI;

public class CorrectAnimObject : MonoBehaviour
{
	private Image bg;
	private Image letter;

	public void SetContent(int color, string l)
	{
		bg = transform.Find("Image").GetComponent<Image>();
		letter = transform.Find("Letter").GetComponent<Image>();
		bg.sprite = color == 0 ? PlayPanel.Instance.RedCorrectSpace : PlayPanel.Instance.BlueCorrectSpace;
		letter.sprite = PlayPanel.Instance.Letters[l.ToUpper()];
	}
}
