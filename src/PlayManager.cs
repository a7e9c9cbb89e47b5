/*
 * Runs a play session. StartPlay or StartTest records the mode and calls Restart, which loads
 * exercises, caches their pictures over several frames, then starts the first exercise. Each
 * exercise rebuilds two parallel letter lists and runs the Countdown and Detection coroutines;
 * Detection feeds letters to Detected, which fills slots, scores or counts mistakes. A pass or
 * failure locks the screen and plays a delayed PlayPanel animation. CheckNextExerise then ends the
 * level, reshuffles the test, or waits in ClearTable before the next exercise. Scores, hints and
 * the clean-exercise streak are shared fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PlayManager : MonoBehaviour
{

    private static PlayManager instance;

    /// <summary>
    /// When no instance is set, a new GameObject named "Play Manager" is created with this
    /// component on first access.
    /// </summary>
    public static PlayManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("Play Manager");
                instance = go.AddComponent<PlayManager>();
            }
            return instance;
        }
    }

    private Level level;
    /// <summary>
    /// 練習的 type
    /// </summary>
    public LevelType Type;
    /// <summary>
    /// 練習的 index
    /// </summary>
    public int LevelIndex;

    /// <summary>
    /// Countdown and Detection idle while this is false; it is cleared when an exercise starts,
    /// passes or fails.
    /// </summary>
    public bool ExerciseReady;

    /// <summary>
    /// 剩下的提示次數
    /// </summary>
    public int RemainHint;

    /// <summary>
    /// 剩下幾個練習
    /// </summary>
    public int RemainExercises;
    /// <summary>
    /// Position in level.ActualExercises or testExercises; it advances only after an exercise
    /// finished without a hint.
    /// </summary>
    private int currentExerciseIndex;

    private Exercise currentExercise;
    public bool IsTest;
    public bool IsExtra;
    private bool isHardTest;
    /// <summary>
    /// True once a hint is used in the current exercise: AddScore then gives nothing and
    /// CheckNextExerise replays the same exercise.
    /// </summary>
    private bool hinted;

    /// <summary>
    /// 遊戲總分
    /// </summary>
    public int Score;

    public int RedScore;

    public int BlueScore;

    /// <summary>
    /// Count of consecutive exercises finished with no hint and no wrong letter;
    /// isAchievementIncrease tells whether the current one still qualifies.
    /// </summary>
    private int achievement;
    private bool isAchievementIncrease;

    public bool IsOk;
    public bool IsPause;

    /// <summary>
    /// 這個exercise 需要幾個 letters
    /// </summary>
    public int Letters;


    /// <summary>
    /// 這個 Exercise 已完成幾個 Letters
    /// </summary>
    public int FinishedLetters;

    /// <summary>
    /// 這個 Exercise 就是所需要填满的 letter 宣告出來的陣列，如果寫入就會清除掉
    /// </summary>
    public List<string> LetterArray;

    /// <summary>
    /// 保留原始的 letter array，不會被刪除
    /// </summary>
    public List<string> IndentifiedLetterArray;

    /// <summary>
    /// 這個 Exercise 錯了幾次就會失敗
    /// </summary>
    public int WrongLimits;

    /// <summary>
    /// 儲存這個 Exercise 錯的 letters
    /// </summary>
    public List<string> WrongLetters;

    /// <summary>
    /// 剩下的時間
    /// </summary>
    public int Time;

    /// <summary>
    /// Sprite cache keyed by PicPath; it survives across levels, so each picture is loaded once.
    /// </summary>
    private Dictionary<string, Sprite> exerciseImages = new Dictionary<string, Sprite>();

    /// <summary>
    /// 警告扣分的暫存<para />
    /// 以 index 0 : 紅色, 1 : 藍色, 2 : 一般練習
    /// </summary>
    private int[] subtractScoreBuff = new int[] { 0 , 0 , 0 };

    private List<Exercise> testExercises = new List<Exercise>();

    public bool ShowNextLevel;
    public int NextLevelIndex;
    public LevelType NextLevelType;

    public Exercise GetCurrentExercise()
    {
        return currentExercise;
    }

    public Level GetCurrentLevel()
    {
        return level;
    }

    /// <summary>
    /// Restart calls ResetScore again and picks what to load from Type and IsTest, so both must be
    /// set before it runs.
    /// </summary>
    public void StartPlay(LevelType type, int index)
    {
        LoadingPanel.ShowLoading();
        LetterDetection.Instance.StartDetection();
        Type = type;
        IsTest = false;
        IsExtra = false;
        LevelIndex = index;
        ResetScore();
        Restart();
    }

    /// <summary>
    /// LevelIndex is left as it was; isHard only matters for the advance test.
    /// </summary>
    public void StartTest(LevelType type, bool isHard = false)
    {
        LoadingPanel.ShowLoading();
        LetterDetection.Instance.StartDetection();
        Type = type;
        IsTest = true;
        isHardTest = isHard;
        ResetScore();
        Restart();

    }

    public void EnfPlay()
    {

    }

    /// <summary>
    /// IsPause holds Countdown and Detection in place, while LetterDetection is paused separately.
    /// </summary>
    public void Pause()
    {
        IsPause = true;
        LetterDetection.Instance.Pause();
    }

    public void Resume()
    {
        IsPause = false;
        LetterDetection.Instance.Resume();
    }

    /// <summary>
    /// Reads Type, IsTest, LevelIndex and isHardTest as left by the last StartPlay or StartTest.
    /// Stopping both named coroutines first keeps an old exercise's timer from running alongside
    /// the new one.
    /// </summary>
    public void Restart()
    {
        SoundManager.StopBg();

        StopCoroutine("Countdown");
        StopCoroutine("Detection");
        ResetScore();
        Resume();
        achievement = 0;
        ShowNextLevel = false;

        if (Type == LevelType.Primer)
        {
            if (IsTest)
                StartPrimerTest();
            else
                StartPrimerLevel();
        }
        else if (Type == LevelType.Advance)
        {
            if (IsTest)
                StartAdvanceTest();
            else
                StartAdvanceLevel();
        }
    }

    /// <summary>
    /// Ends detection and opens the primer list when Type is Primer, and the advance list for any
    /// other type.
    /// </summary>
    public void BackToLevel()
    {
        SoundManager.StopBg();
        LetterDetection.Instance.EndDetection();

        if (Type == LevelType.Primer)
        {
            PlayPanel.Instance.Hide();
            ChapterSelection.Instance.OpenPrimer();
        }
        else
        {
            PlayPanel.Instance.Hide();
            ChapterSelection.Instance.OpenAdvance();
        }
    }

    public void BackToChapter()
    {
        SoundManager.StopBg();
        LetterDetection.Instance.EndDetection();

        PlayPanel.Instance.Hide();
        ChapterSelection.Instance.Show();
    }

    /// <summary>
    /// Letter "B" with color 1 gives "B_1". WrongLetters stores these keys, so the same letter in
    /// the other color counts as a separate mistake.
    /// </summary>
    public string GetKeyFromLetterAndColor(string letter, int color)
    {
        return string.Format("{0}_{1}", letter, color);
    }

    /// <summary>
    /// Returns null and logs an error when picPath was never cached by AppendExerciseRotine.
    /// </summary>
    public Sprite GetImageSprite(string picPath)
    {
        try
        {
            return exerciseImages[picPath];
        }
        catch (System.Exception)
        {
            Debug.LogError(string.Format("Getting sprite error while getting {0}", picPath));
            return null;
        }
    }

    /// <summary>
    /// Does nothing with no hints left or when the exercise shows all letters. Otherwise it breaks
    /// the streak and blacks out every slot still to fill.
    /// </summary>
    public void ShowHint()
    {
        if (RemainHint == 0)
            return;

        if (currentExercise.ShowAll)
            return;

        isAchievementIncrease = false;
        achievement = 0;

        RemainHint--;
        hinted = true;

        PlayPanel.Instance.TurnBlack(FindAllRemainLetter());
    }

    /// <summary>
    /// Only plain levels have a next one: with 5 levels, index 3 gives true and index 4 gives
    /// false.
    /// </summary>
    public bool HasNextLevel()
    {
        if (IsTest || IsExtra)
            return false;

        if (Type == LevelType.Primer)
            return LevelIndex + 1 < DataStore.Instance.GetPrimer().Levels.Count;

        if (Type == LevelType.Advance)
            return LevelIndex + 1 < DataStore.Instance.GetAdvance().Levels.Count;

        return false;
    }

    public void StartNextLevel()
    {
        if (!HasNextLevel())
            return;

        StartPlay(Type, LevelIndex + 1);
    }
    
    private void ResetScore()
    {
        Score = RedScore = BlueScore = 0;
        IsOk = false;
    }

    /// <summary>
    /// The first exercise starts only in the callback, after all pictures are loaded.
    /// </summary>
    private void StartPrimerLevel()
    {
        level = DataStore.Instance.GetPrimer().Levels[LevelIndex];
        level.OrderActualExercises();
        RemainHint = level.HintAmount;
        RemainExercises = level.ActualExercises.Count;
        currentExerciseIndex = 0;

        AppendExerciseResources(level.ActualExercises, () =>
        {
            SoundManager.PlayStartLevelSound();
            StartNomrlExercise();
            LoadingPanel.LoadingDone();
        });
    }

    private void StartAdvanceLevel()
    {
        level = DataStore.Instance.GetAdvance().Levels[LevelIndex];
        level.OrderActualExercises();
        RemainHint = level.HintAmount;
        RemainExercises = level.ActualExercises.Count;
        currentExerciseIndex = 0;

        AppendExerciseResources(level.ActualExercises, () =>
        {
            SoundManager.PlayStartLevelSound();
            StartNomrlExercise();
            LoadingPanel.LoadingDone();
        });
    }

    /// <summary>
    /// Shuffles the test list in place and starts from its first entry.
    /// </summary>
    private void StartPrimerTest()
    {
        testExercises = DataStore.Instance.GetPrimerTest();
        ListUtil.Shuffle(testExercises);
        currentExerciseIndex = 0;
        AppendExerciseResources(testExercises, () =>
        {
            SoundManager.PlayStartLevelSound();
            StartTestExercise();
            LoadingPanel.LoadingDone();
        });
    }

    /// <summary>
    /// Tests allow no hints, so RemainHint is forced to 0 and hinted stays false.
    /// </summary>
    private void StartTestExercise()
    {
        hinted = false;
        RemainHint = 0;
        currentExercise = testExercises[currentExerciseIndex];
        StartExercise();
    }

    private void StartAdvanceTest()
    {
        testExercises = isHardTest ? DataStore.Instance.GetAdvanceHardTest() : DataStore.Instance.GetAdvanceNormalTest();
        ListUtil.Shuffle(testExercises);
        currentExerciseIndex = 0;
        AppendExerciseResources(testExercises, () =>
        {
            SoundManager.PlayStartLevelSound();
            StartTestExercise();
            LoadingPanel.LoadingDone();
        });
    }

    private void StartNomrlExercise()
    {
        hinted = false;
        // With 8 exercises at index 3, RemainExercises is 5, the current one included.
        RemainExercises = level.ActualExercises.Count - currentExerciseIndex;
        currentExercise = level.ActualExercises[currentExerciseIndex];
        StartExercise();
    }

    private void StartExercise()
    {
        ExerciseReady = false;
        // Must come before the lists are built, because they read HideIndex.
        currentExercise.CalculateHideIndex();
        Letters = currentExercise.En.Length;
        FinishedLetters = 0;
        LetterArray = new List<string>();
        IndentifiedLetterArray = new List<string>();
        WrongLimits = currentExercise.WrongLimit;
        WrongLetters = new List<string>();
        // Without a time limit Time stays 0 and no Countdown runs; the previous exercise's is stopped.
        Time = currentExercise.LimitedTime ? currentExercise.Time : 0;
        isAchievementIncrease = true;
        // Penalty counts start fresh for each exercise, so mistakes cost points only if this
        // exercise fails.
        subtractScoreBuff = new int[] { 0, 0, 0 };

        StopCoroutine("Countdown");
        if (currentExercise.LimitedTime)
        {
            StartCoroutine("Countdown");
        }
        StopCoroutine("Detection");
        StartCoroutine("Detection");


        if (currentExercise.LimitedTime)
        {
            StopCoroutine("Countdown");
            StartCoroutine("Countdown");
        }
        StopCoroutine("Detection");
        StartCoroutine("Detection");

        // LetterArray holds the upper-cased letters still to find and "-" elsewhere;
        // IndentifiedLetterArray holds the reverse. En "cat" with index 1 hidden gives
        // ["-","A","-"] and ["C","-","T"].
        for (int i = 0; i < Letters; ++i)
        {
            if (currentExercise.HideIndex.Contains(i))
            {
                LetterArray.Add(currentExercise.En[i].ToString().ToUpper());
                IndentifiedLetterArray.Add("-");
            }
            else
            {
                LetterArray.Add("-");
                IndentifiedLetterArray.Add(currentExercise.En[i].ToString().ToUpper());
            }
        }

        PlayPanel.Instance.StartExercise(currentExercise);
    }

    private void AppendExerciseResources(List<Exercise> exercises, System.Action done)
    {
        StartCoroutine(AppendExerciseRotine(exercises, done));
    }

    /// <summary>
    /// Loads each uncached picture whose path starts with "Pictures" from Resources and wraps it in
    /// a centre-pivot sprite; failures are logged and skipped. Every fifth exercise it reports
    /// progress and yields a frame, so 12 exercises report 5/12 and 10/12. With fewer than six
    /// exercises, done runs in the same frame.
    /// </summary>
    IEnumerator AppendExerciseRotine(List<Exercise> exercises, System.Action done)
    {
        for (int i = 0; i < exercises.Count; ++i)
        {
            var imgPath = exercises[i].PicPath;
            if (!exerciseImages.ContainsKey(imgPath) && imgPath.StartsWith("Pictures"))
            {
                try
                {
                    var t = (Texture2D)Resources.Load(imgPath, typeof(Texture2D));
                    if (t != null)
                    {
                        var s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                        exerciseImages.Add(imgPath, s);
                    }
                    else
                    {
                        Debug.LogError(string.Format("Getting sprite error while getting {0}", imgPath));
                    }
                }
                catch
                {
                    Debug.LogError(string.Format("Getting sprite error while getting {0}", imgPath));
                }
            }

            if (i > 0 && i % 5 == 0)
            {
                UpdateProgress((i * 1.0f) / exercises.Count);
                yield return null;
            }
        }

        if (done != null)
        {
            done();
        }
    }


    /// <summary>
    /// 1.0 is full
    /// </summary>
    private void UpdateProgress(float progress)
    {
        LoadingPanel.SetProgress(progress);
    }

    IEnumerator Countdown()
    {
        while (true)
        {
            // Waits frame by frame while paused or before PlayPanel marks the exercise ready, so
            // no time is lost then; a second is taken only after it has passed in play.
            if (IsPause || !ExerciseReady)
            {
                yield return null;
                continue;
            }

            yield return new WaitForSeconds(1);
            if (IsPause || !ExerciseReady)
            {
                continue;
            }

            // UpdateCountDown gets the limit flag, the full time and the time left. From 5 seconds
            // left, PlaySeconds runs each second; at 0 the exercise fails and the loop ends.
            Time--;
            PlayPanel.Instance.UpdateCountDown(currentExercise.LimitedTime, currentExercise.Time, Time);

            if (Time <= 5)
                SoundManager.PlaySeconds();

            if (Time <= 0)
            {
                PlayPanel.Instance.UpdateCountDown(currentExercise.LimitedTime, currentExercise.Time, Time);
                ExerciseFailed();
                ShowExerciseFailedAnim();
                break;
            }
        }
    }

    /// <summary>
    /// After a letter is handled it waits 0.2 seconds before polling again; otherwise it polls
    /// every frame.
    /// </summary>
    IEnumerator Detection()
    {
        while (true)
        {
            if (IsPause || !ExerciseReady)
            {
                yield return null;
                continue;
            }

            if (DetectLetter())
            {
                yield return new WaitForSeconds(.2f);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Returns true only when detection completed with a letter, after handing that letter to
    /// Detected.
    /// </summary>
    private bool DetectLetter()
    {
        var completed = LetterDetection.Instance.DetectCompleted;

        if (!completed)
            return false;

        if (LetterDetection.Instance.Letter == null)
            return false;

        var result = LetterDetection.Instance.Letter.Letter;
        var color = LetterDetection.Instance.Letter.Color;

        Detected(result, color);
        return true;
    }

    /// <summary>
    /// Same test as DetectLetter without acting on the letter; ClearTable uses it to see whether
    /// anything is still on the table.
    /// </summary>
    private bool DetectLetterOnly()
    {
        return LetterDetection.Instance.DetectCompleted && LetterDetection.Instance.Letter != null;
    }

    /// <summary>
    /// Checks four cases in order. A letter still hidden fills every matching slot. A letter
    /// already shown is ignored. A wrong letter-and-color pair seen before is only highlighted. A
    /// new wrong pair uses up one of WrongLimits, breaks the streak and queues a penalty point.
    /// </summary>
    private void Detected(string key, int color)
    {
        Debug.LogWarning(string.Format("Letter is {0}, color is {1}", key, color == 0 ? "Red" : "Blue"));

        if (LetterArray.Contains(key))
        {
            // Hidden "P","P" in "apple": one detection fills both slots, adds 2 points for each,
            // and raises FinishedLetters by 2.
            var indexs = FindAllMatch(LetterArray, key);

            for (int i = 0; i < indexs.Count; ++i)
            {
                var index = indexs[i];
                LetterArray[index] = "-";
                IndentifiedLetterArray[index] = key;
                FinishedLetters++;
                AddScore(color);

                // ExercisePass runs before PlayPanel.Right, so ExerciseReady is already false.
                // Only the Right call for the final slot gets the pass-animation callback.
                if (FinishedLetters == currentExercise.HideIndex.Count)//練習做完
                    ExercisePass();

                PlayPanel.Instance.Right(index, key, color, FinishedLetters == currentExercise.HideIndex.Count ? (System.Action)ShowExercisePassAnim : null);
            }
        }
        else if (IndentifiedLetterArray.Contains(key))
        {
        }
        else if (WrongLetters.Contains(GetKeyFromLetterAndColor(key, color)))
        {
            PlayPanel.Instance.HighlightWrong(GetKeyFromLetterAndColor(key, color));
        }
        else
        {
            isAchievementIncrease = false;
            achievement = 0;

            WrongLimits--;
            WrongLetters.Add(GetKeyFromLetterAndColor(key, color));
            SubtractScoreBuff(color);

            if (WrongLimits <= 0)//練習失敗
            {
                ExerciseFailed();
                // Remaining slots are blacked out, and Wrong gets the failure animation as its
                // callback.
                PlayPanel.Instance.TurnBlack(FindAllRemainLetter());
            }

            PlayPanel.Instance.Wrong(key, color, WrongLimits <= 0 ? ShowExerciseFailedAnim : (System.Action)null);
        }
    }

    /// <summary>
    /// Runs through YJScheduleManager.RunAfterTime with 0.5. The streak grows only for an exercise
    /// with no hint or wrong letter, and never in tests or extras. Exactly one of the achievement
    /// callback and the ExercisePass callback goes on to CheckNextExerise.
    /// </summary>
    private void ShowExercisePassAnim()
    {
        YJScheduleManager.Instance.RunAfterTime(0.5f, o => {

            if (isAchievementIncrease && !IsTest && !IsExtra)
                achievement++;

            if (Achievements.Instance.ShouldShowAchievement(achievement))
            {
                Achievements.Instance.ShowAchievement(achievement, () =>
                {
                    SoundManager.PlayExercisePass();
                    CheckNextExerise();
                });
                PlayPanel.Instance.ExercisePass(null);
            }
            else
            {
                PlayPanel.Instance.ExercisePass(() =>
                {
                    SoundManager.PlayExercisePass();
                    CheckNextExerise();
                });
            }

        });
    }

    private void ExercisePass()
    {
        Debug.LogWarning("Exercise pass");
        ExerciseReady = false;
        SoundManager.StopSeconds();
        PlayPanel.Instance.LockScreen();
    }

    /// <summary>
    /// Adds 2 points per filled slot and none after a hint; tests keep red and blue apart.
    /// </summary>
    private void AddScore(int color)
    {
        if (hinted)
            return;

        if (IsTest)
        {
            if (color == 0)
                RedScore += 2;
            else
                BlueScore += 2;
        }
        else
        {
            Score += 2;
        }
    }

    /// <summary>
    /// 成就加分
    /// </summary>
    public void AddAchievementScore(int score)
    {
        Score += score;
    }

    /// <summary>
    /// 警告扣分
    /// </summary>
    private void SubtractScoreBuff(int color)
    {
        if (IsTest)
        {
            if (color == 0)
                subtractScoreBuff[0]++;
            else
                subtractScoreBuff[1]++;
        }
        else
        {
            subtractScoreBuff[2]++;
        }
    }

    /// <summary>
    /// 失敗時扣分
    /// </summary>
    private void SubtractScore()
    {
        RedScore -= subtractScoreBuff[0];
        BlueScore -= subtractScoreBuff[1];
        Score -= subtractScoreBuff[2];
    }

    /// <summary>
    /// Locks the screen, stops the seconds sound and takes the penalties.
    /// </summary>
    private void ExerciseFailed()
    {
        Debug.LogWarning("Exercise failed");
        ExerciseReady = false;
        SubtractScore();
        SoundManager.StopSeconds();
        PlayPanel.Instance.LockScreen();
    }

    private void ShowExerciseFailedAnim()
    {
        YJScheduleManager.Instance.RunAfterTime(0.5f, o => {
            PlayPanel.Instance.ExerciseFailed(() =>
            {
                SoundManager.PlayExerciseFailed();
                CheckNextExerise();
            });
        });
    }

    /// <summary>
    /// A test ends as soon as either color reaches 100. Otherwise the index advances unless a hint
    /// was used, so a hinted exercise is played again. At the end of the list the level is scored
    /// or the test reshuffled; else the panel clears and ClearTable starts the next exercise.
    /// </summary>
    private void CheckNextExerise()
    {
        if (IsTest && IsTestPass())
            return;

        if (!hinted)
            currentExerciseIndex++;

        if (!IsTest && level.ActualExercises.Count == currentExerciseIndex)
        {
            NoMoreExercises();
            return;
        }

        if (IsTest && testExercises.Count == currentExerciseIndex)
        {
            NoMoreExercises();
            return;
        }

        PlayPanel.Instance.HideMissingAndSpace(() =>
        {
            StartCoroutine(ClearTable());
        });
    }

    /// <summary>
    /// RedScore 100 with BlueScore 40 passes. This also runs TestPass, so calling it ends the test
    /// when it passes.
    /// </summary>
    private bool IsTestPass()
    {
        var isPass = RedScore >= 100 || BlueScore >= 100;

        if (isPass)
            TestPass();

        return isPass;
    }

    private void NoMoreExercises()
    {
        if (!IsTest)
            NoMoreNormalExercises();
        else if (IsTest)
            NoMoreTestExercises();
    }

    /// <summary>
    /// A test list never runs out: it reshuffles and starts again from its first exercise until
    /// IsTestPass succeeds.
    /// </summary>
    private void NoMoreTestExercises()
    {
        Debug.LogWarning("No more test Exercise");
        ListUtil.Shuffle(testExercises);
        currentExerciseIndex = 0;
        PlayPanel.Instance.HideMissingAndSpace(() =>
        {
            StartCoroutine(ClearTable());
        });
    }

    /// <summary>
    /// Compares the total Score, achievement bonuses included, with level.PassScore: 38 against 40
    /// fails.
    /// </summary>
    private void NoMoreNormalExercises()
    {
        var result = Score;

        if (result >= level.PassScore)
            NormalLevelPass();
        else
            NormalLevelFailed();

        Debug.LogWarning("No more primer Exercise");
        Debug.LogWarning(string.Format("Require score is {0}, Actual score is {1}", level.PassScore, result));
    }

    private void NormalLevelFailed()
    {
        SoundManager.PlayLevelFailed();
        PlayPanel.Instance.ShowFailed();
    }

    /// <summary>
    /// Stores LevelIndex + 2 for the current type, so passing index 1 stores 3.
    /// </summary>
    private void NormalLevelPass()
    {
        if (Type == LevelType.Primer)
            DataStore.Instance.SetCurrentPrimerIndex(LevelIndex + 2);

        if (Type == LevelType.Advance)
            DataStore.Instance.SetCurrentAdvanceIndex(LevelIndex + 2);

        SoundManager.PlayLevelPass();

        PlayPanel.Instance.ShowPass();
    }

    private void TestPass()
    {
        SoundManager.PlayLevelPass();
        PlayPanel.Instance.ShowPass();
    }

    /// <summary>
    /// Waits until no letter has been detected for 0.5 seconds in a row. Each detection resets the
    /// timer and shows the clear-table animation; afterwards the next exercise of the current mode
    /// starts.
    /// </summary>
    IEnumerator ClearTable()
    {
        float duration = .5f;
        float elapsed = 0f;

        while (true)
        {
            if (DetectLetterOnly())
            {
                elapsed = 0f;
                PlayPanel.Instance.ShowClearTableAnim();
                yield return null;
                continue;
            }

            elapsed += UnityEngine.Time.deltaTime;

            if (elapsed >= duration)
                break;

            yield return null;
        }

        PlayPanel.Instance.HideClearTableAnim();
        if (!IsTest)
            StartNomrlExercise();
        else
            StartTestExercise();
    }

    private List<int> FindAllMatch(List<string> list, string m)
    {
        var indexs = new List<int>();

        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].Equals(m))
                indexs.Add(i);
        }

        return indexs;
    }

    /// <summary>
    /// Indices of slots not yet filled, used to black them out on a hint or a failure.
    /// </summary>
    private List<int> FindAllRemainLetter()
    {
        var indexs = new List<int>();

        for (int i = 0; i < LetterArray.Count; ++i)
        {
            if (!LetterArray[i].Equals("-"))
                indexs.Add(i);
        }

        return indexs;
    }

    /// <summary>
    /// Records the following index and type without checking HasNextLevel.
    /// </summary>
    public void SetNextIndex()
    {
        ShowNextLevel = true;
        NextLevelIndex = LevelIndex + 1;
        NextLevelType = Type;
    }

    public void PlayCurrentEn()
    {
        SoundManager.PlayEnCh(currentExercise.EnSound);
    }

    public void PlayCurrentCh()
    {
        SoundManager.PlayEnCh(currentExercise.ChSound);
    }
}
