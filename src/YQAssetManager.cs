/*
 * Loads three UI prefabs once in Awake and clones them under fixed child paths of this object: a
 * drawing container, the grid that holds video items, and single video items. InstanceVideoListUI
 * records the new grid in GridTransform and makes it the ScrollRect content. InstanceVideoItemUI
 * then parents each item to that grid, or looks up an existing GridContent child when no grid has
 * been created yet.
 */
using UnityEngine;

using UnityEngine.UI;

public class YQAssetManager : MonoBehaviour {

	public static YQAssetManager Instance = null;

	GameObject drawContentUI;
	GameObject videoListUI;
	GameObject videoItemUI;

	public Transform videoScrollView { get; set;}
	public Transform GridTransform { get; set;}

	void Awake()
	{
		Instance = this;
		drawContentUI = (GameObject)Resources.Load("UI/Panels/DrawContainer");	
		videoListUI = (GameObject)Resources.Load("UI/Panels/GridContent");	
		videoItemUI = (GameObject)Resources.Load("UI/Panels/VideoItem");	
	}

	public Transform InstanceDrawContentUI(string prefabName)
	{
		//这里以加载预设为例,你可以使用任何方式去加载你想要的UI。
		Vector3 temPos = drawContentUI.GetComponent<RectTransform>().anchoredPosition3D;
		// The clone's name ends with the current length of YQImageControl's image list, for
		// example DrawContainer2 while that list holds two entries.
		GameObject drawContainer = GameObject.Instantiate(drawContentUI);
		drawContainer.transform.SetParent(transform.FindChild("Normal/DrawPanel/Content/DrawContent"));

		// Scale and anchored position are copied back from the prefab after reparenting, because
		// SetParent keeps the world transform by default.
		drawContainer.transform.localScale = drawContentUI.transform.localScale;
		drawContainer.GetComponent<RectTransform>().anchoredPosition3D = temPos;
		drawContainer.name="DrawContainer"+YQImageControl.Instance.myImageList.Count;

		return drawContainer.transform;
	}
	public Transform InstanceVideoListUI(string prefabName)
	{
		//这里以加载预设为例,你可以使用任何方式去加载你想要的UI。
		Vector3 temPos = videoListUI.GetComponent<RectTransform>().anchoredPosition3D;

		GameObject gridContainer = (GameObject)GameObject.Instantiate(videoListUI, videoListUI.transform.position,videoListUI.transform.rotation);
		// The scroll view is looked up only on the first call and cached after that.
		if(videoScrollView == null){
			videoScrollView = transform.Find("Normal/DrawPanel/Content/VideoListPanel/VideoScrollView");	
		}

		gridContainer.transform.SetParent(videoScrollView);
		gridContainer.transform.localScale = videoListUI.transform.localScale;
		gridContainer.GetComponent<RectTransform>().anchoredPosition3D = temPos;

		gridContainer.name="GridContent";

		GridTransform = gridContainer.transform;
		// Making the new grid the ScrollRect content lets the scroll view drag the items that are
		// added to it later.
		videoScrollView.GetComponent<ScrollRect>().content = GridTransform as RectTransform;

		return gridContainer.transform;
	}

	public Transform InstanceVideoItemUI(string prefabName)
	{
		if(GridTransform == null){
			GridTransform = transform.Find("Normal/DrawPanel/Content/VideoListPanel/VideoScrollView/GridContent");	
			if(GridTransform==null)
			{
				Debug.Log("videoScrollView: == null");
			}
			else
			{
				Debug.Log("videoScrollView: init!!");
			}
		}
		//这里以加载预设为例,你可以使用任何方式去加载你想要的UI。

		GameObject videoItemObj = (GameObject)GameObject.Instantiate(videoItemUI, videoItemUI.transform.position,videoItemUI.transform.rotation);
		videoItemObj.transform.SetParent(GridTransform);
		videoItemObj.transform.localPosition=Vector3.zero;
		videoItemObj.transform.localScale = videoItemUI.transform.localScale;

		return videoItemObj.transform;
	}
}
