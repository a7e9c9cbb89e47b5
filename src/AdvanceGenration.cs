/*
 * Supplies the advance-level variant of LevelGenration, where levels are laid out three to a
 * floor. Init looks up the scroll view parts under tr and tags the type as Advance, and
 * GenerateLevels starts the shared coroutine with the advance level count from DataStore. The
 * remaining overrides turn the current advance index from DataStore into a button position, a
 * floor number, and the list of level indices passed since startIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdvanceGenration : LevelGenration
{
    public AdvanceGenration()
    {

    }

    public override void Init()
    {
        base.Init();

        container = tr.Find("Content/Advance_Foreground/ScrollRect/ScrollContent");
        scrollRect = tr.Find("Content/Advance_Foreground/ScrollRect").GetComponent<ScrollRect>();
        scrollContent = tr.Find("Content/Advance_Foreground/ScrollRect/ScrollContent").GetComponent<RectTransform>();
        bottom = container.Find("Bottom").GetComponent<RectTransform>();
        positionRect = container.Find("Position").GetComponent<RectTransform>();

        Type = LevelType.Advance;
    }

    public override void GenerateLevels()
    {
        StartCoroutine(GenerateLevels(DataStore.Instance.GetAdvance().Levels.Count));

    }

    protected override Vector3 GetCurrentPos()
    {
        int index = DataStore.Instance.GetCurrentAdvanceIndex(false);
        Vector3 pos = LevelButtons[index].GetPosPosition();

        return pos;
    }

    protected override void CalculateDelta(float start, float end)
    {
        int count = DataStore.Instance.GetAdvance().Levels.Count;
        // Ceiling division by three gives the floor count, e.g. 10 levels gives 3 remainder 1, so
        // 4 floors, while 9 levels gives exactly 3.
        count = count % 3 == 0 ? count / 3 : count / 3 + 1;

        // One floor's share of the scroll span, e.g. 4 floors with start 100 and end 20 gives a
        // delta of 20.
        delta = (1.0f / count) * (start - end);
    }

    protected override int GetMoveToFloor()
    {
        var stageNumber = DataStore.Instance.GetCurrentAdvanceIndex(false);

        // Same ceiling division applied to the current index, e.g. index 7 gives floor 3, index 6
        // gives floor 2 and index 0 gives floor 0.
        var floor = stageNumber % 3 == 0 ? stageNumber / 3 : stageNumber / 3 + 1;

        return floor;

    }

    protected override List<int> GetIconPath()
    {
        List<int> result = new List<int>();

        int current = DataStore.Instance.GetCurrentAdvanceIndex(false);

        // With no progress since startIndex the list is empty; otherwise it covers startIndex+1
        // through current inclusive, e.g. 2 and 5 give [3, 4, 5], and a current below startIndex
        // also gives an empty list.
        if (startIndex == current)
        {
            return result;
        }

        for (int i = startIndex + 1; i <= current; i++)
        {
            result.Add(i);
        }

        return result;
    }
}
