/*
 * Shows the webcam feed full screen and overlays letters and colours found by a native routine on
 * a worker thread. Update copies camera pixels into a shared buffer whenever that buffer is null.
 * The worker waits for the buffer, accepts only 640x480 frames, runs
 * AlgorithmInstance.DetectLetters while holding a lock on the letter array, and then clears the
 * buffer to ask for the next frame. OnGUI reads the result arrays under the same lock and draws
 * them as a shadowed label.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class LettersRecongnition : MonoBehaviour {

    /// <summary>
    /// Stays null until ShowCamera gets permission and finds a device. Update and OnGUI do nothing
    /// until then.
    /// </summary>
    private WebCamTexture
        mWebCamTexture;
    /// <summary>
    /// Acts as the handoff between threads: null means the worker is waiting, and non-null means a
    /// frame is ready for detection.
    /// </summary>
    private Color32[] mTextureData;
    private int mTextureWidth;
    private int mTextureHeight;
    private int mScreenWidth;
    private int mScreenHeight;
    private string mWebCamName = string.Empty;

    private Thread mDetectThread;
    private bool mDetectCompleted;
    private bool mIsDetecting = true;

    /// <summary>
    /// Holds up to 64 codes, ended early by the first zero. This array is also the lock object
    /// shared by OnGUI and the worker.
    /// </summary>
    private byte[] mDetectedLetters = new byte[64];
    private byte[] mDetectedColors = new byte[64];

    private int mDstImgWidth = 480;
    private int mDstImgHeight = 680;

    // Use this for initialization
    void Start () {
        mScreenWidth = Screen.width;
        mScreenHeight = Screen.height;
        StartCoroutine(ShowCamera());
        AlgorithmInstance.SetFilpImage(0);
        // Both arrays hold four x,y pairs. The destination pairs are the corners of the 480x680
        // output, starting top-left and going clockwise.
        float[] orgAry = new float[8] { 545, 0, 545, 480, 150, 380, 150, 100 };
        float[] dstAry = new float[8] { 0, 0, mDstImgWidth, 0, mDstImgWidth, mDstImgHeight, 0, mDstImgHeight };
        AlgorithmInstance.SetAffineCorrection(1, ref orgAry[0], ref dstAry[0], mDstImgWidth, mDstImgHeight);
        // Starts before any camera exists. The loop polls every 200 ms until Update supplies a
        // frame.
        mDetectThread = new Thread(DetectLetters);
        mDetectThread.Start();
    }
	
	// Update is called once per frame
	void Update () {
	    // Copies a frame only after the worker has cleared the buffer, so each frame is read once
	    // per detection pass. The size is stored with it so the worker can check it.
	    if(mTextureData == null && mWebCamTexture != null) {
            mTextureData = mWebCamTexture.GetPixels32();
            mTextureWidth = mWebCamTexture.width;
            mTextureHeight = mWebCamTexture.height;
        }
	}

    void OnGUI() {
        if(mWebCamTexture == null) {
            return;
        }
        GUI.DrawTexture(new Rect(0, 0, mScreenWidth, mScreenHeight), mWebCamTexture, ScaleMode.ScaleToFit);
        List<LetterObject> letters = new List<LetterObject>();
        // Skipped while the worker has cleared the flag around the native call that writes the
        // buffers; the lock keeps that call from starting while they are read.
        lock (mDetectedLetters) {
            if (mDetectCompleted) {
                // Reads until the first zero code. For example, letters {3,1,0,...} with colours
                // {1,2,...} produce two objects and the label "红:C|蓝:A|".
                for (int i = 0; i < 64; ++i) {
                    if (mDetectedLetters[i] == 0) {
                        break;
                    }
                    LetterObject aLetter = new LetterObject(mDetectedLetters[i], mDetectedColors[i]);
                    letters.Add(aLetter);
                }
            }
        }
        int letterCount = letters.Count;
        if (letterCount > 0) {
            string lettersStr = string.Empty;
            for (int i = 0; i < letterCount; ++i) {
                // Any colour that is not red, including black from an unknown code, gets the
                // second prefix.
                if (letters[i].mColor == Color.red) {
                    lettersStr += "红:";
                    lettersStr += letters[i].mLetter;
                    lettersStr += "|";
                } else {
                    lettersStr += "蓝:";
                    lettersStr += letters[i].mLetter;
                    lettersStr += "|";
                }

            }
            // Draws the label twice, black at (10,10) and then white at (8,8), which gives the
            // white text a 2-pixel shadow.
            GUIStyle textStyle = new GUIStyle();
            textStyle.normal.textColor = Color.black;
            textStyle.fontSize = 30;
            GUI.Label(new Rect(10, 10, mScreenWidth - 20, mScreenHeight - 20), lettersStr, textStyle);
            textStyle.normal.textColor = Color.white;
            textStyle.fontSize = 30;
            GUI.Label(new Rect(8, 8, mScreenWidth - 20, mScreenHeight - 20), lettersStr, textStyle);
        }
    }

    void OnDisable() {
        if (mWebCamTexture != null) {
            mWebCamTexture.Pause();
        }
    }

    void OnDestroy() {
        // Clears the loop flag before calling Abort, so the thread also exits at its next check if
        // the abort has not yet stopped it.
        mIsDetecting = false;
        mDetectThread.Abort();
        if (mWebCamTexture != null) {
            mWebCamTexture.Stop();
        }
        Debug.Log("OnDestroy");
    }

    IEnumerator ShowCamera() {
        // If permission is refused or no device exists, the texture stays null and OnGUI draws
        // nothing.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam)) {
            WebCamDevice[] devices = WebCamTexture.devices;
            if (devices.Length == 0) {
                yield break;
            }
            // When more than one device is present, the second one is used; otherwise the only one
            // is used.
            if (devices.Length > 1) {
                mWebCamName = devices[1].name;
            } else {
                mWebCamName = devices[0].name;
            }
            // Requests 640x480 at 25 fps. The worker drops frames of any other size.
            mWebCamTexture = new WebCamTexture(mWebCamName, 640, 480, 25);
            mWebCamTexture.Play();
            mTextureWidth = mWebCamTexture.width;
            mTextureHeight = mWebCamTexture.height;
        }
    }
    
    private void DetectLetters() {
        while (true) {
            if (!mIsDetecting) {
                Debug.Log("Exit Thread.");
                break;
            }
            if (mTextureData == null) {
                Thread.Sleep(200);
                continue;
            }
            // A frame of another size is discarded by clearing the buffer, which makes Update
            // fetch a fresh frame and size.
            if (mTextureWidth != 640 || mTextureHeight != 480) {
                mTextureData = null;
                Thread.Sleep(200);
                continue;
            }
            lock (mDetectedLetters) {
                mDetectCompleted = false;
                // The native call writes through references to the first elements, with 64 as
                // their length. The flag is false only for the duration of this call.
                AlgorithmInstance.DetectLetters(ref mTextureData[0], 640, 480, ref mDetectedLetters[0], ref mDetectedColors[0], 64);
                mDetectCompleted = true;
            }
            // Waits 200 ms before releasing the buffer, which spaces detection passes at least
            // that far apart.
            Thread.Sleep(200);
            mTextureData = null;
        }
        
    }
}
