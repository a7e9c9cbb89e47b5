/*
 * Shows the test entry for the current chapter only when its test word count reaches Threshold,
 * writes the count into its label, and on click asks LevelSelection to start that chapter's test.
 * Init must run before the Show methods, which write to the label it finds.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestIcon : MonoBehaviour
{
	private Text count;
	private LevelType type;
	public int Threshold = 30;

	public void Init()
	{
		count = transform.Find("Text").GetComponent<Text>();
		GetComponent<Button>().onClick.AddListener(EnterTest);
	}

	public void ShowPrimer()
	{
		type = LevelType.Primer;
		int wordscount = DataStore.Instance.GetPrimerTest().Count;
		count.text = string.Format("单词量{0}", wordscount);
		gameObject.SetActive(wordscount >= Threshold);
	}

	public void ShowAdvance()
	{
		type = LevelType.Advance;
		int wordscount = DataStore.Instance.GetAdvanceNormalTest().Count;
		count.text = string.Format("单词量{0}", wordscount);
		gameObject.SetActive(wordscount >= Threshold);
	}

	private void EnterTest()
	{
		LevelSelection.Instance.TryEnterTest(type);
	}
}
