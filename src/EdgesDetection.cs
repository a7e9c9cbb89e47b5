/*
 * Loads a test JPEG when the button is clicked, runs the native edge detector over its pixels and
 * shows the result on a plane. A click only raises mIsDetect, and the next OnGUI call does the
 * load and detection. That call then builds a texture from the same pixel array that was passed by
 * reference to the native code.
 */
using UnityEngine;
using System;
using System.IO;

public class EdgesDetection : MonoBehaviour
{
	public GameObject plane;

	private Color32[] mTextureData;

	private int mTextureWidth;
	private int mTextureHeight;

	private int mScreenWidth;
	private int mScreenHeight;

	private bool mIsDetect;

	private Texture2D mShownTexture;

	// Use this for initialization
	void Start ()
	{
		mScreenWidth = Screen.width;
		mScreenHeight = Screen.height;
	}

	void OnGUI ()
	{
		if (mIsDetect) {
			try {
				byte[] pBytes = System.IO.File.ReadAllBytes (Application.dataPath + "/Raw/TestPic.jpg");
				// The 2x2 size is a placeholder, because LoadImage resizes the texture to the
				// decoded image.
				Texture2D testTexture = new Texture2D (2, 2, TextureFormat.RGBA32, false);
				testTexture.LoadImage (pBytes);

				mTextureWidth = testTexture.width;
				mTextureHeight = testTexture.height;
				mTextureData = testTexture.GetPixels32 ();
				Destroy (testTexture);

				// Passes flip flag 0, canny_p1 50 and canny_p2 80, then the e_ bytes as
				// (0,255,0,255) and the b_ bytes as (255,0,0,255).
				AlgorithmInstance.DetectEdges (ref mTextureData [0], mTextureWidth, mTextureHeight, 0, 50, 80, 
				                               0, 255, 0, 255, 255, 0, 0, 255);
			} catch (Exception e) {
				Debug.Log (e.ToString ());
				// Nothing to show: the flag is cleared here so the next click tries again.
				mIsDetect = false;
			}
		}

		if (mIsDetect) {
			Texture2D tempTexture = new Texture2D (mTextureWidth, mTextureHeight, TextureFormat.RGBA32, false);
			tempTexture.SetPixels32 (mTextureData);
			tempTexture.Apply ();

			// The texture of the previous click is released as this one replaces it.
			if (mShownTexture != null) {
				Destroy (mShownTexture);
			}
			mShownTexture = tempTexture;
			plane.transform.GetComponent<Renderer> ().material.mainTexture = tempTexture;
			mIsDetect = false;
		}

		if (GUI.Button (new Rect (10, 10, 100, 100), "DO")) {
			mIsDetect = true;
		}
	}
}
