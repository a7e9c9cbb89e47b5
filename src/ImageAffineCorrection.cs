/*
 * Streams a webcam into a native affine correction on a worker thread and shows each corrected
 * 480x680 image on a plane. Update copies a camera frame into mTextureData only while that field
 * is null, and the worker consumes the frame and sets it back to null, so the field works as a
 * one-slot handoff. The worker writes mShowData under a lock and raises mDetectCompleted, and
 * OnGUI then uploads the data into mTex. Start configures the native side before it starts the
 * worker.
 */
using UnityEngine;
using System.Collections;
using System.Threading;

public class ImageAffineCorrection : MonoBehaviour
{
	public GameObject plane;

	private bool mIsDetecting = true;
	private string mWebCamName = string.Empty;
	private WebCamTexture mWebCamTexture;
	private Color32[] mTextureData;

	private int mTextureWidth;
	private int mTextureHeight;
	private int mScreenWidth;
	private int mScreenHeight;
	private int mDstImgWidth = 480;
	private int mDstImgHeight = 680;

	private Thread mDetectThread;
	private bool mDetectCompleted = false;
	private Color32[] mShowData;

	private Texture2D mTex;

	// Use this for initialization
	void Start ()
	{
		// Holds 480*680 = 326,400 pixels, which matches the destination size passed to
		// SetAffineCorrection below.
		mShowData = new Color32[mDstImgWidth * mDstImgHeight];
		mTex = new Texture2D (mDstImgWidth, mDstImgHeight, TextureFormat.RGBA32, false);
		mTex.SetPixels32 (mShowData);
		mTex.Apply ();

		plane.transform.GetComponent<Renderer> ().material.mainTexture = mTex;

		mScreenWidth = Screen.width;
		mScreenHeight = Screen.height;

		StartCoroutine (ShowCamera ());

		AlgorithmInstance.SetFilpImage (0);
		float[] srcCoor = new float[8];
		float[] dstCoor = new float[8];
		// Four source points as x,y pairs, matched in order with the four destination corners
		// below.
		srcCoor [0] = 545;
		srcCoor [1] = 0;
		srcCoor [2] = 545;
		srcCoor [3] = 480;		
		
		srcCoor [4] = 150;		
		srcCoor [5] = 380;		
		srcCoor [6] = 150;		
		srcCoor [7] = 100;
		
		// The destination corners are (0,0), (480,0), (480,680) and (0,680), so the corrected
		// image fills the whole target.
		dstCoor [0] = 0;
		dstCoor [1] = 0;
		dstCoor [2] = mDstImgWidth;
		dstCoor [3] = 0;
		dstCoor [4] = mDstImgWidth;
		dstCoor [5] = mDstImgHeight;
		dstCoor [6] = 0;
		dstCoor [7] = mDstImgHeight;
		
		AlgorithmInstance.SetAffineCorrection (1, ref srcCoor [0], ref dstCoor [0], mDstImgWidth, mDstImgHeight);
		
		mDetectThread = new Thread (new ThreadStart (DetectLetters));
		mDetectThread.Start ();

	}



	void Update ()
	{
		// Grabs a new frame only after the worker has cleared the previous one.
		if (mTextureData == null && mWebCamTexture != null) {
			mTextureData = mWebCamTexture.GetPixels32 ();
			mTextureWidth = mWebCamTexture.width;
			mTextureHeight = mWebCamTexture.height;
		}
	}
	
	void OnGUI ()
	{
		if (mShowData == null) {
			return;
		}
		
		if (mDetectCompleted) {
			Debug.Log ("Bralezo Debug Info 999.");
			mDetectCompleted = false;

			// The lock keeps the worker from writing mShowData while it is copied.
			lock (mShowData) {
				mTex.SetPixels32 (mShowData);
			}
			mTex.Apply ();
			plane.transform.GetComponent<Renderer> ().material.mainTexture = mTex;
		}
	}

	void OnDisable ()
	{
		if (mWebCamTexture != null) {
			mWebCamTexture.Pause ();	
		}
	}

	void OnDestroy ()
	{
		// Clearing the flag ends the worker loop at its next check.
		mIsDetecting = false;
		mDetectThread.Abort ();
		if (mWebCamTexture != null) {
			mWebCamTexture.Stop ();
		}
		Debug.Log ("OnDestroy");
	}

	IEnumerator ShowCamera ()
	{
		yield return Application.RequestUserAuthorization (UserAuthorization.WebCam);
		if (Application.HasUserAuthorization (UserAuthorization.WebCam)) {
			WebCamDevice[] devices = WebCamTexture.devices;
			if (devices.Length == 0) {
				yield break;
			}
			// With more than one camera the second device is used, otherwise the only one.
			if (devices.Length > 1) {
				mWebCamName = devices [1].name;
			} else {
				mWebCamName = devices [0].name;
			}

			mWebCamTexture = new WebCamTexture (mWebCamName, 640, 480, 25);

			mWebCamTexture.Play ();

			mTextureWidth = mWebCamTexture.width;	
			mTextureHeight = mWebCamTexture.height;

		}
	}

	void DetectLetters ()
	{
		while (true) {
			Debug.Log ("Bralezo Debug Info 2.");
			if (!mIsDetecting) {
				Debug.Log ("Exit Thread.");
				break;
			}

			if (mTextureData == null) {
				Thread.Sleep (20);
				continue;
			}

			// Frames of any other size are dropped and the slot is freed, because the native call
			// below is given a fixed 640x480.
			if (mTextureWidth != 640 || mTextureHeight != 480) {
				mTextureData = null;
				Thread.Sleep (20);
				continue;
			}

			// The lock shuts out OnGUI's copy while mShowData is being written, and
			// mDetectCompleted is set only after the call returns.
			lock (mShowData) {
				mDetectCompleted = false;
				AlgorithmInstance.AffineCorrectionImage (ref mTextureData [0], 640, 480, 0, ref mShowData [0], 255, 255, 255, 255);
				mDetectCompleted = true;
			}

			Thread.Sleep (20);
			mTextureData = null;
		}
	}
}
