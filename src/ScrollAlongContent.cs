/*
 * Each frame, eases this layer's y toward a point between Bottom and Top chosen by the
 * ScrollRect's vertical normalized position, so 0.5 aims halfway. Each step covers speed times
 * deltaTime of the remaining gap.
 */
using UnityEngine;
using UnityEngine.UI;

/* 层级效果, 对应的ScrollRect会改变位置, 该脚本会调整自身的位置比例
 * 仅支持垂直滚动
 * 如果该脚本的位置比ScrollRect更加靠后, 需要调整脚本的执行顺序
 */
public class ScrollAlongContent : MonoBehaviour
{
	public float Bottom;
	public float Top;
	public ScrollRect ScrollContent;
	public float speed = 10f;
	
	private RectTransform rectTr;
	
	void Start()
	{
		rectTr = GetComponent<RectTransform>();
	}

	private void LateUpdate()
	{
		float target = Mathf.Lerp(Bottom, Top, ScrollContent.verticalNormalizedPosition);
		float from = rectTr.anchoredPosition.y;
		float res = Mathf.Lerp(from, target, Time.deltaTime * speed);
        rectTr.anchoredPosition = new Vector2(rectTr.anchoredPosition.x, res);
	}
}
