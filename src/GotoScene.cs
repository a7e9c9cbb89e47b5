/*
 * On start, begins loading the scene named in sceneName asynchronously and waits for the load to
 * finish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.UI;

public class GotoScene : MonoBehaviour
{
	public string sceneName;

	private IEnumerator Start()
	{
		var aop = Application.LoadLevelAsync(sceneName);
		yield return aop;
	}
}
