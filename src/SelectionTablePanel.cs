/*
 * Drives the picture-selection screen: four pages of picture buttons, paging arrows with a title
 * for each page, and buttons for album, camera, video, help and activation. A chosen image goes to
 * DrawPanel, whether it is a built-in picture, an album or camera pick, or the editor test
 * texture. It becomes a new drawing, or an addition to the current drawing when isAddImage is set,
 * and this screen is then hidden. ShowCancelBtn switches between the two modes by setting
 * isAddImage and showing or hiding the Cancel, Video and Camera buttons. Most button actions run
 * waitButtonSound seconds after the click sound starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class SelectionTablePanel : YJPanel
{
    /// <summary>
    /// Set in Awake; PictureButton and the editor path reach this screen through it.
    /// </summary>
    public static SelectionTablePanel Instance;

    //图片列表
    private Transform content;
    private PicturePanel panel1;
    private PicturePanel panel2;
    private PicturePanel panel3;
    private PicturePanel panel4;

    //底部按钮列表
    private Text title;
    private Button left;
    private Button right;
    private Button gallery;
    private Button cameraBtn;
    private Button videoBtn;
    private Button cancelBtn;
    private Button helpBtn;
    private Button activeBtn;
    private Transform pictureButtonTemplate;
    /// <summary>
    /// Page titles are keyed by page numbers 1 to 4; SwitchPage indexes this directly, so any other
    /// number throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, string> titles = new Dictionary<int, string>{{1, "动物 Animal"}, {2, "植物 Plant"}, {3, "动漫 Cartoon"}, {4, "常识 Common"}};

    /// <summary>
    /// The 1-based page whose title is shown; OnLeft and OnRight keep it within 1..4.
    /// </summary>
    private int currentPage;
   
    /// <summary>
    /// True while the screen was opened to add an image to an existing drawing rather than to start
    /// a new one; set by ShowCancelBtn and reset to false in InitChildren.
    /// </summary>
    public bool isAddImage
    {
        set;
        get;
    }

    public Transform saveTip
    {
        set;
        get;
    }

    public Transform errorTip
    {
        set;
        get;
    }

    public Transform processingPanel
    {
        set;
        get;
    }

    /// <summary>
    /// IisActive reads this, and if it is still false two seconds after that coroutine starts, the
    /// Active button appears.
    /// </summary>
    public bool isActive
    {
        set;
        get;
    }

    /// <summary>
    /// The delay in seconds between a button's click sound and its action.
    /// </summary>
    public float waitButtonSound = 0.5f;

    /// <summary>
    /// Set by the editor image path after it closes the webcam, and passed to AddDraw; when the
    /// user cancels in add mode, IOnCancel reopens the webcam once and clears the flag.
    /// </summary>
    public bool isOpeniOSCamera = false;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    /// <summary>
    /// In the editor only, pressing L sends a bundled logo texture through the same handling a
    /// picked image gets.
    /// </summary>
    void Update()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
            if (Input.GetKeyDown (KeyCode.L)) {
                Texture2D texture2d = Resources.Load ("lanmenix_logo", typeof(Texture2D)) as Texture2D;
                StartCoroutine (PickEditorImageFinished (texture2d));
            }
        }
    }
        
    void Start ()
    {
        // Sends the receiver's file path joined with its file name to the mobile side with
        // checkActiveStatus.
        string[]  sends  = {YQMessageReceiver.Instance.filePath+YQMessageReceiver.Instance.fileName};
        YQMessageReceiver.Instance.SendMessageToMobile ("checkActiveStatus",sends);
    }

    /// <summary>
    /// Child paths must match the hierarchy exactly; a missing one makes Find return null, and the
    /// GetComponent call after it then throws.
    /// </summary>
    protected override IEnumerator InitChildren()
    {
        content = transform.Find("Content");

        title = content.Find("Title").GetComponent<Text>();

        panel1 = content.Find("Container/PanelScrollView/PanelGrid/Panel1").GetComponent<PicturePanel>();
        panel2 = content.Find("Container/PanelScrollView/PanelGrid/Panel2").GetComponent<PicturePanel>();
        panel3 = content.Find("Container/PanelScrollView/PanelGrid/Panel3").GetComponent<PicturePanel>();
        panel4 = content.Find("Container/PanelScrollView/PanelGrid/Panel4").GetComponent<PicturePanel>();

        left = content.Find("Bottom/Left").GetComponent<Button>();
        right = content.Find("Bottom/Right").GetComponent<Button>();
        gallery = content.Find("Bottom/Gallery").GetComponent<Button>();
        cameraBtn = content.Find("Bottom/Camera").GetComponent<Button>();
        videoBtn = content.Find("Bottom/Video").GetComponent<Button>();
        cancelBtn = content.Find("Bottom/Cancel").GetComponent<Button>();
        helpBtn = content.Find("Help").GetComponent<Button>();
        activeBtn = content.Find("Active").GetComponent<Button>();
        saveTip = content.Find("SaveTip");
        errorTip = content.Find("ErrorTip");
        processingPanel = content.Find("ProcessingPanel");
        pictureButtonTemplate = content.Find("Template/PictureButton");

        left.onClick.AddListener(OnLeft);
        right.onClick.AddListener(OnRight);
        gallery.onClick.AddListener(OnGallery);
        cameraBtn.onClick.AddListener(OnCamera);
        videoBtn.onClick.AddListener(OnVideo);
        cancelBtn.onClick.AddListener(OnCancelClick);
        helpBtn.onClick.AddListener(OnHelp);
        activeBtn.onClick.AddListener(OnActive);

        // Pages 1 to 4 each clone 16 buttons from the same template, giving pictures 0 to 63.
        panel1.Init(1, pictureButtonTemplate);
        panel2.Init(2, pictureButtonTemplate);
        panel3.Init(3, pictureButtonTemplate);
        panel4.Init(4, pictureButtonTemplate);

        SwitchPage(1);
        Progress = 1;
        Inited = true;

        isAddImage = false;
        isActive = false;

        yield break;
    }

    private IEnumerator IisActive () {
        yield return new WaitForSeconds(2f);
        if (!isActive) {
            activeBtn.gameObject.SetActive (true);
        }
    }

    private void OnLeft()
    {
        YQAudioManager.Instance.PlayButtonSound ();
        // Page 1 is the first, so further left presses only play the sound.
        if (currentPage == 1)
        {
            return;
        }
        currentPage--;
        SwitchPage(currentPage);
		// Keeps the scroll view on the same page as the title.
		YQSelectionScrollView.Instance.SwitchPanel (currentPage);
    }

    private void OnRight()
    {
        YQAudioManager.Instance.PlayButtonSound ();
        if (currentPage == 4)
        {
            return;
        }
        currentPage++;
        SwitchPage(currentPage);
		YQSelectionScrollView.Instance.SwitchPanel (currentPage);
    }

    private void OnVideo()
    {
        YQAudioManager.Instance.PlayButtonSound ();
        StartCoroutine(InitVideoData());
    }

    /// <summary>
    /// Shows the video panel with its busy overlay and hides this screen. After 0.2 seconds it
    /// fills the list from the screen capturer's recorded videos, then turns the overlay off.
    /// </summary>
    private IEnumerator InitVideoData()
    {
        DrawPanel.Instance.ShowVideoPanel();
        DrawPanel.Instance.processingPanel.gameObject.SetActive(true);
        Hide();
        yield return new WaitForSeconds(0.2f);
        YQSrollControl.Instance.initListData(DrawPanel.Instance.screenCapturer.videoDataList);
        DrawPanel.Instance.processingPanel.gameObject.SetActive(false);
    }

    public void OnCancelClick()
    {
        YQAudioManager.Instance.PlayButtonSound ();
        // Unlike OnCancel, this click path also resumes recording at once; in the new-drawing
        // branch IOnCancel resumes it again after 0.5 seconds.
        YJScheduleManager.Instance.RunAfterTime (waitButtonSound, delegate(object o) {
            StartCoroutine(IOnCancel());
            DrawPanel.Instance.ContinueRecod();

        });
    }

    /// <summary>
    /// Called from PictureButton with no sound and no delay.
    /// </summary>
    public void OnCancel()
    {
        StartCoroutine(IOnCancel());
    }

    /// <summary>
    /// In add mode it returns to DrawPanel's camera view; otherwise it shows DrawPanel, reopens the
    /// webcam and resumes recording after half a second. Both branches leave add mode through
    /// ShowCancelBtn(false).
    /// </summary>
    private IEnumerator IOnCancel()
    {
        Hide();
        if (isAddImage)
        {
            DrawPanel.Instance.ShowFormCamera();
            ShowCancelBtn(false);
            if (isOpeniOSCamera) {
                isOpeniOSCamera = false;
                DrawPanel.Instance.openWebcam ();
            }
        }
        else
        {
            Debug.Log ("can not goto this...");
            DrawPanel.Instance.Show ();
            ShowCancelBtn(false);
            DrawPanel.Instance.openWebcam();
            yield return new WaitForSeconds(0.5f);
            DrawPanel.Instance.ContinueRecod();
        }
    }

    public void OnHelp()
    {
        YQAudioManager.Instance.PlayButtonSound ();
        YJScheduleManager.Instance.RunAfterTime (waitButtonSound, delegate(object o) {
            YQMessageReceiver.Instance.SendMessageToMobile("openHelpView");
        });
    }

    public void OnActive () {
        YQAudioManager.Instance.PlayButtonSound ();
        YJScheduleManager.Instance.RunAfterTime (waitButtonSound, delegate(object o) {
            YQMessageReceiver.Instance.SendMessageToMobile("openActiveView");
        });
    }

    private void OnGallery()
    {
        YQAudioManager.Instance.PlayButtonSound ();
        YJScheduleManager.Instance.RunAfterTime (waitButtonSound, delegate(object o) {
            // In the editor the native picker is skipped and only a log line is written.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
                Debug.Log ("Gallery");
                return;
            }

            // Anchors the picker popover at the last touch, then asks for one album image,
            // delivered to PickImageFinished.
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.MediaLibrary.PickImage(eImageSource.ALBUM, 1, PickImageFinished);
        });
    }

    private void OnCamera()
    {
        YQAudioManager.Instance.PlayButtonSound ();

        YJScheduleManager.Instance.RunAfterTime (waitButtonSound, delegate(object o) {
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
                Debug.Log ("OnCamera");
                return;
            }

            StartCoroutine(IOnCamera());
        });
    }

    /// <summary>
    /// Waits one frame before opening the camera picker.
    /// </summary>
    private IEnumerator IOnCamera()
    {
        yield return null;
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.MediaLibrary.PickImage(eImageSource.CAMERA, 1, PickImageFinished);
    }

    /// <summary>
    /// A null image returns without changing screens, and the reason is not checked.
    /// </summary>
    private void PickImageFinished(ePickImageFinishReason _reason, Texture2D _image)
    {
        if (_image == null) {
            return;
        }

        if (!Instance.isAddImage)
        {
            Hide();
            DrawPanel.Instance.Show();
            DrawPanel.Instance.Draw(_image);
        }
        else
        {
            // In add mode the image is added with the current isOpeniOSCamera flag, and the screen
            // returns to the drawing through IOnCancel.
            DrawPanel.Instance.AddDraw(_image, isOpeniOSCamera);
            StartCoroutine(IOnCancel());
        }
    }

    /// <summary>
    /// Shows DrawPanel's busy overlay, closes the webcam and sets isOpeniOSCamera, then waits about
    /// 3.2 seconds plus one frame before handling the image the way PickImageFinished does; this
    /// method does not hide the overlay again.
    /// </summary>
    private IEnumerator PickEditorImageFinished(Texture2D _image)
    {
        DrawPanel.Instance.processingPanel.gameObject.SetActive(true);
        DrawPanel.Instance.CloseWebCam ();
        isOpeniOSCamera = true;

        yield return new WaitForSeconds(0.2f);
        yield return new WaitForSeconds(3f);

        yield return null;
        if (_image != null) {
            if (!Instance.isAddImage)
            {
                Hide();
                DrawPanel.Instance.Show();
                DrawPanel.Instance.Draw(_image);
            }
            else
            {
                DrawPanel.Instance.AddDraw(_image, isOpeniOSCamera);
                StartCoroutine(IOnCancel());
            }
        }
    }

    /// <summary>
    /// i is not range-checked here; titles only has keys 1 to 4.
    /// </summary>
    public void SwitchPage(int i)
    {
        currentPage = i;
        title.text = titles[currentPage];
    }

    /// <summary>
    /// Add mode shows Cancel and hides Video and Camera, and leaving it does the reverse.
    /// </summary>
    public void ShowCancelBtn(bool isShow)
    {
        isAddImage = isShow;
        cancelBtn.gameObject.SetActive(isShow);
        videoBtn.gameObject.SetActive(!isShow);
        cameraBtn.gameObject.SetActive(!isShow);
    }

    /// <summary>
    /// Show and Hide toggle only the Content child, so this component's Update and coroutines keep
    /// running.
    /// </summary>
    public void Show()
    {
        content.gameObject.SetActive(true);
    }

    public void Hide()
    {
        content.gameObject.SetActive(false);
    }

    public void ShowAndHideActiveBtn(bool flag){
        activeBtn.gameObject.SetActive (flag);
    }

    public void ShowTip(GameObject go,string contentStr,float duartion)
    {
        StartCoroutine (IShowTip (go,contentStr,duartion));
    }

    /// <summary>
    /// Overlapping calls on the same object each wait their own time, and the first to finish hides
    /// the tip.
    /// </summary>
    private IEnumerator IShowTip(GameObject go,string contentStr,float duartion)
    {
        go.GetComponent<Text> ().text = contentStr;
        go.SetActive(true);
        yield return new WaitForSeconds(duartion);
        go.SetActive(false);
    }
}
