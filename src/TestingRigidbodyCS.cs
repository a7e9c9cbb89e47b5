using UnityEngine;

/// <summary>
/// Spins Sphere1 a quarter turn, then moves it to (2,0,7) over and over.
/// </summary>
public class TestingRigidbodyCS : MonoBehaviour {
	private GameObject ball1;
	// Use this for initialization
	void Start () {
		ball1 = GameObject.Find("Sphere1");
		LeanTween.rotateAround(ball1, Vector3.forward, -90f, 1f);
		// setRepeat(-1) repeats without end; the 1s delay lets the rotation finish first.
		LeanTween.move(ball1, new Vector3(2f, 0f, 7f), 1f).setDelay(1f).setRepeat(-1);
	}
	
	// Update is called once per frame
	void Update () {

	}
}
