/*
 * Drives a small panel with Normal, Hard and Return buttons, which Init wires to
 * LevelSelection.Instance: Normal and Hard call EnterAdvanceTest with false and true, and Return
 * calls CloseAdvanceTestSelection. Open and Hide only toggle the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvanceTestSelection : MonoBehaviour {
	
	private Button normal;
	private Button hard;
	private Button back;

	/// <summary>
	/// Each call adds the listeners again, so calling Init twice would fire every handler twice per
	/// click.
	/// </summary>
	public void Init()
	{
		normal = transform.Find("Normal").GetComponent<Button>();
		hard = transform.Find("Hard").GetComponent<Button>();
		back = transform.Find("Return").GetComponent<Button>();

		normal.onClick.AddListener(Normal);
		hard.onClick.AddListener(Hard);
		back.onClick.AddListener(Back);
	}

	public void Open()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private void Back()
	{
		LevelSelection.Instance.CloseAdvanceTestSelection();
	}

	private void Hard()
	{
		LevelSelection.Instance.EnterAdvanceTest(true);
	}

	private void Normal()
	{
		LevelSelection.Instance.EnterAdvanceTest(false);
	}
}
