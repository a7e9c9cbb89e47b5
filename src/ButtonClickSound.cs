/*
 * Plays the shared button-click sound whenever the pointer clicks this UI object, apart from any
 * Button listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonClickSound : MonoBehaviour, IPointerClickHandler
{

    public void OnPointerClick(PointerEventData eventData)
    {
        SoundManager.PlayButtonClick();
    }
}
