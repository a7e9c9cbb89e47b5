/*
 * Sets up the letter game's chapter choice screen. During panel initialisation it wires the Primer
 * and Advance buttons found under the Content child. A click hides Content and asks
 * LevelSelection.Instance to show that chapter, and Show brings Content back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The letter game's first screen: the Primer and Advance chapters, each opening its level map.
/// </summary>
public class ChapterSelection : YJPanel
{
	public static ChapterSelection Instance;

	private Transform content;

	protected override void Awake()
	{
		base.Awake();
		// Instance holds the most recently woken panel, which the Open methods' callers and other
		// panels reach it through.
		Instance = this;
	}

	/// <summary>
	/// The coroutine finishes in its first step: it reports Progress 1 and sets Inited right after
	/// wiring the buttons.
	/// </summary>
	protected override IEnumerator InitChildren()
	{
		content = transform.Find("Content");
		content.Find("Primer").GetComponent<Button>().onClick.AddListener(OpenPrimer);
		content.Find("Advance").GetComponent<Button>().onClick.AddListener(OpenAdvance);
		Progress = 1f;
		Inited = true;
		yield break;
	}

	public void Show()
	{
		content.gameObject.SetActive(true);
	}

	public void Hide()
	{
		content.gameObject.SetActive(false);
	}

	/// <summary>
	/// LevelSelection.Instance must already exist when a button is clicked, or this throws after
	/// Content is already hidden.
	/// </summary>
	public void OpenPrimer()
	{
		Hide();
		LevelSelection.Instance.ShowPrimer();
	}

	public void OpenAdvance()
	{
		Hide();
		LevelSelection.Instance.ShowAdvance();
	}
}
