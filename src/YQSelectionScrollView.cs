/*
 * Snaps a horizontal ScrollRect to four pages and keeps it in step with the selection table's page
 * switching.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

public class YQSelectionScrollView : MonoBehaviour,IBeginDragHandler,IEndDragHandler {

	public static YQSelectionScrollView Instance = null;

	ScrollRect scrollRect;

	public float moveSpeed = 4;

	float[] pageArray = new float[]{ 0, 0.3333f, 0.6666f, 1.0f};
	float targetPosX;

	bool isDrag;

	void Awake()
	{
		Instance = this;
		scrollRect = transform.GetComponent<ScrollRect>();
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (!isDrag) {
			// While the view is not being dragged, the position eases toward the target each
			// frame: at 60 fps with moveSpeed 4 it covers about 7% of the remaining gap per frame.
			scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition,targetPosX,Time.deltaTime * moveSpeed);
		}
	}

	public void OnBeginDrag (PointerEventData eventData)
	{
		isDrag = true;
	}
	public void OnEndDrag (PointerEventData eventData)
	{
		isDrag = false;
		float posX = scrollRect.horizontalNormalizedPosition;
		int index = 0;
		float offset  = Mathf.Abs(posX - pageArray[index]);
		for (int i = 1; i < pageArray.Length; i++) {
			float offset_temp = Mathf.Abs (posX - pageArray[i]);
			// Strict less-than keeps the lower page on a tie. For posX 0.4 the nearest entry is
			// 0.3333, so index 1 is chosen and SwitchPage receives 2.
			if (offset_temp < offset) {
				index = i;
				offset = offset_temp;
			}
		}
		targetPosX =pageArray[index];

		//左右滑动切换标题栏

		SelectionTablePanel.Instance.SwitchPage(index+1);

	}

	public void SwitchPanel(int index)
	{
		// index is 1-based, so the valid values are 1 to 4.
		targetPosX = pageArray[index-1]; 
	}
}
