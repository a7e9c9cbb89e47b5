/*
 * Specializes LevelGenration for the primer chapter. Init finds its scroll view, content, bottom
 * piece and marker under Primer_Foreground. The overrides derive positions from DataStore's
 * current primer index and treat every three levels as one floor of scrolling.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PrimerGeneration : LevelGenration
{
	public PrimerGeneration()
	{
		
	}

	public override void Init()
	{
		base.Init();
		container = tr.Find("Content/Primer_Foreground/ScrollRect/ScrollContent");
		scrollRect = tr.Find("Content/Primer_Foreground/ScrollRect").GetComponent<ScrollRect>();
		scrollContent = tr.Find("Content/Primer_Foreground/ScrollRect/ScrollContent").GetComponent<RectTransform>();
		bottom = tr.Find("Content/Primer_Foreground/ScrollRect/ScrollContent/Bottom").GetComponent<RectTransform>();
		positionRect = container.Find("Position").GetComponent<RectTransform>();
		Type = LevelType.Primer;
	}

	public override void GenerateLevels()
	{
		StartCoroutine(GenerateLevels(DataStore.Instance.GetPrimer().Levels.Count));
	}

	protected override Vector3 GetCurrentPos()
	{
		int startIndex = DataStore.Instance.GetCurrentPrimerIndex();
		Vector3 pos = LevelButtons[startIndex].GetPosPosition();
		return pos;
	}

	protected override void CalculateDelta(float start, float end)
	{
		int sections = DataStore.Instance.GetPrimer().Levels.Count;
		// Rounds floors up: 10 levels make 4 floors, so delta is a quarter of the measured scroll
		// span.
		sections = sections % 3 == 0 ? sections / 3 : sections / 3 + 1;
		delta = (1f / sections) * (start - end);
	}

	protected override int GetMoveToFloor()
	{
		int currentIndex = DataStore.Instance.GetCurrentPrimerIndex();
		// A current index of 7 gives floor 3; an index of 6 gives floor 2.
		int floor = currentIndex % 3 == 0 ? currentIndex / 3 : currentIndex / 3 + 1;
		return floor;
	}

	protected override List<int> GetIconPath()
	{
		List<int> path = new List<int>();
		int currentIndex = DataStore.Instance.GetCurrentPrimerIndex();
		// The path lists every level after startIndex up to the current index, e.g. a startIndex
		// of 4 and a current index of 6 give [5, 6]; equal values give an empty path.
		if (startIndex == currentIndex)
		{
			return path;
		}
		for (int i = startIndex + 1; i <= currentIndex; i++)
		{
			path.Add(i);
		}
		return path;
	}
}
