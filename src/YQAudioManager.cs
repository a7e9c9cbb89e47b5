using UnityEngine;

public class YQAudioManager : MonoBehaviour {

	public static YQAudioManager Instance = null;

	public AudioClip buttonSound;

	AudioSource audio;

	void Awake()
	{
		Instance = this;
		audio = this.GetComponent<AudioSource>();		
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {



	}


	/// <summary>
	/// Each click restarts the button clip from the beginning and cuts off whatever this source was
	/// playing.
	/// </summary>
	public void PlayButtonSound()
	{
		if(audio.isPlaying)
		{
			audio.Stop();
		}

		audio.clip = buttonSound;
		audio.Play();
	}

	
}
