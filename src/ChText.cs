/*
 * A click on this object calls PlayManager.Instance.PlayCurrentCh.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChText : MonoBehaviour, IPointerClickHandler {

	public void OnPointerClick(PointerEventData eventData)
	{
		PlayManager.Instance.PlayCurrentCh();
	}
}
