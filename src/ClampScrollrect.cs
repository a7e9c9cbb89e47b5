/*
 * Keeps a ScrollRect's content from moving above BottomY. Every scroll or drag event clamps at
 * once, and LateUpdate clamps every frame while no drag is in progress. Clamping pins the y
 * position and stops any leftover inertia.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// 主要用来调节scrollrect的底部
[RequireComponent(typeof(ScrollRect))]
public class ClampScrollrect : MonoBehaviour, IDragHandler, IScrollHandler, IEndDragHandler, IBeginDragHandler
{
	private RectTransform content;
	private ScrollRect scrollRect;
	private bool dragging;

	// Bottom的偏移量
	public float BottomY = 95f;

	private void Start()
	{
		scrollRect = GetComponent<ScrollRect>();
		content = scrollRect.content;
	}

	private void LateUpdate()
	{
		// 拖拽的进场暂时不作限制
		if (dragging)
		{
			return;
		}
		Clamp();
	}

	public void OnDrag(PointerEventData eventData)
	{
		Clamp();
	}

	public void OnScroll(PointerEventData eventData)
	{
		Clamp();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		dragging = false;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragging = true;
	}

	// 防止底部过高
	private void Clamp()
	{
		if (content == null)
		{
			return;
		}
		// With BottomY 95, a content y of 120 is set back to 95; a y of exactly 95 is also
		// rewritten and stops movement.
		if (content.anchoredPosition.y >= BottomY)
		{
			content.anchoredPosition = new Vector2(content.anchoredPosition.x, BottomY);
			scrollRect.StopMovement();
		}
	}
}
