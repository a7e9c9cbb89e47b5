/*
 * Runs the level-selection screen for the two chapters in LevelType. InitChildren finds the child
 * objects, initializes both level generators, the test icon, the confirm panel and the advance
 * test chooser, marks the panel inited and hides it. ShowPrimer and ShowAdvance show the loading
 * bar, point the parallax layers at that chapter's ScrollRect and start level generation. Level
 * buttons call TryEnterGame, which remembers the choice for the confirm panel. EnterGame and the
 * test methods hide the panel and hand off to PlayManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;

public enum LevelType
{
	Primer,
	Advance
}

public class LevelSelection : YJPanel
{
	public static LevelSelection Instance;

	public Sprite GreenLevel;
	public Sprite YellowLevel;
	public Sprite RedLevel;
	
	private Transform content;
	private Button back;
	private Transform primerTr;
	private Transform advanceTr;
	private PrimerGeneration primerGeneration;
	private AdvanceGenration advanceGenration;
	private Transform cover;
	private ScrollAlongContent bg_sac;
	private ScrollAlongContent inter_sac;
	private TestIcon testIcon;
	private ConfirmPanel confirmPanel;
	private AdvanceTestSelection advanceTestSelection;
	
	/// <summary>
	/// Holds the last level chosen in TryEnterGame; EnterGame starts exactly this one, using a
	/// zero-based index.
	/// </summary>
	private LevelType selectedLevelType;
	private int selectedIndex;
	
	protected override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	#region 初始化
	protected override IEnumerator InitChildren()
	{
		content = transform.Find("Content");
		back = content.Find("Back").GetComponent<Button>();
		primerTr = content.Find("Primer_Foreground");
		advanceTr = content.Find("Advance_Foreground");
		cover = content.Find("Cover");
		
		testIcon = content.Find("TestIcon").GetComponent<TestIcon>();
		testIcon.Init();
		
		bg_sac = content.Find("Background").GetComponent<ScrollAlongContent>();
		inter_sac = content.Find("Interlayer").GetComponent<ScrollAlongContent>();
		
		back.onClick.AddListener(OnBack);
		// Reports half progress after finding the children, then yields a frame before the
		// generators initialize.
		Progress = 0.5f;
		yield return null;
		primerGeneration = GetComponent<PrimerGeneration>();
		primerGeneration.Init();
		
		advanceGenration = GetComponent<AdvanceGenration>();
		advanceGenration.Init();
		
		confirmPanel = content.Find("ConfirmPanel").GetComponent<ConfirmPanel>();
		confirmPanel.Init();
		
		advanceTestSelection = content.Find("AdvanceTestSelection").GetComponent<AdvanceTestSelection>();
		advanceTestSelection.Init();
		Progress = 1f;
		// Inited must be set before Hide runs, because Hide does nothing until then.
		Inited = true;
		Hide();
		yield return null;
	}
	#endregion

	private void OnBack()
	{
		Hide();
		ChapterSelection.Instance.Show();
	}

	public void ShowPrimer()
	{
		LoadingPanel.ShowLoading();
		bg_sac.ScrollContent = primerTr.Find("ScrollRect").GetComponent<ScrollRect>();
		// Both parallax layers follow the ScrollRect of the chapter being shown.
		inter_sac.ScrollContent = bg_sac.ScrollContent;
		Show();
		primerTr.gameObject.SetActive(true);
		advanceTr.gameObject.SetActive(false);

		primerGeneration.GenerateLevels();

		testIcon.ShowPrimer();
	}

	public void ShowAdvance()
	{
		LoadingPanel.ShowLoading();
		bg_sac.ScrollContent = advanceTr.Find("ScrollRect").GetComponent<ScrollRect>();
		inter_sac.ScrollContent = bg_sac.ScrollContent;
		Show();
		primerTr.gameObject.SetActive(false);
		advanceTr.gameObject.SetActive(true);

		advanceGenration.GenerateLevels();

		testIcon.ShowAdvance();
	}

	public void Hide()
	{
		if (!Inited)
		{
			return;
		}
		content.gameObject.SetActive(false);
		// Only the primer foreground is switched off here; the two Show methods set both
		// foregrounds themselves.
		primerTr.gameObject.SetActive(false);
	}

	public void Show()
	{
		if (!Inited)
		{
			return;
		}
		content.gameObject.SetActive(true);
	}

	public void TryEnterGame(LevelType type, int index)
	{
		selectedLevelType = type;
		selectedIndex = index;
		confirmPanel.ShowLevel(selectedLevelType, selectedIndex);

		if (type == LevelType.Primer)
		{
			// Generators take a one-based number, so the zero-based index gets 1 added, e.g. index
			// 4 becomes level 5.
			primerGeneration.AssignEnterLevel(index + 1);
		}
		else
		{
			advanceGenration.AssignEnterLevel(index + 1);
		}
	}

	public void EnterGame()
	{
		Hide();
		PlayManager.Instance.StartPlay(selectedLevelType, selectedIndex);
	}

	public void TryEnterTest(LevelType type)
	{
		if (type == LevelType.Primer)
		{
			EnterPrimerTest();
		}
		if (type == LevelType.Advance)
		{
			// Primer tests start at once; advance tests open a chooser first, which passes isHard
			// to EnterAdvanceTest.
			OpenAdvanceTestSelection();
		}
	}

	private void OpenAdvanceTestSelection()
	{
		advanceTestSelection.Open();
		// The test icon is hidden while the chooser is open and shown again when it closes.
		testIcon.gameObject.SetActive(false);
	}

	public void CloseAdvanceTestSelection()
	{
		advanceTestSelection.Hide();
		testIcon.gameObject.SetActive(true);
	}

	public void EnterAdvanceTest(bool isHard)
	{
		Hide();
		PlayManager.Instance.StartTest(LevelType.Advance, isHard);
		CloseAdvanceTestSelection();
	}

	private void EnterPrimerTest()
	{
		Hide();
		PlayManager.Instance.StartTest(LevelType.Primer, false);
	}

	// 盖上屏幕, 防止滑动
	public void ShowCover()
	{
		cover.gameObject.SetActive(true);
	}

	public void HideCover()
	{
		cover.gameObject.SetActive(false);
	}
}
