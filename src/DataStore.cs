using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// One chapter of the letter game (Primer or Advance): its levels as read from Resources/Data.
/// </summary>
public class Chapter
{
    public List<Level> Levels;
}

/// <summary>
/// Loads and prepares the level data of both chapters and keeps the player's progress in PlayerPrefs.
/// </summary>
public class DataStore : MonoBehaviour
{
    public static DataStore Instance;

    private Chapter primer;
    private Chapter advance;
    private float progress;

    void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        primer = Load("Data/Primer");
        progress = 0.5f;
        advance = Load("Data/Advance");
        progress = 1f;
    }

    /// <summary>
    /// Reads a chapter and prepares each level. Missing picture and sound paths default to the English
    /// word (Pictures/Words/cat, cat, cat_ch); WrongLimit 0 means 3, RandomExcercises 0 all exercises.
    /// </summary>
    private Chapter Load(string path)
    {
        Chapter chapter = JsonMapper.ToObject<Chapter>(Resources.Load<TextAsset>(path).text);
        foreach (Level level in chapter.Levels)
        {
            foreach (Exercise ex in level.Exercises)
            {
                ex.PicPath = ex.PicPath ?? "Pictures/Words/" + ex.En;
                ex.EnSound = ex.EnSound ?? ex.En;
                ex.ChSound = ex.ChSound ?? ex.En + "_ch";
                ex.WrongLimit = ex.WrongLimit == 0 ? 3 : ex.WrongLimit;
                ex.CalculateScore();
            }
            level.TotalExercises = level.Exercises.Count;
            if (level.RandomExcercises == 0)
            {
                level.RandomExcercises = level.TotalExercises;
            }
            level.CalculateActualExercise();
            level.CalculatePassScore();
            level.CalculateEasyTestExercises();
            level.CalculateNormalTestExercises();
            level.CalculateHardTestExercises();
        }
        return chapter;
    }

    public float GetProgress()
    {
        return progress;
    }

    public Chapter GetPrimer()
    {
        return primer;
    }

    public Chapter GetAdvance()
    {
        return advance;
    }

    public List<Exercise> GetPrimerTest()
    {
        return GetTest(primer, "PrimerIndex", 0);
    }

    public List<Exercise> GetAdvanceNormalTest()
    {
        return GetTest(advance, "AdvanceIndex", 1);
    }

    public List<Exercise> GetAdvanceHardTest()
    {
        return GetTest(advance, "AdvanceIndex", 2);
    }

    /// <summary>
    /// A new list of the test exercises (0 easy, 1 normal, 2 hard) of the levels passed so far.
    /// </summary>
    private List<Exercise> GetTest(Chapter chapter, string key, int mode)
    {
        List<Exercise> list = new List<Exercise>();
        int passed = Mathf.Min(GetIndex(chapter, key, true) - 1, chapter.Levels.Count);
        for (int i = 0; i < passed; i++)
        {
            Level level = chapter.Levels[i];
            list.AddRange(mode == 0 ? level.EasyTestExercises
                : mode == 1 ? level.NormalTestExercises : level.HardTestExercises);
        }
        return list;
    }

    public int GetCurrentPrimerIndex(bool uncapped = false)
    {
        return GetIndex(primer, "PrimerIndex", uncapped);
    }

    public int GetCurrentAdvanceIndex(bool uncapped = false)
    {
        return GetIndex(advance, "AdvanceIndex", uncapped);
    }

    /// <summary>
    /// The one-based number of the highest unlocked level, capped at the level count unless uncapped.
    /// </summary>
    private int GetIndex(Chapter chapter, string key, bool uncapped)
    {
        int index = PlayerPrefs.GetInt(key, 1);
        return uncapped ? index : Mathf.Min(index, chapter.Levels.Count);
    }

    public void SetCurrentPrimerIndex(int index)
    {
        SetIndex("PrimerIndex", index);
    }

    public void SetCurrentAdvanceIndex(int index)
    {
        SetIndex("AdvanceIndex", index);
    }

    /// <summary>
    /// Keeps the higher number, so replaying an earlier level never locks later ones again.
    /// </summary>
    private void SetIndex(string key, int index)
    {
        if (index > PlayerPrefs.GetInt(key, 1))
        {
            PlayerPrefs.SetInt(key, index);
        }
    }
}
