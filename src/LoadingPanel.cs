/*
 * Drives a loading bar and a scene load. Start waits one second, then loads the "game" scene
 * asynchronously, and while the load runs Update maps its progress into the first half of the bar.
 * Static methods let other code show the bar, set or append progress, and hide it; each does
 * nothing when no instance exists.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour
{
	public static LoadingPanel Instance;
	
	private Transform content;
	private Slider loadingBar;

	// 场景加载进度计算
	private AsyncOperation aop;
	/// <summary>
	/// This is the bar's share for scene loading; AppenProgress adds on top of it, so a p of 0.3
	/// shows 0.8.
	/// </summary>
	private float sceneLoadingPercentage = 0.5f;
	private float progress;
	
	private void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		content = transform.Find("Content");
		loadingBar = transform.Find("Content/Slider").GetComponent<Slider>();
		
		YJScheduleManager.Instance.RunAfterTime(1, (o) =>
		{
			LoadScene("game");
		});
	}

	private void Update()
	{
		if (aop == null)
		{
			return;
		}
		// For example, an aop.progress of 0.6 times 0.5 shows 0.3.
		progress = aop.progress * sceneLoadingPercentage;
		UpdateProgress();
	}

	#region 静态方法
	public static void ShowLoading()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.BeginLoading();
	}

	public static void LoadScene(string scene)
	{
		if (Instance == null)
		{
			return;
		}
		Instance.StartCoroutine(Instance.LoadSceneAsync(scene));
	}

	public static void LoadingDone()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.LoadindProgressDone();
	}

	public static void AppenProgress(float progress)
	{
		if (Instance == null)
		{
			return;
		}
		Instance.AppenLoadSceneProgress(progress);
	}

	public static void SetProgress(float p)
	{
		if (Instance == null)
		{
			return;
		}
		Instance.progress = p;
		Instance.UpdateProgress();
	}
	#endregion

	#region 成员方法
	private void AppenLoadSceneProgress(float p)
	{
		progress = sceneLoadingPercentage + p;
		UpdateProgress();
	}

	private void LoadindProgressDone()
	{
		// Resets the bar to 0 before hiding so the next BeginLoading starts empty.
		progress = 0;
		UpdateProgress();
		content.gameObject.SetActive(false);
	}

	private void BeginLoading()
	{
		progress = 0;
		UpdateProgress();
		content.gameObject.SetActive(true);
	}
	#endregion

	// 加载场景进度
	IEnumerator LoadSceneAsync(string scene)
	{
		progress = 0;
		UpdateProgress();
		aop = Application.LoadLevelAsync(scene);
		yield return aop;
		progress = sceneLoadingPercentage;
		UpdateProgress();
		// Clearing aop stops Update from overwriting progress after the load.
		aop = null;
	}

	private void UpdateProgress()
	{
		loadingBar.value = progress;
	}
}
