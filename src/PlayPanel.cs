/*
 * Runs the play screen for one word exercise. It builds rows of mistake slots and a row of letter
 * spaces from an Exercise, keeps the score, hint, countdown and remaining-exercise widgets
 * current, and plays tweened fly-in animations when PlayManager reports a right or wrong letter.
 * Most calls come from PlayManager into the public methods, and the buttons call back into
 * PlayManager. InitChildren must finish first, because Show and Hide do nothing until Inited is
 * true. StartExercise rebuilds the two lists and two dictionaries over several frames and sets
 * ExerciseReady only at the end; the Right/Wrong, pass/fail, highlight and hide methods all read
 * those collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayPanel : YJPanel {
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened panel.
    /// </summary>
    public static PlayPanel Instance;

	public Sprite YellowSpace;
	public Sprite GreenSpace;
	public Sprite BlueSpace;
	public Sprite RedSpace;
	public Sprite BlackSpace;
	public Sprite RedCorrectSpace;
	public Sprite BlueCorrectSpace;
	public Sprite MissingBlue;
	public Sprite MissingRed;
	public Sprite MissingAnimBlue;
	public Sprite MissingAnimRed;
    /// <summary>
    /// Copied into Letters by sprite name in InitChildren; two sprites with the same name make
    /// Dictionary.Add throw there.
    /// </summary>
    public Sprite[] LetterSprites;
    public Dictionary<string, Sprite> Letters;

	/// <summary>
	/// Parent of every element looked up below; Show and Hide toggle this object rather than the
	/// panel itself.
	/// </summary>
	Transform content;
	Image exerciseImage;
	Button backButton;

	Transform missingArea;

	Transform rightArea;
	Transform hintTransform;
	Button hintButton;
	Text hintAmount;
	Transform countdownTr;
	Image countdownImage;
	Text countdownText;
	Transform remainTr;
	Text remainText;

	Transform scoreTr;
	Text scoreText;
	ScoreArea scoreArea;
	Transform blueScore;
	Text blueScoreText;
	ScoreArea blueScoreArea;
	Transform redScore;
	Text redScoreText;
	ScoreArea redScoreArea;
	Transform okTransform;
	OkPoint okPoint;
	Text chText;

	Transform spaceArea;
	GridLayoutGroup spaceAreaGrid;

	Transform achievementTransform;
	Image achievementImage;

	Transform pausePanel;
	Button pauseBackButton;
	Button restartButton;
	Button backToLevelButton;
	Button backToChapterButton;

	Transform successPanel;
	Button successCloseButton;
	Text successScore;
	Text successRedScore;
	Text successBlueScore;
	Button successNextLevel;

	Transform failPanel;
	Button failCloseButton;
	Text failSore;
	Text failRedSore;
	Text failBlueSore;
	Button failRestartButton;

	/// <summary>
	/// Turned on by LockScreen and off again by StartExercise.
	/// </summary>
	Transform cover;
	Transform clearTable;

	/// <summary>
	/// Scene objects cloned with Instantiate; each clone copies its template's localScale after
	/// reparenting.
	/// </summary>
	Transform missingTemplate;
	Transform missingLineTemplate;
	Transform spaceTemplate;
	Transform missingAnimObjectTemplate;
	Transform correctAnimObjectTemplate;
	Transform exercisePassAnimObjectTemplate;
	Transform exerciseFailedAnimObjectTemplate;

	/// <summary>
	/// Marker rects whose positions drive the animations: the fly-in start and middle points, and
	/// the rectangle that bounds the random first stop.
	/// </summary>
	RectTransform anchorBottom;
	RectTransform anchorCenter;
	RectTransform anchorTopRight;
	RectTransform anchorBottomLeft;


	/// <summary>
	/// Mistake slots not yet filled, in creation order; Wrong always takes element 0.
	/// </summary>
	List<Missing> availableMissings = new List<Missing>();
	/// <summary>
	/// Filled mistake slots keyed by PlayManager.GetKeyFromLetterAndColor; only the first slot per
	/// key is kept.
	/// </summary>
	Dictionary<string, Missing> occupliedMissings = new Dictionary<string, Missing>();

	/// <summary>
	/// Letter spaces in word order, so index i matches character i of exercise.En and the indices
	/// used by Right and TurnBlack.
	/// </summary>
	List<Space> spaces = new List<Space>();
	/// <summary>
	/// Visible or correctly guessed spaces keyed by uppercase letter; a repeated letter keeps its
	/// first space.
	/// </summary>
	Dictionary<string, Space> occupliedSpaces = new Dictionary<string, Space>();

	protected override void Awake() {
        base.Awake();
        Instance = this;
    }

    /// <summary>
    /// Resolves every child by a fixed path and wires the buttons. A missing path makes Find return
    /// null and the next GetComponent call throw, so the hierarchy names must match these strings.
    /// </summary>
    protected override IEnumerator InitChildren() {
        // Letters is rebuilt on each call, keyed by the sprite asset name.
        Letters = new Dictionary<string, Sprite>();
        for (int i = 0; i < LetterSprites.Length; i++) {
            Letters.Add(LetterSprites[i].name, LetterSprites[i]);
        }
        content = transform.Find("Content");
		exerciseImage = content.Find("Image").GetComponent<Image>();
		backButton = content.Find("Back").GetComponent<Button>();

		missingArea = content.Find("MissingArea");

		rightArea = content.Find("RightArea");
		hintTransform = rightArea.Find("Hint");
		hintButton = hintTransform.GetComponent<Button>();
		hintAmount = hintTransform.Find("Remain/Text").GetComponent<Text>();
		countdownTr = rightArea.Find("Countdown");
		countdownImage = countdownTr.Find("Image").GetComponent<Image>();
		countdownText = countdownTr.Find("Text").GetComponent<Text>();
		remainTr = rightArea.Find("Remain");
		remainText = remainTr.Find("Text").GetComponent<Text>();

		scoreTr = content.Find("Score");
		scoreText = scoreTr.Find("Text").GetComponent<Text>();
		scoreArea = scoreTr.GetComponent<ScoreArea>();
		blueScore = content.Find("BlueScore");
		blueScoreText = blueScore.Find("Text").GetComponent<Text>();
		blueScoreArea = blueScore.GetComponent<ScoreArea>();
		redScore = content.Find("RedScore");
		redScoreText = redScore.Find("Text").GetComponent<Text>();
		redScoreArea = redScore.GetComponent<ScoreArea>();
		okTransform = content.Find("OkPoint");
		okPoint = okTransform.GetComponent<OkPoint>();
		chText = content.Find("ChText").GetComponent<Text>();

		spaceArea = content.Find("SpaceArea");
		spaceAreaGrid = spaceArea.GetComponent<GridLayoutGroup>();

		achievementTransform = content.Find("Achievement");
		achievementImage = achievementTransform.Find("Image").GetComponent<Image>();

		pausePanel = content.Find("PausePanel");
		pauseBackButton = pausePanel.Find("Back").GetComponent<Button>();
		restartButton = pausePanel.Find("Restart").GetComponent<Button>();
		backToLevelButton = pausePanel.Find("BackToLevel").GetComponent<Button>();
		backToChapterButton = pausePanel.Find("BackToChapter").GetComponent<Button>();

		successPanel = content.Find("Success");
		successCloseButton = successPanel.Find("Content/Close").GetComponent<Button>();
        successScore = successPanel.Find("Content/Score").GetComponent<Text>();
        successRedScore = successPanel.Find("Content/RedScore").GetComponent<Text>();
        successBlueScore = successPanel.Find("Content/BlueScore").GetComponent<Text>();
        successNextLevel = successPanel.Find("Content/Next").GetComponent<Button>();

		failPanel = content.Find("Failed");
		failCloseButton = failPanel.Find("Content/Close").GetComponent<Button>();
        failSore = failPanel.Find("Content/Score").GetComponent<Text>();
        failRedSore = failPanel.Find("Content/RedScore").GetComponent<Text>();
        failBlueSore = failPanel.Find("Content/BlueScore").GetComponent<Text>();
        failRestartButton = failPanel.Find("Content/Next").GetComponent<Button>();

		missingTemplate = content.Find("Template/Missing");
		missingLineTemplate = content.Find("Template/MissingLine");
		spaceTemplate = content.Find("Template/Space");
		missingAnimObjectTemplate = content.Find("Template/MissingAnimObject");
		correctAnimObjectTemplate = content.Find("Template/CorrectAnimObject");
		exercisePassAnimObjectTemplate = content.Find("Template/PassAnimObject");
		exerciseFailedAnimObjectTemplate = content.Find("Template/FailedAnimObject");
		cover = content.Find("Cover");
		clearTable = content.Find("ClearTable");

		anchorBottom = content.Find("Anchors/Bottom").GetComponent<RectTransform>();
		anchorCenter = content.Find("Anchors/Center").GetComponent<RectTransform>();
		anchorTopRight = content.Find("Anchors/TopRight").GetComponent<RectTransform>();
		anchorBottomLeft = content.Find("Anchors/BottomLeft").GetComponent<RectTransform>();
		backButton.onClick.AddListener(OnBack);
		hintButton.onClick.AddListener(ShowHint);
		pauseBackButton.onClick.AddListener(OnPauseBack);
		restartButton.onClick.AddListener(OnPauseRestart);
		backToLevelButton.onClick.AddListener(OnBackToLevel);
		backToChapterButton.onClick.AddListener(OnBackToChapter);
		successCloseButton.onClick.AddListener(OnSuccessClose);
		successNextLevel.onClick.AddListener(OnSuccessNext);
		failCloseButton.onClick.AddListener(OnFailCloseButton);
		failRestartButton.onClick.AddListener(OnFailRestart);
        // On this first call the lists and maps are still empty, so only rows already parented
        // under MissingArea in the scene get destroyed.
        Reset();
        Progress = 1f;
        Inited = true;
        // Hide has to come after Inited is set, otherwise its Inited check returns before anything
        // is hidden.
        Hide();
        yield return null;
    }

	/// <summary>
	/// The three score displays are zeroed before Restart so the next run does not add onto the old
	/// tallies.
	/// </summary>
	void OnFailRestart() {
		failPanel.gameObject.SetActive(false);
		scoreArea.Reset();
		redScoreArea.Reset();
		blueScoreArea.Reset();
		PlayManager.Instance.Restart();
	}

	void OnFailCloseButton() {
		failPanel.gameObject.SetActive(false);
		PlayManager.Instance.BackToLevel();
	}

	/// <summary>
	/// BackToLevel is called before SetNextIndex; the order is kept as written.
	/// </summary>
	void OnSuccessNext() {
		successPanel.gameObject.SetActive(false);
		PlayManager.Instance.BackToLevel();
		PlayManager.Instance.SetNextIndex();
	}

	void OnSuccessClose() {
		successPanel.gameObject.SetActive(false);
		PlayManager.Instance.BackToLevel();
	}

	void OnBackToChapter() {
		pausePanel.gameObject.SetActive(false);
		PlayManager.Instance.BackToChapter();
	}

	void OnBackToLevel() {
		pausePanel.gameObject.SetActive(false);
		PlayManager.Instance.BackToLevel();
	}

	void OnPauseRestart() {
		scoreArea.Reset();
		redScoreArea.Reset();
		blueScoreArea.Reset();
		pausePanel.gameObject.SetActive(false);
		PlayManager.Instance.Restart();
	}

	void OnPauseBack() {
		pausePanel.gameObject.SetActive(false);
		PlayManager.Instance.Resume();
	}

	void ShowHint() {
		PlayManager.Instance.ShowHint();
	}

	/// <summary>
	/// Pause button: shows the pause panel and pauses. OnPauseBack closes it again and resumes.
	/// </summary>
	void OnBack() {
		pausePanel.gameObject.SetActive(true);
		PlayManager.Instance.Pause();
	}

	/// <summary>
	/// Clears the board and hides the indicators. InitExercise shows them again through the Update
	/// methods and ShowOk.
	/// </summary>
	void Reset() {
		JustResetMissingAndSpace();

		hintTransform.gameObject.SetActive(false);
		countdownTr.gameObject.SetActive(false);
		okTransform.gameObject.SetActive(false);
		scoreTr.gameObject.SetActive(false);
		blueScore.gameObject.SetActive(false);
		redScore.gameObject.SetActive(false);

		chText.text = string.Empty;
	}

	/// <summary>
	/// Destroys every mistake slot, its row and letter space but leaves the lists and maps as they
	/// are; callers must replace them before use.
	/// </summary>
	void JustResetMissingAndSpace() {
		for (int i = 0; i < availableMissings.Count; i++) {
			Destroy(availableMissings[i].gameObject);
		}

		// Destroy is deferred to the end of the frame, so removing children while enumerating
		// missingArea does not skip any of them.
		foreach (Transform line in missingArea) {
			Destroy(line.gameObject);
		}

		foreach (KeyValuePair<string, Missing> missingPair in occupliedMissings) {
			Destroy(missingPair.Value.gameObject);
		}

		for (int i = 0; i < spaces.Count; i++) {
			Destroy(spaces[i].gameObject);
		}
	}

	public void Hide() {
		if (!Inited) {
			return;
		}
		scoreArea.Reset();
		redScoreArea.Reset();
		blueScoreArea.Reset();
		content.gameObject.SetActive(false);
	}

	public void Show() {
		if (!Inited) {
			return;
		}
		content.gameObject.SetActive(true);
	}

	/// <summary>
	/// Old objects are destroyed here, but the collections keep pointing at them until InitExercise
	/// replaces them one frame later.
	/// </summary>
	public void StartExercise(Exercise exercise) {
		cover.gameObject.SetActive(false);
		JustResetMissingAndSpace();
		
        StartCoroutine(InitExercise(exercise));
	}

	/// <summary>
	/// Sets the image, waits one frame, shows the panel, then builds mistake slots and letter
	/// spaces one per frame so each one animates in turn. It refreshes all indicators last and only
	/// then marks the exercise ready.
	/// </summary>
	IEnumerator InitExercise(Exercise exercise) {
		UpdateImage(exercise.PicPath);
        yield return null;
		Show();

		// Fresh collections replace the ones whose objects JustResetMissingAndSpace has just
		// destroyed.
		availableMissings = new List<Missing>();
		occupliedMissings = new Dictionary<string, Missing>();
		spaces = new List<Space>();
		occupliedSpaces = new Dictionary<string, Space>();

		// One mistake slot for each wrong guess allowed.
		int missingAmount = exercise.WrongLimit;
		List<int> missingTrCount = CalculateMissingTr(missingAmount);

		List<Transform> missingTrs = new List<Transform>();
		for (int i = 0; i < missingTrCount.Count; i++) {
			Transform missingTr = Instantiate(missingLineTemplate);
			missingTr.name = string.Format("Line {0}", i);
			missingTr.SetParent(missingArea);
			missingTr.localPosition = Vector3.zero;
			missingTr.localScale = missingLineTemplate.localScale;
			RectTransform rt = missingTr.GetComponent<RectTransform>();
			// Each row is inset 75 units from both sides, and rows stack 48 units apart: row 0 at
			// y -10, row 1 at -58, row 2 at -106.
			rt.offsetMin = new Vector2(75f, rt.offsetMin.y);
			rt.offsetMax = new Vector2(-75f, rt.offsetMax.y);
			rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, (-10 - i * 48));
			missingTr.gameObject.SetActive(true);

			missingTrs.Add(missingTr);
		}
		for (int i = 0; i < missingTrCount.Count; i++) {
			for (int j = 0; j < missingTrCount[i]; j++) {
				Transform missingTr = Instantiate(missingTemplate);
				missingTr.name = string.Format("Missing {0}_{1}", i, j);
				missingTr.SetParent(missingTrs[i]);
				missingTr.localPosition = Vector3.zero;
				missingTr.localScale = missingTemplate.localScale;
				Missing missing = missingTr.GetComponent<Missing>();
				availableMissings.Add(missing);
				missing.Init();
				missingTr.gameObject.SetActive(true);
				missing.ShowAnim();
                // Waiting a frame per slot makes the slots pop in one after another.
                yield return null;
			}
		}

		int spaceAmount = exercise.En.Length;
		// Up to 10 letters use 100-unit cells overlapping by 40. Longer words shrink both values
		// so the nominal width stays 1000. For example, 20 letters give cells of 50 and spacing of
		// -20. Both branches keep spacing at -0.4 of the cell size and agree exactly at 10
		// letters.
		if (spaceAmount <= 10) {
			spaceAreaGrid.cellSize = new Vector2(100f, 100f);
			spaceAreaGrid.spacing = new Vector2(-40f, 0f);
		} else {
			float size = 1000f / spaceAmount;
			float spacing = -400f / spaceAmount;
			spaceAreaGrid.cellSize = new Vector2(size, size);
			spaceAreaGrid.spacing = new Vector2(spacing, 0f);
		}
		for (int i = 0; i < spaceAmount; i++) {
			Transform spaceTr = Instantiate(spaceTemplate);
			spaceTr.name = string.Format("Missing {0}", i);
			spaceTr.SetParent(spaceArea);
			spaceTr.localPosition = Vector3.zero;
			spaceTr.localScale = spaceTemplate.localScale;
			Space space = spaceTr.GetComponent<Space>();
			space.Init();
			// Uppercased one-character string; it is the key used in occupliedSpaces and
			// HighlightRight.
			string letter = exercise.En[i].ToString().ToUpper();
			space.SetLetter(letter);
			// With ShowAll every letter is shown but none is registered in occupliedSpaces.
			// Otherwise indices in HideIndex start hidden, and the first shown space of each
			// letter is registered.
			if (exercise.ShowAll) {
				space.Show();
			} else if (exercise.HideIndex.Contains(i)) {
				space.Hide();
			} else {
				space.Show();
				if (!occupliedSpaces.ContainsKey(letter)) {
					occupliedSpaces.Add(letter, space);
				}
			}
			spaces.Add(space);
			spaceTr.gameObject.SetActive(true);
			space.ShowAnim();
            yield return null;
        }
		// Removes the clear-table effect that ShowClearTableAnim turned on for the previous
		// exercise.
		HideClearTableAnim();

		UpdateHintAmount();
		// Passing Time as both total and current starts the countdown ring full (fill 1).
		UpdateCountDown(exercise.LimitedTime, exercise.Time, exercise.Time);
		UpdateRemainExercises();
		UpdateChText(exercise.Ch);
		UpdateScore(PlayManager.Instance.Score);
		UpdateRedScore(PlayManager.Instance.RedScore);
		UpdateBlueScore(PlayManager.Instance.BlueScore);

		ShowOk();

		// Set only after every slot and space exists, so PlayManager can wait on this before
		// calling Right or Wrong.
		PlayManager.Instance.ExerciseReady = true;
	}

	void UpdateImage(string picPath) {
		exerciseImage.sprite = PlayManager.Instance.GetImageSprite(picPath);
	}

	/// <summary>
	/// The single score shows only outside test and extra modes; the red and blue scores below use
	/// the opposite condition, so exactly one set is visible.
	/// </summary>
	public void UpdateScore(int score) {
		scoreTr.gameObject.SetActive(!PlayManager.Instance.IsTest && !PlayManager.Instance.IsExtra);
		scoreText.text = score.ToString();
	}

	public void UpdateRedScore(int score) {
		redScore.gameObject.SetActive(PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra);
		redScoreText.text = score.ToString();
	}

	public void UpdateBlueScore(int score) {
		blueScore.gameObject.SetActive(PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra);
		blueScoreText.text = score.ToString();
	}

	public void UpdateChText(string ch) {
		chText.text = ch;
	}

	public void UpdateRemainExercises() {
		remainTr.gameObject.SetActive(!PlayManager.Instance.IsTest && !PlayManager.Instance.IsExtra);
		remainText.text = PlayManager.Instance.RemainExercises.ToString();
	}

	/// <summary>
	/// Fill is the fraction of time left; for example, 15 of 60 seconds gives 0.25.
	/// </summary>
	public void UpdateCountDown(bool limitedTime, int totalTime, int time) {
		countdownTr.gameObject.SetActive(limitedTime);
		countdownImage.fillAmount = (time * 1f) / totalTime;
		countdownText.text = time.ToString();
	}

	/// <summary>
	/// The hint button disappears once RemainHint reaches 0.
	/// </summary>
	public void UpdateHintAmount() {
		hintTransform.gameObject.SetActive(PlayManager.Instance.RemainHint != 0);
		hintAmount.text = PlayManager.Instance.RemainHint.ToString();
	}

	public void ShowOk() {
		bool shouldShow = !PlayManager.Instance.IsTest && !PlayManager.Instance.IsExtra;
		okTransform.gameObject.SetActive(shouldShow);
		if (shouldShow) {
			okPoint.SetPos();
		}
	}

	/// <summary>
	/// An index past the last space calls done at once with no animation. The space is registered
	/// under the given letter before the fly-in starts, so HighlightRight can find it even
	/// mid-animation.
	/// </summary>
	public void Right(int index, string letter, int color, System.Action done) {
		if (index > spaces.Count - 1) {
			if (done != null) {
				done();
			}
			return;
		}
		Space space = spaces[index];
		if (!occupliedSpaces.ContainsKey(letter)) {
			occupliedSpaces.Add(letter, space);
		}
		ShowRightAnim(letter, color, space, done);
	}

	/// <summary>
	/// Only spaces currently blue or red fly off, each adding 2 to a score display. In test or
	/// extra mode each one goes to the area of its own colour; otherwise all go to the single score
	/// area.
	/// </summary>
	public void ExercisePass(System.Action done) {
		List<Space> exerciseSpaces = new List<Space>();
		for (int i = 0; i < spaces.Count; i++) {
			if (spaces[i].Color != SpaceColor.Blue && spaces[i].Color != SpaceColor.Red) {
				continue;
			}
			exerciseSpaces.Add(spaces[i]);
		}
		// done runs when the last of the animations lands; their random second-phase times mean
		// that is not always the last one started.
		int landed = 0;
		for (int i = 0; i < exerciseSpaces.Count; i++) {
			Vector3 pos = CalculateFirstPointPos();
			// Each animation picks its own random first stop from CalculateFirstPointPos.
			ScoreArea area = scoreArea;
			if (PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra) {
				area = exerciseSpaces[i].Color == SpaceColor.Blue ? blueScoreArea : redScoreArea;
			}
			ShowExercisePassAnim(exerciseSpaces[i], pos, area, () => {
				if (++landed == exerciseSpaces.Count && done != null) {
					done();
				}
			});
		}
		// With no coloured spaces there is nothing to wait for, so done runs synchronously.
		if (exerciseSpaces.Count == 0 && done != null) {
			done();
		}
	}

	/// <summary>
	/// Takes the oldest free mistake slot. With none left, done runs immediately. The slot leaves
	/// availableMissings whether or not its key was new, but only a new key records it in
	/// occupliedMissings.
	/// </summary>
	public void Wrong(string letter, int color, System.Action done) {
		if (availableMissings.Count == 0) {
			if (done != null) {
				done();
			}
			return;
		}
		Missing missing = availableMissings[0];
		string key = PlayManager.Instance.GetKeyFromLetterAndColor(letter, color);
		if (!occupliedMissings.ContainsKey(key)) {
			occupliedMissings.Add(key, missing);
		}
		availableMissings.RemoveAt(0);

		ShowWrongAnim(letter, color, missing, done);
	}

	/// <summary>
	/// Each recorded mistake slot flies to a score display and subtracts 1. done is handed only to
	/// the animation started last in dictionary order, and runs at once when there are none.
	/// </summary>
	public void ExerciseFailed(System.Action done) {
		int i = 0;
		foreach (KeyValuePair<string, Missing> pair in occupliedMissings) {
			Vector3 pos = CalculateFirstPointPos();
			ScoreArea area = scoreArea;
			if (PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra) {
				area = pair.Value.Color == SpaceColor.Blue ? blueScoreArea : redScoreArea;
			}
			ShowExerciseFailedAnim(pair.Value, pos, area, i == occupliedMissings.Count - 1 ? done : null);
			i++;
		}
		if (occupliedMissings.Count == 0 && done != null) {
			done();
		}
	}

	/// <summary>
	/// Looks up by the exact key given, which must match the letter-and-colour key built in Wrong.
	/// The sound plays only when a slot is found.
	/// </summary>
	public void HighlightWrong(string letter) {
		if (!occupliedMissings.ContainsKey(letter)) {
			return;
		}
		occupliedMissings[letter].Highlight();
		SoundManager.PlayAlreadyTake();
	}

	public void HighlightRight(string letter) {
		if (!occupliedSpaces.ContainsKey(letter)) {
			return;
		}
		occupliedSpaces[letter].Highlight();
		SoundManager.PlayAlreadyTake();
	}

	public void LockScreen() {
		cover.gameObject.SetActive(true);
	}

	/// <summary>
	/// done runs after every slot and space has started hiding, plus a short pause; see
	/// HideMissingAndSpaceRotine.
	/// </summary>
	public void HideMissingAndSpace(System.Action done) {
		StartCoroutine(HideMissingAndSpaceRotine(done));
	}

	public void ShowClearTableAnim() {
		clearTable.gameObject.SetActive(true);
	}

	public void HideClearTableAnim() {
		clearTable.gameObject.SetActive(false);
	}

	/// <summary>
	/// Indices at or beyond the number of spaces are ignored. The hint count is refreshed
	/// afterwards, since the caller has presumably just spent a hint.
	/// </summary>
	public void TurnBlack(List<int> findAllRemainLetter) {
		for (int i = 0; i < findAllRemainLetter.Count; i++) {
			if (findAllRemainLetter[i] < spaces.Count) {
				spaces[findAllRemainLetter[i]].TurnBlack();
			}
		}
		UpdateHintAmount();
	}

	/// <summary>
	/// Score fields follow the same mode rule as UpdateScore. Next is offered only when PlayManager
	/// reports a further level.
	/// </summary>
	public void ShowPass() {
		successPanel.gameObject.SetActive(true);
		successScore.gameObject.SetActive(!PlayManager.Instance.IsTest && !PlayManager.Instance.IsExtra);
		successBlueScore.gameObject.SetActive(PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra);
		successRedScore.gameObject.SetActive(PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra);
		successScore.text = PlayManager.Instance.Score.ToString();
		successBlueScore.text = PlayManager.Instance.BlueScore.ToString();
		successRedScore.text = PlayManager.Instance.RedScore.ToString();
		successNextLevel.gameObject.SetActive(PlayManager.Instance.HasNextLevel());
	}

	public void ShowFailed() {
		failPanel.gameObject.SetActive(true);
		failSore.gameObject.SetActive(!PlayManager.Instance.IsTest && !PlayManager.Instance.IsExtra);
		failBlueSore.gameObject.SetActive(PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra);
		failRedSore.gameObject.SetActive(PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra);
		failSore.text = PlayManager.Instance.Score.ToString();
		failBlueSore.text = PlayManager.Instance.BlueScore.ToString();
		failRedSore.text = PlayManager.Instance.RedScore.ToString();
	}

	/// <summary>
	/// Both hide coroutines run side by side. This one polls every frame until both have set their
	/// flag, then waits 0.16 s so the last hide animation can play before done.
	/// </summary>
	IEnumerator HideMissingAndSpaceRotine(System.Action done) {
		bool missingHided = false;
		bool spaceHided = false;
		StartCoroutine(HideMissing(() => missingHided = true));
		StartCoroutine(HideSpace(() => spaceHided = true));

		while (!missingHided || !spaceHided) {
			yield return null;
		}

		yield return new WaitForSeconds(0.16f);
		if (done != null) {
			done();
		}
	}

	/// <summary>
	/// Recorded slots hide first, then the free ones, one per frame.
	/// </summary>
	IEnumerator HideMissing(System.Action done) {
		foreach (KeyValuePair<string, Missing> missingPair in occupliedMissings) {
			missingPair.Value.HideAnim();
			yield return null;
		}
		for (int i = 0; i < availableMissings.Count; i++) {
			availableMissings[i].HideAnim();
			yield return null;
		}
		if (done != null) {
			done();
		}
	}

	/// <summary>
	/// Spaces hide left to right, one per frame.
	/// </summary>
	IEnumerator HideSpace(System.Action done) {
		for (int i = 0; i < spaces.Count; i++) {
			spaces[i].HideAnim();
			yield return null;
		}
		if (done != null) {
			done();
		}
	}

	/// <summary>
	/// Row count is amount / 8 + 1, and each row takes the ceiling of what remains divided by the
	/// rows left, so earlier rows get the larger share. For example, 17 gives 3 rows: ceil(17/3)=6,
	/// ceil(11/2)=6, then 5. A count of 8 gives 4 and 4. A count of 0 gives one empty row.
	/// </summary>
	List<int> CalculateMissingTr(int missingAmount) {
		List<int> missingTrs = new List<int>();
		int missingSpaceRemaining = missingAmount;
		int missingTrAmount = (missingAmount / 8) + 1;
		for (int i = missingTrAmount; i >= 1; i--) {
			int count = Mathf.CeilToInt(missingSpaceRemaining * 1f / i);
			missingTrs.Add(count);
			missingSpaceRemaining -= count;
		}

		return missingTrs;
	}

	/// <summary>
	/// Phase one grows the clone from scale 0 to 2 at the bottom anchor, fades it from alpha 0.5 to
	/// 1, and moves it to the centre with an overshoot ease. Phase two shrinks it to 1, fades it to
	/// 0.2 and curves it onto the slot. The slot is then coloured (0 red, 1 blue, other values
	/// leave it), highlighted, and done is called.
	/// </summary>
	void ShowWrongAnim(string letter, int color, Missing miss, System.Action done) {
		Transform animObject = Instantiate(missingAnimObjectTemplate);
		animObject.SetParent(content);
		animObject.localPosition = Vector3.zero;
		animObject.localScale = missingAnimObjectTemplate.localScale;
		MissingAnimObject animObjectController = animObject.GetComponent<MissingAnimObject>();
		animObjectController.SetContent(color, letter);
		RectTransform animObjectRect = animObject.GetComponent<RectTransform>();

		float phase1Time = 0.8f;
		float phase2Time = 0.8f;
		animObjectRect.position = anchorBottom.position;
		animObjectRect.localScale = Vector3.zero;
		Image[] allImages = animObjectRect.GetComponentsInChildren<Image>(true);
		foreach (Image image in allImages) {
			image.color = new Color(image.color.r, image.color.g, image.color.b, 0.5f);
		}
		animObjectRect.gameObject.SetActive(true);
		foreach (Image image in allImages) {
			LeanTween.alpha(image.GetComponent<RectTransform>(), 1f, phase1Time);
		}
		LeanTween.scale(animObjectRect, new Vector3(2f, 2f, 1f), phase1Time);
		SoundManager.PlayReconitionSound();
		// The RectTransform overload tweens the anchored position, which is why the centre
		// anchor's anchoredPosition is used here while the curve below uses world positions.
		LeanTween.move(animObjectRect, anchorCenter.anchoredPosition, phase1Time).setEase(LeanTweenType.easeOutBack).onComplete = () => {
			// Unity's null check is also true for a destroyed slot. In that case the clone is
			// removed and done is not called.
			if (miss == null) {
				Destroy(animObject.gameObject);
				return;
			}
			foreach (Image image in allImages) {
				LeanTween.alpha(image.GetComponent<RectTransform>(), 0.2f, phase2Time);
			}
			LeanTween.scale(animObjectRect, Vector3.one, phase2Time);
			LTBezierPath path = new LTBezierPath(CalculateBezierPoints(anchorCenter.position, miss.GetComponent<RectTransform>().position));
			SoundManager.PlayReconitionWrongSound();
			// The 0.1 s delay lets the first tween settle before the curve starts.
			LeanTween.move(animObjectRect.gameObject, path.pts, phase2Time).setDelay(0.1f).setEase(LeanTweenType.easeInOutQuad).onComplete = () => {
				if (color == 0) {
					miss.TurnRed(letter);
				} else if (color == 1) {
					miss.TurnBlue(letter);
				}
                miss.Highlight();
				Destroy(animObject.gameObject);
				if (done != null) {
					done();
				}
                SoundManager.PlayInSpace();
                return;
			};
		};
	}

	/// <summary>
	/// Same two phases as ShowWrongAnim, but it peaks at scale 1.5, ends at alpha 0.5, and colours
	/// the target space instead of a mistake slot.
	/// </summary>
	void ShowRightAnim(string letter, int color, Space space, System.Action done) {
		Transform animObject = Instantiate(correctAnimObjectTemplate);
		animObject.SetParent(content);
		animObject.localPosition = Vector3.zero;
		animObject.localScale = correctAnimObjectTemplate.localScale;
		CorrectAnimObject animObjectController = animObject.GetComponent<CorrectAnimObject>();
		animObjectController.SetContent(color, letter);
		RectTransform animObjectRect = animObject.GetComponent<RectTransform>();

		float phase1Time = 0.8f;
		float phase2Time = 0.8f;
		animObjectRect.position = anchorBottom.position;
		animObjectRect.localScale = Vector3.zero;
		Image[] allImages = animObjectRect.GetComponentsInChildren<Image>(true);
		foreach (Image image in allImages) {
			image.color = new Color(image.color.r, image.color.g, image.color.b, 0.5f);
		}
		animObjectRect.gameObject.SetActive(true);
		foreach (Image image in allImages) {
			LeanTween.alpha(image.GetComponent<RectTransform>(), 1f, phase1Time);
		}
		LeanTween.scale(animObjectRect, new Vector3(1.5f, 1.5f, 1f), phase1Time);
		SoundManager.PlayReconitionSound();
		LeanTween.move(animObjectRect, anchorCenter.anchoredPosition, phase1Time).setEase(LeanTweenType.easeOutBack).onComplete = () => {
			// A destroyed space removes the clone without calling done.
			if (space == null) {
				Destroy(animObject.gameObject);
				return;
			}
			foreach (Image image in allImages) {
				LeanTween.alpha(image.GetComponent<RectTransform>(), 0.5f, phase2Time);
			}
			LeanTween.scale(animObjectRect, Vector3.one, phase2Time);
			LTBezierPath path = new LTBezierPath(CalculateBezierPoints(anchorCenter.position, space.GetComponent<RectTransform>().position));
			SoundManager.PlayReconitionRightSound();
			LeanTween.move(animObjectRect.gameObject, path.pts, phase2Time).setDelay(0.1f).setEase(LeanTweenType.easeInOutQuad).onComplete = () => {
				if (color == 0) {
					space.TurnRed();
				} else if (color == 1) {
					space.TurnBlue();
				}
                space.Highlight();
                Destroy(animObject.gameObject);
				if (done != null) {
					done();
				}
                SoundManager.PlayInSpace();
                return;
			};
        };
	}

	/// <summary>
	/// The clone starts on the space, which turns yellow at once. It jumps to a random point over
	/// 0.8 s, then curves to the score area over a random 0.5 to 0.8 s plus a 0.1 s delay. On
	/// landing it adds 2 and highlights the area before done.
	/// </summary>
	void ShowExercisePassAnim(Space s, Vector3 firstPos, ScoreArea lastArea, System.Action done) {
		Transform animObject = Instantiate(exercisePassAnimObjectTemplate);
		animObject.SetParent(content);
		animObject.localPosition = Vector3.zero;
		animObject.localScale = exercisePassAnimObjectTemplate.localScale;
		PassAnimObject animObjectController = animObject.GetComponent<PassAnimObject>();
		animObjectController.SetContent(s.Color, 2);
		RectTransform animObjectRect = animObject.GetComponent<RectTransform>();

		float phase1Time = 0.8f;
		float phase2Time = Random.Range(.5f, .8f);
		Image[] allImages = animObject.GetComponentsInChildren<Image>(true);
		Text[] allTexts = animObject.GetComponentsInChildren<Text>(true);
		animObjectRect.position = s.GetComponent<RectTransform>().position;
		animObject.gameObject.SetActive(true);
		s.TurnYellow();
		
		LeanTween.move(animObjectRect, firstPos, phase1Time).setEase(LeanTweenType.easeOutBack).onComplete = () => {
			// The curve starts from wherever phase one actually ended, read in world space.
			LTBezierPath path = new LTBezierPath(CalculateBezierPoints(animObjectRect.position, lastArea.GetComponent<RectTransform>().position));
			foreach (Image image in allImages) {
				LeanTween.alpha(image.GetComponent<RectTransform>(), .5f, phase2Time);
			}
			foreach (Text text in allTexts) {
				LeanTween.alpha(text.GetComponent<RectTransform>(), .5f, phase2Time);
			}
			LeanTween.scale(animObjectRect.gameObject, new Vector3(.5f, .5f, .5f), phase2Time);
			LeanTween.move(animObjectRect.gameObject, path.pts, phase2Time).setDelay(0.1f).setEase(LeanTweenType.easeInOutQuad).onComplete = () => {
                Destroy(animObject.gameObject);
                lastArea.AddScore(2);
                lastArea.Highlight();
                if (done != null) {
					done();
				}
                return;
			};
		};
	}

	/// <summary>
	/// Mirrors ShowExercisePassAnim for a mistake slot. The slot returns to its original look
	/// before the flight, and landing subtracts 1.
	/// </summary>
	void ShowExerciseFailedAnim(Missing miss, Vector3 firstPos, ScoreArea lastArea, System.Action done) {
		Transform animObject = Instantiate(exerciseFailedAnimObjectTemplate);
		animObject.SetParent(content);
		animObject.localPosition = Vector3.zero;
		animObject.localScale = exerciseFailedAnimObjectTemplate.localScale;
		FailedAnimObject animObjectController = animObject.GetComponent<FailedAnimObject>();
		animObjectController.SetContent(miss.Color, 1);
		RectTransform animObjectRect = animObject.GetComponent<RectTransform>();

		float phase1Time = 0.8f;
		float phase2Time = Random.Range(.5f, .8f);
		Image[] allImages = animObject.GetComponentsInChildren<Image>(true);
		Text[] allTexts = animObject.GetComponentsInChildren<Text>(true);
		animObjectRect.position = miss.GetComponent<RectTransform>().position;
		animObject.gameObject.SetActive(true);
		miss.TurnOrigin();

		LeanTween.move(animObjectRect, firstPos, phase1Time).setEase(LeanTweenType.easeOutBack).onComplete = () => {
			LTBezierPath path = new LTBezierPath(CalculateBezierPoints(animObjectRect.position, lastArea.GetComponent<RectTransform>().position));
			foreach (Image image in allImages) {
				LeanTween.alpha(image.GetComponent<RectTransform>(), .5f, phase2Time);
			}
			foreach (Text text in allTexts) {
				LeanTween.alpha(text.GetComponent<RectTransform>(), .5f, phase2Time);
			}
			LeanTween.scale(animObjectRect.gameObject, new Vector3(.5f, .5f, .5f), phase2Time);
			LeanTween.move(animObjectRect.gameObject, path.pts, phase2Time).setDelay(0.1f).setEase(LeanTweenType.easeInOutQuad).onComplete = () => {
                Destroy(animObject.gameObject);
				lastArea.AddScore(-1);
                lastArea.Highlight();
                if (done != null) {
					done();
				}
                return;
			};
		};
	}

	/// <summary>
	/// Single-phase flight from startPos to the normal score area whatever the mode, lasting 1 to
	/// 1.2 s. It adds score on landing, then calls done.
	/// </summary>
	public void ShowAchievementAnim(Vector3 startPos, int score, System.Action done) {
		Transform animObject = Instantiate(exercisePassAnimObjectTemplate);
		animObject.SetParent(content);
		animObject.localPosition = Vector3.zero;
		animObject.localScale = exercisePassAnimObjectTemplate.localScale;
		PassAnimObject animObjectController = animObject.GetComponent<PassAnimObject>();
		animObjectController.SetContent(SpaceColor.Green, score);
		RectTransform animObjectRect = animObject.GetComponent<RectTransform>();

		Image[] allImages = animObject.GetComponentsInChildren<Image>(true);
		Text[] allTexts = animObject.GetComponentsInChildren<Text>(true);
		float phase2Time = Random.Range(1f, 1.2f);
		animObjectRect.position = startPos;
		animObject.gameObject.SetActive(true);

		LTBezierPath path = new LTBezierPath(CalculateBezierPoints(animObjectRect.position, scoreArea.GetComponent<RectTransform>().position));
		foreach (Image image in allImages) {
			LeanTween.alpha(image.GetComponent<RectTransform>(), .5f, phase2Time);
		}
		foreach (Text text in allTexts) {
			LeanTween.alpha(text.GetComponent<RectTransform>(), .5f, phase2Time);
		}
		LeanTween.scale(animObjectRect.gameObject, new Vector3(.5f, .5f, .5f), phase2Time);
		LeanTween.move(animObjectRect.gameObject, path.pts, phase2Time).setDelay(0.1f).setEase(LeanTweenType.easeInOutQuad).onComplete = () => {
			Destroy(animObject.gameObject);
			scoreArea.AddScore(score);
			scoreArea.Highlight();
			if (done != null) {
				done();
			}
			return;
		};
	}

	/// <summary>
	/// Puts two control points one third and two thirds of the way from start to end. Because all
	/// four points are collinear, the path stays on the straight segment and the tween's easing
	/// only shapes the speed. For example, start (0,0) and end (90,-30) give controls (30,-10) and
	/// (60,-20). Control points take their z from start.
	/// </summary>
	private Vector3[] CalculateBezierPoints(Vector3 start, Vector3 end) {
		Vector3[] pathPoints = new Vector3[4];
		float dx = Mathf.Abs(start.x - end.x);
		float dy = Mathf.Abs(start.y - end.y);
		float d1 = start.x > end.x ? start.x - dx / 3f : start.x + dx / 3f;
		float d2 = start.y > end.y ? start.y - dy / 3f : start.y + dy / 3f;
		float d3 = start.x > end.x ? start.x - dx * 2 / 3f : start.x + dx * 2 / 3f;
		float d4 = start.y > end.y ? start.y - dy * 2 / 3f : start.y + dy * 2 / 3f;

		pathPoints[0] = start;
		pathPoints[1] = new Vector3(d1, d2, start.z);
		pathPoints[2] = new Vector3(d3, d4, start.z);
		pathPoints[3] = end;
		return pathPoints;
	}

	/// <summary>
	/// Picks a random point inside the rectangle spanned by the bottom-left and top-right anchors'
	/// anchored positions, with z 0. It is meant for the RectTransform move overload, which works
	/// in anchored coordinates.
	/// </summary>
	private Vector3 CalculateFirstPointPos() {
		float x = Random.Range(anchorBottomLeft.anchoredPosition.x, anchorTopRight.anchoredPosition.x);
		float y = Random.Range(anchorBottomLeft.anchoredPosition.y, anchorTopRight.anchoredPosition.y);
		return new Vector3(x, y);
	}
}
