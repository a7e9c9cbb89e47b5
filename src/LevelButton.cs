/*
 * Sets up one numbered button on the level map. Init stores a zero-based Index from the one-based
 * number, labels the button, hides it when the chapter has too few levels, and registers it with
 * its LevelGenration under the one-based number. Clicks enter the level only when it is unlocked.
 * Refresh colors the button red for passed levels, yellow for the current one and green for later
 * ones, comparing against DataStore's current index.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
	private Image levelImage;
	private Text levelText;
	public LevelType Type;
	public int Index;

	public void Init(int index, LevelGenration genration)
	{
		this.Index = index - 1;
		this.Type = genration.Type;
		levelImage = transform.Find("Image").GetComponent<Image>();
		levelText = transform.Find("Text").GetComponent<Text>();
		levelText.text = index.ToString();
		GetComponent<Button>().onClick.AddListener(ShowLevel);
		DetermineVisible();	
		genration.AssignLevelbutton(index, this);
	}

	private void ShowLevel()
	{
		if (!CanEnter())
		{
			SoundManager.PlayUnlock();
			return;
		}
		LevelSelection.Instance.TryEnterGame(Type, Index);
	}

	private void DetermineVisible()
	{
		if (Type == LevelType.Primer)
		{
			// Button 16 (Index 15) stays visible only if the chapter has at least 16 levels.
			this.gameObject.SetActive(DataStore.Instance.GetPrimer().Levels.Count > Index);
		}
		if(Type == LevelType.Advance){
			this.gameObject.SetActive(DataStore.Instance.GetAdvance().Levels.Count > Index);
		}
	}

	private bool CanEnter()
	{
		int unlockedNum = 0;
		int selectedNum = Index + 1;
		if (Type == LevelType.Primer)
		{
			unlockedNum = DataStore.Instance.GetCurrentPrimerIndex();
		}
		else
		{
			unlockedNum = DataStore.Instance.GetCurrentAdvanceIndex();
		}
		// With a current index of 5, buttons 1 to 5 can be entered and button 6 plays the locked
		// sound.
		return selectedNum <= unlockedNum;
	}

	public void Refresh(bool playSound = false)
	{
		int unlockedNum = 0;
		int selectedNum = Index + 1;
		if (Type == LevelType.Primer)
		{
			unlockedNum = DataStore.Instance.GetCurrentPrimerIndex(true);
		}
		if (Type == LevelType.Advance)
		{
			unlockedNum = DataStore.Instance.GetCurrentAdvanceIndex(true);
		}
		if (selectedNum < unlockedNum)
		{
			levelImage.sprite = LevelSelection.Instance.RedLevel;
			if (playSound)
			{
				SoundManager.PlayLevelButtonPass();
			}
		}
		else if (selectedNum == unlockedNum)
		{
			levelImage.sprite = LevelSelection.Instance.YellowLevel;
			if (playSound)
			{
				SoundManager.PlayLevelButtonUnlock();
			}
		}
		else if (selectedNum > unlockedNum)
		{
			levelImage.sprite = LevelSelection.Instance.GreenLevel;
		}
	}

	// 获取icon的位置, 通过text的位置调整
	public Vector3 GetPosPosition()
	{
		RectTransform rt = levelText.GetComponent<RectTransform>();
		// The marker sits 5 units left of the label's world position.
		return new Vector3(rt.position.x-5f, rt.position.y, rt.position.z);
	}
}
