using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The saved-video list: one item per saved video with its thumbnail and date; deleting asks the host first.
/// </summary>
public class YQSrollControl : MonoBehaviour
{
	public static YQSrollControl Instance = null;

	public Dictionary<string, GameObject> videoItemList = new Dictionary<string, GameObject>();

	private string delectIndex;
	private GameObject delectItem;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Builds an item for every saved video of the list whose folder still exists. The folder name is the
	/// time stamp of the save, shown as its date.
	/// </summary>
	public void initListData(string json)
	{
		ScreenCapturer capturer = DrawPanel.Instance.screenCapturer;
		JSONNode videoJson = string.IsNullOrEmpty(json) ? null : JSON.Parse(json);
		if (videoJson == null || videoJson[ScreenCapturer.folder].Count == 0)
		{
			DrawPanel.Instance.videoTip.gameObject.SetActive(true);
			return;
		}

		YQAssetManager.Instance.InstanceVideoListUI("GridContent");
		for (int i = 0; i < videoJson[ScreenCapturer.folder].Count; i++)
		{
			string name = videoJson[ScreenCapturer.folder][i]["name"];
			string shareUrl = videoJson[ScreenCapturer.folder][i]["shareUrl"];
			string thumbPath = capturer.folderPathPre + name + "/Pic/thumb.yj";
			if (!File.Exists(thumbPath) || videoItemList.ContainsKey(name))
			{
				continue;
			}

			Texture2D tex = new Texture2D(capturer.mDstImgWidth, capturer.mDstImgHeight, TextureFormat.RGB24, false);
			tex.LoadImage(File.ReadAllBytes(thumbPath));
			DateTime start = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			string date = start.AddSeconds(int.Parse(name)).ToString("yyyy-MM-dd HH:mm");

			Transform item = YQAssetManager.Instance.InstanceVideoItemUI("VideoItem");
			item.name = name;
			item.GetComponent<YQItemControl>().SetItemValue(tex, date, name, shareUrl);
			videoItemList.Add(name, item.gameObject);
		}
		SetGridHeight(videoItemList.Count);
	}

	/// <summary>
	/// The grid holds as many rows as its items fill.
	/// </summary>
	void SetGridHeight(int count)
	{
		Transform grid = YQAssetManager.Instance.GridTransform;
		if (grid == null)
		{
			return;
		}
		GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
		int columns = Mathf.Max(1, layout.constraintCount);
		int rows = (count + columns - 1) / columns;
		RectTransform rect = grid.GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, rows * (layout.cellSize.y + layout.spacing.y));
	}

	public void resetGridHeight()
	{
		SetGridHeight(0);
	}

	/// <summary>
	/// Asks the host to confirm; its answer comes back through YQMessageReceiver.YQAlertDialogReturn.
	/// </summary>
	public void VerifyDelectItem(string index, GameObject item)
	{
		delectIndex = index;
		delectItem = item;
		string[] paramList = new string[] { "delectLocalVideo", string.Empty, "确定要删除这个视频吗？" };
		YQMessageReceiver.Instance.SendMessageToMobile("openAlertDialog", paramList);
	}

	/// <summary>
	/// Deletes the video's folder and its list entry, saves the list and removes the item.
	/// </summary>
	public void ConfirmDelectVideo()
	{
		if (delectIndex == null)
		{
			return;
		}
		ScreenCapturer capturer = DrawPanel.Instance.screenCapturer;
		string folderPath = capturer.folderPathPre + delectIndex;
		if (Directory.Exists(folderPath))
		{
			Directory.Delete(folderPath, true);
		}

		JSONNode videoJson = JSON.Parse(capturer.videoDataList);
		JSONClass newData = new JSONClass();
		for (int i = 0; i < videoJson[ScreenCapturer.folder].Count; i++)
		{
			if ((string)videoJson[ScreenCapturer.folder][i]["name"] != delectIndex)
			{
				newData[ScreenCapturer.folder].Add(videoJson[ScreenCapturer.folder][i]);
			}
		}
		if (newData[ScreenCapturer.folder].Count == 0)
		{
			newData[ScreenCapturer.folder] = new JSONArray();
		}
		capturer.videoDataList = newData.ToString();
		newData.SaveToCompressedFile(capturer.videoPath);

		Destroy(delectItem);
		videoItemList.Remove(delectIndex);
		SetGridHeight(videoItemList.Count);
		delectIndex = null;
		delectItem = null;
		if (videoItemList.Count == 0)
		{
			DrawPanel.Instance.videoTip.gameObject.SetActive(true);
		}
	}
}
