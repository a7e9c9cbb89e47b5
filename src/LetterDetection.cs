/*
 * Publishes a detected letter through Letter and DetectCompleted, reached through the lazily
 * created singleton Instance. Each Update runs two sources. The keyboard path turns a released A–Z
 * key into a MyLetterObject with a random color of 0 or 1. The camera path starts a webcam with
 * the ShowCamera coroutine and runs DetectLetters on a background thread. The two threads hand
 * frames over through mTextureData: Update copies webcam pixels in only while it is null, and the
 * worker clears it once it is done. Pause and Resume gate the keyboard path through isPause and
 * the worker through a ManualResetEvent. StartDetection starts the camera and thread, and
 * EndDetection or OnDestroy stops them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public class LetterDetection : MonoBehaviour
{
    #region Property and Field

    /// <summary>
    /// Assigned only by the Instance getter, which creates a new GameObject named "Letter
    /// Detection" the first time it is read.
    /// </summary>
    static LetterDetection instance;

    public static LetterDetection Instance
    {
        get
        {
            if (instance == null)
            {
                var obj = new GameObject("Letter Detection");
                instance = obj.AddComponent<LetterDetection>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Written both by the main thread in ExtractLetterEditor and by the detection thread, with no
    /// locking.
    /// </summary>
    public bool DetectCompleted;

    public MyLetterObject Letter;
    // WebCam

    #region Android Param

    WebCamTexture mWebCamTexture;
    /// <summary>
    /// Frame handoff buffer: null means the worker wants a new frame, and non-null means a frame is
    /// waiting to be processed.
    /// </summary>
    Color32[] mTextureData;
    int mTextureWidth;
    int mTextureHeight;
    string mWebCamName = string.Empty;
    Thread mDetectThread;

    /// <summary>
    /// EndMobileDetection clears this so the worker exits; StartMobileDetection sets it again.
    /// </summary>
    bool mIsDetecting = true;

    /// <summary>
    /// Starts signalled so the worker runs until Pause resets it.
    /// </summary>
    System.Threading.ManualResetEvent _event = new System.Threading.ManualResetEvent(true);

    byte[] mDetectedLetters = new byte[64];
    byte[] mDetectedColors = new byte[64];

    #endregion

    #region PC Param

    /// <summary>
    /// Seconds of accumulated frame time after which ExtractLetterEditor clears the published
    /// letter.
    /// </summary>
    private float cooldown = 0.3f;
    private float currentCooldown;

    #endregion


    /// <summary>
    /// Gates only the keyboard path; the worker is gated by _event instead.
    /// </summary>
    bool isPause;

    #endregion

    #region Init

    public void StartDetection()
    {
        isPause = false;
        StartMobileDetection();
    }

    public void EndDetection()
    {
        EndMobileDetection();
    }

    public void Pause()
    {
        isPause = true;
        // After Reset the worker blocks at WaitOne on its next loop, while the keyboard path
        // checks isPause.
        _event.Reset();
    }

    public void Resume()
    {
        isPause = false;
        _event.Set();
    }

    #endregion

    #region Letter Extraction

    void Update()
    {
        // Both paths run every frame, camera copy first, so either can overwrite the other's
        // DetectCompleted.
        ExtractLetterMobile();
        ExtractLetterEditor();

    }

    void ExtractLetterEditor()
    {
        if (isPause)
        {
            return;
        }

        // currentCooldown only grows. Because a detected key sets it to exactly cooldown, the very
        // next frame already exceeds it and clears the letter on the following Update.
        currentCooldown += Time.deltaTime;

        if (currentCooldown >= cooldown)
        {
            DetectCompleted = false;
            Letter = null;
        }

        // Returns only the first released key in A–Z order, or an empty string when none was
        // released.
        string result = FetchKey();

        if (!string.IsNullOrEmpty(result))
        {
            DetectCompleted = true;

            // The int overload of Random.Range excludes the maximum, so the color is 0 or 1.
            var colorNumber = UnityEngine.Random.Range(0, 2);

            Letter = new MyLetterObject() {
                Letter = result,
                Color = colorNumber
            };
            currentCooldown = cooldown;
        }


    }

    void ExtractLetterMobile()
    {
        // Copies a frame only after the worker has released the previous one, and records its size
        // for the worker's 640x480 check.
        if (mTextureData == null && mWebCamTexture != null)
        {
            mTextureData = mWebCamTexture.GetPixels32();
            mTextureWidth = mWebCamTexture.width;
            mTextureHeight = mWebCamTexture.height;
        }

        if (DetectCompleted && mDetectedLetters[0] != 0)
        {
        }


    }

    #endregion

    #region Android Function

    void StartMobileDetection()
    {
        // Started by name so EndMobileDetection can stop it with StopCoroutine using the same
        // string.
        StartCoroutine("ShowCamera");

        float[] webCameraCorners = new float[8];
        float[] myotCorners = new float[8];
        webCameraCorners[0] = 233.0f;
        webCameraCorners[1] = 206.0f;
        webCameraCorners[2] = 494.0f;
        webCameraCorners[3] = 206.0f;
        webCameraCorners[4] = 478.0f;
        webCameraCorners[5] = 424.0f;
        webCameraCorners[6] = 249.0f;
        webCameraCorners[7] = 428.0f;

        myotCorners[0] = 233.0f;
        myotCorners[1] = 206.0f;
        myotCorners[2] = 494.0f;
        myotCorners[3] = 206.0f;
        myotCorners[4] = 494.0f;
        myotCorners[5] = 474.0f;
        myotCorners[6] = 233.0f;
        myotCorners[7] = 474.0f;

        // Set before the thread starts, because an earlier EndMobileDetection left it false and
        // the worker would exit on its first check.
        mIsDetecting = true;
        mDetectThread = new Thread(DetectLetters);
        mDetectThread.Start();

        // Signals the event so a worker is not left blocked by an earlier Pause.
        Resume();
    }

    /// <summary>
    /// Runs from OnDestroy too, where StartDetection may not have run, or the camera not started.
    /// </summary>
    void EndMobileDetection()
    {
        StopCoroutine("ShowCamera");

        // A worker blocked at WaitOne while paused never sees this flag, so the Abort below is
        // what stops it in that case.
        mIsDetecting = false;

        if (mDetectThread != null)
        {
            mDetectThread.Abort();
        }

        if (mWebCamTexture != null)
        {
            mWebCamTexture.Stop();
        }
    }

    void OnDestroy()
    {
        EndMobileDetection();
    }

    #endregion

    #region Android

    IEnumerator ShowCamera()
    {
        // If permission is refused, no camera is created, mTextureData stays null and the worker
        // keeps sleeping.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            WebCamDevice[] devices = WebCamTexture.devices;
            if (devices.Length == 0)
            {
                yield break;
            }

            // Prefers the second camera when there is more than one.
            if (devices.Length > 1)
            {
                mWebCamName = devices[1].name;
            }
            else
            {
                mWebCamName = devices[0].name;
            }

            // Requests 640x480. The worker drops frames of any other size.
            mWebCamTexture = new WebCamTexture(mWebCamName, 640, 480, 25);

            mWebCamTexture.Play();

            // ExtractLetterMobile records the size again with each copied frame, and those values
            // are the ones the worker checks.
            mTextureWidth = mWebCamTexture.width;
            mTextureHeight = mWebCamTexture.height;
        }

    }

    /// <summary>
    /// Background loop. It blocks while paused, waits on a missing frame, drops one of the wrong
    /// size so Update fetches another, and otherwise releases the frame after 200 ms.
    /// </summary>
    void DetectLetters()
    {
        while (true)
        {
            // Blocks here for as long as the detector is paused.
            _event.WaitOne();

            if (!mIsDetecting)
            {
                Debug.Log("Exit Thread.");
                break;
            }

            if (mTextureData == null)
            {
                Thread.Sleep(200);
                continue;
            }

            Debug.Log("Detect1");
            if (mTextureWidth != 640 || mTextureHeight != 480)
            {
                // Discarding the frame tells Update to copy a fresh one on a later frame.
                mTextureData = null;
                Thread.Sleep(200);
                continue;
            }
            Debug.Log("Detect2");

            DetectCompleted = false;

            Debug.Log("mTextureData is " + mTextureData[0]);
            Debug.Log("mTextureWidth is " + mTextureWidth);
            Debug.Log("mTextureHeight is " + mTextureHeight);

            Debug.Log("mDetectedLetters[0] is " + mDetectedLetters[0]);
            Debug.Log("mDetectedColors[0] is " + mDetectedColors[0]);
            Debug.Log("Result is " + mDetectedLetters[0]);

            // DetectCompleted goes false then true around this pass, but the keyboard path may
            // clear it again on the main thread.
            DetectCompleted = true;
            Thread.Sleep(200);
            // Releasing the buffer only after the sleep limits the worker to about one frame per
            // 200 ms.
            mTextureData = null;
        }
    }

    #endregion

    #region PC

    string FetchKey()
    {
        // When several keys are released in the same frame, the earliest letter checked wins.
        if (Input.GetKeyUp(KeyCode.A))
        {
            return "A";
        }

        if (Input.GetKeyUp(KeyCode.B))
        {
            return "B";
        }

        if (Input.GetKeyUp(KeyCode.C))
        {
            return "C";
        }

        if (Input.GetKeyUp(KeyCode.D))
        {
            return "D";
        }

        if (Input.GetKeyUp(KeyCode.E))
        {
            return "E";
        }

        if (Input.GetKeyUp(KeyCode.F))
        {
            return "F";
        }

        if (Input.GetKeyUp(KeyCode.G))
        {
            return "G";
        }

        if (Input.GetKeyUp(KeyCode.H))
        {
            return "H";
        }

        if (Input.GetKeyUp(KeyCode.I))
        {
            return "I";
        }

        if (Input.GetKeyUp(KeyCode.J))
        {
            return "J";
        }

        if (Input.GetKeyUp(KeyCode.K))
        {
            return "K";
        }

        if (Input.GetKeyUp(KeyCode.L))
        {
            return "L";
        }

        if (Input.GetKeyUp(KeyCode.M))
        {
            return "M";
        }

        if (Input.GetKeyUp(KeyCode.N))
        {
            return "N";
        }

        if (Input.GetKeyUp(KeyCode.O))
        {
            return "O";
        }

        if (Input.GetKeyUp(KeyCode.P))
        {
            return "P";
        }

        if (Input.GetKeyUp(KeyCode.Q))
        {
            return "Q";
        }

        if (Input.GetKeyUp(KeyCode.R))
        {
            return "R";
        }

        if (Input.GetKeyUp(KeyCode.S))
        {
            return "S";
        }

        if (Input.GetKeyUp(KeyCode.T))
        {
            return "T";
        }

        if (Input.GetKeyUp(KeyCode.U))
        {
            return "U";
        }

        if (Input.GetKeyUp(KeyCode.V))
        {
            return "V";
        }

        if (Input.GetKeyUp(KeyCode.W))
        {
            return "W";
        }

        if (Input.GetKeyUp(KeyCode.X))
        {
            return "X";
        }

        if (Input.GetKeyUp(KeyCode.Y))
        {
            return "Y";
        }

        if (Input.GetKeyUp(KeyCode.Z))
        {
            return "Z";
        }

        return string.Empty;
    }

    #endregion


}

/// <summary>
/// Result record for the keyboard path: the letter as a string and a color number of 0 or 1.
/// </summary>
public class MyLetterObject
{
    public string Letter;
    public int Color;
}
