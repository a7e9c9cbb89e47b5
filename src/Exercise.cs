using System.Collections.Generic;
/// <summary>
/// This class holds the data of each exercise.
/// </summary>
public class Exercise {
	/// <summary>
	/// Is it a test exercise or not.
	/// </summary>
	public bool IsTest;
	/// <summary>
	/// Chinese string.
	/// </summary>
	public string Ch;
	/// <summary>
	/// The English string.
	/// </summary>
	public string En;
	/// <summary>
	/// The path of the Chinese sound.
	/// </summary>
	public string ChSound;
	/// <summary>
	/// The path of the English sound.
	/// </summary>
	public string EnSound;
	/// <summary>
	/// The picture path for the exercise.
	/// </summary>
	public string PicPath;
	/// <summary>
	/// Is the exercise limited by time.
	/// </summary>
	public bool LimitedTime;
	/// <summary>
	/// The Time to complete this exercise.
	/// </summary>
	public int Time;
	/// <summary>
	/// How many time the player can wrong in this exercise before having the perfect score lowered.
	/// </summary>
	public int WrongLimit;
	/// <summary>
	/// Do we show all of the selection.
	/// </summary>
	public bool ShowAll;
	/// <summary>
	/// Do we hide all of the selection.
	/// </summary>
	public bool HideAll;
	/// <summary>
	/// Is it a random system.
	/// </summary>
	public bool IsRandom;
	/// <summary>
	/// Upper bound (exclusive) of how many characters are hidden at random.
	/// </summary>
	public int RandomHide;
	/// <summary>
	/// Is it order system.
	/// </summary>
	public bool IsOrder;
	/// <summary>
	/// How many characters are hidden in order.
	/// </summary>
	public int OrderHide;
	/// <summary>
	/// What is the score of this exercise.
	/// </summary>
	public int Score;
	/// <summary>
	/// Hide index. Labels which numbers are going to be hidden.
	/// </summary>
	public List<int> HideIndex;
	/// <summary>
	/// How many characters are hidden.
	/// </summary>
	private int hideAmount;

	public Exercise () {}
	/// <summary>
	/// Copy constructor based on another exercise.
	/// </summary>
	/// <param name="ex">Ex.</param>
	public Exercise (Exercise ex) {
		IsTest = ex.IsTest;
		Ch = ex.Ch;
		En = ex.En;
		ChSound = ex.ChSound;
		EnSound = ex.EnSound;
		PicPath = ex.PicPath;
		LimitedTime = ex.LimitedTime;
		Time = ex.Time;
		WrongLimit = ex.WrongLimit;
		ShowAll = ex.ShowAll;
		HideAll = ex.HideAll;
		IsRandom = ex.IsRandom;
		RandomHide = ex.RandomHide;
		IsOrder = ex.IsOrder;
		OrderHide = ex.OrderHide;
		Score = ex.Score;
	}
	/// <summary>
	/// Calculates the score.
	/// </summary>
	public void CalculateScore() {
		if (ShowAll) {
			// ShowAll and HideAll both count every letter, so Score is twice the English word
			// length.
			hideAmount = En.Length;
			Score = hideAmount * 2;
		} else if (HideAll) {
			hideAmount = En.Length;
			Score = hideAmount * 2;
		} else if (IsRandom) {
			// Range excludes the upper bound, so RandomHide 4 hides 1 to 3 letters; RandomHide
			// must be above 1 for a non-empty range.
			hideAmount = UnityEngine.Random.Range(1, RandomHide);
			Score = hideAmount * 2;
		} else if (IsOrder) {
			hideAmount = OrderHide;
			Score = hideAmount * 2;
		} else {
			// hideAmount is left as it was, and CalculateHideIndex then falls through to marking
			// ShowAll.
			Score = 0;
		}
	}
	/// <summary>
	/// Calculates the hide index.
	/// </summary>
	public void CalculateHideIndex() {
		HideIndex = new List<int>();
		List<int> tempIndex = new List<int>();
		// Candidates are every position in En; each is taken at most once, so no index repeats.
		for (int i = 0; i < En.Length; i++) {
			tempIndex.Add(i);
		}
		if (ShowAll || HideAll) {
			for (int i = 0; i < hideAmount; i++) {
				// Stops when hideAmount exceeds the word length, so a longer request hides the
				// whole word.
				if (tempIndex.Count == 0) {
					break;
				}
				HideIndex.Add(tempIndex[0]);
				tempIndex.RemoveAt(0);
			}
		} else if (IsRandom) {
			for (int i = 0; i < hideAmount; i++) {
				if (tempIndex.Count == 0) {
					break;
				}
				// Removing the chosen candidate keeps later draws from picking the same position.
				int randNum = UnityEngine.Random.Range(0, tempIndex.Count);
				int chosenIndex = tempIndex[randNum];
				HideIndex.Add(chosenIndex);
				tempIndex.RemoveAt(randNum);
			}
		} else if (IsOrder) {
			for (int i = 0; i < hideAmount; i++) {
				if (tempIndex.Count == 0) {
					break;
				}
				HideIndex.Add(tempIndex[0]);
				tempIndex.RemoveAt(0);
			}
		} else {
			// With no mode set nothing is hidden and the exercise becomes ShowAll, which changes
			// its score on a later CalculateScore.
			ShowAll = true;
		}
	}
	/// <summary>
	/// Calculates the normal score for the exercise. Mainly for the test exercises part.
	/// </summary>
	public void CalculateNormalScore() {
		if (En.Length <= 3) {
			// Words of 3 letters or fewer hide one letter; 4 or 5 letters hide 2 or 3; longer
			// words hide 3 or 4 (upper bound of Range is exclusive). A 6-letter word can thus
			// score 6 or 8.
			hideAmount = 1;
		} else if (En.Length == 4 || En.Length == 5) {
			hideAmount = UnityEngine.Random.Range(2, 4);
		} else {
			hideAmount = UnityEngine.Random.Range(3, 5);
		}
		Score = hideAmount * 2;
	}
}
