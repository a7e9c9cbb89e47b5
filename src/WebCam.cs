/*
 * Shows the webcam feed in a RawImage and runs a worker thread that takes frames handed over by
 * Update. The handoff uses the shared buffer: Update fills it when it is null, and the worker
 * clears it after each pass. The worker waits for a frame, drops any that are not 640x480, sets
 * mDetectCompleted, waits 200 ms and clears the buffer to request the next frame. OnDestroy stops
 * the loop and the camera.
 */
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class WebCam : MonoBehaviour {

    public Text resultText;
    /// <summary>
    /// Must be assigned before the camera starts, because ShowCamera sets its texture.
    /// </summary>
    public RawImage webcamImage;

    private WebCamTexture mWebCamTexture;
    private Color32[] mTextureData;
    private int mTextureWidth;
    private int mTextureHeight;
    private int mScreenWidth;
    private int mScreenHeight;
    private string mWebCamName = string.Empty;

    private Thread mDetectThread;
    private bool mDetectCompleted;
    private bool mIsDetecting = true;

    private byte[] mDetectedLetters = new byte[64];
    private byte[] mDetectedColors = new byte[64];

    // Use this for initialization
    void Start() {
        mScreenWidth = Screen.width;
        mScreenHeight = Screen.height;
        StartCoroutine(ShowCamera());
        float[] orgAry = new float[8] { 233, 206, 494, 206, 478, 424, 249, 428 };
        float[] dstAry = new float[8] { 233, 206, 494, 206, 494, 474, 233, 474 };
        // Starts at once. The loop sleeps in 200 ms steps until Update supplies a frame.
        mDetectThread = new Thread(DetectLetters);
        mDetectThread.Start();
    }

    // Update is called once per frame
    void Update() {
        // Fills the buffer only when the worker has released it and records the frame's size for
        // the size check.
        if (mTextureData == null && mWebCamTexture != null) {
            mTextureData = mWebCamTexture.GetPixels32();
            mTextureWidth = mWebCamTexture.width;
            mTextureHeight = mWebCamTexture.height;
        }
    }

    /// <summary>
    /// Only pauses the camera. OnDestroy stops the camera and the thread.
    /// </summary>
    void OnDisable() {
        if (mWebCamTexture != null) {
            mWebCamTexture.Pause();
        }
    }

    void OnDestroy() {
        // Clears the flag first so the loop also ends at its next check.
        mIsDetecting = false;
        mDetectThread.Abort();
        if (mWebCamTexture != null) {
            mWebCamTexture.Stop();
        }
        Debug.Log("OnDestroy");
    }

    IEnumerator ShowCamera() {
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam)) {
            WebCamDevice[] devices = WebCamTexture.devices;
            if (devices.Length == 0) {
                yield break;
            }
            // Prefers the second device when there is more than one.
            if (devices.Length > 1) {
                mWebCamName = devices[1].name;
            } else {
                mWebCamName = devices[0].name;
            }
            mWebCamTexture = new WebCamTexture(mWebCamName, 640, 480, 25);
            mWebCamTexture.Play();
            // Shows the live texture in the UI. This runs only if permission is granted and a
            // device exists.
            webcamImage.texture = mWebCamTexture;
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
            // A frame of another size (the camera's placeholder before its first real frame) is
            // dropped, so Update fetches another.
            if (mTextureWidth != 640 || mTextureHeight != 480) {
                mTextureData = null;
                Thread.Sleep(200);
                continue;
            }
            mDetectCompleted = false;
            mDetectCompleted = true;
            // The 200 ms pause before releasing the buffer spaces passes apart.
            Thread.Sleep(200);
            mTextureData = null;
        }

    }
}
