/*
 * Plays the letter-card game end to end through a Session that runs scripted commands (click, key,
 * drag, wait) against the program's scenes, and unit-tests the Exercise and Level rules behind it.
 * Each test starts a session with optional preference lines such as "PrimerIndex=9", which set
 * progress, then reads the UI back by path, the PlayManager singleton and the log. The constructor
 * speeds the engine up and seeds Random so games repeat, and Dispose restores the speed. Waiting
 * is done in game time by stepping the player 0.1 seconds at a time until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The letter-card game from the program's start, then the rules it rests on.</summary>
public class LetterTests : IDisposable
{
    /// <summary>
    /// Map ends with a slash so level paths can be appended to it.
    /// </summary>
    const string Content = "Primer_Foreground/ScrollRect/ScrollContent", Map = Content + "/";
    /// <summary>
    /// Field initialisers run before the constructor body, so this keeps the speed from before the
    /// change to 100.
    /// </summary>
    readonly float speed = Engine.Speed;
    // Nothing in the letter game waits on the real clock (typed letters, game-time schedules), so it may run fast.
    public LetterTests() { Engine.Speed = 100; UnityEngine.Random.InitState(13); }
    public void Dispose() { Engine.Speed = speed; }

    /// <summary>
    /// Preference lines are separated by newlines, as in "PrimerIndex=18\nAdvanceIndex=5".
    /// </summary>
    static Session Start(string prefs = null) { return new Session("letters", 4, prefs); }
    static string Text(string path) { return Player.Find(path).GetComponent<Text>().text; }
    static string Sprite(string path) { return Player.Find(path).GetComponent<Image>().sprite.name; }
    /// <summary>
    /// Matches any active object whose full path ends with "/" plus the given path, so a short
    /// suffix such as "Section_2" matches wherever it sits.
    /// </summary>
    static bool On(string path) { return Engine.AllObjects().Any(o => o.activeInHierarchy && Engine.FullPath(o.transform).EndsWith("/" + path)); }
    static float Y(string path) { return Player.Find(path).GetComponent<RectTransform>().anchoredPosition.y; }
    static void MarkerAt(string button)
    {
        // The marker must sit 5 units left of the button's Text, within 0.01.
        Assert.True(Vector3.Distance(Player.Find(button + "/Text").transform.position - new Vector3(5, 0, 0), Player.Find(Map + "Position").transform.position) < 0.01f);
    }
    /// <summary>The mistake slots of each row.</summary>
    static int[] Rows()
    {
        // Rows are ordered by parent name as strings, which keeps their numeric order while there
        // are fewer than ten.
        return Engine.AllObjects().Where(o => o.activeInHierarchy && o.name.StartsWith("Missing ") && o.transform.parent.name.StartsWith("Line "))
            .GroupBy(o => o.transform.parent.name).OrderBy(g => g.Key).Select(g => g.Count()).ToArray();
    }
    static PlayManager Pm { get { return PlayManager.Instance; } }
    /// <summary>
    /// The whole log from its start, joined by newlines, for searches across a test.
    /// </summary>
    static string All { get { return string.Join("\n", Engine.LogFrom(0)); } }

    static void Until(Session s, Func<bool> done, float seconds = 40)
    {
        // Stops after the given game seconds (40 by default) and then asserts, so a condition that
        // never holds fails instead of looping.
        for (float t = 0; t < seconds && !done(); t += 0.1f) s.Player.Run(0.1f);
        Assert.True(done());
    }

    /// <summary>Opens the Primer map, clicks the level's button and Go, and waits for the first exercise.</summary>
    static void Enter(Session s, int level)
    {
        // Levels 1 to 15 are in Section_2 and 16 and 17 in Section_Top, so level 16 is clicked as
        // Section_Top/Level1.
        s.Do("click Primer", "wait 3", "click " + Map + (level > 15 ? "Section_Top/Level" + (level - 15) : "Section_2/Level" + level), "click Go");
        Until(s, () => Pm.ExerciseReady);
    }

    /// <summary>Types the letters once the exercise is ready (each letter of its word when none are given).</summary>
    static void Type(Session s, string letters = null)
    {
        Until(s, () => Pm.ExerciseReady);
        // Without given letters it types each distinct letter of the word once, upper-cased, so
        // "banana" becomes "BAN".
        letters = letters ?? new string(Pm.GetCurrentExercise().En.ToUpper().Distinct().ToArray());
        s.Do(letters.SelectMany(c => new[] { "key " + c, "wait 0.4" }).ToArray());
    }

    /// <summary>One floor of the Primer map: its scroll room (content less the 1920 view) over 6 floors (17 levels, 3 a floor).</summary>
    static float Floor() { return (Player.Find(Content).GetComponent<RectTransform>().sizeDelta.y - 1920) / 6; }

    // ---- from the program's start ----

    [Fact]
    public void ChaptersOpenMapsOfLevelSectionsColouredByProgressWithParallaxAndAClampedScroll()
    {
        using (var s = Start("PrimerIndex=9"))
        {
            s.Do("click Primer", "wait 3");
            // The seventeen buttons read 1 to 17: fifteen in Section_2 and two in the top section.
            Assert.Equal(Enumerable.Range(1, 17).Select(i => i.ToString()), Enumerable.Range(1, 15).Select(i => Map + "Section_2/Level" + i)
                .Concat(new[] { Map + "Section_Top/Level1", Map + "Section_Top/Level2" }).Select(p => Text(p + "/Text")));
            Assert.False(On(Map + "Section_Top/Level3"));
            // With PrimerIndex 9, level 8 below it is red, level 9 is yellow and level 10 beyond
            // it is green.
            Assert.Equal(new[] { "LevelRed", "LevelYellow", "LevelGreen" }, new[] { 8, 9, 10 }.Select(i => Sprite(Map + "Section_2/Level" + i + "/Image")));
            MarkerAt(Map + "Section_2/Level9");
            // level 9 is on floor 3 of 6: the map scrolls two floors, the layers a third of their way
            Assert.Equal(-2 * Floor(), Y(Content), 1);
            Assert.Equal(-400 / 3f, Y("LevelSelection/Content/Background"), 1);
            Assert.Equal(-300, Y("LevelSelection/Content/Interlayer"), 1);
            Assert.False(On("LevelSelection/Content/TestIcon"));
            // Dragging 1000 down stops the content at 95.
            s.Do("drag Primer_Foreground/ScrollRect 0 1000");
            Assert.Equal(95, Y(Content));
            // Level 10 is beyond the progress, so clicking it plays m0019 and opens no
            // ConfirmPanel.
            Assert.Contains("play m0019", s.Do("click " + Map + "Section_2/Level10"));
            Assert.False(On("ConfirmPanel"));
            s.Do("click LevelSelection/Content/Back", "click Advance", "wait 3");
            // The Advance chapter has four levels, all in its top section; with no AdvanceIndex
            // preference, its level 1 is yellow.
            Assert.Equal("4", Text("Advance_Foreground/ScrollRect/ScrollContent/Section_Top/Level4/Text"));
            Assert.False(On("Advance_Foreground/ScrollRect/ScrollContent/Section_Top/Level5") || On("Section_2"));
            Assert.Equal("LevelYellow", Sprite("Advance_Foreground/ScrollRect/ScrollContent/Section_Top/Level1/Image"));
        }
    }

    [Fact]
    public void ALevelIsPlayedToItsPassPanelThenTheMarkerWalksToTheNextLevelWhichStaysUnlocked()
    {
        using (var s = Start())
        {
            Enter(s, 1);
            Assert.Equal("猫", Text("PlayPanel/Content/ChText"));
            Type(s, "CAT");
            Type(s, "DOG");
            Type(s, "PIG");
            Until(s, () => On("Success/Content"));
            // 21 is three clean words at 6 each plus the streak bonus of 3 earned after three
            // clean exercises.
            Assert.Equal("21", Text("Success/Content/Score"));
            string log = s.Do("click Success/Content/Next", "wait 3");
            Assert.Equal(new[] { "LevelRed", "LevelYellow" }, new[] { 1, 2 }.Select(i => Sprite(Map + "Section_2/Level" + i + "/Image")));
            MarkerAt(Map + "Section_2/Level2");
            Assert.Contains("play m0014", log);
            Assert.Equal("关卡2", Text("ConfirmPanel/Content/Level"));
            // Passing the level advances the saved progress to 2.
            Assert.Contains("PrimerIndex=2", File.ReadAllLines(Path.Combine(s.Dir, "prefs.txt")));
        }
    }

    [Fact]
    public void TheTestIconCountsThePassedWordsAndStartsAPrimerTestOrAnAdvanceHardTest()
    {
        using (var s = Start("PrimerIndex=18\nAdvanceIndex=5"))
        {
            s.Do("click Primer", "wait 3");
            // With PrimerIndex beyond the seventeen levels, every Primer level counts toward the
            // 35 words; AdvanceIndex 5 gives 33 for Advance.
            Assert.Equal("单词量35", Text("LevelSelection/Content/TestIcon/Text"));
            s.Do("click TestIcon");
            Until(s, () => Pm.ExerciseReady);
            // A test shows red and blue scores and hides the score, remaining, hint and countdown
            // areas.
            Assert.True(On("PlayPanel/Content/RedScore") && On("PlayPanel/Content/BlueScore"));
            Assert.False(On("PlayPanel/Content/Score") || On("RightArea/Remain") || On("RightArea/Hint") || On("RightArea/Countdown"));
            Type(s, Pm.GetCurrentExercise().En.Substring(0, 1).ToUpper());
            // The correct first letter adds 2 to the red and blue total while the ordinary score
            // stays 0.
            Assert.Equal(new[] { 0, 2 }, new[] { Pm.Score, Pm.RedScore + Pm.BlueScore });
            Until(s, () => Pm.ExerciseReady); // the cover that keeps the pause button from clicks is off again
            s.Do("click PlayPanel/Content/Back", "click BackToChapter", "click Advance", "wait 3");
            Assert.Equal("单词量33", Text("LevelSelection/Content/TestIcon/Text"));
            // A hard test hides every letter of the word, gives one row of five mistake slots and
            // a 20-second clock.
            s.Do("click TestIcon", "click Hard");
            Until(s, () => Pm.GetCurrentExercise().HideAll && Pm.ExerciseReady);
            var word = Pm.GetCurrentExercise().En;
            Assert.Equal(Enumerable.Repeat("SpaceYellow", word.Length), Enumerable.Range(0, word.Length).Select(i => Sprite("SpaceArea/Missing " + i)));
            Assert.Equal(new[] { 5 }, Rows());
            Assert.Equal(20, Pm.GetCurrentExercise().Time);
            Assert.InRange(int.Parse(Text("RightArea/Countdown/Text")), 18, 20);
        }
    }

    [Fact]
    public void StreaksOfCleanExercisesShowBadgesAndAddTheirBonus()
    {
        using (var s = Start())
        {
            s.Do("click Advance", "wait 3", "click Advance_Foreground/ScrollRect/ScrollContent/Section_Top/Level1", "click Go");
            var badges = new List<string>();
            // Eight exercises are typed without mistakes; badges appear after the third and after
            // the eighth.
            for (int i = 1; i <= 8; i++)
            {
                Type(s);
                if (i == 3 || i == 8)
                {
                    Until(s, () => On("Achievement/Image"));
                    badges.Add(Sprite("Achievement/Image"));
                }
            }
            Until(s, () => On("Success/Content"));
            Assert.Equal(new[] { "Badge1", "Badge2" }, badges);
            // The two badges add 3 and 5 on top of the level's total score.
            Assert.Equal((Pm.GetCurrentLevel().TotalScore + 3 + 5).ToString(), Text("Success/Content/Score"));
            // The first badge's sound, m0025, is played before the second's, m0026.
            Assert.True(All.IndexOf("play m0025 on _YJAudioManager") < All.IndexOf("play m0026 on _YJAudioManager"));
        }
    }

    [Fact]
    public void TheChineseTextAndTheSpacesSayTheWordAtMostOnceInOneAndAHalfSecondsThroughTheAudioManager()
    {
        using (var s = Start())
        {
            Enter(s, 1);
            // ChText plays "cat_ch"; the click on the space right after it is within 1.5 seconds
            // and plays nothing; the second click, 1.6 seconds later, plays "cat".
            string log = s.Do("click ChText", "click SpaceArea/Missing 1", "wait 1.6", "click SpaceArea/Missing 1", "wait 1.6");
            // Lines read "[audio] play <clip> ...", so word 2 is the clip name; filtering on "play
            // c" keeps the clips starting with c.
            Assert.Equal(new[] { "cat_ch", "cat" }, log.Split('\n').Where(l => l.StartsWith("[audio] play c")).Select(l => l.Split(' ')[2]));
            // Every non-looping sound must be played on the _YJAudioManager object.
            Assert.All(All.Split('\n').Where(l => l.StartsWith("[audio] play") && !l.Contains("(loop)")), l => Assert.EndsWith(" on _YJAudioManager", l));
            Assert.Equal(0, Engine.ErrorCount);
        }
    }

    // ---- the rules the game rests on ----

    [Fact]
    public void AnExercisesScoreAndHiddenLettersFollowItsMode()
    {
        var all = new Exercise { En = "zebra", HideAll = true };
        all.CalculateScore();
        all.CalculateHideIndex();
        // Hiding all of "zebra" hides its five letters at 2 points each, giving 10.
        Assert.Equal(10, all.Score);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, all.HideIndex);
        var order = new Exercise { En = "zebra", IsOrder = true, OrderHide = 2 };
        order.CalculateScore();
        order.CalculateHideIndex();
        // An ordered exercise hides its first OrderHide letters, so 2 hidden letters give a score
        // of 4.
        Assert.Equal(4, order.Score);
        Assert.Equal(new[] { 0, 1 }, order.HideIndex);
        var none = new Exercise { En = "zebra" };
        none.CalculateScore();
        none.CalculateHideIndex();
        Assert.Equal(0, none.Score);
        // With no mode set, nothing is hidden, the score is 0 and ShowAll is set.
        Assert.Empty(none.HideIndex);
        Assert.True(none.ShowAll);
        var hidden = new HashSet<int>();
        var normal = new Dictionary<string, HashSet<int>> { { "cat", new HashSet<int>() }, { "zebra", new HashSet<int>() }, { "banana", new HashSet<int>() } };
        for (int seed = 0; seed < 40; seed++)
        {
            UnityEngine.Random.InitState(seed);
            var random = new Exercise { En = "zebra", IsRandom = true, RandomHide = 4 };
            random.CalculateScore();
            random.CalculateHideIndex();
            hidden.Add(random.HideIndex.Count);
            // Over 40 seeds a random exercise with RandomHide 4 hid one to three distinct letters
            // within the word, scoring 2 per hidden letter.
            Assert.Equal(random.HideIndex.Count * 2, random.Score);
            Assert.Equal(random.HideIndex.Count, random.HideIndex.Distinct().Count(i => i >= 0 && i < 5));
            foreach (var kv in normal)
            {
                var e = new Exercise { En = kv.Key };
                e.CalculateNormalScore();
                kv.Value.Add(e.Score);
            }
        }
        Assert.Equal(new[] { 1, 2, 3 }, hidden.OrderBy(n => n));
        // The normal score depends on the word: "cat" is always 2, "zebra" 4 or 6, "banana" 6 or
        // 8.
        Assert.Equal(new[] { "2", "4 6", "6 8" }, normal.Values.Select(v => string.Join(" ", v.OrderBy(n => n))));
    }

    [Fact]
    public void ALevelTakesItsRoundFromItsExercisesAndFloorsItsPassScore()
    {
        var pool = "cat dog pig cow hen".Split().Select(w => new Exercise { En = w, Score = 2 }).ToList();
        var level = new Level { Exercises = pool, RandomExcercises = 7, RequireScore = 0.75f };
        level.CalculateActualExercise();
        level.OrderActualExercises();
        level.CalculatePassScore();
        level.CalculatePassScore();
        // A level that is not random plays its whole pool in order, even though RandomExcercises
        // is 7.
        Assert.Equal(pool, level.ActualExercises);
        // Five exercises at 2 give a total of 10; 0.75 of 10 is 7.5, floored to 7, and the second
        // call does not change it.
        Assert.Equal(new[] { 10, 7 }, new[] { level.TotalScore, level.PassScore });
        var random = new Level { Exercises = pool, RandomExcercises = 3, IsRandom = true };
        var rounds = new HashSet<string>();
        for (int seed = 0; seed < 10; seed++)
        {
            UnityEngine.Random.InitState(seed);
            random.CalculateActualExercise();
            // A random level draws three distinct exercises from the pool; over ten seeds more
            // than three different rounds appear, and the pool keeps its order.
            Assert.Equal(3, random.ActualExercises.Distinct().Count(pool.Contains));
            rounds.Add(string.Join(" ", random.ActualExercises.Select(e => e.En)));
        }
        Assert.True(rounds.Count > 3);
        Assert.Equal("cat dog pig cow hen", string.Join(" ", pool.Select(e => e.En)));
    }

    [Fact]
    public void TestSetsAreCopiesOfTheTestExercisesUnderTheirModesRules()
    {
        var word = new Exercise { En = "zebra", IsTest = true, IsRandom = true, RandomHide = 2, WrongLimit = 4 };
        var level = new Level { Exercises = new List<Exercise> { word, new Exercise { En = "cat", ShowAll = true } } };
        level.CalculateEasyTestExercises();
        level.CalculateNormalTestExercises();
        level.CalculateHardTestExercises();
        // Only the exercise marked IsTest enters each set, so each set holds a single item.
        var easy = level.EasyTestExercises.Single();
        var normal = level.NormalTestExercises.Single();
        var hard = level.HardTestExercises.Single();
        // Easy copies are untimed with three mistakes allowed and hide only the first letter,
        // worth 2.
        Assert.Equal(new object[] { false, 3, 2, "0" }, new object[] { easy.LimitedTime, easy.WrongLimit, easy.Score, string.Join(" ", easy.HideIndex) });
        // Normal copies run 15 seconds, allow five mistakes and hide letters at random, two points
        // each.
        Assert.Equal(new object[] { true, 15, 5 }, new object[] { normal.LimitedTime, normal.Time, normal.WrongLimit });
        Assert.Contains(normal.Score, new[] { 4, 6 });
        Assert.Equal(normal.Score / 2, normal.HideIndex.Count);
        // Hard copies run 20 seconds, allow five mistakes and hide all five letters for 10.
        Assert.Equal(new object[] { true, 20, 5, 10, "0 1 2 3 4" }, new object[] { hard.LimitedTime, hard.Time, hard.WrongLimit, hard.Score, string.Join(" ", hard.HideIndex) });
        // The source exercise keeps its own settings, so the sets hold changed copies and not the
        // exercise itself.
        Assert.Equal(new object[] { 4, true, false, false }, new object[] { word.WrongLimit, word.IsRandom, word.HideAll, word.LimitedTime });
    }

    [Fact]
    public void AMistakeCostsOnlyWhenItsExerciseFailsAndBreaksTheStreak()
    {
        using (var s = Start("PrimerIndex=2"))
        {
            Enter(s, 1);
            // The X is a mistake, but cat is still completed, so it is not charged.
            Type(s, "XCAT");
            Type(s, "DOG");
            Type(s, "PIG");
            Until(s, () => On("Success/Content"));
            Assert.Equal("18", Text("Success/Content/Score")); // 3 x 6: no penalty for the passed exercise, no streak bonus
            s.Do("click Success/Content/Next", "wait 3", "click Go");
            Type(s, "XC");
            Type(s, "XZQ");
            Until(s, () => On("Failed/Content"));
            Assert.Equal("-1", Text("Failed/Content/Score")); // 2 for cow, 3 mistakes charged when hen failed
            // Next after a failure restarts the level: the score is back to 0 and cow is played
            // again.
            s.Do("click Failed/Content/Next");
            Until(s, () => Pm.ExerciseReady);
            Assert.Equal(new[] { "0", "奶牛" }, new[] { Text("PlayPanel/Content/Score/Text"), Text("PlayPanel/Content/ChText") });
        }
    }

    [Fact]
    public void OneLetterFillsEachOfItsSpacesAndAHintedExerciseScoresNothingAndIsPlayedAgain()
    {
        using (var s = Start("PrimerIndex=15"))
        {
            Enter(s, 15);
            Assert.Equal("门", Text("PlayPanel/Content/ChText"));
            Type(s, "DO");
            // "DO" fills D and both O spaces, so three letters are filled, worth 2 each.
            Assert.Equal(new[] { 3, 6 }, new[] { Pm.FinishedLetters, Pm.Score }); // one O filled both
            s.Do("click Hint");
            // The hint marks only the last space, the R, in black and removes the hint button.
            Assert.Equal("SpaceBlack", Sprite("SpaceArea/Missing 3"));
            Assert.DoesNotContain("SpaceBlack", Enumerable.Range(0, 3).Select(i => Sprite("SpaceArea/Missing " + i)));
            Assert.False(On("RightArea/Hint"));
            Type(s, "R");
            // Finishing the hinted exercise adds nothing, and the same word comes back with all
            // four spaces yellow.
            Assert.Equal(6, Pm.Score);
            Until(s, () => Pm.ExerciseReady);
            Assert.Equal("门", Text("PlayPanel/Content/ChText"));
            Assert.Equal(Enumerable.Repeat("SpaceYellow", 4), Enumerable.Range(0, 4).Select(i => Sprite("SpaceArea/Missing " + i)));
        }
    }

    [Fact]
    public void TheClockTicksItsLastFiveSecondsAndFailsTheExerciseWhilePauseStopsItAndItsMenuLeaves()
    {
        using (var s = Start("PrimerIndex=5"))
        {
            Enter(s, 5);
            Type(s, "X"); // a mistake, charged when the time runs out
            string left = Text("RightArea/Countdown/Text");
            s.Do("click PlayPanel/Content/Back", "wait 3");
            // While paused, the countdown does not move over three seconds.
            Assert.Equal(left, Text("RightArea/Countdown/Text"));
            s.Do("click PausePanel/Back");
            Until(s, () => Pm.Time == 6);
            int start = Engine.Log.Count;
            Until(s, () => Pm.Time == 5);
            // The looping tick m0017 starts when five seconds are left and is started only once
            // before the exercise fails.
            Assert.Contains("play m0017 (loop)", string.Join("\n", Engine.LogFrom(start)));
            Until(s, () => !Pm.ExerciseReady);
            Assert.Equal(1, Engine.LogFrom(start).Count(l => l.Contains("m0017")));
            // Running out of time fails the exercise and charges the earlier mistake, leaving -1.
            Assert.Equal(-1, Pm.Score);
            Until(s, () => Pm.ExerciseReady);
            Assert.Equal("公共汽车", Text("PlayPanel/Content/ChText"));
            // After the failure, no source is still playing the tick.
            Assert.DoesNotContain(Engine.AllObjects().SelectMany(o => o.GetComponents<AudioSource>()), a => a.clip != null && a.clip.name == "m0017" && a.isPlaying);
            s.Do("click PlayPanel/Content/Back", "click Restart");
            Until(s, () => Pm.ExerciseReady);
            // Restart begins the level again from score 0 and its first word.
            Assert.Equal(new[] { "0", "杯子" }, new[] { Text("PlayPanel/Content/Score/Text"), Text("PlayPanel/Content/ChText") });
            s.Do("click PlayPanel/Content/Back", "click BackToLevel", "wait 1");
            Assert.True(On(Map + "Section_2/Level5") && !On("PlayPanel/Content"));
            s.Do("click " + Map + "Section_2/Level5", "click Go", "click PlayPanel/Content/Back", "click BackToChapter");
            // BackToChapter leaves both the play panel and the level map for the chapter
            // selection.
            Assert.True(On("ChapterSelection/Content") && !On("LevelSelection/Content") && !On("PlayPanel/Content"));
        }
    }

    [Fact]
    public void AnUntimedExerciseAfterATimedOneIsNotFailedByTheFormerClock()
    {
        using (var s = Start("PrimerIndex=5"))
        {
            // Makes the level's second exercise untimed, so the clock from the first must not fail
            // it.
            DataStore.Instance.GetPrimer().Levels[4].ActualExercises[1].LimitedTime = false;
            Enter(s, 5);
            Type(s, "C");
            Until(s, () => Pm.ExerciseReady && Pm.GetCurrentExercise().En == "bus");
            s.Do("wait 3");
            // Three seconds after the untimed exercise appears, it is still ready and no failure
            // was logged.
            Assert.True(Pm.ExerciseReady);
            Assert.DoesNotContain("Exercise failed", All);
        }
    }

    [Fact]
    public void TheCameraWorkerTakesFramesOnceTheCameraStreamsAndAgainWhenALevelIsEnteredOnceMore()
    {
        using (var s = Start())
        {
            Engine.Speed = 4; // the worker runs on the real clock
            Enter(s, 1);
            // Detect2 appears in the log once frames are taken; it must appear again after the
            // level is entered a second time.
            Until(s, () => All.Contains("Detect2"));
            s.Do("click PlayPanel/Content/Back", "click BackToLevel", "wait 1");
            int start = Engine.Log.Count;
            s.Do("click " + Map + "Section_2/Level1", "click Go");
            Until(s, () => Engine.LogFrom(start).Any(l => l.Contains("Detect2")));
        }
    }

    [Fact]
    public void ProgressPastTheLastLevelIsCappedOnTheMapAndReplayingKeepsTheHigherProgress()
    {
        using (var s = Start("PrimerIndex=20"))
        {
            s.Do("click Primer", "wait 3");
            // Progress 20 is beyond the 17 levels, so the last level shows as passed and the
            // marker sits on it.
            Assert.Equal("LevelRed", Sprite(Map + "Section_Top/Level2/Image"));
            MarkerAt(Map + "Section_Top/Level2");
            Assert.Equal(-5 * Floor(), Y(Content), 1); // level 17: floor 6
            Assert.Equal("单词量35", Text("LevelSelection/Content/TestIcon/Text"));
            s.Do("click " + Map + "Section_Top/Level2", "click Go");
            Type(s);
            Type(s);
            Until(s, () => On("Success/Content"));
            // The last level has no Next button.
            Assert.False(On("Success/Content/Next"));
            // Replaying the last level leaves the saved progress at 20, not lowered to the level's
            // own number.
            Assert.Contains("PrimerIndex=20", File.ReadAllLines(Path.Combine(s.Dir, "prefs.txt")));
        }
    }

    [Fact]
    public void AChapterOfWholeSectionsHasOnlyTheTopSection()
    {
        using (var s = Start())
        {
            // Removing levels 16 and 17 leaves 15, which fit in the top section, so Section_2 is
            // not shown.
            DataStore.Instance.GetPrimer().Levels.RemoveRange(15, 2);
            s.Do("click Primer", "wait 3");
            Assert.Equal("15", Text(Map + "Section_Top/Level15/Text"));
            Assert.False(On(Map + "Section_2"));
        }
    }

    [Fact]
    public void MistakeSlotsFillRowsOfAtMostEightFrontRowsFirst()
    {
        using (var s = Start())
        {
            // Seventeen allowed mistakes are laid out as rows of 6, 6 and 5.
            DataStore.Instance.GetPrimer().Levels[0].ActualExercises[0].WrongLimit = 17;
            Enter(s, 1);
            Assert.Equal(new[] { 6, 6, 5 }, Rows());
        }
    }

    [Fact]
    public void ATestReshufflesItsPoolUntilAColourReaches100()
    {
        using (var s = Start("PrimerIndex=3"))
        {
            s.Do("click Primer", "wait 3");
            // With PrimerIndex 3, the test pool is the words of the first two levels, five in all.
            LevelSelection.Instance.TryEnterTest(LevelType.Primer);
            var words = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                Until(s, () => Pm.ExerciseReady);
                words.Add(Pm.GetCurrentExercise().En);
                // 100 together is not the end; 100 of one colour is
                if (i >= 5)
                {
                    // Setting 49 each makes the sum reach 100 with neither colour at 100, so the
                    // test goes on; 98 each lets the next correct letter bring one colour to 100
                    // and end it.
                    Pm.RedScore = Pm.BlueScore = i == 5 ? 49 : 98;
                }
                Type(s, words[i].Substring(0, 1).ToUpper());
            }
            // The first five words are the whole pool, each once, before it is reshuffled and "No
            // more test Exercise" is logged.
            Assert.Equal("cat cow dog hen pig", string.Join(" ", words.Take(5).OrderBy(w => w)));
            Assert.Contains("No more test Exercise", All);
            Until(s, () => On("Success/Content"));
            Assert.Equal("100 98", string.Join(" ", new[] { Text("Success/Content/RedScore"), Text("Success/Content/BlueScore") }.OrderBy(t => t)));
            Assert.False(On("Success/Content/Score") || On("Success/Content/Next"));
        }
    }
}
