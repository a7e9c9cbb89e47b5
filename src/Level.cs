using System.Collections.Generic;
/// <summary>
/// This class deals with the setup of a level.
/// Each level has many exercises from which depends on the RandomExercises
/// </summary>
public class Level {
	/// <summary>
	/// The identifier for the level
	/// </summary>
	public string Id;
	/// <summary>
	/// total number of exercises available in a lesson; not all exercises are shown all in one round
	/// </summary>
	public int TotalExercises;
	/// <summary>
	/// how many exercises will be shown from the available exercises in a round.
	/// </summary>
	public int RandomExcercises;
	/// <summary>
	/// The required score for this level for the player to pass.
	/// </summary>
	public float RequireScore;
	/// <summary>
	/// The number of hints the player has to use per level.
	/// </summary>
	public int HintAmount;
	/// <summary>
	/// Is the exercise random from the lessons
	/// </summary>
	public bool IsRandom;
	/// <summary>
	/// A list of all the available excercise in the level
	/// </summary>
	public List<Exercise> Exercises;
	/// <summary>
	/// The list of all the exercises the player is going to be doing
	/// </summary>
	public List<Exercise> ActualExercises;
	/// <summary>
	/// The easy mode of the test exercises
	/// </summary>
	public List<Exercise> EasyTestExercises;
	/// <summary>
	/// The normal mode of the test exercises
	/// </summary>
	public List<Exercise> NormalTestExercises;
	/// <summary>
	/// The hard mode of the test exercises
	/// </summary>
	public List<Exercise> HardTestExercises;
	/// <summary>
	/// The total score which correlates with ActualExercises's total score
	/// </summary>
	public int TotalScore;
	/// <summary>
	/// The total score for the player to pass which correlates with RequireScore
	/// </summary>
	public int PassScore;
	public Level () {}
	/// <summary>
	/// Calculates the actual exercise.
	/// 
	/// If IsRandom = false, then it will simply pick the top RandomExercises amount of exercises from the Exercises list.
	/// 
	/// Else it will grab from exercises in the list and set it in a randomized order.
	/// 
	/// Sets the result of the calculation to ActualExercise.
	/// </summary>
	public void CalculateActualExercise() {
		// Rebuilt from scratch on every call, so results of an earlier round never carry over.
		ActualExercises = new List<Exercise>();
		if (!IsRandom) {
			for (int i = 0; i < RandomExcercises; i++) {
				// Stops early when RandomExcercises exceeds the available exercises, so a level
				// with 3 exercises and RandomExcercises 5 yields 3.
				if (i > Exercises.Count - 1) {
					break;
				}
				ActualExercises.Add(Exercises[i]);
			}
		} else {
			// Shuffles a copy so the authored order of Exercises is kept for the non-random path
			// and the test builders.
			List<Exercise> tempListExcercises = new List<Exercise>(Exercises);
			ListUtil.Shuffle<Exercise>(tempListExcercises);
			for (int i = 0; i < RandomExcercises; i++) {
				if (i > tempListExcercises.Count - 1) {
					break;
				}
				ActualExercises.Add(tempListExcercises[i]);
			}
		}
	}
	/// <summary>
	/// Calculates the pass score. Gets the total score from the ActualExercises then multiple it with 
	/// the RequireScore to get PassScore
	/// </summary>
	public void CalculatePassScore() {
		// Reset first so calling this twice does not double the total.
		TotalScore = 0;
		for (int i = 0; i < ActualExercises.Count; i++) {
			TotalScore += ActualExercises[i].Score;
		}
		// Floors, so with TotalScore 14 and RequireScore 0.75 the product 10.5 gives PassScore 10.
		// Needs ActualExercises filled by CalculateActualExercise first.
		PassScore = UnityEngine.Mathf.FloorToInt(TotalScore * RequireScore);
	}
	/// <summary>
	/// Orders the actual exercises.
	/// </summary>
	/// IsRandom = true 
	/// The exercises in the ActualExercises will be shuffled.
	/// 
	/// IsRandom = false
	/// The exercises in the ActualExercises will stay in the orderly fashion from the Exercises list.
	public void OrderActualExercises() {
		if (!IsRandom) {
			return;
		} else {
			// Shuffles in place; the random path of CalculateActualExercise has already shuffled
			// once, so this only reorders the same picks.
			ListUtil.Shuffle<Exercise>(ActualExercises);
		}
	}
	/// <summary>
	/// Calculates the easy test exercises.
	/// 
	/// Takes all exercises marked as being a test and sets all attributes to the easy standard. 
	/// </summary>
	public void CalculateEasyTestExercises() {
		EasyTestExercises = new List<Exercise> ();
		for (int i = 0; i < Exercises.Count; i++) {
			if (Exercises[i].IsTest) {
				// Works on a copy so the base exercise used in normal rounds keeps its own
				// settings.
				Exercise tempEx = new Exercise(Exercises[i]);
				tempEx.LimitedTime = false;
				tempEx.WrongLimit = 3;
				tempEx.ShowAll = false;
				tempEx.HideAll = false;
				tempEx.IsRandom = false;
				tempEx.IsOrder = true;
				tempEx.OrderHide = 1;
				// Score must come before CalculateHideIndex, which reads the hide amount this
				// sets; here it is OrderHide 1, so Score 2.
				tempEx.CalculateScore();
				tempEx.CalculateHideIndex();
				EasyTestExercises.Add(tempEx);
			}
		}
	}
	/// <summary>
	/// Calculates the normal test exercises.
	/// 
	/// Takes all exercises marked as being a test and sets all attributes to the normal standard. 
	/// </summary>
	public void CalculateNormalTestExercises() {
		NormalTestExercises = new List<Exercise> ();
		for (int i = 0; i < Exercises.Count; i++) {
			if (Exercises[i].IsTest) {
				Exercise tempEx = new Exercise(Exercises[i]);
				tempEx.LimitedTime = true;
				tempEx.Time = 15;
				tempEx.WrongLimit = 5;
				tempEx.ShowAll = false;
				tempEx.HideAll = false;
				tempEx.IsRandom = true;
				tempEx.IsOrder = false;
				// Uses the length-based normal score instead of RandomHide, whose value on the
				// base exercise may not suit a test.
				tempEx.CalculateNormalScore();
				// With IsRandom true, letters are hidden at random positions rather than from the
				// front.
				tempEx.CalculateHideIndex();
				NormalTestExercises.Add(tempEx);
			}
		}
	}
	/// <summary>
	/// Calculates the hard test exercises.
	/// 
	/// Takes all exercises marked as being a test and sets all attributes to the hard standard. 
	/// </summary>
	public void CalculateHardTestExercises() {
		HardTestExercises = new List<Exercise> ();
		for (int i = 0; i < Exercises.Count; i++) {
			if (Exercises[i].IsTest) {
				Exercise tempEx = new Exercise(Exercises[i]);
				tempEx.LimitedTime = true;
				tempEx.Time = 20;
				tempEx.WrongLimit = 5;
				tempEx.ShowAll = false;
				tempEx.HideAll = true;
				tempEx.IsRandom = false;
				tempEx.IsOrder = false;
				// HideAll sets the hide amount to the full word length, so a 5-letter word scores
				// 10.
				tempEx.CalculateScore();
				tempEx.CalculateHideIndex();
				HardTestExercises.Add(tempEx);
			}
		}
	}
}
