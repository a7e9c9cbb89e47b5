/*
 * Shows a milestone badge when the count of correct exercises hits one of nine fixed keys, then
 * awards a bonus score. Three dictionaries share those keys and map each one to a sprite slot, a
 * score and a sound name. ShowAchievement waits one second, shows the sprite and plays the sound,
 * then waits another second and hides it. It then asks PlayPanel to animate the score, adds the
 * score to PlayManager and finally calls done.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Achievements : MonoBehaviour
{
	public static Achievements Instance;

	public Sprite[] AchievementSprites;

	private Image image;

	/// <summary>
	/// Maps a correct-exercise count to an index in AchievementSprites, e.g. 12 selects the third
	/// sprite, so the array needs at least nine entries.
	/// </summary>
	private Dictionary<int, int> spriteIndex = new Dictionary<int, int>
	{
		{3,0},
		{8,1},
		{12,2},
		{16,3},
		{20,4},
		{24,5},
		{28,6},
		{32,7},
		{36,8}
	};

	private Dictionary<int, int> scores = new Dictionary<int, int>
	{
		{3,3},
		{8,5},
		{12,5},
		{16,5},
		{20,6},
		{24,6},
		{28,8},
		{32,8},
		{36,10}
	};

	Dictionary<int, string> sounds = new Dictionary<int, string>
	{
		{3, "m0025"},
		{8, "m0026"},
		{12, "m0027"},
		{16,"m0028"},
		{20,"m0029"},
		{24,"m0030"},
		{28,"m0031"},
		{32,"m0032"},
		{36,"m0033"},
	};

	private void Awake()
	{
		Instance = this;
	}

	// Use this for initialization
	void Start()
	{
		image = transform.Find("Image").GetComponent<Image>();
	}
	
	public bool ShouldShowAchievement(int correctExercises)
	{
		return spriteIndex.ContainsKey(correctExercises);
	}

	public void ShowAchievement(int correctExercises, System.Action done)
	{
		// In test or extra mode, or for a count with no badge, this returns without ever calling
		// done.
		if (PlayManager.Instance.IsTest || PlayManager.Instance.IsExtra)
		{
			return;
		}
		if (!spriteIndex.ContainsKey(correctExercises))
		{
			return;
		}
		transform.SetAsLastSibling();
		YJScheduleManager.Instance.RunAfterTime(1.0f, (o) =>
		{
			image.sprite = AchievementSprites[spriteIndex[correctExercises]];
			image.gameObject.SetActive(true);
			YJAudioManager.Instance.PlayOnce(string.Format("Sounds/{0}.mp3", sounds[correctExercises]), 3);
			YJScheduleManager.Instance.RunAfterTime(1.0f, (o1) =>
			{
				image.gameObject.SetActive(false);
				PlayPanel.Instance.ShowAchievementAnim(image.GetComponent<RectTransform>().position, scores[correctExercises], () =>
				{
					PlayManager.Instance.AddAchievementScore(scores[correctExercises]);
					if (done != null)
					{
						done();
					}
				});
			});
		});
	}
}
