using UnityEngine;
using UnityEngine.UI;

public class UIExampleCS : MonoBehaviour {
	public RectTransform button;
	// Use this for initialization
	void Start () {
		Debug.Log("For better examples unzip the 4.6_Examples folder!");
		// Every tween below reads button, so stop here when it is unassigned.
		if(button==null) {
			Debug.LogError("Button not assigned! Create a new button via Hierarchy->Create->UI->Button. Then assign it to the button variable");
			return;
		}

		// Move the Button.button from it current position to (200,100)
		LeanTween.value( button.gameObject, //target button, so we can easily cancel this LT
						button.anchoredPosition, new Vector2(200,100), //from, to
						1f).setOnUpdate( (Vector2 val)=>{
			button.anchoredPosition = val;	// SET the current value of the tween here (val)
		});

		// This value goes from 1f to 0.5f (LOWER the sound!!)
		LeanTween.value( gameObject, //target gameObject (see rotate around with cancelAll), so we can easily cancel this LT
						1f, 0.5f, //from, to
						1f).setOnUpdate( (float volume)=>{
			Debug.Log("volume:"+volume);
		});

		// This moves the Game Object itself from one location to the next
		LeanTween.value( gameObject, 
						gameObject.transform.position, gameObject.transform.position+new Vector3(0,1,0), //from, to
						1f).setOnUpdate((Vector3 val)=>{
			gameObject.transform.position = val;
		});


		// Fades the button's Image from red to green, looking up the Image on each update.
		LeanTween.value( gameObject, 
						Color.red, Color.green, //from, to
						1f).setOnUpdate((Color val)=>{
			Image img = (Image) button.gameObject.GetComponent(typeof(Image));
			img.color = val;
		});

		// This moves the button to (200,-100)
		LeanTween.move(button,new Vector3(200,-100,0), 1).setDelay(1f);	


		LeanTween.rotateAround(button, Vector3.forward,90f, 1f).setDelay(2f);

		// Doubles the scale the button has at Start.
		LeanTween.scale(button, button.localScale*2, 1f).setDelay(3f);

		LeanTween.rotateAround(button, Vector3.forward,-90f, 1f).setDelay(4f).setEase(LeanTweenType.easeInOutElastic);

	}
}
