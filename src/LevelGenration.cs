/*
 * Builds a chapter's scrolling level map from section prefabs and animates a marker along newly
 * unlocked levels. On the first run, the coroutine clones Repeat sections and one Top section,
 * whose Section scripts create the LevelButtons that register here. It then sizes the scroll
 * content, measures the scroll span for CalculateDelta and places the marker. Later runs only step
 * the loading bar. Both paths scroll to the floor from GetMoveToFloor and end in MoveDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelGenration : MonoBehaviour
{
	public int LevelPerSection = 15;
	public LevelType Type;
	protected Dictionary<int, LevelButton> LevelButtons = new Dictionary<int, LevelButton>();

	protected Transform tr;
	protected Transform repeatTemplate;
	protected Transform topTemplate;
	protected Transform container;
	protected UnityEngine.UI.ScrollRect scrollRect;
	protected RectTransform scrollContent;
	protected RectTransform bottom;
	protected RectTransform positionRect;

	protected float delta;

	protected bool Generated;

	// 开始的游标
	protected int startIndex;

	// icon移动路线
	protected List<int> path;
	protected int pathIndex;

	public virtual void Init()
	{
		tr = transform;
		repeatTemplate = tr.Find("Content/Template/Repeat");
		topTemplate = tr.Find("Content/Template/Top");
	}

	/// <summary>
	/// Sets startIndex from a one-based level number, but an index below the current unlocked index
	/// is raised to that index, so the marker path starts no earlier than the current level.
	/// </summary>
	public void AssignEnterLevel(int index)
	{
		if (Type == LevelType.Primer && index < DataStore.Instance.GetCurrentPrimerIndex())
		{
			startIndex = DataStore.Instance.GetCurrentPrimerIndex();
			return;
		}
		if (Type == LevelType.Advance && index < DataStore.Instance.GetCurrentAdvanceIndex())
		{
			startIndex = DataStore.Instance.GetCurrentAdvanceIndex();
			return;
		}
		startIndex = index;
	}

	public virtual void GenerateLevels()
	{
	}

	protected virtual IEnumerator GenerateLevels(int totalLevel)
	{
		if (!Generated)
		{
			// Rounds up: 30 levels make 2 sections and 31 make 3; the last section uses the Top
			// template and the rest use Repeat.
			int section = totalLevel % LevelPerSection == 0 ? totalLevel / LevelPerSection : totalLevel / LevelPerSection + 1;
			float progress = 0;
			for (int i = 0; i < section - 1; i++)
			{
				Transform repeat = GenerateRepeat(i + 1);
				repeat.GetComponent<Section>().Init(i, this);
				progress += 1f / section;
				LoadingPanel.SetProgress(progress);
				yield return null;
			}
			Transform top = GenerateTop(section);
			top.GetComponent<Section>().Init(section - 1, this);
			LoadingPanel.SetProgress(1f);
			yield return null;
			// Content height is the bottom piece plus each section's height less a 3-unit overlap,
			// plus 100 of margin.
			float y = bottom.anchoredPosition.y + bottom.sizeDelta.y + (section - 1) * (repeatTemplate.GetComponent<RectTransform>().sizeDelta.y - 3) + (topTemplate.GetComponent<RectTransform>().sizeDelta.y - 3) + 100;
			scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, y);
			// Scrolls to the bottom and then the top, waiting a frame after each so the layout
			// updates, records the content y at both ends, then returns to the bottom.
			scrollRect.verticalNormalizedPosition = 0f;
			yield return null;
			float start = scrollContent.anchoredPosition.y;
			scrollRect.verticalNormalizedPosition = 1f;
			yield return null;
			float end = scrollContent.anchoredPosition.y;
			CalculateDelta(start, end);
			scrollRect.verticalNormalizedPosition = 0f;
			Generated = true;
			positionRect.SetAsLastSibling();
			positionRect.position = GetCurrentPos();
			LoadingPanel.LoadingDone();
			ShowAnimationFirstTime();
		}
		else
		{
			// The levels already exist, so this branch only steps the loading bar by 0.2 every 0.1
			// seconds before the repeat-visit animation.
			yield return new WaitForSeconds(0.1f);
			LoadingPanel.SetProgress(0.2f);
			yield return new WaitForSeconds(0.1f);
			LoadingPanel.SetProgress(0.4f);
			yield return new WaitForSeconds(0.1f);
			LoadingPanel.SetProgress(0.6f);
			yield return new WaitForSeconds(0.1f);
			LoadingPanel.SetProgress(0.8f);
			yield return new WaitForSeconds(0.1f);
			LoadingPanel.SetProgress(1f);
			LoadingPanel.LoadingDone();
			ShowAnimationAfterTimes();
		}
	}

	protected virtual void CalculateDelta(float start, float end)
	{
	}

	protected virtual int GetMoveToFloor()
	{
		return 0;
	}

	protected virtual void ShowAnimationAfterTimes()
	{
		// In test or extra mode only the scroll runs; otherwise the marker walks the path from
		// GetIconPath once scrolling ends.
		if (PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra)
		{
			MoveToPos(MoveDone);
			return;
		}
		path = GetIconPath();
		pathIndex = 0;
		MoveToPos(MovePositionRect);
	}

	private void MovePositionRect()
	{
		// Each call tweens the marker to the next level in path and recurses from onComplete until
		// the path is used up; a startIndex of 0 ends at once.
		if (startIndex == 0)
		{
			MoveDone();
			return;
		}
		if (pathIndex >= path.Count)
		{
			MoveDone();
			return;
		}
		LevelButtons[startIndex].Refresh(true);
		Vector3 pos = LevelButtons[path[pathIndex]].GetPosPosition();
		// Levels whose number mod 3 is 1 take 0.45 s instead of 0.3 s, and only the last step
		// eases out.
		LeanTween.move(positionRect.gameObject, pos, path[pathIndex] % 3 == 1 ? 0.45f : 0.3f)
			.setEase(pathIndex == path.Count - 1 ? LeanTweenType.easeOutQuad : LeanTweenType.linear)
			.onComplete = () =>
			{
				LevelButtons[path[pathIndex]].Refresh(true);
				pathIndex++;
				MovePositionRect();
			};
	}

	protected virtual List<int> GetIconPath()
	{
		return new List<int>();
	}

	protected virtual void ShowAnimationFirstTime()
	{
		LevelSelection.Instance.ShowCover();
		foreach (var kvp in LevelButtons)
		{
			kvp.Value.Refresh(false);
		}
		MoveToPos(MoveDone);
	}

	protected virtual Vector3 GetCurrentPos()
	{
		return Vector3.zero;
	}

	protected Transform GenerateRepeat(int index)
	{
		// Section k sits above the bottom piece at k-1 section heights, each reduced by 3 for
		// overlap, so k=1 overlaps the bottom by 3.
		float y = bottom.anchoredPosition.y + bottom.sizeDelta.y - 3 + (index - 1) * (repeatTemplate.GetComponent<RectTransform>().sizeDelta.y - 3);
		Transform t = Instantiate(repeatTemplate);
		t.name = string.Format("Section_{0}", index + 1);
		t.SetParent(container);
		t.localPosition = new Vector3(0, y, 0);
		t.localScale = repeatTemplate.localScale;
		t.GetComponent<RectTransform>().offsetMin = new Vector2(0, t.GetComponent<RectTransform>().offsetMin.y);
		t.GetComponent<RectTransform>().offsetMax = new Vector2(0, t.GetComponent<RectTransform>().offsetMax.y);
		t.SetAsLastSibling();
		t.gameObject.SetActive(true);
		return t;
	}

	protected Transform GenerateTop(int totalSection)
	{
		float y = bottom.anchoredPosition.y + bottom.sizeDelta.y - 3 + (totalSection - 1) * (repeatTemplate.GetComponent<RectTransform>().sizeDelta.y - 3);
		Transform t = Instantiate(topTemplate);
		t.name = "Section_Top";
		t.SetParent(container);
		t.localPosition = new Vector3(0, y, 0);
		t.localScale = topTemplate.localScale;
		t.GetComponent<RectTransform>().offsetMin = new Vector2(0, t.GetComponent<RectTransform>().offsetMin.y);
		t.GetComponent<RectTransform>().offsetMax = new Vector2(0, t.GetComponent<RectTransform>().offsetMax.y);
		t.SetAsLastSibling();
		t.gameObject.SetActive(true);
		return t;
	}

	public void AssignLevelbutton(int index, LevelButton lb)
	{
		LevelButtons.Add(index, lb);
	}

	// 滚动屏幕到玩家解锁的关卡, 并显示动画
	// 滚动动画
	private void MoveToPos(System.Action moveDone)
	{
		int floor = GetMoveToFloor();
		// Counts whole floors between the target floor's offset (floor-1)*delta and the current
		// scroll; zero calls moveDone at once without a tween.
		int deltaFloor = Mathf.FloorToInt(Mathf.Abs((floor - 1) * delta - Mathf.Abs(scrollContent.anchoredPosition.y)) / delta);
		if (deltaFloor == 0)
		{
			if (moveDone != null)
			{
				moveDone();
			}
			return;
		}
		float time = deltaFloor * GetSpeed(deltaFloor);
		LeanTween.move(scrollContent, new Vector2(scrollContent.anchoredPosition.x, -(floor - 1) * delta), time)
			.setEase(LeanTweenType.easeOutQuad)
			.onComplete = moveDone;
	}

	private void MoveDone()
	{
		// Opens the confirm panel for the level queued in PlayManager, then clears the flag so it
		// opens only once.
		if (PlayManager.Instance.ShowNextLevel)
		{
			LevelSelection.Instance.TryEnterGame(PlayManager.Instance.NextLevelType, PlayManager.Instance.NextLevelIndex);
			PlayManager.Instance.ShowNextLevel = false;
		}
		LevelSelection.Instance.HideCover();
	}

	private float GetSpeed(int deltaFloor)
	{
		// Up to 5 floors take 0.45 s each; beyond that the total stays 2.25 s, e.g. 10 floors take
		// 0.225 s each.
		if (deltaFloor <= 5)
		{
			return 0.45f;
		}
		return 2.25f / deltaFloor;
	}
}
